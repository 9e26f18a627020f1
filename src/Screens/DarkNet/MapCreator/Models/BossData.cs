/*
 * Serializable boss settings. The base class stores only the boss type, and EthernetBossData adds
 * a procInfected value and a day count.
 */
using System;

namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class BossData
	{
		public BossType type;
	}
}

namespace Screens.DarkNet.MapCreator.Models.Bosses
{
	[Serializable]
	public class EthernetBossData : BossData
	{
		public double procInfected;
		public int countDays;
	}
}
