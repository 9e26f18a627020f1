/*
 * Wifi upgrade: each progress call replaces partAutomatic and maxPartWindows with the config
 * values for the new level; Level.forceVirus multiplies partAutomatic by the house count.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class WifiAbility : Ability
    {
        public double partAutomatic;
        public double maxPartWindows;

        public override void progress()
        {
            base.progress();
            partAutomatic = Config.Modification.SharedConfig.virus.propagation.wifi.profits[currentLevel - 1];
            maxPartWindows = Config.Modification.SharedConfig.virus.propagation.wifi.partWindows[currentLevel - 1];
        }
    }
}
