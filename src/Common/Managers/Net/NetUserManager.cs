/*
 * Syncs the player's account with the server and mirrors each result into
 * UserManager.SharedManager.currentUser, saving it locally after every change. login and signUp
 * replace the current user with the server's reply. updateUserData and updateUserMoney send the
 * current user's state. For a user who is not authenticated, both skip the network, and money
 * changes only locally.
 */
using Proyecto26;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Common.Models.Net;

namespace Common.Managers.Net
{
	public class NetUserManager
	{
		
		public static NetUserManager SharedManager = new NetUserManager ();

		public NetUserManager ()
		{
		}

		public void login (string username, string password, Action successCallback = null, Action errorCallback = null)
		{
			SignInRequest request = new SignInRequest ();
			request.username = username;
			request.password = password;
			// The returned User becomes the current user, so the token later sent by
			// addTokenHeaders comes from this reply.
			RestClient.Post<Common.Models.User> (NetManager.urlBaseApi + "/auth/login", request).Then (response => {
				UserManager.SharedManager.currentUser = response;
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (err => {
				Debug.Log (err.Message);
				if (errorCallback != null) {
					errorCallback();
				}
			});
		}

		public void updateUserData (Action successCallback = null, Action errorCallback = null)
		{
			// A guest gets an immediate success with nothing sent.
			if (!UserManager.SharedManager.currentUser.isAuth()){
				if (successCallback != null) {
					successCallback();
				}
				return;
			}
			addTokenHeaders ();
			// The reply body is not read; only the local copy is saved again.
			RestClient.Put<Common.Models.User> (NetManager.urlBaseApi + "/users/updateData", UserManager.SharedManager.currentUser).Then (response => {
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (err => {
				Debug.Log (err.Message);
				if (errorCallback != null) {
					errorCallback();
				}
			});
		}

		public void updateUserMoney(double addBitcoins, Action successCallback = null, Action errorCallback = null){
			if (!UserManager.SharedManager.currentUser.isAuth()){
				// A guest's balance changes locally, e.g. 10 + 2.5 gives 12.5.
				UserManager.SharedManager.currentUser.countBitcoins += addBitcoins;
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback();
				}
				return;
			}
			addTokenHeaders ();
			UpdateMoneyRequest updateModel = new UpdateMoneyRequest();
			updateModel.addBitcoins = addBitcoins;
			// Both the delta and the current balance are sent. The server's countBitcoins then
			// replaces the local one, so the local balance changes only when the reply arrives.
			updateModel.countBitcoins = UserManager.SharedManager.currentUser.countBitcoins;
			RestClient.Put<Common.Models.User> (NetManager.urlBaseApi + "/users/updateMoney", updateModel).Then (response => {
				UserManager.SharedManager.currentUser.countBitcoins = response.countBitcoins;
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (err => {
				Debug.Log (err.Message);
				if (errorCallback != null) {
					errorCallback();
				}
			});
		}

		public void signUp (string username, string email, string password, Action successCallback = null, Action<RequestException> errorCallback = null)
		{
			SignUpRequest request = new SignUpRequest ();
			request.username = username;
			request.password = password;
			request.email = email;
			// The guest's balance, passed and open levels and modification are carried into the
			// new account.
			request.countBitcoins = UserManager.SharedManager.currentUser.countBitcoins;
			request.passedLevels = UserManager.SharedManager.currentUser.passedLevels;
			request.openLevels = UserManager.SharedManager.currentUser.openLevels;
			request.modification = UserManager.SharedManager.currentUser.modification;
			RestClient.Post<SignUpResponse> (NetManager.urlBaseApi + "/users", JsonUtility.ToJson (request)).Then (response => {
				UserManager.SharedManager.currentUser = response;
				UserManager.isSignedUp = true;
				UserManager.isZeroUserMoney = response.isZeroUserMoney;
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (err => {
				Debug.Log (err.Message);
				if (errorCallback != null) {
					// The error is cast to RequestException to match this callback's type.
					errorCallback(((RequestException)err));
				}
			});
		}

		/// <summary>
		/// Same static default header as in NetLevelManager, so it affects every later RestClient
		/// request.
		/// </summary>
		private void addTokenHeaders () {
			RestClient.DefaultRequestHeaders ["Authorization"] = "Bearer " + UserManager.SharedManager.currentUser.token;
		}


	}
}
