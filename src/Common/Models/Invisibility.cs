/*
 * On progress, this finds by reference which of the current level's three invisibility slots it
 * is. It then adds that slot's configured profit for currentLevel, times 12, to the shared tick
 * count.
 */
using System;

namespace Common.Models
{
	[Serializable]
	public class Invisibility : Ability
	{
		public override void progress()
		{
			base.progress();
			int profit = 0;
			//ReSharper disable once PossibleUnintendedReferenceComparison
			if (Level.CurrentLevel.virus.codes.invisibility_1 == this)
			{
				// Profits are indexed from currentLevel - 1 after base.progress(). The cast
				// truncates, so a profit of 2.7 adds 2 * 12 = 24 ticks.
				profit = (int)Config.Modification.SharedConfig.virus.codes.invisibility_1.profits[currentLevel - 1];
				
			}else if (Level.CurrentLevel.virus.codes.invisibility_2 == this)
			{
				profit = (int)Config.Modification.SharedConfig.virus.codes.invisibility_2.profits[currentLevel - 1];
			}else if (Level.CurrentLevel.virus.codes.invisibility_3 == this)
			{
				profit = (int)Config.Modification.SharedConfig.virus.codes.invisibility_3.profits[currentLevel - 1];
			}

			Level.CurrentLevel.virus.codes.countTicksInvisibility = Level.CurrentLevel.virus.codes.countTicksInvisibility + profit * 12;

		}
	}
}
