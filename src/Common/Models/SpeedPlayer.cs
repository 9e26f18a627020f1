/*
 * First-minigame speed upgrade: each progress call adds the level's config profit to the running
 * control value.
 */
using System;
using Config;

namespace Common.Models
{
    [Serializable]
    public class SpeedPlayer : Ability
    {
        public double control;

        public override void progress()
        {
            base.progress();
            control += Config.UserModification.SharedConfig.firstMinigame.speedPlayer.profits[currentLevel - 1];
        }
    }
}
