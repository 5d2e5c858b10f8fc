// Stand-in for I2 Localization's LanguageSourceData (I2 is not served by any registry): the languages and the terms' translations, read from a plain CSV text.
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        private readonly List<string> _languages = new List<string>();
        private readonly Dictionary<string, string[]> _terms = new Dictionary<string, string[]>();

        public List<string> Languages
        {
            get { return _languages; }
        }

        /// <summary>
        /// The first row is "Key" followed by one column per language; every other row is a term
        /// followed by its translations. Fields may be quoted, with "" for a quote inside.
        /// </summary>
        public void Import_CSV(string csv)
        {
            _languages.Clear();
            _terms.Clear();
            List<List<string>> rows = ReadCSV(csv);
            if (rows.Count == 0)
            {
                return;
            }

            for (int i = 1; i < rows[0].Count; i++)
            {
                _languages.Add(rows[0][i].Trim());
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }
                var translations = new string[_languages.Count];
                for (int i = 0; i < translations.Length && i + 1 < row.Count; i++)
                {
                    translations[i] = row[i + 1];
                }
                _terms[row[0].Trim()] = translations;
            }
        }

        /// <summary>
        /// False when the term or the language is unknown, or the term has no text in that language.
        /// </summary>
        public bool TryGetTranslation(string term, string language, out string translation)
        {
            translation = null;
            string[] translations;
            int index = _languages.IndexOf(language);
            if (term == null || index < 0 || !_terms.TryGetValue(term, out translations))
            {
                return false;
            }
            translation = translations[index];
            return !string.IsNullOrEmpty(translation);
        }

        private static List<List<string>> ReadCSV(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r')
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
