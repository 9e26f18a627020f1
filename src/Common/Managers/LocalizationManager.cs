/*
 * Holds translated strings for "ru" and "en" and answers lookups in the selected language. At
 * construction, the lazily created shared instance loads each language from two text resources
 * into one dictionary. It then picks the saved "lang" preference, else the matching system
 * language, else English. changeLangTo stores the choice and fires changeLanguage so listeners can
 * refresh, and a lookup with no translation returns the key itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Linq;
using Proyecto26;
namespace Common.Managers
{
	public class LocalizationManager
	{
		private static LocalizationManager sharedManager;

		private Dictionary<string, Dictionary<string, string>> dictionary = new Dictionary<string, Dictionary<string, string>> ();

		public string selectedLanguage = "en";
		public ChangeLanguageDelegate changeLanguage;

		/// <summary>
		/// Parallel to availableSystemLanguages: the same index gives the code for a system
		/// language, so Russian maps to "ru".
		/// </summary>
		private string[] availableLanguages = new string[] {"ru", "en"};

		SystemLanguage[] availableSystemLanguages = new SystemLanguage[] {SystemLanguage.Russian, SystemLanguage.English};

		public LocalizationManager ()
		{
			foreach (var lang in availableLanguages) {
				loadLanguage (lang);
			}

			if (PlayerPrefs.HasKey ("lang")) {
				selectedLanguage = PlayerPrefs.GetString ("lang");
			} else if (availableSystemLanguages.Contains (Application.systemLanguage)) {
				selectedLanguage = availableLanguages [Array.IndexOf (availableSystemLanguages, Application.systemLanguage)];
			} else {
				selectedLanguage = "en";
			}
			// Persists the choice; changeLanguage is still null here, so no listener is told.
			changeLangTo (selectedLanguage);
		}

		public static LocalizationManager SharedManager {
			get {
				if (sharedManager == null) {
					sharedManager = new LocalizationManager ();
				}

				return sharedManager;
			}
		}

		/// <summary>
		/// lang is not checked against the loaded languages; a code with no dictionary makes
		/// getLocalizeStringByKey throw on lookup.
		/// </summary>
		public void changeLangTo (string lang)
		{
			selectedLanguage = lang;
			PlayerPrefs.SetString ("lang", lang);
			PlayerPrefs.Save ();

			if (changeLanguage != null) {
				changeLanguage ();
			}
		}

		public string nextLang ()
		{
			// Cycles through availableLanguages: "ru" gives "en", and "en", the last, wraps to
			// "ru"; an unknown code gives index -1 + 1 = 0.
			int currentLang = Array.IndexOf (availableLanguages, selectedLanguage);
			int nextLang = currentLang + 1;
			if (currentLang == availableLanguages.Length - 1) {
				nextLang = 0;
			}
			return availableLanguages [nextLang];
		}

		public string getLocalizeStringByKey (string key)
		{
			if (dictionary [selectedLanguage].ContainsKey (key)) {
				return dictionary [selectedLanguage] [key];
			}
			return key;
		}

		private void loadLanguage (string lang)
		{
			if (dictionary.ContainsKey (lang)) {
				dictionary [lang].Clear ();
			} else {
				dictionary.Add (lang, new Dictionary<string, string> ());
			}
			TextAsset txtAsset = Resources.Load<TextAsset> ("Localization/strings/" + lang);
			if (txtAsset == null) {
				throw new Exception ("Localization file with name " + lang + ".txt not found");
			}
			var text = txtAsset.text;

			parseTextInsideLangDict (text, lang);

			txtAsset = Resources.Load<TextAsset> ("Localization/LevelDescriptions/" + lang);
			if (txtAsset == null) {
				throw new Exception ("Level description file with name " + lang + ".txt not found");
			}
			text = txtAsset.text;
			parseTextInsideLangDict (text, lang);
		}

		/// <summary>
		/// An entry line looks like "key" = "text"; the value runs from after the first '=' to the
		/// last ';'. Lines starting with // or lacking '=' are skipped, and a key repeated in
		/// either file of the same language throws.
		/// </summary>
		private void parseTextInsideLangDict (string text, string lang)
		{
			string[] lines = text.Split (new string[] {"\r\n", "\n"}, StringSplitOptions.None);
			foreach (var line in lines) {
				if (line.IndexOf ("=") >= 0 && !line.StartsWith ("//")) {
					var index = line.IndexOf ("=");

					var key = contentInsideQuotes (line.Substring (0, index));
					var content = contentInsideQuotes (line.Substring (index + 1, line.LastIndexOf (";") - index - 1));

					if (dictionary [lang].ContainsKey (key)) {
						throw new Exception ("Key " + key + " already exist in dictionary");
					}

					dictionary [lang].Add (key, content);
				}
			}
		}

		private string contentInsideQuotes (string str)
		{
			// Takes the text between the first and last double quote, so quotes inside a value
			// survive, and turns the two characters backslash-n into a newline.
			var content = str.Substring (str.IndexOf ("\"") + 1, str.LastIndexOf ("\"") - (str.IndexOf ("\"") + 1));

			content = content.Replace ("\\n", "\n");

			return content;
		}
	}
}
