/*
 * Stores the player's upgrade state for the first and third minigames, plus at most one pending
 * upgrade. makeProgressingAbility completes that upgrade once its finish time has passed, or at
 * once when forced. It finds the target through getAbilityByName, which walks public fields by
 * name using reflection. Completion clears the pending record and saves the current user through
 * UserManager.
 */
using System;
using Common.Managers;
using System.Linq;
using System.Reflection;

namespace Common.Models
{
    [Serializable]
    public class UserModification : ModificationInterface
    {
        public ProgressingAbility progressingAbility;
		public ThirdMinigameModification thirdMinigame = new ThirdMinigameModification();
		public FirstMinigameModification firstMinigame = new FirstMinigameModification();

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
        /// Returns true only when a pending upgrade was finished; the record is cleared and the
        /// user saved even if no ability matched the stored names.
        /// </summary>
        public bool makeProgressingAbility(bool force = false)
        {
            if (this.progressingAbility != null)
            {
                if (this.progressingAbility.dateFinish < DateTime.Now || force == true)
                {
					Ability ability = this.getAbilityByName(this.progressingAbility.tabName, this.progressingAbility.abilityName);

                    if (ability != null)
                    {
						ability.progress();
                    }

					this.progressingAbility = null;

					UserManager.SharedManager.saveCurrentUser();

                    return true;
                }
            }

            return false;
        }

        public string description()
        {
            return string.Empty;
        }

        public Ability getAbilityByName(string tabName, string name)
        {
			if (tabName == null || name == null || tabName == string.Empty || name == string.Empty)
			{
				return null;
			}

            // Names match case-insensitively; a tab or ability name with no matching public field
            // leaves a null FieldInfo, and the following lines throw.
            FieldInfo tab = Enumerable.ToList(this.GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == tabName.ToLower());
            FieldInfo ability = Enumerable.ToList(tab.GetValue(this).GetType().GetFields()).Find((FieldInfo x) => x.Name.ToLower() == name.ToLower());

			return (Ability)ability.GetValue(tab.GetValue(this));
        }
    }
}
