/*
 * Holds a player's account and progress: bitcoins, modifications, unlocked and passed levels, the
 * ad setting and the auth token. It serializes through ISerializable: GetObjectData writes eight
 * named values, and the protected constructor reads them back through parseUser, which reports
 * each missing key to analytics. SignUpResponse reuses parseUser. Level progress merges through
 * addOpenLevel and addPassedLevel, which keep one entry per chapter and level pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common.Managers;
using Config;
using HackmeGameUtils;
using Newtonsoft.Json;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Models;
using UnityEngine;

namespace Common.Models
{
    [Serializable]
    public class User : ISerializable, ObjectWithMoneyInterface
    {
        public double countBitcoins;

        /// <summary>
        /// NonSerialized, so it is not restored when a user is deserialized.
        /// </summary>
        [NonSerialized] public Level lastLevelData;

        /// <summary>
        /// Static, so it belongs to no single User and is not serialized; signOut replaces it with
        /// an empty list.
        /// </summary>
        public static LoadingList<ArchiveLevel> myMaps = new LoadingList<ArchiveLevel>();

        public bool disableAds;

        public UserModification modification;

        public List<OpenLevelData> openLevels = new List<OpenLevelData>();
        public List<PassedLevelData> passedLevels = new List<PassedLevelData>();
        public string token;
        public string username;
        /// <summary>
        /// Set when the token key is missing during deserialization; it is not serialized itself.
        /// </summary>
        [NonSerialized] public bool tokenExpired;
        public DateTime lastDateTimePlay = DateTime.MinValue;

        protected User(SerializationInfo info, StreamingContext context)
        {
            parseUser(info, context);
        }

        public User()
        {
        }

        /// <summary>
        /// Keys must match those written in GetObjectData. The first five fields are assigned
        /// defaults when their key is missing; for modification, username and token the absence is
        /// only reported, and a missing token also sets tokenExpired.
        /// </summary>
        protected void parseUser(SerializationInfo info, StreamingContext context)
        {
            if (!info.TryGetValue("countBitcoins", out countBitcoins))
            {
                countBitcoins = 0;
                AnalyticsManager.SharedManager.didExceptSerializeUser("countBitcoins");
            }

            if (!info.TryGetValue("passedLevels", out passedLevels))
            {
                passedLevels = new List<PassedLevelData>();
                AnalyticsManager.SharedManager.didExceptSerializeUser("passedLevels");
            }

            if (!info.TryGetValue("openLevels", out openLevels))
            {
                openLevels = new List<OpenLevelData>();
                AnalyticsManager.SharedManager.didExceptSerializeUser("openLevels");
            }

            if (!info.TryGetValue("lastDateTimePlay", out lastDateTimePlay))
            {
                lastDateTimePlay = DateTime.MinValue;
                AnalyticsManager.SharedManager.didExceptSerializeUser("lastDateTimePlay");
            }

            if (!info.TryGetValue("disableAds", out disableAds))
            {
                disableAds = false;
                AnalyticsManager.SharedManager.didExceptSerializeUser("disableAds");
            }


            if (!info.TryGetValue("modification", out modification))
            {
                AnalyticsManager.SharedManager.didExceptSerializeUser("modification");
            }

            if (!info.TryGetValue("username", out username))
            {
                AnalyticsManager.SharedManager.didExceptSerializeUser("username");
            }

            if (!info.TryGetValue("token", out token))
            {
                AnalyticsManager.SharedManager.didExceptSerializeUser("token");
                tokenExpired = true;
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("countBitcoins", countBitcoins);
            info.AddValue("passedLevels", passedLevels);
            info.AddValue("lastDateTimePlay", lastDateTimePlay);
            info.AddValue("openLevels", openLevels);
            info.AddValue("disableAds", disableAds);
            info.AddValue("modification", modification);
            info.AddValue("token", token);
            info.AddValue("username", username);
        }

        /// <summary>
        /// The user counts as signed in when the token is neither null nor empty; signOut sets it
        /// to null.
        /// </summary>
        public bool isAuth()
        {
            return token != null && token != "";
        }

        /// <summary>
        /// Clears the token and the loaded map list; money and level progress stay on the user.
        /// </summary>
        public void signOut()
        {
            token = null;
            myMaps = new LoadingList<ArchiveLevel>();
        }

        public double CountMoney
        {
            get { return countBitcoins; }
            set { countBitcoins = value; }
        }

        /// <summary>
        /// Adds the level unless an entry with the same chapter and level ids already exists.
        /// </summary>
        public void addOpenLevel(OpenLevelData data)
        {
            if (openLevels.Find(lev => lev.chapterId == data.chapterId && lev.levelId == data.levelId) == null)
                openLevels.Add(data);
        }

        /// <summary>
        /// Merges a result into passedLevels. A new chapter and level pair is stored as given. For
        /// a repeat, the lower tick count is kept and the new achievements replace the old ones
        /// only when more of them are opened. E.g. a stored 40 ticks with 2 opened, merged with 35
        /// ticks and 1 opened, becomes 35 ticks with the old achievements. Returns the stored
        /// entry.
        /// </summary>
        public PassedLevelData addPassedLevel(PassedLevelData data)
        {
            var find = passedLevels.Find(lev => lev.chapterId == data.chapterId && lev.levelId == data.levelId);
            if (find == null)
            {
                passedLevels.Add(data);
                find = data;
            }
            else
            {
                find.ticks = Mathf.Min(data.ticks, find.ticks);
                if (data.achivements.FindAll(b => b.isOpened).Count > find.achivements.FindAll(b => b.isOpened).Count)
                    find.achivements = data.achivements;
            }

            return find;
        }
    }
}
