/*
 * Wraps the platform social API for sign-in, leaderboard display and score reporting behind a
 * lazily created shared instance. Leaderboard display first authenticates when needed and opens
 * the UI only if sign-in succeeds.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using UnityEngine.SocialPlatforms;


namespace Common.Managers
{
	public class SocialStatisticManager
	{
		private static SocialStatisticManager sharedManager;

		public void auth (Action<bool> callback = null)
		{
			Social.localUser.Authenticate (success => {
				if (callback != null) {
					callback (success);
				}
			});
		}

		public static SocialStatisticManager SharedManager {
			get {
				if (sharedManager == null)
					sharedManager = new SocialStatisticManager ();
				
				return sharedManager;
			}
		}

		public void showLeaderboards ()
		{
			if (!Social.localUser.authenticated) {
				auth (success => {
					if (success) {
						Social.ShowLeaderboardUI ();
					}
				});
			} else {
				Social.ShowLeaderboardUI ();
			}
		}

		public void showLeaderboard (string tableId)
		{
			Action callback = () => {
				// Opens one board by id through the Google Play Games platform, not the generic
				// Social API.
				GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI (tableId);
			};
			if (!Social.localUser.authenticated) {
				auth (success => {
					if (success) {
						callback ();
					}
				});
			} else {
				callback ();
			}
		}

		/// <summary>
		/// Reports a score.
		/// </summary>
		/// <param name="count">Count.</param>
		/// <param name="tableId">Table identifier.</param>
		public void reportScore (int count, string tableId)
		{
			// When the user is not signed in, the score is dropped without trying to authenticate;
			// the result is only logged.
			if (Social.localUser.authenticated) {
				Social.ReportScore (count, tableId, success => {
					
					if (success) {
						Debug.Log ("report success");
					}else{
						Debug.Log ("report fail");
					}
				});	
			}
		}
	}
}
