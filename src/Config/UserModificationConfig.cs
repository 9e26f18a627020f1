/*
 * Defines the upgrade tables for the first and third minigames, read from the JSON text asset
 * "Config/userModification" into UserModification.SharedConfig. Ability tables come from the JSON.
 * The third minigame's ten skins are instead built in code by the ThirdMinigame constructor from
 * fixed title keys and prices. getAbilityByName resolves a tab and ability name against these
 * fields by reflection.
 */
using System;
using System.Collections.Generic;
using Common.Managers;
using UnityEngine;
using System.Linq;
using System.Reflection;
using Common.Models;

namespace Config
{
    [Serializable]
    public class SkinAbility : Ability
    {
        public int id;

    }

    [Serializable]
    public class UserModificationAbility : Ability
    {
        public override string profit(int level)
        {
            // Unsigned percentage: 0.5 reads "50%".
            return (this.profits[level] * 100).ToString() + "%";
        }
    }

    [Serializable]
    public class ControlPlayerAbility : Ability
    {
        public double[] angulars;

        public override string profit(int level)
        {
            return "+" + (this.profits[level] * 100).ToString() + "%";
        }
    }

    [Serializable]
    public class ThirdMinigame
    {
        public ControlPlayerAbility controlPlayer;
        public UserModificationAbility firewallsHidden;
        public UserModificationAbility wallsHidden;
        /// <summary>
        /// Marked NonSerialized, so skins never come from the JSON; only the constructor fills the
        /// list.
        /// </summary>
        [NonSerialized]
        public List<SkinAbility> skins;

        [NonSerialized]
        int[] pricesSkins = new int[11] { 0, 150, 180, 250, 280, 320, 380, 420, 700, 800, 1000 };

        string[] titles = new string[] {
            "usermodif.skins.simple",
            "usermodif.skins.stop",
            "usermodif.skins.cross",
            "usermodif.skins.hack",
            "usermodif.skins.gun",
            "usermodif.skins.donut",
            "usermodif.skins.burger",
            "usermodif.skins.star",
            "usermodif.skins.grenade",
            "usermodif.skins.fish"
        };

        /// <summary>
        /// Builds one SkinAbility per title: a single level, no profit or duration, id equal to its
        /// index, and the price from pricesSkins at the same index. Skin 0 is free and skin 1 costs
        /// 150.
        /// </summary>
        public ThirdMinigame()
        {
            this.skins = new List<SkinAbility>();

            for (int i = 0; i < 10; i++)
            {
                SkinAbility ability = new SkinAbility();
                ability.maxLevel = 1;
                ability.title = this.titles[i];
                ability.descriptionKey = "usermodif.skins.description";
                ability.profits = new double[1];
                ability.prices = new int[1] { this.pricesSkins[i] };
                ability.profitKey = string.Empty;
                ability.duration = new int[1];
                ability.id = i;

                this.skins.Add(ability);
            }
        }
    }

    [Serializable]
    public class FirstMinigame
    {
        public UserModificationAbility speedPlayer;
        public UserModificationAbility firewallsHidden;
    }

    [Serializable]
    public class UserModification : ModificationInterface
    {
        public ThirdMinigame thirdMinigame;
        public FirstMinigame firstMinigame;
        static private UserModification sharedConfig;

        static public UserModification SharedConfig
        {
            get
            {
                // Parsed once from the text asset on first access and reused afterwards.
                if (sharedConfig == null)
                {
                    string path = "Config/userModification";
                    var jsonString = Resources.Load<TextAsset>(path);
                    sharedConfig = JsonUtility.FromJson<UserModification>(jsonString.text);
                }

                return sharedConfig;
            }
        }

        public Ability getAbilityByName(string tabName, string name)
        {
            // Case-insensitive field match with no null or empty guard; an unknown tab or ability
            // name throws.
            FieldInfo tab = Enumerable.ToList(this.GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == tabName.ToLower());
            FieldInfo ability = Enumerable.ToList(tab.GetValue(this).GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == name.ToLower());

            return (Ability)ability.GetValue(tab.GetValue(this));
        }
    }
}
