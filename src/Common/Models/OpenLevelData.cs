/*
 * Identifies an unlocked level by its chapter and level ids; the empty constructor lets
 * deserializers build instances.
 */
using System;
using Config;

namespace Common.Models
{
    [Serializable]
    public class OpenLevelData
    {
        public string chapterId;
        public string levelId;

        public OpenLevelData(string chapterId, string levelId)
        {
            this.chapterId = chapterId;
            this.levelId = levelId;
        }

        public OpenLevelData()
        {
        }

        /// <summary>
        /// Looks the level up in ChapterConfig and returns the next level in the same chapter, or
        /// null when the config entry has no nextLevelId.
        /// </summary>
        public static OpenLevelData getNextLevelDataByLevel(Level level)
        {
            var configLevel = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(level.chapterId, level.levelId);
            if (configLevel.nextLevelId == null)
                return null;
            return new OpenLevelData(level.chapterId, configLevel.nextLevelId);
        }
    }
}
