/*
 * Rating form shown on the custom map win view; it is prefilled from the player's earlier rating
 * and sent on click.
 */
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.CustomMap.Managers;
using Common.Views;
using Screens.LevelMenu.Views;
using UnityEngine;
using UnityEngine.UI;
using HackmeGameUtils;

namespace Screens.DarkNet.CustomMap.Views 
{
    public class RateView : MonoBehaviour	
	{
        public InputField commentTextfield;
        public StarView starView;
        public Button rateButton;

        void Start() 
		{
            // Stays disabled until the star view reports a change through changeStars.
            rateButton.interactable = false;
            starView.starViewDelegate = changeStars;
        }

        void changeStars(float value) 
		{
            rateButton.interactable = true;
        }

        public void showRate(Rate rate) 
		{
            commentTextfield.text = rate.comment;
            starView.Stars = rate.stars;
        }

        public void rateClick() 
		{
            Rate rate = new Rate();
            rate.comment = commentTextfield.text;
            // The cast to int drops any fraction of the star value.
            rate.stars = (int)starView.Stars;
            // Sent with no callbacks, and the form hides at once, so a failed request is not
            // reported here.
            Common.Managers.Net.NetLevelManager.SharedManager.rate(CustomMapSetupManager.currentManager.currentArchive, rate, null, null);
            gameObject.SetActive(false);
        }
	}
}
