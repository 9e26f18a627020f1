/*
 * Wraps the server's level endpoints: fetching, saving, publishing, deleting and listing levels,
 * plus spam reports, ratings and scores. Each method first writes the current user's token into
 * RestClient's shared default Authorization header. It then sends one asynchronous request under
 * the API base address and reports through the callbacks when the promise settles. Several methods
 * copy fields of the reply back into the ArchiveLevel they were given, so callers see the server's
 * values on that same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Proyecto26;
using Screens.DarkNet;

namespace Common.Managers.Net
{
	public class NetLevelManager
	{

		public static NetLevelManager SharedManager = new NetLevelManager ();

		/// <summary>
		/// Indexed by the integer value of TypeMaps in getLevelsByType, so values 0, 1 and 2 select
		/// top, recent and my.
		/// </summary>
		string[] typesStrings = new string[] {"top", "recent", "my"};

		public NetLevelManager ()
		{

		}

		public void loadLevel (ArchiveLevel archive, Action<ArchiveLevel> successCallback = null, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			// The reply fills archive.data, so the same archive passed in comes back to
			// successCallback with its level data attached.
			RestClient.Get<DataArchiveLevel> (NetManager.urlBaseApi + "/levels/" + archive._id).Then (response => {
				archive.data = response;
				if (successCallback != null) {
					successCallback (archive);
				}
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void publishLevel (ArchiveLevel archive, Action<ArchiveLevel> successCallback = null, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			RestClient.Put<ArchiveLevel> (NetManager.urlBaseApi + "/levels/" + archive._id + "/publish", archive).Then (response => {
				// Only isPublic is copied from the reply; the other fields of archive stay as they
				// were.
				archive.isPublic = response.isPublic;
				if (successCallback != null) {
					successCallback (archive);
				}
			}).Catch (error => {
				Debug.Log(error.Message);
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}
		public void getRandomLevel (Action<ArchiveLevel> successCallback, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			RestClient.GetArray<ArchiveLevel> (NetManager.urlBaseApi + "/levels/random").Then (response => {
				// An empty array is reported as a null level, not as an error; successCallback is
				// called without a null check, so it must be given.
				if (response.Length > 0) {
					successCallback (response [0]);
				} else {
					successCallback (null);
				}
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void sendClaim (ArchiveLevel archive, string field, string text, Action successCallback = null, Action<Exception> errorCallback = null){
			addTokenHeaders ();
			// The report body carries the caller's field and text unchanged.
			Common.Models.Net.SpamRequest request = new Common.Models.Net.SpamRequest();
			request.text = text;
			request.field = field;
			RestClient.Put (NetManager.urlBaseApi + "/levels/" + archive._id + "/spam", request).Then (response => {
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (error => {
				Debug.Log(error.Message);
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void rate (ArchiveLevel archive, Screens.DarkNet.CustomMap.Models.Rate rate, Action successCallback = null, Action<Exception> errorCallback = null){
			addTokenHeaders ();
			RestClient.Put (NetManager.urlBaseApi + "/levels/" + archive._id + "/rate", rate).Then (response => {
				if (successCallback != null) {
					successCallback();
				}
			}).Catch (error => {
				Debug.Log(error.Message);
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void getMyRate(ArchiveLevel archive, Action<Screens.DarkNet.CustomMap.Models.Rate> successCallback = null, Action<Exception> errorCallback = null){
			addTokenHeaders ();
			RestClient.Get<Screens.DarkNet.CustomMap.Models.Rate> (NetManager.urlBaseApi + "/levels/" + archive._id + "/myRate").Then (response => {
				if (successCallback != null) {
					successCallback (response);
				}
			}).Catch (error => {
				Debug.Log(error.Message);
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}


		public void getRates (ArchiveLevel archive, int offset, Action<List<Screens.DarkNet.CustomMap.Models.Rate>> successCallback, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			// offset becomes the skip query parameter; e.g. skip=20 asks the server to leave out
			// the first 20 ratings.
			RestClient.GetArray<Screens.DarkNet.CustomMap.Models.Rate> (NetManager.urlBaseApi + "/levels/" + archive._id + "/listRates?skip="+offset).Then (response => {
				successCallback (new List<Screens.DarkNet.CustomMap.Models.Rate>(response));
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void submitScore (ArchiveLevel archive, int countDays, Action<Screens.DarkNet.CustomMap.Models.Score> successCallback = null, Action<Exception> errorCallback = null){
			addTokenHeaders ();
			Common.Models.Net.SubmitScoreRequest model = new Common.Models.Net.SubmitScoreRequest ();
			// Only countDays is sent, and the server's Score for this level is passed to
			// successCallback.
			model.countDays = countDays;
			RestClient.Put<Screens.DarkNet.CustomMap.Models.Score> (NetManager.urlBaseApi + "/levels/" + archive._id + "/submitScore", model).Then (response => {
				if (successCallback != null) {
					successCallback (response);
				}
			}).Catch (error => {
				Debug.Log(error.Message);
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void getScores (ArchiveLevel archive, int offset, Action<List<Screens.DarkNet.CustomMap.Models.Score>> successCallback, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			RestClient.GetArray<Screens.DarkNet.CustomMap.Models.Score> (NetManager.urlBaseApi + "/levels/" + archive._id + "/listScores?skip="+offset).Then (response => {
				successCallback (new List<Screens.DarkNet.CustomMap.Models.Score>(response));
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		/// <summary>
		/// Creates or updates depending on archive._id: a null id posts to /levels, otherwise it
		/// puts to /levels/{id}. On success the server's _id and user are copied into archive, and
		/// the current user is saved through UserManager before successCallback runs.
		/// </summary>
		public void saveLevel (ArchiveLevel archive, Action successCallback = null, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			Action<ArchiveLevel> successAction = (ArchiveLevel response) => {
				Debug.Log (JsonUtility.ToJson (response, true));
				archive._id = response._id;
				archive.user = response.user;
				UserManager.SharedManager.saveCurrentUser();
				if (successCallback != null) {
					successCallback ();
				}
			};

			Action<Exception> errorAction = (Exception err) => {
				Debug.Log (err.Message);
				if (errorCallback != null) {
					errorCallback (err);
				}
			};

			string url = NetManager.urlBaseApi + "/levels";
			if (archive._id != null) {
				url = NetManager.urlBaseApi + "/levels/" + archive._id;
				RestClient.Put<ArchiveLevel> (url, archive).Then (successAction).Catch (errorAction);
			} else {
				RestClient.Post<ArchiveLevel> (url, archive).Then (successAction).Catch (errorAction);
			}

		}

		public void deleteLevel (ArchiveLevel archive, Action successCallback, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			// successCallback is required here; only errorCallback may be null.
			RestClient.Delete (NetManager.urlBaseApi + "/levels/" + archive._id).Then (response => {
				successCallback ();
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		public void getLevelsByType (TypeMaps type, int offset, Action<List<ArchiveLevel>> successCallback, Action<Exception> errorCallback = null)
		{
			addTokenHeaders ();
			// Casting type picks the list name, e.g. a TypeMaps value of 1 requests type=recent; a
			// value outside 0 to 2 throws before any request is sent.
			RestClient.GetArray<ArchiveLevel> (NetManager.urlBaseApi + "/levels?type=" + typesStrings [(int)type]+"&skip="+offset).Then (response => {
				successCallback (new List<ArchiveLevel>(response));
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}

		/// <summary>
		/// Writes to RestClient's static default headers, so the token stays on every later
		/// RestClient request until overwritten; currentUser must not be null.
		/// </summary>
		private void addTokenHeaders () {
			RestClient.DefaultRequestHeaders ["Authorization"] = "Bearer " + UserManager.SharedManager.currentUser.token;
		}
	}
}
