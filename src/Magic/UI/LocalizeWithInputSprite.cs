using I2.Loc;
using TMPro;
using UnityEngine;

namespace Magic.UI
{
    // Shows the translation of a term whose text holds input sprite tags
    public class LocalizeWithInputSprite : MonoBehaviour
    {
        public TMP_Text text;
        public string term;

        public void Refresh()
        {
            string translation = LocalizationManager.GetTermTranslation(term);
            text.text = translation ?? term;
        }
    }
}
