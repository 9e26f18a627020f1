/*
 * Serializable leaderboard entry: the player, their place number and the days they took to win.
 */
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using Common.Models;
using System;
using Newtonsoft.Json;
using HackmeGameUtils;

namespace Screens.DarkNet.CustomMap.Models 
{
	[Serializable]
	public class Score
	{
		public User user;
		public int number;
		public int countDays;
	}
}
