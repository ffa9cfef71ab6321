// Stand-in for NGUI's Localization and UILocalize. The localization table is a resource that is
// not here, so Get returns the key itself and Exists finds nothing. The known languages come from
// NGUI_KNOWN_LANGUAGES (comma-separated, default "English"), the starting one from NGUI_LANGUAGE
// (default the first known).
using System;
using UnityEngine;

public static class Localization
{
	static string mLanguage;

	public static string[] knownLanguages
	{
		get { return Setting("NGUI_KNOWN_LANGUAGES", "English").Split(','); }
	}

	public static string language
	{
		get { return mLanguage ?? (mLanguage = Setting("NGUI_LANGUAGE", knownLanguages[0])); }
		set { mLanguage = value; }
	}

	public static string Get(string key)
	{
		return key;
	}

	public static bool Exists(string key)
	{
		return false;
	}

	static string Setting(string name, string fallback)
	{
		string v = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(v) ? fallback : v;
	}
}

// Puts the localized text of its key on the label of its object.
public class UILocalize : MonoBehaviour
{
	string mKey;

	public string key
	{
		get { return mKey; }
		set { mKey = value; if (enabled) OnLocalize(); }
	}

	void Start() { OnLocalize(); }

	void OnLocalize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(mKey)) label.text = Localization.Get(mKey);
	}
}
