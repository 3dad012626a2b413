// Stands in for the studio's localization library: texts of the current language come from the table
// Resources/Localization/<Language>.json (key to text); a key with no entry gives the key back. Numbers and dates are
// formatted in the language's culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class SellariaLocalization
{
	private static SellariaLocalization sInstance;

	private string _language;

	private Dictionary<string, object> _table;

	private CultureInfo _culture;

	public static SellariaLocalization Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new SellariaLocalization();
				sInstance.CurrentLanguage = "English";
			}
			return sInstance;
		}
	}

	public string CurrentLanguage
	{
		get
		{
			return _language;
		}
		set
		{
			_language = value;
			TextAsset asset = Resources.Load<TextAsset>("Localization/" + value);
			_table = (asset != null ? SellariaMiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
			_culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.EnglishName == value) ?? CultureInfo.InvariantCulture;
		}
	}

	public string GetValue(string key)
	{
		object text;
		return key != null && _table.TryGetValue(key, out text) && text is string ? (string)text : key;
	}

	public string GetFormattedInt(long value)
	{
		return value.ToString("N0", _culture);
	}

	public string GetFormattedFloat(float value)
	{
		return value.ToString("N2", _culture);
	}

	public string GetFormattedDateTime(DateTime value, string format)
	{
		return value.ToString(format, _culture);
	}

	public string GetLocaleCode()
	{
		return _culture.Name;
	}
}
