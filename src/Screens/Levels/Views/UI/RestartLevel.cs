/*
 * Callback with no arguments and no return value, for the restart-level UI.
 */
using UnityEngine;

namespace Screens.Levels.Views.UI
{
	public delegate void RestartLevel();
}
