/*
 * Stores progress as a percentage, so Progress turns 50 into 0.5.
 */
using System;

namespace Common.Models {
	[Serializable]
	public class SpecialHouse : ProgressInterface {
		public float progress;

		public float Progress => progress / 100f;
	}
}
