// Stand-in for the Daikon Forge GUI library's localisation (dfLanguageManager) and its font and atlas
// assets (dfFontBase, dfFont, dfAtlas); the library is not served by any registry. LoadLanguage reads
// the game's language data, a CSV table of KEY,<language>... columns (a first row starting with KEY
// names the columns; without it the second column is the text), and GetValue looks keys up in it.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class dfLanguageManager : MonoBehaviour
{
	private static Dictionary<string, string> strings = new Dictionary<string, string>();

	[SerializeField] protected dfLanguageCode currentLanguage = dfLanguageCode.None;

	/// <summary>Raised when LoadLanguage has applied a language.</summary>
	public event Action<dfLanguageCode, dfLanguageManager> OnLanguageLoaded;

	public dfLanguageCode CurrentLanguage
	{
		get { return currentLanguage; }
	}

	/// <summary>The text of the key in the loaded language, or an empty string.</summary>
	public static string GetValue(string key)
	{
		string value;
		return key != null && strings.TryGetValue(key, out value) ? value : string.Empty;
	}

	/// <summary>
	/// Reads the language's texts from the CSV data, localises the controls of this GUI and raises
	/// OnLanguageLoaded.
	/// </summary>
	public void LoadLanguage(dfLanguageCode language, string data)
	{
		var rows = ParseCsv(data ?? "");
		int column = 1;
		int first = 0;
		if (rows.Count > 0 && rows[0].Count > 0 && string.Equals(rows[0][0].Trim(), "KEY", StringComparison.OrdinalIgnoreCase))
		{
			int named = rows[0].FindIndex(c => string.Equals(c.Trim(), language.ToString(), StringComparison.OrdinalIgnoreCase));
			column = named > 0 ? named : 1;
			first = 1;
		}
		var loaded = new Dictionary<string, string>();
		for (int i = first; i < rows.Count; i++)
		{
			var row = rows[i];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0].Trim()))
				continue;
			loaded[row[0].Trim()] = column < row.Count ? row[column] : string.Empty;
		}
		strings = loaded;
		currentLanguage = language;
		foreach (var control in GetComponentsInChildren<dfControl>(true))
			control.Localize();
		if (OnLanguageLoaded != null)
			OnLanguageLoaded(language, this);
	}

	/// <summary>Rows of fields; a quoted field may hold commas, line breaks and doubled quotes.</summary>
	private static List<List<string>> ParseCsv(string data)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < data.Length; i++)
		{
			char c = data[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < data.Length && data[i + 1] == '"')
				{
					field.Append('"');
					i++;
				}
				else if (c == '"')
					quoted = false;
				else
					field.Append(c);
			}
			else if (c == '"')
				quoted = true;
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
			}
			else if (c == '\n')
			{
				row.Add(field.ToString());
				field.Length = 0;
				rows.Add(row);
				row = new List<string>();
			}
			else if (c != '\r')
				field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0)
		{
			row.Add(field.ToString());
			rows.Add(row);
		}
		return rows;
	}

	/// <summary>The language code of a device language (None when there is none).</summary>
	public static dfLanguageCode SystemLanguageToLanguageCode(SystemLanguage language)
	{
		switch (language)
		{
			case SystemLanguage.Afrikaans: return dfLanguageCode.AF;
			case SystemLanguage.Arabic: return dfLanguageCode.AR;
			case SystemLanguage.Basque: return dfLanguageCode.EU;
			case SystemLanguage.Belarusian: return dfLanguageCode.BE;
			case SystemLanguage.Bulgarian: return dfLanguageCode.BG;
			case SystemLanguage.Catalan: return dfLanguageCode.CA;
			case SystemLanguage.Chinese: return dfLanguageCode.ZH;
			case SystemLanguage.Czech: return dfLanguageCode.CS;
			case SystemLanguage.Danish: return dfLanguageCode.DA;
			case SystemLanguage.Dutch: return dfLanguageCode.NL;
			case SystemLanguage.English: return dfLanguageCode.EN;
			case SystemLanguage.Estonian: return dfLanguageCode.ET;
			case SystemLanguage.Faroese: return dfLanguageCode.FO;
			case SystemLanguage.Finnish: return dfLanguageCode.FI;
			case SystemLanguage.French: return dfLanguageCode.FR;
			case SystemLanguage.German: return dfLanguageCode.DE;
			case SystemLanguage.Greek: return dfLanguageCode.EL;
			case SystemLanguage.Hebrew: return dfLanguageCode.HE;
			case SystemLanguage.Hungarian: return dfLanguageCode.HU;
			case SystemLanguage.Icelandic: return dfLanguageCode.IS;
			case SystemLanguage.Indonesian: return dfLanguageCode.ID;
			case SystemLanguage.Italian: return dfLanguageCode.IT;
			case SystemLanguage.Japanese: return dfLanguageCode.JA;
			case SystemLanguage.Korean: return dfLanguageCode.KO;
			case SystemLanguage.Latvian: return dfLanguageCode.LV;
			case SystemLanguage.Lithuanian: return dfLanguageCode.LT;
			case SystemLanguage.Norwegian: return dfLanguageCode.NO;
			case SystemLanguage.Polish: return dfLanguageCode.PL;
			case SystemLanguage.Portuguese: return dfLanguageCode.PT;
			case SystemLanguage.Romanian: return dfLanguageCode.RO;
			case SystemLanguage.Russian: return dfLanguageCode.RU;
			case SystemLanguage.SerboCroatian: return dfLanguageCode.SH;
			case SystemLanguage.Slovak: return dfLanguageCode.SK;
			case SystemLanguage.Slovenian: return dfLanguageCode.SL;
			case SystemLanguage.Spanish: return dfLanguageCode.ES;
			case SystemLanguage.Swedish: return dfLanguageCode.SV;
			case SystemLanguage.Thai: return dfLanguageCode.TH;
			case SystemLanguage.Turkish: return dfLanguageCode.TR;
			case SystemLanguage.Ukrainian: return dfLanguageCode.UK;
			case SystemLanguage.Vietnamese: return dfLanguageCode.VI;
			default: return dfLanguageCode.None;
		}
	}
}

/// <summary>A font asset of the GUI; the name tells the variant (e.g. "EU-Bold").</summary>
public class dfFontBase : MonoBehaviour
{
}

public class dfFont : dfFontBase
{
}

/// <summary>A texture atlas of the GUI's sprites; only its name is read.</summary>
public class dfAtlas : MonoBehaviour
{
}
