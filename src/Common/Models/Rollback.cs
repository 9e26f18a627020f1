/*
 * On progress, this finds which rollback slot it is and adds ticksByForceAntivirus of that slot's
 * configured profit to the current level's ticksLivingAntivirus, with zero as the floor.
 */
using System;

namespace Common.Models
{
	[Serializable]
	public class Rollback : Ability
	{
		public override void progress()
		{
			base.progress();
			
			// If no slot matches, a profit of 0 is still passed to ticksByForceAntivirus.
			double profit = 0;
			//ReSharper disable once PossibleUnintendedReferenceComparison
			if (Level.CurrentLevel.virus.codes.rollback_1 == this)
			{
				profit = Config.Modification.SharedConfig.virus.codes.rollback_1.profits[currentLevel-1];
				
			}else if (Level.CurrentLevel.virus.codes.rollback_2 == this)
			{
				profit = Config.Modification.SharedConfig.virus.codes.rollback_2.profits[currentLevel - 1];

			}else if (Level.CurrentLevel.virus.codes.rollback_3 == this)
			{
				profit = Config.Modification.SharedConfig.virus.codes.rollback_3.profits[currentLevel - 1];

			}

			Level.CurrentLevel.ticksLivingAntivirus =
				Level.CurrentLevel.ticksLivingAntivirus + Level.CurrentLevel.ticksByForceAntivirus(profit);
			// A negative total is raised to 0.
			if (Level.CurrentLevel.ticksLivingAntivirus < 0)
			{
				Level.CurrentLevel.ticksLivingAntivirus = 0;
			}
		}
	}
}
