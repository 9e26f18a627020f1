/*
 * Tick callback for the level manager, taking no arguments and returning nothing.
 */
using UnityEngine;

namespace Screens.Levels.Managers 
{
	public delegate void LevelManagerTickDelegate();
}
