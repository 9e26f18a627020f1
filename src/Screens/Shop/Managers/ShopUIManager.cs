/*
 * Runs the shop screen, where players buy bitcoin packs and ad removal, watch ads for bitcoin or
 * money, and trade bitcoins for money. Start subscribes to the shop manager's purchase callback
 * and shows a loading indicator. Update waits until the manager reports it is set up, then fills
 * in store prices once and hides the indicator. Every click handler and purchase callback ends in
 * updateUI, which redraws balances, the no-ads state and the video-reward cooldowns from the user
 * and the current level.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using HackmeGameUtils;

using System;
using System.Runtime.CompilerServices;
using UnityEngine.Purchasing;

using Screens.MainMenu.Managers;
using Screens.Shop.Managers;

using Common.Managers;
using Common.Models;

namespace Screens.Shop.Managers
{
	/// <summary>
	/// Shop user inteface manager.
	/// </summary>
	public class ShopUIManager : MonoBehaviour
	{
		/// <summary>
		/// The previous name of the scene.
		/// </summary>
		public static string prevSceneName;
        /// <summary>
        /// These are static, so a cooldown set here carries over when the screen is left and
        /// entered again within the same run. The starting value is the load time, so both video
        /// rewards are available at first.
        /// </summary>
        public static DateTime lastDateVideoBitcoin = DateTime.Now;
        public static DateTime lastDateVideoMoney = DateTime.Now;
        public GameObject restoreButton;
		/// <summary>
		/// The shop manager game object.
		/// </summary>
		public GameObject shopManagerObject;

		/// <summary>
		/// The bitcoin price labels.
		/// </summary>
		public List<GameObject> bitcoinPriceLabels = new List<GameObject>();
		/// <summary>
		/// The bitcoin buttons.
		/// </summary>
		public List<GameObject> bitcoinButtons = new List<GameObject>();
		/// <summary>
		/// The bitcoins label.
		/// </summary>
		public GameObject bitcoinsLabel;
		/// <summary>
		/// The bitcoin to money objects.
		/// </summary>
		public List<GameObject> bitcoinToMoneyObjects = new List<GameObject>();
		public Text priceBitcoinToMoneyLabel;
		public Text countMoneyAfterTransferLabel;
		public Text countBitcoinsVideoReward;
		public Text countMoneyVideoReward;

		/// <summary>
		/// The money label.
		/// </summary>
		public Text moneyLabel;//money
		public Button noAdsButton;
		public GameObject noAdsMasking;

		public Button bitcoinVideoReward;
		public Button moneyVideoReward;
		public Image moneyVideoRewardCam;
		public Image bitcoinVideoRewardCam;
		public Text bitcoinVideoRewardLastTime;
		public Text moneyVideoRewardLastTime;

		/// <summary>
		/// The exchange rate for clickBitcoinToMoneyButton: 10 bitcoins buy 500 money.
		/// </summary>
		private double priceBitcoinTransfer = 10;
		private double countMoneyTransfer = 500f;

		private ShopManager shopManager;
		public GameObject rootWindow;
		/// <summary>
		/// This guard makes setupUI run only once, even though Update checks the manager's flag
		/// every frame.
		/// </summary>
		private bool isSetuped = false;
        #region Unity lifecycle

        private void Start()
		{
			shopManager = shopManagerObject.GetComponent<ShopManager>();
			// didPurchase redraws the screen after the shop manager reports a purchase.
			shopManager.purchaseDelegate += didPurchase;

			updateUI();

			// Update hides this indicator once the shop manager is set up.
			ProgressIndicatorManager.SharedManager.showLoadingIndicator();

			// With N0, 10 shows as "10" and 500 as "500$". Larger values get the culture's group
			// separators.
			priceBitcoinToMoneyLabel.text = priceBitcoinTransfer.ToString("N0");
			countMoneyAfterTransferLabel.text = countMoneyTransfer.ToString("N0") + "$";


			// These labels show fixed amounts, 5 bitcoins and 500 money, which must match the
			// amounts added in the video reward handlers.
			countBitcoinsVideoReward.text ="+" + 5.0.ToString ("N0");
			countMoneyVideoReward.text ="+" +  (500.0).ToString ("N0") + "$";
		}
		private void OnEnable(){
			updateUI ();
		}

		private void Update()
		{
			if ((shopManager.isSetuped) && !isSetuped)
			{
				setupUI();
				isSetuped = true;
				ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
			}
			// While a video reward waits out its time, its minutes count down and its button comes
			// back when the time is over.
			if (!bitcoinVideoReward.interactable || !moneyVideoReward.interactable)
				updateUI();
		}
		#endregion

		/// <summary>
		/// Restores the purchases.
		/// </summary>
		public void restorePurchases(){
			// This reads ad-free status from the store's no-ads product: having a transaction ID
			// counts as owned. The store's restore call runs after that.
			Product product = ShopManager.m_StoreController.products.WithID(ShopManager.nonConsumableIds[NonConsumablePurchase.noAds]);
				UserManager.SharedManager.currentUser.disableAds = (product.transactionID != null);
			shopManager.RestorePurchases ();
		}

		#region UI Button Click Events
		/// <summary>
		/// Clicks the bitcoin button.
		/// </summary>
		public void clickBitcoinButton()
		{
			// On a device flagged as rooted, purchases are refused. The warning window is shown
			// and then hidden again after the delay of 3 passed to Utils.asyncActionWithDelay.
			if (AnalyticsManager.SharedManager.isRoot)
			{
				rootWindow.SetActive(true);
		StartCoroutine(Utils.asyncActionWithDelay(3, delegate
					{
						rootWindow.SetActive(false);
		}));
				return;
			}
		// The clicked button's position in bitcoinButtons becomes the ConsumablePurchase value.
		// The list order must therefore match the enum order.
		var currentPurchase = (ConsumablePurchase)bitcoinButtons.IndexOf(EventSystem.current.currentSelectedGameObject);
			ProgressIndicatorManager.SharedManager.showLoadingIndicator();
			shopManager.BuyConsumable(currentPurchase, delegate(bool completeError, bool serverError)
				{
					ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
					// Either failure flag shows the same localized error.
					if (serverError || completeError)
					{
						ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("shopscreen.error.fail"));

					}
				});
			SoundManager.SharedManager.playClick();
		}

		public void clickBitcoinVideoReward(){
			// Sound is muted while the ad plays. The earlier mute state comes back in the callback
			// whether or not the ad was finished.
			var lastMuted = SoundManager.SharedManager.Muted;
			SoundManager.SharedManager.Muted = true;

			AdManager.SharedManager.showAdForPurchase(delegate(bool finished) {
				SoundManager.SharedManager.Muted = lastMuted;
				if (finished){
					// Only a finished ad pays out. It then starts a 10-minute cooldown, and
					// updateUI shows that cooldown by disabling the button.
					UserManager.SharedManager.currentUser.countBitcoins += 5;
					UserManager.SharedManager.saveCurrentUser();
					lastDateVideoBitcoin	 =	DateTime.Now.AddMinutes(10);
					updateUI();
				}
			});
		}

		public void clickMoneyVideoReward(){
			var lastMuted = SoundManager.SharedManager.Muted;
			SoundManager.SharedManager.Muted = true;
			AdManager.SharedManager.showAdForPurchase(delegate(bool finished) {
				SoundManager.SharedManager.Muted = lastMuted;
				if (finished){
					// Money belongs to the current level, so this handler expects
					// Level.CurrentLevel to exist. The save still goes through the current user.
					Level.CurrentLevel.countMoney += 500;
					UserManager.SharedManager.saveCurrentUser();
					lastDateVideoMoney	=	DateTime.Now.AddMinutes(10);
					updateUI();
				}
			});
		}

		/// <summary>
		/// Clicks the no ads button.
		/// </summary>
		public void clickNoAdsButton()
		{
			if (AnalyticsManager.SharedManager.isRoot)
			{
				rootWindow.SetActive(true);
				StartCoroutine(Utils.asyncActionWithDelay(3, delegate
					{
						rootWindow.SetActive(false);
					}));
				return;
			}
			ProgressIndicatorManager.SharedManager.showLoadingIndicator();
			shopManager.BuyNonConsumable(NonConsumablePurchase.noAds, delegate(bool completeError, bool serverError)
				{
					ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
					if (serverError || completeError)
					{
						ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("shopscreen.error.fail"));

					}
				});
		}

		/// <summary>
		/// Clicks the bitcoin to money button.
		/// </summary>
		public void clickBitcoinToMoneyButton()
		{
			// For example, with 25 bitcoins the user keeps 15 and the level gains 500 money. With
			// 7 bitcoins nothing changes and the bitcoin label plays its animation instead.
			if (UserManager.SharedManager.currentUser.countBitcoins >= priceBitcoinTransfer)
			{
				UserManager.SharedManager.currentUser.countBitcoins -= priceBitcoinTransfer;
				Level.CurrentLevel.countMoney += countMoneyTransfer;

				UserManager.SharedManager.saveCurrentUser();
				updateUI();

			} else
			{
				bitcoinsLabel.GetComponent<Animation>().Play();
			}
		}

		/// <summary>
		/// Click the back button.
		/// </summary>
		public void clickBackButton()
		{
			Utils.changeActiveSceneToSceneWithName (prevSceneName);
			SoundManager.SharedManager.playClick();
		}
		#endregion

		#region Events
		private void didPurchase ()
		{
			updateUI ();
		}
		#endregion

		#region UI
		private void setupUI()
		{
			updateBitcoinButtonPrices();
			updateUI();

			// The exchange controls appear only when there is a current level to hold the money.
			foreach (GameObject obj in bitcoinToMoneyObjects){
				obj.SetActive ((Level.CurrentLevel != null));
			}
		}

		private void updateUI()
		{
			// The restore button is hidden on every redraw.
			restoreButton.SetActive (false);
			// Once ads are disabled, the no-ads button is greyed out and covered by its mask.
			noAdsButton.interactable = (!UserManager.SharedManager.currentUser.disableAds);

			noAdsMasking.SetActive (!noAdsButton.interactable);
			if (Level.CurrentLevel != null)
				moneyLabel.text = Level.CurrentLevel.countMoney.ToString("N0") + "$";
			else
				moneyLabel.text = string.Empty;

			// Bitcoins are shown truncated, not rounded: 12.7 shows as "12".
			bitcoinsLabel.GetComponent<Text>().text = System.Math.Truncate(UserManager.SharedManager.currentUser.countBitcoins).ToString("N0");

			if (DateTime.Now < lastDateVideoBitcoin){
				bitcoinVideoReward.interactable = false;
				bitcoinVideoRewardCam.enabled = false;
				// Minutes comes from the minutes part of the remaining span. For example, 9
				// minutes 40 seconds left shows "9 min.", and the last minute shows "0 min.".
				bitcoinVideoRewardLastTime.text	=	string.Format("{0} min.",lastDateVideoBitcoin.Subtract(DateTime.Now).Minutes);
			}
			else
			{
				bitcoinVideoRewardCam.enabled = true;
				bitcoinVideoRewardLastTime.text = string.Empty;
				bitcoinVideoReward.interactable = true;
			}
			if (DateTime.Now < lastDateVideoMoney){
				moneyVideoReward.interactable= false;
				moneyVideoRewardCam.enabled = false;
				moneyVideoRewardLastTime.text	=	string.Format("{0} min.",lastDateVideoMoney.Subtract(DateTime.Now).Minutes);
			}else{
				moneyVideoRewardLastTime.text	=	string.Empty;
				moneyVideoReward.interactable= true;
				moneyVideoRewardCam.enabled = true;
			}
			}

			private void updateBitcoinButtonPrices()
		{
			// The loop fills exactly 7 labels from ConsumablePurchase values 0 to 6.
			// bitcoinPriceLabels needs at least 7 entries in enum order, and the store controller
			// must already hold those products, which setupUI ensures by waiting for the manager.
			for (int i = 0, l = 7; i < l; i++)
			{
				var purchase = (ConsumablePurchase)i;
				string productId = ShopManager.consumableIds[purchase];
				Product product = ShopManager.m_StoreController.products.WithID(productId);
				// The localized price string is the store's own formatted price for the device's
				// region.
				bitcoinPriceLabels[i].GetComponent<Text>().text = product.metadata.localizedPriceString;
			}
		}


        #endregion
    }
}
