/*
 * Binds a level's house, window and line GameObjects to the Level model and drives their
 * infection, healing and ethernet-line animations. Start collects children named "house", and
 * setup waits, polled from Update, until Level.CurrentLevel and LevelManager.currentManager both
 * exist. It then indexes each house's window and line children, subscribes to their animation-end
 * events, and hooks changeSpeed and tick to LevelManager. It either initialises the model or
 * restores animator states from a saved one. Model changes are committed only when animations end,
 * in endAnimationWindow and endAnimationLine, and positions in houses and houseObjects must match
 * the model's house indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using UnityEngine;

public class LevelHouseManager : MonoBehaviour
{
	/// <summary>
	/// Set in Start and cleared in OnDestroy, so it refers to the most recently started instance.
	/// </summary>
	public static LevelHouseManager currentManager;

	public GameObject housesContainer;

	/// <summary>
	/// Holds each house's window and line objects in child order, at the same index as in houses.
	/// It stays null until setup runs.
	/// </summary>
	private List<HouseObject> houseObjects;
	
	private List<GameObject> houses = new List<GameObject>();

	/// <summary>
	/// A house is added once per window whose infection starts, so it can appear several times.
	/// Each completed infection removes one entry.
	/// </summary>
	private List<GameObject> infectingHouses = new List<GameObject>();

	/// <summary>
	/// Houses with a wifi infection in progress. These count against the wifi limit in
	/// infectHousesThroughWifi.
	/// </summary>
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
		trySetup();
	}

	public void doHealthWindows(int countWindows)
	{
		// Windows already healing are subtracted from the request. For example, asking for 5 while
		// 2 are healing selects 3 more.
		countWindows -= healthingWindows.Count;
		UnityEngine.Vector2Int[] houseIndexAndWindowIndexArray = currentLevel.selectHousesAndWindowsForHealth(countWindows);
		for (int i = 0; i < houseIndexAndWindowIndexArray.Length; i++)
		{
			UnityEngine.Vector2Int houseIndexAndWindowIndex = houseIndexAndWindowIndexArray[i];
			SoundManager.SharedManager.playHealthWindow();
			// Only the animator flag is set here. The model is updated when the heal animation
			// ends.
			houseObjects[houseIndexAndWindowIndex.x].windows[houseIndexAndWindowIndex.y].GetComponent<UnityEngine.Animator>().SetBool("isHealthing", true);
			healthingWindows.Add(houseObjects[houseIndexAndWindowIndex.x].windows[houseIndexAndWindowIndex.y]);

		}
	}

	private void endAnimationLine(int houseIndex, int lineIndex)
	{
		// Lines that are already visible return early, so a repeated end event does not spread
		// infection again.
		if (currentLevel.houses[houseIndex].lines[lineIndex].state == StateLine.Visible)
		{
			return;
		}
		currentLevel.showLine(houseIndex, lineIndex);
		// Infection crosses the line both ways: an infected source infects one window of the
		// connected house, and an infected target infects one window of the source.
		if (!currentLevel.houses[houseIndex].isEmptyInfected())
		{
			GameObject connectHouse = houseObjects[houseIndex].lines[lineIndex].GetComponent<EthernetLine>().connectHouse;
			infectWindowInHouse(connectHouse, false, MinigameType.Tapper);
		}
		int connectedHouse = currentLevel.houses[houseIndex].lines[lineIndex].toIndex;
		if (!currentLevel.houses[connectedHouse].isEmptyInfected())
		{
			infectWindowInHouse(houses[houseIndex], false, MinigameType.Tapper);
		}
	}

	private void endAnimationWindow(int houseIndex, int windowIndex, bool isHealthing)
	{
		// Infection completes only for a house with a pending infection, for a non-heal event, and
		// while the model window is still ProcessingInfect.
		if (infectingHouses.Contains(houses[houseIndex]) && !isHealthing && currentLevel.houses[houseIndex].windows[windowIndex].state == StateWindow.ProcessingInfect)
		{
			LevelUIManager.currentManager.showUpSumLabel(currentLevel.infectWindow(houseIndex, windowIndex));
			infectingHouses.Remove(houses[houseIndex]);
			// The model returns the houses the infection spreads to. Each of them gets one
			// Tapper-type manual infection.
			int[] connectedHouses = currentLevel.houseIndexLineAfterInfectingHouseWithIndex(houseIndex);
			int i = 0;
			while (i < connectedHouses.Length)
			{
				int connectedHouse = connectedHouses[i];
				infectWindowInHouse(houses[connectedHouse]);
				i++;
			}
			// Completing any window of a wifi run ends that run and frees a slot for the next
			// tick.
			if (autoInfectingHouses.Contains(houses[houseIndex]))
			{
				autoInfectingHouses.Remove(houses[houseIndex]);
				houses[houseIndex].GetComponent<Animator>().SetBool("isWifiInfecting", false);
			}
		}
		// A finished heal clears both animator flags, updates the model and hides the window
		// sprite.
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
		// The house's position in houses is its model index.
		int houseIndex = houses.IndexOf(house);
		if (currentLevel.houses[houseIndex].isFullInfected())
		{
			return;
		}
		// Auto infection always takes 1 window. Manual infection takes 1 for Tapper, 3 for Logic
		// and 5 for Electric.
		int countWindows = 1;
		if (!isAuto)
		{
			if (type == MinigameType.Logic)
			{
				countWindows = 3;
			}
			else if (type == MinigameType.Electric)
			{
				countWindows = 5;
			}
		}
		int[] infects = currentLevel.selectWindowsForInfect(houseIndex, isAuto, countWindows);
		// A single -1 from the model means there is no window to infect.
		if (infects.Length == 1 && infects[0] == -1)
		{
			return;
		}
		if (isAuto)
		{
			house.GetComponent<Animator>().SetBool("isWifiInfecting", true);
			autoInfectingHouses.Add(house);
		}
		foreach (int windowIndex in infects)
		{
			infectingHouses.Add(house);
			houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected", true);
		}
	}

	/// <summary>
	/// Runs each tick in this order: pending ethernet lines, then lines between full houses, then
	/// wifi spread.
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
		// Each pass asks the model for one line, and (-1,-1) means none is available. Only the
		// animation starts here; endAnimationLine updates the model.
		for (int i = 0; i < currentLevel.virus.propagation.ethernet.lastCountLines; i++)
		{
			UnityEngine.Vector2Int houseIndexAndLineIndex = currentLevel.selectHouseAndLineForShowing();
			if (houseIndexAndLineIndex.x != -1 && houseIndexAndLineIndex.y != -1)
			{
				houseObjects[houseIndexAndLineIndex.x].lines[houseIndexAndLineIndex.y].GetComponent<Animator>().SetBool("isShowed", true);
			}
		}
		// Resets the pending count so the same lines are not requested on the next tick.
		// Level.CurrentLevel is the object that setup stored in currentLevel.
		Level.CurrentLevel.virus.propagation.ethernet.lastCountLines = 0;
	}

	private void infectHousesThroughWifi()
	{
		// The concurrency limit is the partAutomatic share of houses, truncated and at least 1.
		// For example, 0.25 × 10 houses allows 2, and 0.05 × 10 allows 1.
		int canInfect = (int)(currentLevel.virus.propagation.wifi.partAutomatic * houses.Count);
		if (canInfect < 1)
		{
			canInfect = 1;
		}
		int countCanInfect = canInfect - autoInfectingHouses.Count;
		if (countCanInfect > 0)
		{
			List<House> findedHouses;
			// Candidates are partly infected houses below the maxPartWindows share that are not
			// already wifi-infecting. They are taken in model order.
			findedHouses = currentLevel.houses.FindAll((House h) => !h.isFullInfected() && !h.isEmptyInfected() && h.partInfectedWindows() < currentLevel.virus.propagation.wifi.maxPartWindows && !autoInfectingHouses.Contains(houses[currentLevel.houses.IndexOf(h)]));
			for (int i = 0; i < Mathf.Min(countCanInfect, findedHouses.Count); i++)
			{
				House houseToInfect = findedHouses[i];
				GameObject house = houses[currentLevel.houses.IndexOf(houseToInfect)];
				infectWindowInHouse(house, true);
			}
		}
	}

	private void connectLinesOnFullHousesIfCan()
	{
		UnityEngine.Vector2Int[] houseIndexAndLineIndexBetweenFullHousesArray = currentLevel.indexHouseAndLinesBetweenFullHouses();
		for (int i = 0; i < houseIndexAndLineIndexBetweenFullHousesArray.Length; i++)
		{
			UnityEngine.Vector2Int indexHouseAndLine = houseIndexAndLineIndexBetweenFullHousesArray[i];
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
			// A speed of 0 freezes every house, window and line animation. A speed of 1 resumes
			// them.
			house.GetComponent<Animator>().speed = toPaused ? 0 : 1;
			int index = houses.IndexOf(house);
			HouseObject houseObject = houseObjects[index];
			foreach (GameObject window in houseObject.windows)
			{
				window.GetComponent<Animator>().speed = toPaused ? 0 : 1;
			}
			foreach (GameObject line in houseObject.lines)
			{
				line.GetComponent<Animator>().speed = toPaused ? 0 : 1;
			}
		}
	}

	public bool isSetuped;

	/// <summary>
	/// Called from Start and every Update. isSetuped ensures setup and its delegate subscriptions
	/// run once.
	/// </summary>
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
		LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
		LevelManager.currentManager.tickDelegate += tick;
		currentLevel = Level.CurrentLevel;
		List<int> windowsOnHouse = new List<int>();
		List<List<Line>> linesOfHouses = new List<List<Line>>();
		houseObjects = new List<HouseObject>();
		foreach (GameObject house in houses)
		{
			// Child order defines the window and line indexes, and these must agree with a saved
			// model.
			int houseIndex = houses.IndexOf(house);
			int windowIndex = 0;
			int lineIndex = 0;
			List<Line> lines = new List<Line>();
			houseObjects.Add(new HouseObject());
			foreach (Transform item in house.transform)
			{
				if (item.gameObject.name.ToLower().Contains("window"))
				{
					item.GetComponent<Window>().animationEnd += endAnimationWindow;
					item.GetComponent<Window>().setupIndexes(houseIndex, windowIndex);
					houseObjects[houseIndex].windows.Add(item.gameObject);
					windowIndex++;
				}
				if (item.gameObject.name.ToLower().Contains("line"))
				{
					houseObjects[houseIndex].lines.Add(item.gameObject);
					item.gameObject.GetComponent<EthernetLine>().animationEnd += endAnimationLine;
					item.gameObject.GetComponent<EthernetLine>().setup(houseIndex, lineIndex);
					lineIndex++;
					if (item.gameObject.GetComponent<EthernetLine>().connectHouse == null)
					{
						throw new Exception("Connect House is Null");
					}
					// Records a line from this house to the index of its connectHouse. A line
					// without connectHouse throws above.
					lines.Add(new Line(houseIndex, houses.IndexOf(item.gameObject.GetComponent<EthernetLine>().connectHouse)));
				}
			}
			windowsOnHouse.Add(windowIndex);
			linesOfHouses.Add(lines);
		}
		// On first load the model is built from the counted windows and lines, and the user is
		// saved. Otherwise animators are restored from the saved states.
		if (!currentLevel.isSetup)
		{
			currentLevel.setupWindowsAndLines(windowsOnHouse, linesOfHouses);
			UserManager.SharedManager.saveCurrentUser();
		}
		else
		{
			for (int i = 0; i < currentLevel.houses.Count; i++)
			{
				House house = currentLevel.houses[i];
				for (int j = 0; j < currentLevel.houses[i].windows.Count; j++)
				{
					if (house.windows[j].state == StateWindow.Infected)
					{
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
						// Playing at normalised time 1 jumps to the end of the infected state, so
						// saved infections appear without replaying.
						houseObjects[i].windows[j].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
					}
					else if (house.windows[j].state == StateWindow.ProcessingInfect)
					{
						if (house.windows[j].isWifiInfecting)
						{
							houses[i].GetComponent<Animator>().SetBool("isWifiInfecting", true);
							autoInfectingHouses.Add(houses[i]);
						}
						// In-progress infections restart their animation and re-register in the
						// tracking lists, so their end event still completes them.
						infectingHouses.Add(houses[i]);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
					}
					else if (house.windows[j].state == StateWindow.ProcessingHealthing)
					{
						healthingWindows.Add(houseObjects[i].windows[j]);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isInfected", true);
						houseObjects[i].windows[j].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
						houseObjects[i].windows[j].GetComponent<Animator>().SetBool("isHealthing", true);
					}
				}
				for (int k = 0; k < currentLevel.houses[i].lines.Count; k++)
				{
					if (house.lines[k].state == StateLine.Visible)
					{
						houseObjects[i].lines[k].GetComponent<Animator>().SetBool("isShowed", true);
						houseObjects[i].lines[k].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.show"), 0, 1f);
					}
					else if (house.lines[k].state == StateLine.IsShowing)
					{
						// Lines still showing replay the show animation from its start.
						houseObjects[i].lines[k].GetComponent<Animator>().SetBool("isShowed", true);
					}
				}
			}
		}
	}
}

/// <summary>
/// Holds a house's window and line objects in child order.
/// </summary>
public class HouseObject
{
	public List<GameObject> windows = new List<GameObject>();

	public List<GameObject> lines = new List<GameObject>();
}
