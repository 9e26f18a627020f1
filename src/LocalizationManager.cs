/*
 * Holds localized strings for Russian and English and returns the one for the current language. On
 * first access the shared instance loads both languages from two resource text files each, merged
 * into one key-value table per language. It then picks the saved language, else the device
 * language when supported, else English. Changing language saves the choice and notifies any
 * subscriber of changeLanguage.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public delegate void ChangeLanguageDelegate();
public class LocalizationManager {
	private static LocalizationManager sharedManager;
	private Dictionary<string, Dictionary<string,string>> dictionary = new Dictionary<string, Dictionary<string,string>>();
	public string selectedLanguage = "en";
	public ChangeLanguageDelegate changeLanguage;
	/// <summary>
	/// The two arrays are parallel: a device language at some index in the second picks the code at
	/// the same index in the first, so Russian maps to ru.
	/// </summary>
	string[] availableLanguages = new string[] {"ru","en"};
	SystemLanguage[] availableSystemLanguages = new SystemLanguage[]{SystemLanguage.Russian,SystemLanguage.English};
	public LocalizationManager () {
		foreach (string lang in availableLanguages) {
			loadLanguage (lang);
		}
		if (PlayerPrefs.HasKey ("lang")) {
			selectedLanguage = PlayerPrefs.GetString("lang");
		} else if (availableSystemLanguages.Contains(Application.systemLanguage)) {
			selectedLanguage = availableLanguages [Array.IndexOf(availableSystemLanguages, Application.systemLanguage)];
		} else {
			selectedLanguage = "en";
		}
		// Also stores the chosen language; no listener can be attached during construction, so the
		// delegate is not called here.
		changeLangTo (selectedLanguage);
	}

	public static LocalizationManager SharedManager {
		get { 
			if (sharedManager == null)
				sharedManager = new LocalizationManager ();
			return sharedManager;
		}
	}

	public void changeLangTo(string lang){
		selectedLanguage = lang;
		PlayerPrefs.SetString ("lang", lang);
		PlayerPrefs.Save ();
		if (changeLanguage != null) {
			changeLanguage ();
		}

	}

	public string nextLang() {
		// Cycles through availableLanguages: ru gives en, and en wraps to ru. A code not in the
		// list gives index -1 and so the first entry.
		int langIndex = Array.IndexOf (availableLanguages, selectedLanguage);
		int nextIndex = langIndex + 1;
		if (langIndex == availableLanguages.Length - 1) {
			nextIndex = 0;
		}
		return availableLanguages [nextIndex];
	}

	public string getLocalizeStringByKey(string key){
		// Returns the key itself when no translation exists; selectedLanguage must be a loaded
		// language, as the outer lookup throws KeyNotFoundException otherwise.
		if (dictionary[selectedLanguage].ContainsKey (key))
			return dictionary [selectedLanguage] [key];
		return key;
	}

	private void loadLanguage(string lang){
		if (dictionary.ContainsKey(lang)) {
			dictionary[lang].Clear(); 
		} else {
			dictionary[lang] = new Dictionary<string,string>();
		}	
		// Both files feed the same table, so a key repeated across them throws in
		// parseTextInsideLangDict.
		TextAsset textAsset = Resources.Load<TextAsset>("Localization/strings/" + lang);
		if ((textAsset != null)) {
			parseTextInsideLangDict(textAsset.text, lang);

		} else {
			throw new Exception("Localization file with name " + lang + ".txt not found");
		}	
		textAsset = Resources.Load<TextAsset>("Localization/LevelDescriptions/" + lang);
		if ((textAsset != null)) {
			parseTextInsideLangDict(textAsset.text, lang);

		} else {
			throw new Exception("Level description file with name " + lang + ".txt not found");
		}	
	}

	private void parseTextInsideLangDict(string text, string lang){
		string[] allLines = text.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
		for(int i = 0; i < allLines.Length ; i++) {
			string line = allLines[i]; 
			// Only lines with an equals sign that do not start with // are entries; a line such as
			// "title" = "Hello\nworld"; gives key title and a value with a real line break.
			if (line.IndexOf("=") >= 0 && !line.StartsWith("//")) {
				int indexOfEquals = line.IndexOf("=");
				string key = contentInsideQuotes (line.Substring(0, indexOfEquals));
				// The value is read between the first equals sign and the last semicolon, so each
				// entry line needs a semicolon after its value.
				string value = contentInsideQuotes (line.Substring(indexOfEquals +1, line.LastIndexOf(";") - indexOfEquals - 1));
				if (dictionary[lang].ContainsKey(key)) {
					throw new Exception("Key " + key + " already exist in dictionary");
				}
				dictionary[lang].Add(key, value);
			}
		} 
	}

	private string contentInsideQuotes(string str) {
		// Takes the text between the first and last double quote, so the input needs at least two
		// quotes; each backslash-n pair becomes a newline.
		string content = str.Substring (str.IndexOf("\"")+1, str.LastIndexOf("\"") - (str.IndexOf("\"")+1));
		content = content.Replace ("\\n", "\n");
		return content;
	}

}
