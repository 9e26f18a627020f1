/*
 * Win or lose view used while testing or publishing a custom map; publishClick publishes the
 * current archive and shows a success or error panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Common.Managers;
using Screens.Levels.Views.UI;
using Screens.Levels.Models;
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Models;
using Common.Managers.Net;
using HackmeGameUtils;

namespace Screens.DarkNet.CustomMap.Views 
{
	public class TestPublishingWinLoseView : WinLoseView 
	{
		public GameObject successPublishing;
		public GameObject errorPublishing;

		/// <summary>
		/// Left empty, so this view fills in no level details.
		/// </summary>
		protected override void updateLevelInfo() 
		{
		}

		public void publishClick() 
		{
			ArchiveLevel archive = CustomMapSetupManager.currentManager.currentArchive;
            ProgressIndicatorManager.SharedManager.showLoadingIndicator();
            NetLevelManager.SharedManager.publishLevel(archive, (updatedArchive) => 
			{
				// Copying isPublic back onto the shared archive means later wins on it, outside
				// testing and publishing, submit scores in CustomLevelUIManager.
				archive.isPublic = updatedArchive.isPublic;
				ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
				successPublishing.SetActive(true);
			}, (exc) => 
			{
                // On failure the spinner is hidden and the error panel is shown.
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                errorPublishing.SetActive(true);
			});
		}
	}
}
