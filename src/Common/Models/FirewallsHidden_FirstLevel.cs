/*
 * First-minigame firewall upgrade: each progress call subtracts the level's config profit from
 * procentHidden, so positive config values lower it.
 */
using System;
using Config;

namespace Common.Models
{
    [Serializable]
    public class FirewallsHidden_FirstLevel : Ability
    {
        public double procentHidden;

        public override void progress()
        {
            base.progress();
            procentHidden += (-1) * Config.UserModification.SharedConfig.firstMinigame.firewallsHidden.profits[currentLevel - 1];
        }
    }
}
