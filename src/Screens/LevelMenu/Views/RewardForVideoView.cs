/*
 * Offer panel that shows an ad and grants a reward if the ad was watched to the end. The reward is
 * either 500 money added to the current level and saved locally, or 5 of the coin currency sent
 * through the network user manager. Sound is muted for the ad and restored in the callback. The
 * panel closes as soon as the ad is requested, so the reward and the optional action run later,
 * from the ad callback.
 */
using System;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using Screens.Shop.Managers;
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.LevelMenu.Views
{
    public class RewardForVideoView : MonoBehaviour
    {
        public Action action;

        public bool isMoneyReward = false;
        public Image coin;
        public Text price;

        void Start()
        {
            // The coin icon appears only for the non-money reward, and the label reads "500$" or
            // "5".
            coin.gameObject.SetActive(!isMoneyReward);

            if (isMoneyReward)
            {
                price.text = 500.ToString("N0") + "$";
            }
            else
            {
                price.text = 5.ToString("N0");
            }
        }

        public void clickVideoReward()
        {
            // Saves the current mute setting so the callback restores the player's choice instead
            // of forcing sound back on.
            bool lastMuted = SoundManager.SharedManager.Muted;
            SoundManager.SharedManager.Muted = true;

            AdManager.SharedManager.showAdForPurchase((bool finished) =>
            {
                // Restored whether or not the ad finished.
                SoundManager.SharedManager.Muted = lastMuted;

                if (finished)
                {
                    if (isMoneyReward)
                    {
                        // The money is added to the level model and persisted at once.
                        Level.CurrentLevel.countMoney += 500;
                        UserManager.SharedManager.saveCurrentUser();

                        // Stores a time ten minutes after now.
                        ShopUIManager.lastDateVideoMoney = DateTime.Now.AddMinutes(10);
                    }
                    else
                    {
                        // The spinner is hidden in both the success and the failure callback of
                        // the server update.
                        ProgressIndicatorManager.SharedManager.showLoadingIndicator(null);

                        NetUserManager.SharedManager.updateUserMoney(5, () =>
                        {
                            ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                        }, () =>
                        {
                            ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                        });
                        // This timestamp is set right away, without waiting for the server result.
                        ShopUIManager.lastDateVideoBitcoin = DateTime.Now.AddMinutes(10);
                    }

                    // Runs only for finished ads; for the coin reward the server request may still
                    // be pending at this point.
                    if (action != null)
                    {
                        action();
                    }
                }
            });

            // The panel closes immediately, before the ad result arrives.
            gameObject.SetActive(false);
        }

        public void clickHideRewardView()
        {
            gameObject.SetActive(false);
        }
    }
}
