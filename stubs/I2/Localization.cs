// Stand-in for I2 Localization (Inter Illusion): terms, their translations and the Localize component.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class TermData
    {
        internal readonly Dictionary<string, string> translations = new Dictionary<string, string>();

        public TermData(string term)
        {
            Term = term;
        }

        public string Term { get; }
    }

    public static class LocalizationManager
    {
        static readonly Dictionary<string, TermData> terms = new Dictionary<string, TermData>();

        public static string CurrentLanguage { get; set; } = "English";

        // Fills the term table that I2's language sources hold in a real project; outside I2's names.
        public static void AddTerm(string term, string language, string translation)
        {
            if (!terms.TryGetValue(term, out var data))
            {
                data = new TermData(term);
                terms[term] = data;
            }
            data.translations[language] = translation;
        }

        public static void ClearTerms()
        {
            terms.Clear();
        }

        public static TermData GetTermData(string term)
        {
            return term != null && terms.TryGetValue(term, out var data) ? data : null;
        }

        public static string GetTermTranslation(string Term)
        {
            var data = GetTermData(Term);
            return data != null && data.translations.TryGetValue(CurrentLanguage, out var text) ? text : null;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }
    }

    public class Localize : MonoBehaviour
    {
        string term;

        public string Term
        {
            get => term;
            set => SetTerm(value);
        }

        // Puts the translation of the term into the text on the same GameObject, as I2 does.
        public void SetTerm(string primary)
        {
            term = primary;
            var translation = LocalizationManager.GetTermTranslation(primary);
            var text = GetComponent<TMP_Text>();
            if (translation != null && text != null)
            {
                text.text = translation;
            }
        }
    }
}
