/*
 * Network spreading upgrade: after the base progress call, chance and countAutomatic are
 * overwritten, not added to, from config arrays indexed by currentLevel - 1.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class NetworkAbility : PhoneAbility
    {
        public override void progress()
        {
            base.progress();
            chance = Config.Modification.SharedConfig.virus.propagation.network.profits[currentLevel - 1];
            countAutomatic = Config.Modification.SharedConfig.virus.propagation.network.increaseCountAutomatic[currentLevel - 1];
        }
    }
}
