/*
 * Resolves the game language from the saved player preference, falling back to a device key and
 * then to the first known language, and keeps that preference and the localization system's
 * language in step.
 */
using System;
using UnityEngine;

namespace Mineria.GUI
{
	public class LocalizationLanguage
	{
		private const string PLAYER_PREF_LANGUAGE = "mineria.language";
		
		public static void Initialize()
		{
			_EnsureLanguageIsSet();
		}
		
		public static string CurrentLanguage
		{
			get
			{
                // Reading the language re-runs resolution first, so an unsupported saved value is
                // corrected on each read.
                _EnsureLanguageIsSet();
				return Localization.language;
			}

			set
			{
				Localization.language = value;
				PlayerPrefs.SetString(PLAYER_PREF_LANGUAGE, value);
			}
		}
		
		
		private static void _EnsureLanguageIsSet()
		{
			string selectLanguage = PlayerPrefs.GetString(PLAYER_PREF_LANGUAGE, String.Empty);
			string[] langKnown = Localization.knownLanguages;

			if (string.IsNullOrEmpty(selectLanguage))
			{
				selectLanguage = StorageHelper.GetLanguageKey();
			}

			if (langKnown != null)
			{
				bool supporLang = false;
				foreach (string lang in langKnown)
				{
					if (lang.Equals(selectLanguage))
					{
						supporLang = true;
					}
				}
				// There was no exact, case-sensitive match among the known languages, so the first
				// known one is used.
				if (!supporLang)
				{
					selectLanguage = langKnown[0];
				}
			}

			// Save player preference.
	        PlayerPrefs.SetString(PLAYER_PREF_LANGUAGE, selectLanguage);
			
			// Set the game language.
			if (Localization.language != selectLanguage)
			{
				Localization.language = selectLanguage;
			}
		}
	}
}
