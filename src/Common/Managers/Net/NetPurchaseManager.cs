/*
 * Asks the server to check an Android purchase receipt and passes its PurchaseResponse, or the
 * error, to the optional callbacks.
 */
using System;
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Proyecto26;
using Screens.DarkNet;
using Common.Models.Net;

namespace Common.Managers.Net
{
	public class NetPurchaseManager
	{

		public static NetPurchaseManager SharedManager = new NetPurchaseManager ();

		public NetPurchaseManager ()
		{

		}

		public void checkPurchase(string receipt, Action<PurchaseResponse> successCallback = null, Action<Exception> errorCallback = null){
			// The receipt is escaped because it travels in the query string; a null receipt stays
			// null and concatenates as an empty value.
			string escapedReceipt = receipt != null ? Uri.EscapeDataString (receipt) : receipt;
			RestClient.Get<PurchaseResponse> (NetManager.urlBaseApi + "/purchases/android?receipt="+escapedReceipt).Then (response => {
				if (successCallback != null) {
					successCallback (response);
				}
			}).Catch (error => {
				if (errorCallback != null) {
					errorCallback (error);
				}
			});
		}
	}
}
