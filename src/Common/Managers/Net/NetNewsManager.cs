/*
 * Fetches a page of news entries in the language selected in the shared LocalizationManager and
 * hands them to successCallback as a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Proyecto26;
using Screens.DarkNet.Menu.Models;

namespace Common.Managers.Net
{
	public class NetNewsManager
	{

		public static NetNewsManager SharedManager = new NetNewsManager ();

		public NetNewsManager ()
		{

		}

		public void getNews(int offset, Action<List<New>> successCallback = null, Action<Exception> errorCallback = null){
			string lang = LocalizationManager.SharedManager.selectedLanguage;
			// This method sets no Authorization header itself; lang and offset go in the query
			// string.
			RestClient.GetArray<New> (NetManager.urlBaseApi + "/news/list?lang="+lang+"&skip="+offset).Then (response => {
				if (successCallback != null) {
					successCallback (new List<New>(response));
				}
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}
	}
}
