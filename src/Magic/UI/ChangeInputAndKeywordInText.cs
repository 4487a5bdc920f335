using I2.Loc;
using TMPro;
using UnityEngine;

namespace Magic.UI
{
    // Shows the translation of a term as soon as the term is given
    public class ChangeInputAndKeywordInText : MonoBehaviour
    {
        public TMP_Text text;

        public string textTerm
        {
            get => term;
            set
            {
                term = value;
                text.text = LocalizationManager.GetTermTranslation(term) ?? term;
            }
        }
        private string term;
    }
}
