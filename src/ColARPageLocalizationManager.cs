using System.Collections.Generic;
using System.Text;

/// <summary>
/// A page's own translations, read from the CSV its scene carries: a header row "KEY,language,..."
/// then one key and its texts per row, as in the app's Localization.csv. Texts follow the language
/// chosen in NGUI's Localization.
/// </summary>
public class ColARPageLocalizationManager
{
    private string[] languages = new string[0];
    private Dictionary<string, string[]> texts = new Dictionary<string, string[]>();

    public ColARPageLocalizationManager(byte[] csv)
    {
        if (csv == null)
        {
            return;
        }

        List<List<string>> rows = ReadCSV(Encoding.UTF8.GetString(csv).TrimStart('\uFEFF'));
        if (rows.Count == 0)
        {
            return;
        }

        languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        for (int r = 1; r < rows.Count; r++)
        {
            if (rows[r].Count > 1 && !string.IsNullOrEmpty(rows[r][0]))
            {
                texts[rows[r][0]] = rows[r].GetRange(1, rows[r].Count - 1).ToArray();
            }
        }
    }

    /// <summary>
    /// The key's text in the current language, or in the CSV's first language when that one is
    /// missing or empty; an unknown key comes back as itself.
    /// </summary>
    public string Get(string key)
    {
        string[] values;
        if (string.IsNullOrEmpty(key) || !texts.TryGetValue(key, out values))
        {
            return key;
        }

        int i = System.Array.IndexOf(languages, Localization.language);
        if (i >= 0 && i < values.Length && !string.IsNullOrEmpty(values[i]))
        {
            return values[i];
        }
        return values[0];
    }

    // Comma-separated fields; a quoted field may hold commas, line breaks and doubled quotes.
    private static List<List<string>> ReadCSV(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i <= text.Length; i++)
        {
            char c = i < text.Length ? text[i] : '\n';
            if (quoted)
            {
                if (c != '"')
                {
                    field.Append(c);
                }
                else if (i + 1 < text.Length && text[i + 1] == '"')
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
            }
            else if (c == ',' || c == '\n')
            {
                row.Add(field.ToString().Replace("\\n", "\n"));
                field.Length = 0;
                if (c == '\n')
                {
                    if (row.Count > 1 || row[0].Length > 0)
                    {
                        rows.Add(row);
                    }
                    row = new List<string>();
                }
            }
            else if (c != '\r')
            {
                field.Append(c);
            }
        }
        return rows;
    }
}
