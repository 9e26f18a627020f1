using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using UnityEngine;

/// <summary>
/// Connects house, window and line GameObjects in the scene to the Level model by index, and drives
/// the spread of infection on each tick.
/// </summary>
public class LevelHouseManager : MonoBehaviour
{
	public static LevelHouseManager currentManager;

	public GameObject housesContainer;

	private List<HouseObject> houseObjects;
	
	private List<GameObject> houses = new List<GameObject>();

	private List<GameObject> infectingHouses = new List<GameObject>();

	private List<GameObject> autoInfectingHouses = new List<GameObject>();

	private List<GameObject> healthingWindows = new List<GameObject>();

	private Level currentLevel;

	public List<GameObject> Houses
	{
		get
		{
			return houses;
		}
	}

	private void Start()
	{
		currentManager = this;
		// Only children whose name contains "house" are counted, and their order sets the house
		// index used by the model.
		foreach (Transform item in housesContainer.transform)
		{
			if (item.gameObject.name.ToLower().Contains("house"))
			{
				houses.Add(item.gameObject);
			}
		}
		trySetup();
	}

	private void OnDestroy()
	{
		currentManager = null;
	}

	private void Update()
	{
		// Setup waits until the level and LevelManager exist, which may happen after Start, so it
		// is retried every frame.
		trySetup();
	}

	public void doHealthWindows(int countWindows)
	{
		// Windows already healing count toward the request: asking for 5 with 2 in progress
		// selects 3 more.
		countWindows -= healthingWindows.Count;
		UnityEngine.Vector2Int[] houseIndexAndWindowIndexArray = currentLevel.selectHousesAndWindowsForHealth(countWindows);
		UnityEngine.Vector2Int[] array = houseIndexAndWindowIndexArray;
		for (int i = 0; i < array.Length; i++)
		{
			UnityEngine.Vector2Int houseIndexAndWindowIndex = array[i];
			SoundManager.SharedManager.playHealthWindow();
			houseObjects[houseIndexAndWindowIndex.x].windows[houseIndexAndWindowIndex.y].GetComponent<UnityEngine.Animator>().SetBool("isHealthing", true);
			healthingWindows.Add(houseObjects[houseIndexAndWindowIndex.x].windows[houseIndexAndWindowIndex.y]);

		}
	}

	private void endAnimationLine(int houseIndex, int lineIndex)
	{
		// Guards against the animation end event firing twice for a line that is already visible.
		if (currentLevel.houses[houseIndex].lines[lineIndex].state == StateLine.Visible)
		{
			return;
		}
		currentLevel.showLine(houseIndex, lineIndex);
		// Once a line is shown, infection crosses in both directions: the far house is infected if
		// this house has any infected windows, and the reverse holds too.
		if (!currentLevel.houses[houseIndex].isEmptyInfected())
		{
			GameObject connectHouse = houseObjects[houseIndex].lines[lineIndex].GetComponent<EthernetLine>().connectHouse;
			infectWindowInHouse(connectHouse, false, MinigameType.Tapper);
		}
		int num = currentLevel.houses[houseIndex].lines[lineIndex].toIndex;
		if (!currentLevel.houses[num].isEmptyInfected())
		{
			infectWindowInHouse(houses[houseIndex], false, MinigameType.Tapper);
		}
	}

