/*
 * Callback given house and window indexes plus an isHealthing flag when the window animation ends.
 */
using UnityEngine;

namespace Screens.Levels.Views
{
	public delegate void WindowInfectAnimationEnd(int houseIndex, int windowIndex, bool isHealthing);
}
