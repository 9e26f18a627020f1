/*
 * Runs an ethernet boss that fills only while every house wired to it is infected past a
 * threshold. Start gathers and hides the child window sprites. trySetup is retried each frame
 * until the level and boss data exist; it then resolves the wired houses, draws a hidden line to
 * each and hooks tick into the level's tick delegate. Each tick shows or hides the lines by house
 * progress and, when all houses pass, advances progress and refades the windows.
 */
using System.Collections.Generic;
using UnityEngine;
using Screens.Levels.Managers;
using Screens.Levels.Models;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Screens.DarkNet.MapCreator.Models;
using System.Linq;
using HackmeGameUtils;

using UnityEngine.UI;
using Common.Models;
using Common.Managers;

namespace Screens.DarkNet.CustomMap.Managers.Bosses
{
public class BossEthernetManager : BossManager 
{
	private double rangePartForInfecting = 0.7;
	/// <summary>
	/// Ticks needed to take progress from 0 to 100; updateBossData sets it to countDays * 12.
	/// </summary>
	private float ticksForInfecting = 1500;
	private EthernetBossData currentData;
	private List<GameObject> windows = new List<GameObject>();
	private List<Animator> lineAnimators = new List<Animator>();
	private List<ProgressInterface> houses = new List<ProgressInterface>();
	private bool isSetupPentagon = false;

	void Start() 
	{
		foreach (Transform child in gameObject.transform) 
		{
			if (child.gameObject.name.ToLower().Contains("window")) 
			{
				windows.Add(child.gameObject);
				// The animator is turned off and the sprite made transparent, so
				// updateHouseFilling alone decides how visible each window is.
				child.gameObject.GetComponent<Animator>().enabled = false;
				child.gameObject.GetComponent<SpriteRenderer>().enabled = true;
				child.gameObject.GetComponent<SpriteRenderer>().color = Color.clear;
			}
		}
		trySetup();
	}

	void Update() 
	{
		trySetup();
	}

	private void updateHouseFilling() 
	{
		// Gives each window one equal band of progress and fades it in across that band. With 4
		// windows at progress 60, the first two are opaque, the third gets alpha (60-50)/25 = 0.4
		// (102) and the fourth is unchanged.
		float step = 100f / windows.Count;

		for (int i = 0; i < windows.Count; i++) 
		{
			if (progress > i * step) 
			{
				float alpha = (progress - i * step) / step;
				if (alpha > 1) 
				{
					alpha = 1;
				}
				byte colorValue = (byte)(alpha * 255);
				windows[i].GetComponent<SpriteRenderer>().color = new Color32(95, 237, 255, colorValue);
			}
		}
	}

	private void tick() 
	{
		bool isAllFull = true;
		int line = 0;
		foreach (ProgressInterface house in houses) 
		{
			float percentFull = house.Progress;
			isAllFull = isAllFull && (percentFull > (((float)rangePartForInfecting) / 100));
			// lineAnimators was filled in the same order as houses, so the position of a house in
			// the loop picks its own line, even when two lines end at the same house.
			lineAnimators[line++].GetComponent<Animator>().SetBool("isShowed", percentFull > (((float)rangePartForInfecting) / 100));
		}
		// Progress reaches 100 after ticksForInfecting passing ticks: countDays 5 gives 60 ticks
		// of about 1.67 each.
		float addedProgress = 1f / ticksForInfecting * 100;
		if (isAllFull && progress < 100) 
		{
			progress += addedProgress;
			updateHouseFilling();
		}
	}

	private void trySetup() 
	{
		// currentData is set only by updateBossData, so setup waits until the boss has its data;
		// isSetupPentagon then makes the body run once.
		if (!isSetupPentagon && LevelManager.currentManager != null && isSetup && LevelHouseManager.currentManager != null && LevelSpecialHouseManager.currentManager != null && Common.Models.Level.CurrentLevel.isSetup && currentData != null) 
		{
			isSetupPentagon = true;
			LevelManager.currentManager.tickDelegate += tick;
			foreach (Ethernet line in currentBoss.ethernetLines) 
			{
				ProgressInterface house;
				// toBoss picks from the level's special houses and the others from its ordinary
				// houses, both by toHouseIndex.
				if (line.toBoss) 
				{
					house = Common.Models.Level.CurrentLevel.specialHouses[line.toHouseIndex];
				}
				else 
				{
					house = Common.Models.Level.CurrentLevel.houses[line.toHouseIndex];
				}

				houses.Add(house);


				GameObject lineObject = createEthernetLineGameObject(line.pos, gameObject);
				LineRenderer lineRenderer = lineObject.GetComponent<LineRenderer>();
				lineRenderer.sortingLayerName = LevelManager.currentManager.background.GetComponent<SpriteRenderer>().sortingLayerName;
				lineRenderer.sortingOrder = 1;
				lineRenderer.startColor = Colors.ManBlueInfected;
				lineRenderer.endColor = Colors.ManBlueInfected;
				lineRenderer.widthMultiplier = 0.025f;
				lineRenderer.positionCount = line.points.Count;
				lineRenderer.SetPositions(line.points.Select(x => x.originPos.unityPos).ToArray());
				lineRenderer.enabled = false;

				lineAnimators.Add(lineObject.GetComponent<Animator>());
			}

			updateHouseFilling();
		}
	}

	private GameObject createEthernetLineGameObject(Vector3 pos, GameObject house) 
	{
		GameObject ethernetLine = Instantiate(Resources.Load<GameObject>("Prefabs/Screens/DarkNet/CustomMap/EthernetLine"),
													  pos, default(Quaternion));
		ethernetLine.transform.parent = house.transform;
		return ethernetLine;
	}

	/// <summary>
	/// The cast throws for any data type other than EthernetBossData.
	/// </summary>
	public override void updateBossData(Boss boss) 
	{
		base.updateBossData(boss);
		currentData = (EthernetBossData)boss.data;
		rangePartForInfecting = currentData.procInfected;
		ticksForInfecting =  currentData.countDays * 12;
	}
}
}
