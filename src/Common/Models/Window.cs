/*
 * Serializable window state and two flags, all at default values until set.
 */
using System;

namespace Common.Models {
	[Serializable]
	public class Window {
		public StateWindow state;
		public bool alreadyInfected;
		public bool isWifiInfecting;
	}
}
