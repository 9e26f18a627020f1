/*
 * Turns raw touches into tap, swipe and pinch-scale callbacks, which Update polls once per frame.
 * It also maps screen touches to world positions and to the 2D collider under a point. One lazily
 * created instance lives on its own GameObject that survives scene loads, and callers assign the
 * three public delegate fields to receive events. For a one-finger touch, a short delayed
 * coroutine sets needCheckIsSwipeOrTap; from then on, each frame calls it a tap or a swipe by its
 * distance from the recorded start point.
 */
using HackmeGameUtils;
using UnityEngine;

namespace Common.Managers {
	public class TouchesManager : MonoBehaviour {
		private static TouchesManager sharedManager;

		/// <summary>
		/// The first access creates the GameObject and component; later accesses reuse the stored
		/// instance.
		/// </summary>
		public static TouchesManager SharedManager {
			get {
				if (sharedManager == null) {
					var gameObject = new GameObject();
					gameObject.name = "TouchesManager";
					sharedManager = gameObject.AddComponent<TouchesManager>();
					DontDestroyOnLoad(gameObject);
				}

				return sharedManager;
			}
		}

		public SwipeDelegate swipeDelegate;
		public TapDelegate tapDelegate;
		public ScaleDelegate scaleDelegate;

		private Vector2 beginTapPosition;
		private bool needCheckIsSwipeOrTap;
		private const float timeToCheckSwipeOrTap = 0.0005f;
		private const float timeToDelayTap = 0.1f;
		private bool isTapAvailable = true;
		private const float minDistance = 5f;

		private void Start() {
		}


		private void Update() {
			if (Input.touchCount == 0) {
				needCheckIsSwipeOrTap = false;
			}

			// Until the delayed action sets the flag, this branch runs every frame, so
			// beginTapPosition follows the finger and another delayed action is started.
			if (Input.touchCount == 1 && !needCheckIsSwipeOrTap) {
				beginTapPosition = Input.GetTouch(0).position;
				needCheckIsSwipeOrTap = false;
				StartCoroutine(Utils.asyncActionWithDelay(timeToCheckSwipeOrTap, () => {
					needCheckIsSwipeOrTap = true;
				}));
			}

			if (Input.touchCount == 1 && needCheckIsSwipeOrTap) { //just tap
				// A finger within 5 units of its start counts as a tap. The 0.1 s lock means a
				// finger held still fires the tap again about every 0.1 s.
				if (Vector3.Distance(beginTapPosition, Input.GetTouch(0).position) < minDistance) {
					if (tapDelegate != null && isTapAvailable) {
						tapDelegate.Invoke(Input.GetTouch(0).position);
						isTapAvailable = false;
						StartCoroutine(Utils.asyncActionWithDelay(timeToDelayTap, () => { isTapAvailable = true; }));
					}
				} else { //swipe
					if (swipeDelegate != null) {
						// Swipe deltas are read from the Mouse X and Mouse Y axes, not from the
						// touch's deltaPosition.
						var dx = Input.GetAxis("Mouse X");
						var dy = Input.GetAxis("Mouse Y");
						swipeDelegate.Invoke(dx, dy);
					}
				}
			}


			if (Input.touchCount == 2) {
				//scale
				var touchZero = Input.GetTouch(0);
				var touchOne = Input.GetTouch(1);

				var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

				var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

				// The value is positive when the fingers move closer and negative when they
				// spread: a previous spacing of 200 and a current spacing of 150 give 50.
				var deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
				if (scaleDelegate != null) {
					scaleDelegate.Invoke(deltaMagnitudeDiff);
				}
			}
		}

		public Vector3 worldTouchPos() {
			var touchPosInScreen = new Vector3();
			if (Input.touchCount > 0) {
				touchPosInScreen = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			}

			// Forcing z to 0 puts the point on the 2D plane. With no touch the result is the
			// origin.
			touchPosInScreen.z = 0;

			return touchPosInScreen;
		}

		/// <summary>
		/// pos is in screen coordinates. A ray with zero direction hits only the collider at that
		/// point, and the method returns null when there is none.
		/// </summary>
		public GameObject objectInPosition(Vector3 pos) {
			var posInWorld = Camera.main.ScreenToWorldPoint(pos);
			var hit = Physics2D.Raycast(posInWorld, Vector2.zero);

			if (hit.collider != null) {
				return hit.collider.gameObject;
			}

			return null;
		}
	}
}
