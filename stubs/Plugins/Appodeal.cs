// Stand-in for the Appodeal ads SDK (AppodealAds.Unity.Api.Appodeal and the listener
// interfaces of AppodealAds.Unity.Common): an ad "plays" at once, and its listener hears that it
// was shown, finished (rewarded video) and closed; banners are only recorded and printed.
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IBannerAdListener
    {
        void onBannerLoaded(bool isPrecache);
        void onBannerFailedToLoad();
        void onBannerShown();
        void onBannerClicked();
    }

    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        // Ad types are flags; a show names the ones it wants.
        public const int INTERSTITIAL = 1;
        public const int BANNER_VIEW = 2;
        public const int REWARDED_VIDEO = 4;

        // There is no ad network here: no reward is set up for a placement, so a finished video
        // reports nothing earned under the placement it played in.
        const string placement = "default";

        static int initializedTypes;
        static IInterstitialAdListener interstitialListener;
        static IRewardedVideoAdListener rewardedVideoListener;
        static bool smartBanners;
        static bool tabletBanners;
        static bool storagePermissionCheck = true;
        static bool locationPermissionCheck = true;

        // Whether a banner is on the screen now.
        static bool bannerShown;

        public static void disableWriteExternalStoragePermissionCheck() { storagePermissionCheck = false; }

        public static void disableLocationPermissionCheck() { locationPermissionCheck = false; }

        public static void setTabletBanners(bool value) { tabletBanners = value; }

        public static void setSmartBanners(bool value) { smartBanners = value; }

        public static void initialize(string appKey, int adTypes)
        {
            initializedTypes |= adTypes;
            Debug.Log("Appodeal: initialize " + appKey + " for " + typeNames(adTypes) + " (smart banners " + smartBanners + ", tablet banners "
                + tabletBanners + ", storage permission check " + storagePermissionCheck + ", location permission check " + locationPermissionCheck + ")");
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) { interstitialListener = listener; }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewardedVideoListener = listener; }

        // Plays the ads of the given types at once; false when none of them was initialized.
        public static bool show(int adTypes)
        {
            int playing = adTypes & initializedTypes;
            Debug.Log("Appodeal: show " + typeNames(adTypes) + (playing == 0 ? " (not initialized)" : ""));
            if ((playing & INTERSTITIAL) != 0 && interstitialListener != null)
            {
                interstitialListener.onInterstitialShown();
                interstitialListener.onInterstitialClosed();
            }
            if ((playing & REWARDED_VIDEO) != 0 && rewardedVideoListener != null)
            {
                rewardedVideoListener.onRewardedVideoShown();
                rewardedVideoListener.onRewardedVideoFinished(0, placement);
                rewardedVideoListener.onRewardedVideoClosed(true);
            }
            if ((playing & BANNER_VIEW) != 0)
                bannerShown = true;
            return playing != 0;
        }

        public static bool showBannerView(int YAxis, int XGravity, string placement)
        {
            bool shown = (initializedTypes & BANNER_VIEW) != 0;
            bannerShown = bannerShown || shown;
            Debug.Log("Appodeal: banner at y " + YAxis + ", gravity " + XGravity + ", placement " + placement + (shown ? " shown" : " not initialized"));
            return shown;
        }

        public static void hideBannerView()
        {
            if (bannerShown)
                Debug.Log("Appodeal: banner hidden");
            bannerShown = false;
        }

        static string typeNames(int adTypes)
        {
            var names = new System.Collections.Generic.List<string>();
            if ((adTypes & INTERSTITIAL) != 0)
                names.Add("interstitial");
            if ((adTypes & BANNER_VIEW) != 0)
                names.Add("banner");
            if ((adTypes & REWARDED_VIDEO) != 0)
                names.Add("rewarded video");
            return names.Count == 0 ? "no ad type" : string.Join(", ", names);
        }
    }
}
