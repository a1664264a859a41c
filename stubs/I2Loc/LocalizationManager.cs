// Stand-in for I2 Localization (I2.Loc): terms and translations come from the project's I2Languages.csv.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// A term missing from the file translates to itself (and a null or empty term to ""): the
    /// callers that pass a LocalizedString to GetTranslation hand it the already translated text
    /// (MediaItemBaseSO, SubTopicSO), and that text must come back unchanged.
    /// </summary>
    public static class LocalizationManager
    {
        private const string TermsFileName = "I2Languages.csv";

        private static List<string> languages;
        private static Dictionary<string, string[]> terms;
        private static string currentLanguage;

        /// <summary>Raised when the language is set; Localize components re-apply their term.</summary>
        public static event Action OnLocalizeEvent;

        static LocalizationManager()
        {
            Engine.Resetting += () => currentLanguage = null;
        }

        /// <summary>
        /// Starts as the file's first language. Setting a language the file does not have (matched
        /// ignoring case) leaves it unchanged.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                Load();
                return currentLanguage ?? (languages.Count > 0 ? languages[0] : "");
            }
            set
            {
                int index = LanguageIndex(value);
                if (index >= 0)
                {
                    currentLanguage = languages[index];
                    OnLocalizeEvent?.Invoke();
                }
            }
        }

        /// <summary>
        /// The term's text in overrideLanguage (when the file has it) or the current language. The
        /// RTL and parameter options have nothing to act on: no right-to-left language and no
        /// parameter sources exist.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(Term))
            {
                return "";
            }

            Load();
            if (!terms.TryGetValue(Term, out string[] texts))
            {
                return Term;
            }

            int index = LanguageIndex(overrideLanguage);
            if (index < 0)
            {
                index = LanguageIndex(CurrentLanguage);
            }

            return index >= 0 && index < texts.Length ? texts[index] : "";
        }

        /// <summary>
        /// Replaces each {[Name]} in translation with its parameter's value. With
        /// allowLocalizedParameters, a string value that is a term is replaced by its translation.
        /// </summary>
        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, object> parameters,
            bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(translation) || parameters == null)
            {
                return;
            }

            Load();
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                string text = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture) ?? "";
                if (allowLocalizedParameters && parameter.Value is string term && terms.ContainsKey(term))
                {
                    text = GetTranslation(term);
                }

                translation = translation.Replace("{[" + parameter.Key + "]}", text);
            }
        }

        private static int LanguageIndex(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return -1;
            }

            Load();
            return languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        }

        private static void Load()
        {
            if (terms != null)
            {
                return;
            }

            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            string path = Path.Combine(AppContext.BaseDirectory, TermsFileName);
            if (!File.Exists(path))
            {
                Debug.LogWarning($"[I2.Loc] {TermsFileName} not found in {AppContext.BaseDirectory}; no terms loaded.");
                return;
            }

            List<List<string>> rows = ParseCsv(File.ReadAllText(path));
            if (rows.Count == 0)
            {
                return;
            }

            for (int i = 1; i < rows[0].Count; i++)
            {
                languages.Add(rows[0][i].Trim());
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                string key = row[0].Trim();
                if (key.Length == 0)
                {
                    continue;
                }

                var texts = new string[languages.Count];
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = i + 1 < row.Count ? row[i + 1] : "";
                }

                terms[key] = texts;
            }
        }

        /// <summary>RFC 4180: quoted fields may hold commas, doubled quotes and line breaks; blank lines are skipped.</summary>
        private static List<List<string>> ParseCsv(string content)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool rowHasText = false;

            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < content.Length && content[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                    rowHasText = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rowHasText = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < content.Length && content[i + 1] == '\n')
                    {
                        i++;
                    }

                    if (rowHasText || field.Length > 0)
                    {
                        row.Add(field.ToString());
                        rows.Add(row);
                    }

                    row = new List<string>();
                    field.Clear();
                    rowHasText = false;
                }
                else
                {
                    field.Append(c);
                }
            }

            if (rowHasText || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }

            return rows;
        }
    }
}
