/*
 * Speed-change callback; its one boolean argument is named toPause.
 */
using UnityEngine;

namespace Screens.Levels.Managers
{
	public delegate void LevelManagerChangeSpeedDelegate(bool toPause);
}
