/*
 * Callback carrying a float star value, so fractional star amounts fit.
 */
using UnityEngine;

namespace Screens.LevelMenu.Views
{
	public delegate void StarViewDelegate(float stars);
}
