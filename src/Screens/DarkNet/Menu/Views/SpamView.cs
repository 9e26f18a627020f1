/*
 * Panel for reporting spam. The owner sets currentArchive and field before activating it. Each
 * activation clears the reason and disables sending, and updateText enables sending once a reason
 * is typed. sendClick posts the claim and closes the panel whether the request succeeds or fails.
 */
using Screens.DarkNet.Menu.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.DarkNet.Menu.Views {
	public class SpamView : MonoBehaviour {
		public InputField reasonSpamText;
		public Screens.DarkNet.MapCreator.Models.ArchiveLevel currentArchive;
		public string field;
		public Button sendButton;

		void OnEnable(){
			this.reasonSpamText.text = string.Empty;
			this.sendButton.interactable = false;
		}

		public void bgClick(){
			this.gameObject.SetActive(false);
		}

		public void updateText(){
			// Both a null and an empty reason keep sending disabled.
			this.sendButton.interactable = (this.reasonSpamText.text != null && this.reasonSpamText.text != string.Empty);
		}

		public void sendClick(){
			// The indicator opened here is hidden in both callbacks before the panel closes.
			HackmeGameUtils.ProgressIndicatorManager.SharedManager.showLoadingIndicator(null);

			Common.Managers.Net.NetLevelManager.SharedManager.sendClaim(this.currentArchive, this.field, this.reasonSpamText.text,
				() => {
	                HackmeGameUtils.ProgressIndicatorManager.SharedManager.hideLoadingIndicator(null);
					this.gameObject.SetActive(false);
				},
				(exc) => {
					HackmeGameUtils.ProgressIndicatorManager.SharedManager.hideLoadingIndicator(null);
					this.gameObject.SetActive(false);
				}
			);
		}
	}
}
