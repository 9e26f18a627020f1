/*
 * A serializable house whose windows all start in their default state. It is linked by the given
 * lines, and it reports the share of infected windows as its progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models {
	[Serializable]
	public class House : ProgressInterface {
		public List<Window> windows = new List<Window>();
		public List<Line> lines;

		public House(int countWindows, List<Line> lines) {
			for (var i = 0; i < countWindows; i++) {
				windows.Add(new Window());
			}

			this.lines = lines;
		}

		public bool isFullInfected() {
			// A house with no windows counts as both fully and emptily infected.
			return !windows.Select(w => w.state).Contains(StateWindow.NotInfected);
		}

		public bool isEmptyInfected() {
			return !windows.Select(w => w.state).Contains(StateWindow.Infected);
		}

		public double partInfectedWindows() {
			// 3 infected windows out of 4 give 0.75. With zero windows the result is 0/0, which is
			// NaN.
			return (double) windows.FindAll(window => window.state == StateWindow.Infected).Count / windows.Count;
		}

		public float Progress => (float) partInfectedWindows();
	}
}
