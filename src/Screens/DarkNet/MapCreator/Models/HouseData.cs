/*
 * A catalog entry for a house that can be placed: image name, prefab path and size. Availability
 * and the needed level default to true and 0.
 */
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Models
{
	public class HouseData
	{
		public string imageName;
		public string pathPrefab;
		public float size;
		public bool available;
		public int needLevel;

		public HouseData (string imageName, string pathPrefab, float size, bool available = true, int needLevel = 0)
		{
			this.imageName = imageName;
			this.pathPrefab = pathPrefab;
			this.size = size;
			this.available = available;
			this.needLevel = needLevel;
		}
	}
}
