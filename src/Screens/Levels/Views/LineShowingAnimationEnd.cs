/*
 * Callback given a house index and a line index when a line's showing animation ends.
 */
using UnityEngine;

namespace Screens.Levels.Views 
{
	public delegate void LineShowingAnimationEnd(int houseIndex, int lineIndex);
}
