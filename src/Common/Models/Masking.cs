/*
 * On progress, this finds by reference which of the current level's masking slots it is. It then
 * lowers decreaseCoefAntivirus by that slot's configured profit fraction for currentLevel, and
 * keeps the result at zero or above.
 */
using System;

namespace Common.Models
{
	[Serializable]
	public class Masking : Ability
	{
		public override void progress()
		{
			base.progress();
			//ReSharper disable once PossibleUnintendedReferenceComparison
			if (Level.CurrentLevel.virus.codes.masking_1 == this)
			{
				// The cut is proportional: a coefficient of 0.5 and a profit of 0.2 give 0.5 - 0.1
				// = 0.4. Each later progress call compounds on the reduced value.
				Level.CurrentLevel.decreaseCoefAntivirus = Level.CurrentLevel.decreaseCoefAntivirus -
				                                           Level.CurrentLevel.decreaseCoefAntivirus *
				                                           Config.Modification.SharedConfig.virus.codes.masking_1
					                                           .profits[currentLevel - 1];
				
			}
			else if (Level.CurrentLevel.virus.codes.masking_2 == this)
			{
				Level.CurrentLevel.decreaseCoefAntivirus = Level.CurrentLevel.decreaseCoefAntivirus -
				                                           Level.CurrentLevel.decreaseCoefAntivirus *
				                                           Config.Modification.SharedConfig.virus.codes.masking_2
					                                           .profits[currentLevel - 1];
			}
			else if (Level.CurrentLevel.virus.codes.masking_3 == this)
			{
				Level.CurrentLevel.decreaseCoefAntivirus = Level.CurrentLevel.decreaseCoefAntivirus -
				                                           Level.CurrentLevel.decreaseCoefAntivirus *
				                                           Config.Modification.SharedConfig.virus.codes.masking_3
					                                           .profits[currentLevel - 1];
			}

			// A profit above 1 would make the coefficient negative, so it is clamped to 0.
			if (Level.CurrentLevel.decreaseCoefAntivirus < 0)
			{
				Level.CurrentLevel.decreaseCoefAntivirus = 0;
			}
		}
	}
}
