/*
 * Holds window animator names as constants: one full state path, "Base Layer.infected", and two
 * parameter names.
 */
using UnityEngine;
using Screens.Levels.Views;

namespace Screens.Levels.Managers {
	public static class WindowAnimatorConstants {
		public const string StateInfected = "Base Layer.infected";
		public const string ParametrInfected = "isInfected";
		public const string ParametrHealthed = "isHealthing";
	}
}