	private void endAnimationWindow(int houseIndex, int windowIndex, bool isHealthing)
	{
		// Only reached when the window's model state is still ProcessingInfect, so a late
		// animation event after a heal leaves the state alone.
		if (infectingHouses.Contains(houses[houseIndex]) && !isHealthing && currentLevel.houses[houseIndex].windows[windowIndex].state == StateWindow.ProcessingInfect)
		{
			LevelUIManager.currentManager.showUpSumLabel(currentLevel.infectWindow(houseIndex, windowIndex));
			// Removes one entry; a house gets one entry per window being infected, so the others
			// stay until those windows finish.
			infectingHouses.Remove(houses[houseIndex]);
			int[] array = currentLevel.houseIndexLineAfterInfectingHouseWithIndex(houseIndex);
			int[] array2 = array;
			int num = 0;
			while (num < array2.Length)
			{
				int num2 = array2[num];
				infectWindowInHouse(houses[num2]);
				num++;
			}
			if (autoInfectingHouses.Contains(houses[houseIndex]))
			{
				autoInfectingHouses.Remove(houses[houseIndex]);
				houses[houseIndex].GetComponent<Animator>().SetBool("isWifiInfecting", false);
			}
		}
		// Healing clears the model and hides the sprite only after the heal animation ends.
		if (healthingWindows.Contains(houseObjects[houseIndex].windows[windowIndex]) && isHealthing)
		{
			healthingWindows.Remove(houseObjects[houseIndex].windows[windowIndex]);
			houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected", false);
			houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isHealthing", false);
			currentLevel.healthWindow(houseIndex, windowIndex);
			houseObjects[houseIndex].windows[windowIndex].GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	public void infectWindowInHouse(GameObject house, bool isAuto = false, MinigameType type = MinigameType.Tapper)
	{
		int num = houses.IndexOf(house);
		// A fully infected house has no windows left to infect.
		if (currentLevel.houses[num].isFullInfected())
		{
			return;
		}
		// How many windows to infect at once: 1 for wifi or Tapper, 3 for Logic, 5 for Electric.
		int num2 = 1;
		if (!isAuto)
		{
			if (type == MinigameType.Logic)
			{
				num2 = 3;
			}
			else if (type == MinigameType.Electric)
			{
				num2 = 5;
			}
		}
		int[] array = currentLevel.selectWindowsForInfect(num, isAuto, num2);
		// A single -1 means the model found no window to infect.
		if (array.Length == 1 && array[0] == -1)
		{
			return;
		}
		if (isAuto)
		{
			house.GetComponent<Animator>().SetBool("isWifiInfecting", true);
			autoInfectingHouses.Add(house);
		}
		int[] array2 = array;
		foreach (int num3 in array2)
		{
			// The house is added once for each window, matching the single Remove in
			// endAnimationWindow.
			infectingHouses.Add(house);
			houseObjects[num].windows[num3].GetComponent<Animator>().SetBool("isInfected", true);
		}
	}

	/// <summary>
	/// Order matters: lines shown by ethernet come first, then lines between fully infected houses,
	/// then wifi picks from the updated state.
	/// </summary>
	private void tick()
	{
		infectEthernetIfCan();
		connectLinesOnFullHousesIfCan();
		infectHousesThroughWifi();
	}

	private void infectEthernetIfCan()
	{
		if (currentLevel.virus.propagation.ethernet.lastCountLines == 0)
		{
			return;
		}
		for (int i = 0; i < currentLevel.virus.propagation.ethernet.lastCountLines; i++)
		{
			UnityEngine.Vector2Int houseIndexAndLineIndex = currentLevel.selectHouseAndLineForShowing();
			if (houseIndexAndLineIndex.x != -1 && houseIndexAndLineIndex.y != -1)
			{
				houseObjects[houseIndexAndLineIndex.x].lines[houseIndexAndLineIndex.y].GetComponent<Animator>().SetBool("isShowed", true);
			}
		}
		// The line budget is used up once per tick, even if fewer lines could be shown.
		Level.CurrentLevel.virus.propagation.ethernet.lastCountLines = 0;
	}

	private void infectHousesThroughWifi()
	{
		// Wifi keeps at least one house infecting itself: a 0.25 part across 10 houses gives 2,
		// and a 0.05 part gives 1 after the floor.
		int num = (int)(currentLevel.virus.propagation.wifi.partAutomatic * (float)houses.Count);
		if (num < 1)
		{
			num = 1;
		}
		int num2 = num - autoInfectingHouses.Count;
		if (num2 > 0)
		{
			List<House> list;
			// Candidates are houses already partly infected, below the wifi window share and not
			// already infecting through wifi.
			list = currentLevel.houses.FindAll((House h) => !h.isFullInfected() && !h.isEmptyInfected() && h.partInfectedWindows() < currentLevel.virus.propagation.wifi.maxPartWindows && !autoInfectingHouses.Contains(houses[currentLevel.houses.IndexOf(h)]));
			for (int i = 0; i < Mathf.Min(num2, list.Count); i++)
			{
				House house = list[i];
				GameObject gameObject = houses[currentLevel.houses.IndexOf(house)];
				infectWindowInHouse(gameObject, true);
			}
		}
	}

	private void connectLinesOnFullHousesIfCan()
	{
		UnityEngine.Vector2Int[] houseIndexAndLineIndexBetweenFullHousesArray = currentLevel.indexHouseAndLinesBetweenFullHouses();
		UnityEngine.Vector2Int[] array = houseIndexAndLineIndexBetweenFullHousesArray;
		for (int i = 0; i < array.Length; i++)
		{
			UnityEngine.Vector2Int indexHouseAndLine = array[i];
			houseObjects[indexHouseAndLine.x].lines[indexHouseAndLine.y].GetComponent<Animator>().SetBool("isShowed", true);
		}
	}

	private void changeSpeed(bool toPaused)
	{
		foreach (GameObject house in houses)
		{
			if (house == null)
			{
				continue;
			}
			// Speed 0 freezes the animators, so their end events, and the model changes that
			// follow, are held during a pause.
			house.GetComponent<Animator>().speed = ((!toPaused) ? 1 : 0);
			int index = houses.IndexOf(house);
			HouseObject houseObject = houseObjects[index];
			foreach (GameObject window in houseObject.windows)
			{
				window.GetComponent<Animator>().speed = ((!toPaused) ? 1 : 0);
			}
			foreach (GameObject line in houseObject.lines)
			{
				line.GetComponent<Animator>().speed = ((!toPaused) ? 1 : 0);
			}
		}
	}

	public bool isSetuped;

	private void trySetup()
	{
		if (!isSetuped && Level.CurrentLevel != null && LevelManager.currentManager != null)
		{
			setup();
			isSetuped = true;
		}
	}

	private void setup()
	{
		// Delegates are added once; isSetuped keeps setup from subscribing a second time.
		LevelManager.currentManager.changeSpeedDelegate = (LevelManagerChangeSpeedDelegate)Delegate.Combine(LevelManager.currentManager.changeSpeedDelegate, new LevelManagerChangeSpeedDelegate(changeSpeed));
		LevelManager.currentManager.tickDelegate = (LevelManagerTickDelegate)Delegate.Combine(LevelManager.currentManager.tickDelegate, new LevelManagerTickDelegate(tick));
		currentLevel = Level.CurrentLevel;
		List<int> list = new List<int>();
		List<List<Line>> list2 = new List<List<Line>>();
		houseObjects = new List<HouseObject>();
		foreach (GameObject house in houses)
		{
			int item = houses.IndexOf(house);
			int num = 0;
			int num2 = 0;
			List<Line> list3 = new List<Line>();
			houseObjects.Add(new HouseObject());
			foreach (Transform item2 in house.transform)
			{
				if (item2.gameObject.name.ToLower().Contains("window"))
				{
					item2.GetComponent<Window>().animationEnd += endAnimationWindow;
					item2.GetComponent<Window>().setupIndexes(item, num);
					houseObjects[item].windows.Add(item2.gameObject);
					num++;
				}
				if (item2.gameObject.name.ToLower().Contains("line"))
				{
					houseObjects[item].lines.Add(item2.gameObject);
					item2.gameObject.GetComponent<EthernetLine>().animationEnd += endAnimationLine;
					item2.gameObject.GetComponent<EthernetLine>().setup(item, num2);
					num2++;
					if (item2.gameObject.GetComponent<EthernetLine>().connectHouse == null)
					{
						// Every line needs a target house, or its model Line would point to index
						// -1.
						throw new Exception("Connect House is Null");
					}
					Line item4 = new Line(item, houses.IndexOf(item2.gameObject.GetComponent<EthernetLine>().connectHouse));
					list3.Add(item4);
				}
			}
			list.Add(num);
			list2.Add(list3);
		}
		// The first visit builds the model from the scene layout and saves it; later visits bring
		// back animator states from the saved model.
		if (!currentLevel.isSetup)
		{
			currentLevel.setupWindowsAndLines(list, list2);
			UserManager.SharedManager.saveCurrentUser();
		}
		else
		{
			for (int i = 0; i < currentLevel.houses.Count; i++)
			{
				House house2 = currentLevel.houses[i];
				for (int j = 0; j < currentLevel.houses[i].windows.Count; j++)
				{
					if (house2.windows[j].state == StateWindow.Infected)
					{
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
						// Playing at normalized time 1 jumps to the end of the infected animation
						// with no replay; a ProcessingInfect window replays it so its end event
						// still fires.
						houseObjects[i].windows[j].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
					}
					else if (house2.windows[j].state == StateWindow.ProcessingInfect)
					{
						if (house2.windows[j].isWifiInfecting)
						{
							houses[i].GetComponent<Animator>().SetBool("isWifiInfecting", true);
							autoInfectingHouses.Add(houses[i]);
						}
						infectingHouses.Add(houses[i]);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
					}
					else if (house2.windows[j].state == StateWindow.ProcessingHealthing)
					{
						healthingWindows.Add(houseObjects[i].windows[j]);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
						houseObjects[i].windows[j].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isHealthing", true);
					}
				}
				for (int k = 0; k < currentLevel.houses[i].lines.Count; k++)
				{
					if (house2.lines[k].state == StateLine.Visible)
					{
						houseObjects[i].lines[k].GetComponent<Animator>().SetBool("isShowed", true);
						houseObjects[i].lines[k].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.show"), 0, 1f);
					}
					else if (house2.lines[k].state == StateLine.IsShowing)
					{
						houseObjects[i].lines[k].GetComponent<Animator>().SetBool("isShowed", true);
					}
				}
			}
		}
	}
}

public class HouseObject
{
	public List<GameObject> windows = new List<GameObject>();

	public List<GameObject> lines = new List<GameObject>();
}
