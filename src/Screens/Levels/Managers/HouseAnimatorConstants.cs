/*
 * Holds the house animator parameter name as a constant, so every use shares one spelling.
 */
using UnityEngine;
using Screens.Levels.Views;

namespace Screens.Levels.Managers {
	public static class HouseAnimatorConstants {
		public const string ParametrWifiInfecting = "isWifiInfecting";
	}
}
