/*
 * Holds the line animator's state path and parameter name as shared constants.
 */
using UnityEngine;
using Screens.Levels.Views;

namespace Screens.Levels.Managers {
	public static class LineAnimatorConstants {
		public const string StateShowed = "Base Layer.show";
		public const string ParametrShowed = "isShowed";
	}
}
