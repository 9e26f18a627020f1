/*
 * Records a finished level: its ids, the ticks it took and its secrets. It is built either from a
 * Level at the end of play or from ids alone with zero ticks and no secrets.
 */
using System;
using System.Collections.Generic;
using Config;

namespace Common.Models
{
    [Serializable]
    public class PassedLevelData
    {
        public string chapterId;
        public string levelId;
        public int ticks;
        public List<Secret> achivements;

        public PassedLevelData(Level level)
        {
            chapterId = level.chapterId;
            levelId = level.levelId;
            ticks = level.countTicks;
            // Shares the level's list instead of copying it, so later changes to the level's
            // secrets also appear here.
            achivements = level.secrets;
        }

        public PassedLevelData(string chapterId, string levelId)
        {
            this.chapterId = chapterId;
            this.levelId = levelId;
            ticks = 0;
            achivements = new List<Secret>();
        }

        public PassedLevelData()
        {
        }
    }
}
