/*
 * Ends a custom map by showing the win or lose view. On a win in normal play of a public map, it
 * submits the day count as a score and credits money. Publishing and testing runs skip the score,
 * the user save and the ad.
 */
using UnityEngine;
using HackmeGameUtils;
using Screens.Levels.Views.UI;
using Screens.Levels.Models;
using UnityEngine.SceneManagement;
using Common.Managers;
using Common.Models;
using Screens.Levels.Managers;
using Common.Managers.Net;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.CustomMap.Views;

namespace Screens.DarkNet.CustomMap.Managers 
{
	public class CustomLevelUIManager : LevelUIManager 
	{
		/// <summary>
		/// Copied in from CustomMapSetupManager.setupArchive; either flag turns off score
		/// submission, saving and ads.
		/// </summary>
		public bool isPublishing = false, isTesting = false;

		public override void showWinOrLose(bool isWin) 
		{
            // Returns if either view is already shown, so repeated calls neither resubmit the
            // score nor add restartLevel to the view's event again.
            if (winView.activeInHierarchy || loseView.activeInHierarchy) 
			{
				return;
			}
			if (isWin) 
			{
                if (!isPublishing && !isTesting && CustomMapSetupManager.currentManager.currentArchive.isPublic) 
				{
                    ProgressIndicatorManager.SharedManager.showLoadingIndicator();
					// Both callbacks reload the score table; only a success passes the place on to
					// updatePlace.
					NetLevelManager.SharedManager.submitScore(CustomMapSetupManager.currentManager.currentArchive, 
					                                          currentLevel.countDays, (score) => 
					{
						ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
						winView.GetComponent<WinLoseView>().updatePlace(score.number);
                        winView.GetComponent<CustomWinLoseView>().updateScores();
					}, (exc) => 
					{
                        ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                        winView.GetComponent<CustomWinLoseView>().updateScores();
					});
					// The 4 matches the reward text that CustomWinLoseView shows.
					NetUserManager.SharedManager.updateUserMoney(4);
				}
				SoundManager.SharedManager.playWinGame();
				winView.SetActive(true);
				winView.GetComponent<WinLoseView>().Level = currentLevel;
				winView.GetComponent<WinLoseView>().restartLevel += CustomMapSetupManager.currentManager.restartLevel;
			}
			else 
			{
				SoundManager.SharedManager.playLoseGame();
				loseView.SetActive(true);
				loseView.GetComponent<WinLoseView>().Level = currentLevel;
				loseView.GetComponent<WinLoseView>().restartLevel += CustomMapSetupManager.currentManager.restartLevel;
			}
			if (!isPublishing && !isTesting) 
			{
				UserManager.SharedManager.saveCurrentUser();
				// Calls showAd by name on this component half a second later.
				Invoke("showAd", 0.5f);
			}
		}

		public void goToMenuClick() 
		{
            // Both are cleared so the next map and a new map in the editor start without this one.
            Level.CurrentLevel = null;
            ArchiveLevel.currentArchive = null;
            StartCoroutine(Utils.loadScene("DarkMenu"));
		}
	}
}
