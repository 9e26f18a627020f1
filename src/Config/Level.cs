/*
 * Serializable record of a level's ids, scene, profit, secret count, bitcoin price and next level
 * id.
 */
using System;

namespace Config
{
	[Serializable]
	public class Level
	{
		public string id;
		public string name;
		public double profit;
		public int secrets;
		public string pathToJson;
		public string description;
		public string nameScene;
		public double priceBitcoins;
		public string shortTitle;
		public string nextLevelId;
	}
}
