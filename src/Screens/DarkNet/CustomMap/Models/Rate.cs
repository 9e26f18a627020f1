/*
 * Serializable rating of a custom map: id, author, comment and star count, as sent and shown by
 * RateView.
 */
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using Common.Models;
using System;
using Newtonsoft.Json;
using HackmeGameUtils;
using UnityEngine.UI;

namespace Screens.DarkNet.CustomMap.Models 
{
	[Serializable]
	public class Rate
	{
		public string _id;
		public User user;
		public string comment;
		public int stars;
	}
}
