/*
 * Ethernet upgrade: each progress call adds the level's config profit, truncated to int, to the
 * running lastCountLines total.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class EthernetAbility : Ability
    {
        public int lastCountLines = 0;

        public override void progress()
        {
            base.progress();
            lastCountLines += (int)Config.Modification.SharedConfig.virus.propagation.ethernet.profits[currentLevel - 1];
        }
    }
}
