/*
 * Control profit upgrade: each progress call adds the new level's config profit and detection onto
 * the running increaseCoeff and detection.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class ControlAbility : ProfitAbility
    {
        public override void progress()
        {
            base.progress();
            increaseCoeff += Config.Modification.SharedConfig.virus.profit.control.profits[currentLevel - 1];
            detection += Config.Modification.SharedConfig.virus.profit.control.detections[currentLevel - 1];
        }
    }
}
