/*
 * Third-minigame control upgrade: each level sets angular outright but adds to control, and
 * angular stays 0.5 until the first progress call.
 */
using System;
using Config;

namespace Common.Models
{
    [Serializable]
    public class ControlPlayer : Ability
    {
        public double control = 0;
        public double angular = 0.5;

        public override void progress()
        {
            base.progress();
            angular = Config.UserModification.SharedConfig.thirdMinigame.controlPlayer.angulars[currentLevel - 1];
            control += Config.UserModification.SharedConfig.thirdMinigame.controlPlayer.profits[currentLevel - 1];
        }
    }
}
