/*
 * Reports gameplay and purchase activity to Unity Analytics. One persistent component builds a
 * dictionary of values for each moment: playing, buying a modification, winning or losing a level,
 * and making a purchase. It sends each dictionary as a named custom event. The four level events
 * read Level.CurrentLevel when they are called, so they need that level to be set. The purchase
 * event reads the current user from UserManager.SharedManager instead. Events still queued are
 * flushed when the component is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Analytics;
using Models;

public class AnalyticsManager : MonoBehaviour
{
	/// <summary>
	/// Holds the instance that Awake accepted first; later copies destroy themselves instead of
	/// replacing it.
	/// </summary>
	public static AnalyticsManager SharedManager;

	/// <summary>
	/// Key strings are shared by several events so that the same value is reported under the same
	/// name in each of them.
	/// </summary>
	public static string ProgressKey = "Progress";
	public static string ForceAntivirusKey = "ForceAntivirusKey";
	public static string ForceVirusKey = "ForceVirusKey";
	public static string ChapterIdKey = "Chapter Id";
	public static string LevelIdKey = "Level Id";
	public static string CountMoneyKey = "Count Money";
	public static string VirusDataKey = "Current Virus Data";

	void Start()
	{
		// Keeps the manager alive across scene loads, which is why Awake has to reject copies that
		// a reloaded scene creates.
		DontDestroyOnLoad(gameObject);
	}

	void Awake()
	{
		// A second instance, for example one placed in a scene that is loaded again, removes its
		// own GameObject and leaves SharedManager unchanged.
		if (SharedManager != null && SharedManager != this)
		{
			Destroy(gameObject);
		}
		else
		{
			SharedManager = this;
		}
	}

	void Update()
	{

	}

	public void didPlayLevelEvent()
	{
		Dictionary<string, object> newEvent = new Dictionary<string, object>();

		newEvent.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
		newEvent.Add(LevelIdKey, Level.CurrentLevel.levelId);
		newEvent.Add(ProgressKey, Level.CurrentLevel.procentInfected());
		newEvent.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());

		// Dictionary.Add throws on a repeated key, so each key must be added only once per event.
		Analytics.CustomEvent("Play Level", newEvent);
	}

	public void didBuyModificationEvent(string type, string name, int price)
	{
		Dictionary<string, object> newEvent = new Dictionary<string, object>();

		newEvent.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
		newEvent.Add(LevelIdKey, Level.CurrentLevel.levelId);
		newEvent.Add(ProgressKey, Level.CurrentLevel.procentInfected());
		newEvent.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
		newEvent.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());
		newEvent.Add("Type", type);
		newEvent.Add("Name", name);
		newEvent.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
		newEvent.Add("Price", price);
		// The virus state is sent as the single value returned by description() rather than as
		// separate fields.
		newEvent.Add(VirusDataKey, Level.CurrentLevel.virus.description());

		Analytics.CustomEvent("Buy Modification", newEvent);
	}

	public void didWinLevelEvent()
	{
		Dictionary<string, object> newEvent = new Dictionary<string, object>();

		newEvent.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
		newEvent.Add(LevelIdKey, Level.CurrentLevel.levelId);
		newEvent.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
		newEvent.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());
		newEvent.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
		newEvent.Add("Ticks", Level.CurrentLevel.countTicks);
		newEvent.Add(VirusDataKey, Level.CurrentLevel.virus.description());
		// Counts opened secrets against all secrets, so a level with 3 of 10 opened reports 3 and
		// 10.
		newEvent.Add("Open Achievements", Level.CurrentLevel.secrets.FindAll(x => x.isOpened).Count);
		newEvent.Add("All Achievements", Level.CurrentLevel.secrets.Count);

		Analytics.CustomEvent("Win Level", newEvent);
	}

	public void didLoseLevelEvent()
	{
		Dictionary<string, object> newEvent = new Dictionary<string, object>();

		newEvent.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
		newEvent.Add(LevelIdKey, Level.CurrentLevel.levelId);
		newEvent.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
		newEvent.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());
		newEvent.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
		newEvent.Add("Ticks", Level.CurrentLevel.countTicks);
		newEvent.Add(VirusDataKey, Level.CurrentLevel.virus.description());

		Analytics.CustomEvent("Lose Level", newEvent);
	}

	public void didBuyPurchase(string namePurchase)
	{
		Dictionary<string, object> newEvent = new Dictionary<string, object>();

		newEvent.Add("Name Purchase", namePurchase);
		// Records the user's bitcoin count at the moment this method is called.
		newEvent.Add("Last Bitcoins", UserManager.SharedManager.currentUser.countBitcoins);

		Analytics.CustomEvent("Buy Purchase", newEvent);
	}

	void OnDestroy()
	{
		// Flushing here sends queued events before the instance goes away; a duplicate destroyed
		// in Awake also flushes.
		Analytics.FlushEvents();
	}
}
