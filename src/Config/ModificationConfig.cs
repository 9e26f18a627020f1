/*
 * Defines the static upgrade tables for virus abilities, read from the JSON text asset
 * "Config/modification" into Modification.SharedConfig. Each Ability carries per-level prices,
 * durations and profits indexed by level. Subclasses add extra per-level arrays or change how
 * profit text is formatted. Virus groups abilities into propagation, profit and codes tabs, the
 * same field names the player's Common.Models.Virus uses, so getAbilityByName resolves a stored
 * tab and ability name against this config.
 */
using System;
using System.Reflection;
using Common.Managers;
using System.Linq;
using Common.Models;
using UnityEngine;

namespace Config
{
    [Serializable]
    public class PhoneAbility : Ability
    {
        public int[] increaseCountAutomatic;
    }

    [Serializable]
    public class ProfitAbility : Ability
    {
        public double[] detections;

        public override string profit(int level)
        {
            // Profit is stored as a fraction and shown as a signed percentage: 0.25 at the given
            // level reads "+25%".
            return "+" + (this.profits[level] * 100).ToString() + "%";
        }
    }

    [Serializable]
    public class WifiAbility : Ability
    {
        public double[] partWindows;

        public override string profit(int level)
        {
            return "+" + (this.profits[level] * 100).ToString() + "%";
        }
    }

    [Serializable]
    public class RollbackAbility : Ability
    {
        public override string profit(int level)
        {
            // Shown as the bare number, with no sign or percent.
            return this.profits[level].ToString();
        }
    }

    [Serializable]
    public class MaskingAbility : Ability
    {
        public override string profit(int level)
        {
            return "+" + (this.profits[level] * 100).ToString() + "%";
        }
    }

    [Serializable]
    public class Ability
    {
        public string descriptionKey;
        public int[] prices;
        public string profitKey;
        public double[] profits;
        public string title;
        public int[] duration;
        public int maxLevel;

        /// <summary>
        /// The base format prefixes a plus sign, so 2 reads "+2"; level must lie within profits, or
        /// indexing throws.
        /// </summary>
        public virtual string profit(int level)
        {
            return "+" + this.profits[level];
        }
    }

    [Serializable]
    public class Profit
    {
        public ProfitAbility theft;
        public ProfitAbility spam;
        public ProfitAbility control;
    }

    [Serializable]
    public class Codes
    {
        public Ability invisibility_1;
        public Ability invisibility_2;
        public Ability invisibility_3;
        public MaskingAbility masking_1;
        public MaskingAbility masking_2;
        public MaskingAbility masking_3;
        public RollbackAbility rollback_1;
        public RollbackAbility rollback_2;
        public RollbackAbility rollback_3;
    }

    [Serializable]
    public class Propagation
    {
        public Ability ethernet;
        public WifiAbility wifi;
        public PhoneAbility bluetooth;
        public PhoneAbility network;
    }

    [Serializable]
    public class Virus : ModificationInterface
    {
        public Propagation propagation;
        public Profit profit;
        public Codes codes;

        public Ability getAbilityByName(string tabName, string name)
        {
            // Case-insensitive field lookup with no null or empty guard; an unknown tab or ability
            // name throws.
            FieldInfo tab = Enumerable.ToList(this.GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == tabName.ToLower());
            FieldInfo ability = Enumerable.ToList(tab.GetValue(this).GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == name.ToLower());

            return (Ability)ability.GetValue(tab.GetValue(this));
        }
    }

    [Serializable]
    public class Modification
    {
        public Virus virus;
        static private Modification sharedConfig;

        static public Modification SharedConfig
        {
            get
            {
                // Parsed once on first access and then reused from the static field.
                if (sharedConfig == null)
                {
                    string path = "Config/modification";
                    var jsonString = Resources.Load<TextAsset>(path);
                    sharedConfig = JsonUtility.FromJson<Modification>(jsonString.text);
                }

                return sharedConfig;
            }
        }
    }
}
