/*
 * Theft profit upgrade: each progress call adds the new level's config profit and detection onto
 * the running increaseCoeff and detection.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class TheftAbility : ProfitAbility
    {
        public override void progress()
        {
            base.progress();
            increaseCoeff += Config.Modification.SharedConfig.virus.profit.theft.profits[currentLevel - 1];
            detection += Config.Modification.SharedConfig.virus.profit.theft.detections[currentLevel - 1];
        }
    }
}
