/*
 * Holds the player's virus state: propagation, profit and code abilities, a display name, and one
 * optional pending upgrade. makeProgressingAbility completes that upgrade by resolving its tab and
 * ability names through getAbilityByName, a reflection walk over public fields.
 * increaseMinigameCoef folds the propagation and profit levels into a multiplier. description
 * joins the three tabs' own descriptions into one text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Managers;

namespace Common.Models
{
    [Serializable]
    public class Virus : ModificationInterface
    {
        public Propagation propagation = new Propagation();
        public Profit profit = new Profit();
        public Codes codes = new Codes();
        public string name = "Hackme";
        public ProgressingAbility progressingAbility;

        public ProgressingAbility getProgressingAbility()
        {
            return this.progressingAbility;
        }

        public ProgressingAbility ProgressingAbility
        {
            get
            {
                return this.progressingAbility;
            }
            set
            {
                this.progressingAbility = value;
            }
        }

		/// <summary>
		/// Each of the seven propagation and profit levels adds a third, then the sum is halved and
		/// 1 is added; code levels do not count. Example: all seven at level 3 sum to 7, giving 7 /
		/// 2 + 1 = 4.5, and all at level 0 give 1.
		/// </summary>
		public float increaseMinigameCoef()
		{
			float allValues = this.propagation.bluetooth.currentLevel / 3f + this.propagation.wifi.currentLevel / 3f + this.propagation.network.currentLevel / 3f + this.propagation.ethernet.currentLevel / 3f;
			allValues += this.profit.theft.currentLevel / 3f + this.profit.spam.currentLevel / 3f + this.profit.control.currentLevel / 3f;
			return allValues / 2 + 1;
		}

        public Ability getAbilityByName(string tabName, string name)
        {
			if (tabName == string.Empty || tabName == null || name == string.Empty || name == null)
			{
				return null;
			}
			
            // Empty or null names return null above; other names match fields case-insensitively,
            // and an unknown tab or ability name throws on the following lines.
            FieldInfo tab = Enumerable.ToList(this.GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == tabName.ToLower());
            FieldInfo ability = Enumerable.ToList(tab.GetValue(this).GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == name.ToLower());
			return (Ability)ability.GetValue(tab.GetValue(this));

        }

        public string description()
        {
            Dictionary<string, string> source = new Dictionary<string, string>();
            source.Add("propagation", this.propagation.description());
            source.Add("profit", this.profit.description());
            source.Add("codes", this.codes.description());

            // Each tab's text is wrapped as key: { text } inside an outer pair of braces, with
            // newlines between the parts, and the blocks are joined by a semicolon and newline.
            return string.Join(";\n", Enumerable.ToArray(Enumerable.Select(source, (KeyValuePair<string, string> x) => "{\n" + x.Key + ": {\n" + x.Value + "\n}\n}")));
        }

        /// <summary>
        /// Turns the remaining tick count into days of 12 ticks, rounded up. Example: 12 ticks
        /// give 1, 25 ticks give 3; zero or fewer give 0.
        /// </summary>
        public int lastCodeTime()
        {
            if (this.codes.countTicksInvisibility > 0)
            {
                return (this.codes.countTicksInvisibility + 11) / 12;
            }

            return 0;
        }

        public bool makeProgressingAbility(bool force = false)
        {
            if (this.progressingAbility != null)
            {
                if (this.progressingAbility.dateFinish < DateTime.Now || force == true)
                {
                    Ability ability = this.getAbilityByName(this.progressingAbility.tabName, this.progressingAbility.abilityName);

                    // A target that does not resolve still clears the pending record, but reports
                    // false, unlike a successful completion.
                    if (ability == null)
                    {
                        this.progressingAbility = null;
                        return false;
                    }

                    ability.progress();
                    this.progressingAbility = null;

                    // On an endless level, a finished code ability drops back to level 0 right
                    // after progressing.
                    if (Level.CurrentLevel.isEndless && this.codes.allCodes.Contains(ability))
                    {
                        ability.currentLevel = 0;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
