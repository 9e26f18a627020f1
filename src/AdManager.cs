/*
 * Wraps the Appodeal SDK in a singleton that is created on first access. The constructor
 * initialises interstitial, banner and rewarded-video ads and registers the instance for
 * rewarded-video callbacks. Interstitials and banners are skipped when the current user has
 * disableAds set. showAdForPurchase stores a callback, and the rewarded-video close or
 * load-failure event invokes it once with the outcome and then clears it.
 */
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;

public class AdManager : IRewardedVideoAdListener, IBannerAdListener
{
	private static AdManager sharedManager;
	private Action<bool> lastCompleteAction;

	public AdManager()
	{
		string appKey = "YOUR_APPODEAL_APP_KEY";
		Appodeal.disableWriteExternalStoragePermissionCheck();
		Appodeal.disableLocationPermissionCheck();
		Appodeal.setTabletBanners(false);
		Appodeal.setSmartBanners(false);
		Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.BANNER_VIEW | Appodeal.REWARDED_VIDEO);
		Appodeal.setRewardedVideoCallbacks(this);
	}

	public static AdManager SharedManager
	{
		get
		{
			if (sharedManager == null)
			{
				// The first access runs the constructor, which initialises the SDK. Later accesses
				// reuse the same instance.
				sharedManager = new AdManager();
			}
			return sharedManager;
		}
	}

	public void setup()
	{
	}

	/// <summary>
	/// Unlike the rewarded video, this is suppressed for users with disableAds.
	/// </summary>
	public void showInterstitial()
	{
		if (!UserManager.SharedManager.currentUser.disableAds)
		{
			Appodeal.show(Appodeal.INTERSTITIAL);
		}
	}

	public void showBanner()
	{
		int y = -2;
		if (!UserManager.SharedManager.currentUser.disableAds)
		{
			Appodeal.showBannerView(Screen.currentResolution.height - 50, y, "default");
		}
	}

	public void hideBanner()
	{
		Appodeal.hideBannerView();
	}

	public void showAdForPurchase(Action<bool> completeAction)
	{
		// Only one callback is held. A second call before the video closes replaces the first, and
		// the first is then never invoked.
		lastCompleteAction = completeAction;
		Appodeal.show(Appodeal.REWARDED_VIDEO);
	}

	public void onRewardedVideoLoaded()
	{
	}

	public void onRewardedVideoFailedToLoad()
	{
		if (lastCompleteAction != null)
		{
			lastCompleteAction(false);
		}
		// Cleared after the failure so a later close event does not call it a second time.
		lastCompleteAction = null;
	}

	public void onRewardedVideoShown()
	{
	}

	//Called when Rewarded Video was closed.
	//AppodealAds Unity plugin API: onRewardedVideoClosed(bool)
	public void onRewardedVideoClosed(bool finished)
	{
		if (lastCompleteAction != null)
		{
			lastCompleteAction(finished);
		}
		lastCompleteAction = null;
	}

	public void onRewardedVideoFinished(int amount, string name)
	{
	}

	public void onBannerLoaded(bool isPrecache)
	{
	}

	//Called when there is no banner to show.
	//AppodealAds Unity plugin API: onBannerFailedToLoad()
	public void onBannerFailedToLoad()
	{
	}

	public void onBannerShown()
	{
	}

	public void onBannerClicked()
	{
	}
}
