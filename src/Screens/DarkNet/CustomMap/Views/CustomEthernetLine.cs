/*
 * Fades this line's colour in from transparent to opaque over about one second, then passes to the
 * inherited endAnimation.
 */
namespace Screens.DarkNet.CustomMap.Views {
	using Screens.Levels.Views;
	using System.Collections;
	using UnityEngine;

	public class CustomEthernetLine : EthernetLine {
		LineRenderer lineRenderer;

		void Start() {
			lineRenderer = GetComponent<LineRenderer>();
		}

		public void startAnimation() {
			// Needs Start to have cached the renderer first.
			StartCoroutine(fadeAnimationCycle(1, lineRenderer.startColor));
		}

		IEnumerator fadeAnimationCycle(float aTime, Color color) {
			float t = 0;
			while(t < 1) {
				//fade
				Color newCol = new Color(color.r, color.g, color.b, Mathf.Lerp(0, 1, t));
				lineRenderer.startColor = newCol;
				lineRenderer.endColor = newCol;

				yield return null;

				// Dividing by aTime makes the fade last aTime seconds; with aTime 1 and 60 fps, t
				// rises about 0.017 per frame.
				t += Time.deltaTime / aTime;
			}

			endAnimation(0);
		}
	}
}
