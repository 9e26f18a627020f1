/*
 * Runs the user modification scene: ability upgrades come from ModificationManager, and skins for
 * the third minigame are bought and equipped here. Show records the previous scene for the back
 * button, then activates or additively loads this scene. Start binds the current user's
 * modification and money and subscribes to scene changes. buyClick handles skins itself and hands
 * other abilities to the base class, afterwards setting a level-based skip price on any newly
 * started upgrade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Modification.Managers;
using Screens.Shop.Managers;
using System;
using UnityEngine.EventSystems;
using Config;

namespace Screens.UserModification.Managers {
	public class UserModificationManager : ModificationManager {

		#region Init
		/// <summary>
		/// Indexed by the ability's currentLevel in buyClick, so levels 0 to 3 map to 7, 15, 19 and
		/// 29.
		/// </summary>
		private double [] skipPrices = {7, 15, 19, 29};
		public static string prevSceneName;
		public static void Show (MonoBehaviour creator, bool disactiveCurrentScene = true) {
			Scene thisScene = SceneManager.GetSceneByName("UserModification");
			prevSceneName = SceneManager.GetActiveScene ().name;
			// A buildIndex of -1 means the scene is not loaded, so it is loaded additively and
			// then made active.
			if  (thisScene.buildIndex != -1) {
				HackmeGameUtils.Utils.changeActiveSceneToSceneWithName ("UserModification", disactiveCurrentScene);
			}
			else {
				creator.StartCoroutine (Utils.loadScene ("UserModification", additively: true, callback: () => {
					HackmeGameUtils.Utils.changeActiveSceneToSceneWithName ("UserModification", disactiveCurrentScene);
				}));
			}
		}
			
		void Start () {
			useDollarSuffix = false;
			config = Config.UserModification.SharedConfig;

			// The default skip price, shown when the running upgrade has no positive priceSkip of
			// its own.
			boostDevPrice = 30;
			priceSkipDevLabel.GetComponent<Text> ().text = boostDevPrice.ToString ("N0");

			currentModificationObject = UserManager.SharedManager.currentUser.modification;
			objectWithMoney = UserManager.SharedManager.currentUser as ObjectWithMoneyInterface;

			initValuesFromConfig ();
			updateMainInfo();
			cardPanel.SetActive (false);
			selectTab (tabButtons [0]);
			updateCurrentExample ();
			SceneManager.activeSceneChanged += activeSceneChanged;
			updateSkinViews ();
			UserManager.SharedManager.currentUser.modification.makeProgressingAbility(false);
		}
		void OnEnable () {
			hideShopAlert();
		}
		#endregion
		#region Destroy
		void OnDestroy () {
			SceneManager.activeSceneChanged -= activeSceneChanged;
		}
		#endregion

		#region Scene Manager
		void activeSceneChanged (Scene from, Scene to) {
			// Leaving this scene stops the one-second timer, and it restarts through
			// updateMainInfo when the scene is active again.
			if (gameObject.scene == to) {
				updateMainInfo ();
				updateCurrentPanelAbilities ();
				if (selectedNameAbility != null) {
					updateCardInfo (selectedNameAbility);
				}
			}
			else {
				if (timerActive) {
					timerActive = false;
					CancelInvoke ("updateTimerInfo");
				}
			}
		}
		#endregion

		#region skins
		public List<GameObject> skinButtons;
		public List<GameObject> skinExamples;
		/// <summary>
		/// Resets every skin button to its first price with the select mark hidden, then marks
		/// owned skins. skinButtons needs at least as many entries as the config has skins.
		/// </summary>
		void updateSkinViews(){
			List<SkinAbility> skins = Config.UserModification.SharedConfig.thirdMinigame.skins;
			for (int i = 0; i < skins.Count; i++) {
				GameObject obj = skinButtons [i];
				List<GameObject> objChildrens = Utils.childrenGameObjects (obj);
				objChildrens.Find (child=>child.name == "Price").GetComponent<Text> ().text = skins [i].prices[0].ToString("N0");
				objChildrens.Find (child=>child.name == "Select").SetActive (false);
			}
			foreach (int idSkin in UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.availableIdSkins) {
				updateSkivView (idSkin);
			}
		}

		/// <summary>
		/// The skin id indexes skinButtons directly. The select mark shows only on the equipped
		/// skin, and owned skins show "Sold" in place of the price.
		/// </summary>
		void updateSkivView(int id) {
			GameObject obj = skinButtons [id];
			List<GameObject> objChildrens = Utils.childrenGameObjects (obj);
			objChildrens.Find (child=>child.name == "Select").SetActive (UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.selectedIdSkin == id);
			GameObject price = objChildrens.Find (child=>child.name == "Price");
			GameObject sold = objChildrens.Find (child=>child.name == "Sold");
			bool isSold = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.availableIdSkins.Contains(id);
			price.SetActive (!isSold);
			sold.SetActive (isSold);
		}
		#endregion

		#region Configure Behaviour
		protected override void selectFirstAvailableAbility () {
			selectAbility (buttonAbilities [selectedNameTab] [0].name);
		}

		protected override void updateMainInfo () {
			timerPanel.SetActive (currentModificationObject.ProgressingAbility != null);
			if (currentModificationObject.ProgressingAbility != null) {
				if (currentModificationObject.ProgressingAbility.priceSkip > 0) {
					priceSkipDevLabel.GetComponent<Text> ().text = currentModificationObject.ProgressingAbility.priceSkip.ToString ("N0");
				}
				else {
					priceSkipDevLabel.GetComponent<Text> ().text = boostDevPrice.ToString ("N0");
				}
			}
			// Truncation shows whole bitcoins: 12.9 shows 12, where N0 alone would round to 13.
			bitcoinsLabel.GetComponent<Text> ().text = Math.Truncate(UserManager.SharedManager.currentUser.countBitcoins).ToString("N0");
			// timerActive stops a second InvokeRepeating from starting while one is already
			// running.
			if (!timerActive && currentModificationObject.ProgressingAbility != null) {
				timerActive = true;
				InvokeRepeating ("updateTimerInfo", 0, 1f);
			}
		}

		protected override void updateCurrentExample ()
		{
			foreach (Transform item in examplesPanel.transform) {
				// Tab and ability names are matched against child names without regard to case.
				if (item.name.ToLower () == selectedNameTab.ToLower ()) {
					item.gameObject.SetActive (true);
					foreach (Transform example in item) {
						if (selectedNameAbility != null && selectedNameAbility.ToLower () == example.gameObject.name.ToLower ()) {
							example.gameObject.SetActive (true);
						}
						else {
							example.gameObject.SetActive (false);
						}

					}
				}
				else {
					item.gameObject.SetActive (false);
				}
			}
		}

		protected override void sendAnalytics (int price, string nameAbility = null) {
			AnalyticsManager.SharedManager.didBuyUserModificationEvent (selectedNameTab, nameAbility == null ? selectedNameAbility : nameAbility, price);
		}
		#endregion

		#region Update label time
		protected override void updateDuration (int countSeconds) {
			durationAbility.GetComponent<Text> ().text = getTimeStringBySeconds(countSeconds);
		}
		protected override void updateLastTimeLabel ()  {
			durationLabel.GetComponent<Text> ().text = getTimeStringBySeconds((int)(currentModificationObject.ProgressingAbility.dateFinish - DateTime.Now).TotalSeconds);
		}
		private string getTimeStringBySeconds (int countSeconds) {
			// Minutes are rounded up by adding 1: 0 to 59 s show 1 min, and 125 s shows 3 min.
			// Above 60 minutes, whole hours are shown: 3600 s gives 61 min → 1 hour, and 7200 s
			// gives 121 → 2 hours.
			int min = countSeconds / 60 + 1;
			string descriptionTime = min.ToString ("N0") + " " + LocalizationManager.SharedManager.getLocalizeStringByKey ("usermodif.min");
			if (min > 60) {
				descriptionTime = (min / 60).ToString ("N0") + " " + LocalizationManager.SharedManager.getLocalizeStringByKey ("usermodif.hour");
			}
			return descriptionTime;
		}
		#endregion

		#region Button actions
		public void clickBackButton () {
			Utils.changeActiveSceneToSceneWithName (prevSceneName);
			SoundManager.SharedManager.playClick ();
		}
		public void tapSkinButton () {
			// Clearing the ability name hides every ability example while a skin is shown.
			selectedNameAbility = null;
			updateCurrentExample ();
			SoundManager.SharedManager.playClick ();
			// Skin buttons are named with 1-based numbers, so a button named "3" selects skin 2.
			int id = int.Parse (EventSystem.current.currentSelectedGameObject.name) - 1;
			selectSkinWithId (id);
			updateAbilitesSelecting ();
		}
		private void selectSkinWithId (int id) {
			for (int i = 0; i < skinExamples.Count; i++) {
				skinExamples [i].SetActive (id == i);
			}

			skinExamples [0].transform.parent.gameObject.SetActive (true);
			Config.Ability ability = Config.UserModification.SharedConfig.thirdMinigame.skins[id];
			titleAbility.GetComponent<Text> ().text = LocalizationManager.SharedManager.getLocalizeStringByKey (ability.title);
			descriptionAbility.GetComponent<Text> ().text = LocalizationManager.SharedManager.getLocalizeStringByKey (ability.descriptionKey);
			// An owned skin is equipped at once, and the old and new buttons are both refreshed. A
			// skin not yet owned shows its price and becomes selectedAbility for buyClick.
			if (UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.availableIdSkins.Contains (id)) {
				showHideMaximum (true);
				string key = "modifscreen.used";
				maximumView.transform.Find ("Text").gameObject.GetComponent<Text> ().text = LocalizationManager.SharedManager.getLocalizeStringByKey (key).ToUpper ();
				int previdSkin = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.selectedIdSkin;
				UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.selectedIdSkin = id;
				UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.updateSprite ();
				updateSkivView (id);
				updateSkivView (previdSkin);
			}
			else {
				showHideMaximum (false);
				priceAbility.GetComponent<Text> ().text = ability.prices [0].ToString ();
				durationAbility.SetActive (false);
				durationTitleAbility.SetActive (false);
				profitAbility.SetActive (false);
				profitTitleAbility.SetActive (false);
				selectedAbility = ability;
			}
		}

		public override void buyClick () {

			if (selectedAbility == null) {
				return;
			}

			if (selectedAbility is SkinAbility && Config.UserModification.SharedConfig.thirdMinigame.skins.Contains((Config.SkinAbility)selectedAbility)) {
				// Without enough money, the sum label animates and the shop alert shows for 2
				// seconds. The IsInvoking check keeps alerts from stacking, and the video reward
				// offer appears once ShopUIManager.lastDateVideoBitcoin has passed.
				if (objectWithMoney.CountMoney < selectedAbility.prices [0]) {
					sumLabel.GetComponent<Animation> ().Play ();
					if (!IsInvoking ("hideShopAlert")) {
						shopAlertAnimator.SetBool ("showAlert", true);
						Invoke ("hideShopAlert", 2);
					}

					if (DateTime.Now > Screens.Shop.Managers.ShopUIManager.lastDateVideoBitcoin) {
						videoRewardView.gameObject.SetActive (true);
					}
					return;
				}
				int skinId = Config.UserModification.SharedConfig.thirdMinigame.skins.IndexOf((Config.SkinAbility)selectedAbility);
				List<int> availableIdSkins = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.availableIdSkins;
				// An owned skin is not charged again.
				if (availableIdSkins.Contains(skinId)) {
					return;
				}
				sendAnalytics (selectedAbility.prices [0], "skin-" + skinId);
				objectWithMoney.CountMoney -= selectedAbility.prices [0];
				UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.addSkinId (skinId);
				updateMainInfo ();
				selectSkinWithId (skinId);
				UserManager.SharedManager.saveCurrentUser ();
				SoundManager.SharedManager.playBuyModification ();
				return;
			}
			// The running upgrade is captured so that, after base.buyClick, a different non-null
			// ProgressingAbility shows a new upgrade was started. Only that upgrade gets its skip
			// price from skipPrices by level, and the user is then saved.
			ProgressingAbility runningAbility = currentModificationObject.ProgressingAbility;
			base.buyClick ();
			if (currentModificationObject.ProgressingAbility != null && currentModificationObject.ProgressingAbility != runningAbility) {
				Common.Models.Ability ability = currentModificationObject.getAbilityByName (selectedNameTab, selectedNameAbility);
				currentModificationObject.ProgressingAbility.priceSkip = skipPrices [ability.currentLevel];
				updateMainInfo ();
				UserManager.SharedManager.saveCurrentUser ();
			}
		}
		#endregion
	}
}
