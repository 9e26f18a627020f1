/*
 * Base for profit upgrades, holding a money coefficient bonus and a detection amount.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class ProfitAbility : Ability
    {
        public double increaseCoeff;
        public double detection;
    }
}
