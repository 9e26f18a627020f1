/*
 * Wall upgrade for the third minigame: each progress call subtracts the level's config profit from
 * procentHidden.
 */
using System;
using Config;

namespace Common.Models
{
    [Serializable]
    public class WallsHidden : Ability
    {
        public double procentHidden;

        public override void progress()
        {
            base.progress();
            procentHidden += (-1) * Config.UserModification.SharedConfig.thirdMinigame.wallsHidden.profits[currentLevel - 1];
        }
    }
}
