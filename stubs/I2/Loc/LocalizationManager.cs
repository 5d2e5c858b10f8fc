// Stand-in for I2 Localization's LocalizationManager (I2 is not served by any registry): looks terms up in the plain CSV source "I2Languages" from Resources and fills "{[name]}" parameters.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>
        /// The Resources name of the CSV text that holds every term.
        /// </summary>
        public const string SourceName = "I2Languages";

        private static LanguageSourceData _source;
        private static string _currentLanguage;

        private static LanguageSourceData Source
        {
            get
            {
                if (_source == null)
                {
                    _source = new LanguageSourceData();
                    TextAsset asset = Resources.Load<TextAsset>(SourceName);
                    if (asset != null)
                    {
                        _source.Import_CSV(asset.text);
                    }
                }
                return _source;
            }
        }

        /// <summary>
        /// The first language of the source until another known language is set.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null && Source.Languages.Count > 0)
                {
                    _currentLanguage = Source.Languages[0];
                }
                return _currentLanguage;
            }
            set
            {
                if (Source.Languages.Contains(value))
                {
                    _currentLanguage = value;
                }
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            return new List<string>(Source.Languages);
        }

        /// <summary>
        /// Null when the term has no text in the current (or the override) language.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string translation;
            Source.TryGetTranslation(Term, overrideLanguage ?? CurrentLanguage, out translation);
            return translation;
        }

        /// <summary>
        /// Replaces each "{[name]}" whose name has a value; a value that is itself a term is
        /// translated first when allowLocalizedParameters is set. Unknown names stay as written.
        /// </summary>
        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, object> parameters, bool allowLocalizedParameters = true)
        {
            if (translation == null || parameters == null)
            {
                return;
            }

            int index = 0;
            while (index < translation.Length)
            {
                int start = translation.IndexOf("{[", index, System.StringComparison.Ordinal);
                if (start < 0)
                {
                    break;
                }
                int end = translation.IndexOf("]}", start, System.StringComparison.Ordinal);
                if (end < 0)
                {
                    break;
                }

                string name = translation.Substring(start + 2, end - start - 2);
                object value;
                if (!parameters.TryGetValue(name, out value) || value == null)
                {
                    index = end + 2;
                    continue;
                }

                string text = value.ToString();
                if (allowLocalizedParameters)
                {
                    text = GetTranslation(text) ?? text;
                }
                translation = translation.Substring(0, start) + text + translation.Substring(end + 2);
                index = start + text.Length;
            }
        }
    }
}
