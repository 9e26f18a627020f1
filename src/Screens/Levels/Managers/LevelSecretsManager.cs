/*
 * Collects child objects whose names contain "secret". Once a current Level and a LevelManager
 * both exist, it sizes the level's secret list to match and gives each Secret its index. Update
 * keeps calling trySetup until it succeeds, so setup runs once whichever manager starts first.
 */
using Screens.Levels.Views;
using System.Collections.Generic;
using UnityEngine;

namespace Screens.Levels.Managers
{
	public class LevelSecretsManager : MonoBehaviour
	{
		public static LevelSecretsManager currentManager;
		Common.Models.Level currentLevel;

		public bool isSetuped = false;

		List<GameObject> secrets = new List<GameObject>();
		// Use this for initialization
		void Start()
		{
			currentManager = this;
			foreach (Transform item in gameObject.transform)
			{
				if (item.gameObject.name.ToLower().Contains("secret"))
				{
					secrets.Add(item.gameObject);
				}
			}
			trySetup();
		}

		private void OnDestroy()
		{
			currentManager = null;
		}

		public void didOpenSecret(int index)
		{
			// Shows opened secrets over total, so 2 of 5 opened reads "2/5".
			LevelUIManager.currentManager.showSecretsView(currentLevel.openSecrets().Count.ToString() + "/" + currentLevel.secrets.Count.ToString());
			Debug.Log("Opened!");
		}

		// Update is called once per frame
		void Update()
		{
			trySetup();
		}
		void tick()
		{
		}

		void trySetup()
		{
			if (isSetuped == false && Common.Models.Level.CurrentLevel != null && LevelManager.currentManager != null)
			{
				setup();
				isSetuped = true;
			}
		}

		void setup()
		{
			LevelManager.currentManager.tickDelegate += tick;
			currentLevel = Common.Models.Level.CurrentLevel;
			// The level's secrets are reset only when missing or when their count differs from the
			// scene's, so a matching existing list is kept.
			if (currentLevel.secrets == null || currentLevel.secrets.Count != secrets.Count)
			{
				currentLevel.setupSecrets(secrets.Count);
			}
			foreach (var item in secrets)
			{

				item.GetComponent<Secret>().setup(secrets.IndexOf(item));
			}
		}
	}
}
