/*
 * Extends the level's special house for custom-map bosses, storing the boss model given to
 * updateBossData; subclasses override that method to read their own data.
 */
using UnityEngine;
using HackmeGameUtils;
using Screens.DarkNet.MapCreator.Models;
using Screens.Levels.Managers;
using Screens.Levels.Views;
using Screens.Levels.Models;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Common.Models;
using Common.Managers;

namespace Screens.DarkNet.CustomMap.Managers 
{
	public class BossManager : Screens.Levels.Views.SpecialHouse 
	{
        protected Boss currentBoss;
        public virtual void updateBossData(Boss boss) 
		{
            currentBoss = boss;
        }
	}
}
