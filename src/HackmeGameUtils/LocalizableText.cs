using Common.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace HackmeGameUtils {
	/// <summary>
	/// Shows the localized text of its key, after its prefix, in the Text on its object, and shows
	/// it again on a change of language while the object is active.
	/// </summary>
	public class LocalizableText : MonoBehaviour {
		public string key;
		/// <summary>
		/// Put before the localized text as it is, e.g. a level's number "3. ".
		/// </summary>
		public string prefix;

		void OnEnable () {
			LocalizationManager.SharedManager.changeLanguage += updateText;
			updateText ();
		}

		void OnDisable () {
			LocalizationManager.SharedManager.changeLanguage -= updateText;
		}

		/// <summary>
		/// Shows the text for the current key and prefix; without a key the Text is left as it is,
		/// for a key that code sets later.
		/// </summary>
		public void updateText () {
			if (string.IsNullOrEmpty (key)) {
				return;
			}
			GetComponent<Text> ().text = prefix + LocalizationManager.SharedManager.getLocalizeStringByKey (key);
		}
	}
}
