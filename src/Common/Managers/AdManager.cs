/*
 * Wraps the Appodeal SDK in a singleton that is created on first use and shows interstitial,
 * banner and rewarded video ads, and it also receives the SDK's ad callbacks. Interstitials and
 * banners are skipped when the current user has ads disabled. Banners are also skipped in certain
 * scenes and while showTutorialBottom is set. A rewarded video carries a one-shot completion
 * callback, which the rewarded close or load-failure callback invokes and then clears.
 * Interstitial callbacks mute sound while the ad is on screen and afterwards restore the previous
 * mute state.
 */
using System;
using UnityEngine;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine.SceneManagement;

namespace Common.Managers
{
    public class AdManager : IBannerAdListener, IInterstitialAdListener, IRewardedVideoAdListener
    {
        /// <summary>
        /// Created on the first read of SharedManager, and the constructor initializes the SDK, so
        /// that first read is what starts the ad system.
        /// </summary>
        private static AdManager sharedManager;

        /// <summary>
        /// Level scenes where showBanner returns without showing anything, checked together with
        /// the fixed scene names inside showBanner.
        /// </summary>
        private string[] levelScenesWithoutBanners = new string[] { "Level_1", "Promo_1", "Promo_2" };

        /// <summary>
        /// Callback for the rewarded video in progress, held until the video closes or fails to
        /// load and then cleared, so it runs at most once per show. A second showAdForPurchase
        /// before that replaces it, and the earlier callback is never invoked.
        /// </summary>
        private Action<bool> lastCompleteAction;

        /// <summary>
        /// While true, showBanner shows nothing even for users with ads enabled. It is public so
        /// other code can switch it.
        /// </summary>
        public bool showTutorialBottom = false;

        /// <summary>
        /// Mute state saved when an interstitial appears, so closing the ad restores the player's
        /// own setting rather than forcing sound on.
        /// </summary>
        private bool lastMuted;

        public AdManager()
        {
            string appKey = string.Empty;
            appKey ="YOUR_APPODEAL_APP_KEY";

            Appodeal.disableWriteExternalStoragePermissionCheck();
            Appodeal.disableLocationPermissionCheck();
            Appodeal.setTabletBanners(false);
            Appodeal.setSmartBanners(false);

            // Initializes all three ad types in one call, combined as flags. Only the rewarded
            // video and interstitial listeners are registered in this constructor.
            Appodeal.initialize(appKey, Appodeal.BANNER_VIEW | Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO);
            Appodeal.setRewardedVideoCallbacks(this);
            Appodeal.setInterstitialCallbacks(this);
        }

        public static AdManager SharedManager
        {
            get
            {
                // Lazy creation on first access, so the SDK setup in the constructor runs only
                // once per process.
                if (sharedManager == null)
                {
                    sharedManager = new AdManager();
                }

                return sharedManager;
            }
        }

        public void setup()
        {

        }

        public void showInterstitial()
        {
            if(!UserManager.SharedManager.currentUser.disableAds)
            {
                Appodeal.show(Appodeal.INTERSTITIAL);
            }
                
        }

        public void showBanner()
        {
            string currentScene = SceneManager.GetActiveScene().name;
            // Any of these fixed scenes, or any scene in levelScenesWithoutBanners, returns before
            // the user check. For example, "Market" or "Promo_1" never gets a banner.
            if (currentScene == "Help" || currentScene == "PauseMenu" || currentScene == "Modification" || currentScene == "Market" || Array.IndexOf(levelScenesWithoutBanners, currentScene) >= 0)
            {
                return;
            }

            int yAxis = -2;
            if (!UserManager.SharedManager.currentUser.disableAds && !showTutorialBottom)
            {
                // The first argument is the current resolution height minus 50, so a height of
                // 1920 gives 1870. The second argument is yAxis (-2), and the placement name is
                // "default".
                Appodeal.showBannerView(Screen.currentResolution.height - (int)(1f * 50), yAxis, "default");
            }
        }

        public void hideBanner()
        {
            Appodeal.hideBannerView();
        }

        public void showAdForPurchase(Action<bool> completeAction)
        {
            lastCompleteAction = completeAction;
            Appodeal.show(Appodeal.REWARDED_VIDEO);
        }

        #region Interface:IRewardedVideoAdListener
        public void onRewardedVideoLoaded()
        {

        }

        public void onRewardedVideoFailedToLoad()
        {
            // A failed load reports false, so the caller learns there was no reward instead of
            // waiting for a close event.
            if (lastCompleteAction != null) lastCompleteAction(false);

            // Cleared so a later close event does not call it a second time.
            lastCompleteAction = null;
        }

        public void onRewardedVideoShown()
        {

        }

        public void onRewardedVideoClosed(bool finished)
        {
            // Passes the SDK's finished flag through unchanged, so the caller decides whether to
            // grant the reward.
            if (lastCompleteAction != null)
                lastCompleteAction(finished);

            lastCompleteAction = null;
        }

        public void onRewardedVideoFinished(int amount, string name)
        {

        }
        #endregion

        #region Interface:IBannerAdListener
        public void onBannerLoaded(bool isPrecache)
        {

        }

        public void onBannerFailedToLoad()
        {

        }

        public void onBannerShown()
        {

        }

        public void onBannerClicked()
        {

        }
        #endregion

        #region Interface:IInterstitialAdListener
        public void onInterstitialLoaded(bool isPrecache)
        {

        }

        public void onInterstitialFailedToLoad()
        {

        }

        public void onInterstitialShown()
        {
            // Saves the current state before forcing mute. onInterstitialClosed writes it back, so
            // a shown/closed pair leaves sound as it was.
            lastMuted = SoundManager.SharedManager.Muted;
            SoundManager.SharedManager.Muted = true;
        }

        public void onInterstitialClosed()
        {
            SoundManager.SharedManager.Muted = lastMuted;
        }

        public void onInterstitialClicked()
        {

        }
        #endregion
    }
}
