using Screens.Levels.Views;
using System.Collections.Generic;
using UnityEngine;

namespace Screens.Levels.Managers
{
	/// <summary>
	/// Ties the special houses among its children (police, antivirus, bank, bosses...) to the
	/// level model's special houses, each by its position among them.
	/// </summary>
	public class LevelSpecialHouseManager : MonoBehaviour
	{
		public static LevelSpecialHouseManager currentManager;

		public List<GameObject> houses = new List<GameObject>();

		bool isSetuped = false;

		void Start()
		{
			currentManager = this;
			trySetup();
		}

		private void OnDestroy()
		{
			currentManager = null;
		}

		void Update()
		{
			trySetup();
		}

		void trySetup()
		{
			// Waits, like the other level managers, until the level and the level manager exist.
			if (isSetuped == false && Common.Models.Level.CurrentLevel != null && LevelManager.currentManager != null)
			{
				setup();
				isSetuped = true;
			}
		}

		void setup()
		{
			foreach (Transform item in gameObject.transform)
			{
				if (item.GetComponent<SpecialHouse>() != null)
				{
					houses.Add(item.gameObject);
				}
			}
			var currentLevel = Common.Models.Level.CurrentLevel;
			// A saved level keeps its progress; otherwise each special house starts at zero.
			if (currentLevel.specialHouses == null || currentLevel.specialHouses.Count != houses.Count)
			{
				currentLevel.setupSpecialHouses(houses.Count);
			}
			foreach (var house in houses)
			{
				house.GetComponent<SpecialHouse>().setup(houses.IndexOf(house));
			}
		}
	}
}
