/*
 * The saved content of a level: background path, level settings, houses, routes and bosses, and a
 * camera size defaulting to 5. Cables refer to houses and bosses by their position in these lists,
 * so their order matters.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Common.Models;

namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class DataArchiveLevel
	{
		public string backgroundPath;
		public bool isSetuped;
		public Level level = new Level ();
		public List<House> houses = new List<House> ();
		public List<Marshrute> marshrutes = new List<Marshrute> ();
		public List<Boss> bosses = new List<Boss> ();
		public float cameraSize = 5;

		public DataArchiveLevel (bool isSetuped = false)
		{
			this.isSetuped = isSetuped;
		}
	}
}
