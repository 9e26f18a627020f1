/*
 * Adds the per-player state that LevelMenuManager fills from saved progress to a config level,
 * which the level cells then display.
 */
using System;

namespace Screens.LevelMenu.Models
{
	[Serializable]
	public class LevelDescription : Config.LevelDescription
	{
		public bool isOpened;
		public bool isPassed;
		public int openedCountSecrets;
		public string chapterId;

		public int ticks;

		public LevelDescription ()
		{
		}
	}
}
