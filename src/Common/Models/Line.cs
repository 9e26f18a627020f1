/*
 * A serializable link from one index to another; state keeps its enum default until set.
 */
using System;

namespace Common.Models {
	[Serializable]
	public class Line {
		public int fromIndex;
		public int toIndex;
		public StateLine state;

		public Line(int fromIndex, int toIndex) {
			this.toIndex = toIndex;
			this.fromIndex = fromIndex;
		}
	}
}
