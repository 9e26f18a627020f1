/*
 * Describes chapters and their levels as loaded from the JSON text asset "Config/chapters"; field
 * names must match the JSON keys for JsonUtility to fill them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Config
{
    [Serializable]
    public class LevelDescription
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
        public bool existHardLevel;
        public string nameImage;
    }

    [Serializable]
    public class Chapter
    {
        public string id;
        public string name;
        public List<LevelDescription> levels;
    }

    [Serializable]
    public class ChapterConfig
    {
        public List<Chapter> chapters;
        static private ChapterConfig sharedConfig;

        static public ChapterConfig SharedConfig
        {
            get
            {
                // Loaded on first access and then kept in the static field; a missing asset leaves
                // jsonString null, and reading its text throws.
                if (sharedConfig == null)
                {
                    string path = "Config/chapters";
                    var jsonString = Resources.Load<TextAsset>(path);
                    sharedConfig = JsonUtility.FromJson<ChapterConfig>(jsonString.text);
                }

                return sharedConfig;
            }
        }

        public LevelDescription getLevelByChapterAndLevelIds(string chapterId, string levelId)
        {
            // A missing chapter id throws when .levels is read; a missing level id returns null.
            return this.chapters.Find(delegate (Chapter ch)
            {
                return ch.id == chapterId;
            }).levels.Find(delegate (LevelDescription lev)
                {
                    return lev.id == levelId;
                });
        }
    }
}
