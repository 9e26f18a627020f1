/*
 * Sends gameplay and purchase events to two backends at once, Unity Analytics and Flurry, through
 * one shared instance. The constructor sets Flurry's log level, starts the Flurry session and
 * records once whether the device is rooted. Each event method fills an object-valued dictionary
 * from the current level or current user, sends it as-is to Unity Analytics, and sends a
 * string-converted copy to Flurry. Level events read Level.CurrentLevel, and store events read
 * UserManager.SharedManager.currentUser.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;
using FlurryAnalytics;
using Common.Models;
using System.Linq;
using HackmeGameUtils;
using UnityEngine;

namespace Common.Managers
{
    public class AnalyticsManager
    {
        /// <summary>
        /// Set once in the constructor from Utils.IsRoot and sent only with didBuyPurchase. It is
        /// public, so other code can read or overwrite it.
        /// </summary>
        public bool isRoot = false;

        /// <summary>
        /// Created eagerly by the static initializer, so the Flurry session starts as soon as the
        /// class is first touched.
        /// </summary>
        public static AnalyticsManager SharedManager = new AnalyticsManager();

        /// <summary>
        /// Shared parameter names used as keys in both backends' payloads, so renaming one renames
        /// that parameter in every event that uses it.
        /// </summary>
        public static string ProgressKey = "Progress";
        public static string ForceAntivirusKey = "ForceAntivirusKey";
        public static string ForceVirusKey = "ForceVirusKey";
        public static string ChapterIdKey = "Chapter Id";

        public static string LevelIdKey = "Level Id";
        public static string CountMoneyKey = "Count Money";
        public static string VirusDataKey = "Current Virus Data";
        public static string UserDataKey = "Current User Data";

        /// <summary>
        /// The Flurry backend, which receives every event alongside Unity Analytics.
        /// </summary>
        private IAnalytics service;

        public AnalyticsManager()
        {
            service = Flurry.Instance;
            service.SetLogLevel(LogLevel.CriticalOnly);
            // Separate API keys are passed for iOS and Android.
            service.StartSession("YOUR_FLURRY_IOS_API_KEY", "YOUR_FLURRY_ANDROID_API_KEY");

            // Root status is checked only here, once per instance, and logged to the Unity
            // console.
            isRoot = Utils.IsRoot();
            Debug.Log("Root is " + isRoot);
        }

        /// <summary>
        /// Пользователь начал играть уровень
        /// </summary>
        public void didPlayLevelEvent()
        {
            // Dereferences Level.CurrentLevel with no null check, so calling this with no current
            // level throws. The same holds for every level-based event below.
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add(ProgressKey, Level.CurrentLevel.procentInfected());
            dict.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());

            Analytics.CustomEvent("Play Level", dict);
            // Same event name and payload for both backends, with Flurry receiving the values as
            // strings via getStringDictionary.
            service.LogEvent("Play Level", getStringDictionary(dict));
        }

        /// <summary>
        /// Игровой тип миниигры
        /// </summary>
        /// <param name="type">Тип игры</param>
        public void didPlayMinigameType(MinigameType type)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add(ProgressKey, Level.CurrentLevel.procentInfected());
            dict.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());

            // The enum is stored as the value itself for Unity Analytics and becomes its ToString
            // name for Flurry.
            dict.Add("Type", type);

            Analytics.CustomEvent("Play Minigame", dict);
            service.LogEvent("Play Minigame", getStringDictionary(dict));
        }

        /// <summary>
        /// Эвент начала уровня
        /// </summary>
        public void didStartLevelEvent()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);

            Analytics.CustomEvent("Start Level", dict);
            service.LogEvent("Start Level", getStringDictionary(dict));
        }

        /// <summary>
        /// Эвент окончания уровня
        /// </summary>
        public void didEndLevelEvent()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add("Ticks", Level.CurrentLevel.countTicks);
            dict.Add(CountMoneyKey, Level.CurrentLevel.countMoney);

            // Logged under the name "Go to menu from pause", carrying tick and money counts from
            // the moment the level is left.
            Analytics.CustomEvent("Go to menu from pause", dict);
            service.LogEvent("Go to menu from pause", getStringDictionary(dict));
        }

        /// <summary>
        /// Эвент шага вывода информации на странице вывода инфо
        /// </summary>
        public void didStepLevelTutorial(int step, string name)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            // The step is formatted with "N0", giving a whole number with culture group
            // separators, so 1234 becomes "1,234" in an English culture.
            dict.Add("Step Tutorial", step.ToString("N0"));
            dict.Add("Name Level", name);

            Analytics.CustomEvent("Step Tutorial In Level", dict);
            service.LogEvent("Step Tutorial In Level", getStringDictionary(dict));
        }

        /// <summary>
        /// Событие - игрок купил модификацию на уровне.
        /// </summary>
        public void didBuyModificationEvent(string type, string name, int price)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add(ProgressKey, Level.CurrentLevel.procentInfected());
            dict.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
            dict.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());

            dict.Add("Type", type);
            dict.Add("Name", name);
            dict.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
            dict.Add("Price", price);
           
            // Attaches the text summary of the level's virus, so virus must be non-null when a
            // purchase is logged.
            dict.Add(VirusDataKey, Level.CurrentLevel.virus.description());

            Analytics.CustomEvent("Buy Modification", dict);
            service.LogEvent("Buy Modification", getStringDictionary(dict));
        }

        /// <summary>
        /// Событие - игрок купил модификацию в магазине.
        /// </summary>
        public void didBuyUserModificationEvent(string type, string name, int price)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add("Type", type);
            dict.Add("Name", name);
            // Uses the user's bitcoin balance instead of level money, so this event reads no level
            // data.
            dict.Add(CountMoneyKey, UserManager.SharedManager.currentUser.countBitcoins);
            dict.Add("Price", price);

            dict.Add(UserDataKey, UserManager.SharedManager.currentUser.modification.description());

            Analytics.CustomEvent("Buy User Modification", dict);
            service.LogEvent("Buy User Modification", getStringDictionary(dict));
        }

        /// <summary>
        /// Событие - игрок выиграл уровень.
        /// </summary>
        public void didWinLevelEvent()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
            dict.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());
            dict.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
            dict.Add("Ticks", Level.CurrentLevel.countTicks);
            dict.Add(VirusDataKey, Level.CurrentLevel.virus.description());
            // Counts the opened secrets against the total; for example, 3 opened out of 10 sends 3
            // and 10.
            dict.Add("Open Achievements", Level.CurrentLevel.secrets.FindAll(x => x.isOpened).Count);
            dict.Add("All Achievements", Level.CurrentLevel.secrets.Count);

            Analytics.CustomEvent("Win Level", dict);
            service.LogEvent("Win Level", getStringDictionary(dict));
        }

        /// <summary>
        /// Событие - игрок проиграл уровень.
        /// </summary>
        public void didLoseLevelEvent()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add(ChapterIdKey, Level.CurrentLevel.chapterId);
            dict.Add(LevelIdKey, Level.CurrentLevel.levelId);
            dict.Add(ForceAntivirusKey, Level.CurrentLevel.forceAntivirus());
            dict.Add(ForceVirusKey, Level.CurrentLevel.forceVirus());
            dict.Add(CountMoneyKey, Level.CurrentLevel.countMoney);
            dict.Add("Ticks", Level.CurrentLevel.countTicks);
            dict.Add(VirusDataKey, Level.CurrentLevel.virus.description());

            Analytics.CustomEvent("Lose Level", dict);
            service.LogEvent("Lose Level", getStringDictionary(dict));
        }

        /// <summary>
        /// Событие - пользователь совершил покупку в магазине.
        /// </summary>
        /// <param name="namePurchase">Имя покупки (id)</param>
        public void didBuyPurchase(string namePurchase)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict.Add("Name Purchase", namePurchase);
            dict.Add("Last Bitcoins", UserManager.SharedManager.currentUser.countBitcoins);
            // Root status is sent with store purchases so they can be split by rooted devices.
            dict.Add("Is Root", isRoot);

            Analytics.CustomEvent("Buy Purchase", dict);
            service.LogEvent("Buy Purchase", getStringDictionary(dict));
        }

        private void OnDestroy()
        {
            Analytics.FlushEvents();
        }

        /// <summary>
        /// Builds the string-valued copy for Flurry: strings are copied as-is and everything else
        /// goes through ToString, so true becomes "True" and 250 becomes "250". A null value throws
        /// here.
        /// </summary>
        private Dictionary<string, string> getStringDictionary(Dictionary<string, object> dict)
        {
            Dictionary<string, string> newDict = new Dictionary<string, string>();
            foreach (var elem in dict.Keys)
            {
                if (dict[elem] is string)
                {
                    newDict.Add(elem, (string)dict[elem]);
                }
                else
                {
                    newDict.Add(elem, dict[elem].ToString());
                }
            }
            return newDict;
        }

        /// <summary>
        /// Событие - исключение при десериализации данных.
        /// </summary>
        public void didExceptSerializeUser(string name)
        {
            // Sends only the field name and reads no level or user data.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("Name field", name);
            Analytics.CustomEvent("Except Serialize User", dict);
            service.LogEvent("Except Serialize User", getStringDictionary(dict));
        }
    }
}
