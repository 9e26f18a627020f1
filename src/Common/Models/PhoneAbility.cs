/*
 * Base for phone-spreading upgrades, holding a chance and an automatic count.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class PhoneAbility : Ability
    {
        public double chance;
        public int countAutomatic;
    }
}
