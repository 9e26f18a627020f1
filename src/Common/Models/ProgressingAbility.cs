/*
 * Records one ability upgrade in progress: the tab field and ability field names it targets, when
 * it completes, and a skip price that the constructor leaves at 0.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class ProgressingAbility
    {
        public string tabName;
        public string abilityName;
        public DateTime dateFinish;
        public double priceSkip;

        public ProgressingAbility(string tabName, string abilityName, DateTime dateFinish)
        {
            this.tabName = tabName;
            this.abilityName = abilityName;
            this.dateFinish = dateFinish;
        }
    }
}
