/*
 * Pans and zooms the main camera from touch input while keeping the view inside a fixed world
 * rectangle. Start moves the object to the origin, records that rectangle from the screen corners,
 * sets the starting size and hooks swipe and scale handlers on the shared touch manager. OnDestroy
 * unhooks them and clears the static currentManager. Each swipe moves the transform, re-reads the
 * corners through Camera.main and pushes the transform back by any overshoot.
 */
using UnityEngine;
using Screens.Levels.Managers;
namespace Common.Managers
{
	public class CameraManager : MonoBehaviour
	{

		private float orthoZoomSpeed = 0.005f; // The rate of change of the orthographic size in orthographic mode.

		public static CameraManager currentManager = null;
		private Vector3 bottomLeft;
		private Vector3 topRight;

		public float panSpeed = -0.13f;
		public float maxZoom = 5;
		public float minZoom = 2;
		public float cameraMaxY;
		public float cameraMinY;
		public float cameraMaxX;
		public float cameraMinX;
		public bool disableSwipe = false;

		void Start ()
		{
			updateMaxCoordinates ();
			// The bounds were taken at the size the camera had before this line, so they don't
			// follow it; with maxZoom 5 the camera starts at 3.
			Camera.main.orthographicSize = Mathf.Min (3, maxZoom);
			TouchesManager.SharedManager.swipeDelegate += swipeMap;
			TouchesManager.SharedManager.scaleDelegate += scaleMap;
			currentManager = this;
		}

		/// <summary>
		/// Re-centres the object at x and y zero and stores the world positions of the top-right
		/// and bottom-left screen corners as the pan limits, so calling it again resets both the
		/// position and the limits.
		/// </summary>
		public void updateMaxCoordinates ()
		{
			transform.position = new Vector3 (0, 0, transform.position.z);
			topRight = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width, Camera.main.pixelHeight, -transform.position.z));
			bottomLeft = Camera.main.ScreenToWorldPoint (new Vector3 (0, 0, -transform.position.z));

			cameraMaxX = topRight.x;
			cameraMaxY = topRight.y;
			cameraMinX = bottomLeft.x;
			cameraMinY = bottomLeft.y;
		}

		void OnDestroy ()
		{
			TouchesManager.SharedManager.swipeDelegate -= swipeMap;
			TouchesManager.SharedManager.scaleDelegate -= scaleMap;
			currentManager = null;
		}

		void scaleMap (float delta)
		{

			if (Camera.main.orthographic) {
				// A pinch delta of 100 adds 100 * 0.005 = 0.5 to the size before the clamp to
				// [minZoom, maxZoom].
				Camera.main.orthographicSize += delta * orthoZoomSpeed;
				Camera.main.orthographicSize = Mathf.Max (Camera.main.orthographicSize, minZoom);
				Camera.main.orthographicSize = Mathf.Min (Camera.main.orthographicSize, maxZoom);
			}
		}

		void swipeMap (float x, float y)
		{
			if (LevelManager.currentManager != null && LevelManager.currentManager.disableAllInteractions) {
				return;
			}
			if (disableSwipe) {
				return;
			}
			// At or beyond maxZoom, swipes are ignored.
			if (Camera.main.orthographicSize >= maxZoom) {
				return;
			}
			// panSpeed is negative, so a swipe of 10 moves the object -1.3 units, against the
			// finger.
			transform.Translate (x * panSpeed, y * panSpeed, 0);
			topRight = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width, Camera.main.pixelHeight, -transform.position.z));
			bottomLeft = Camera.main.ScreenToWorldPoint (new Vector3 (0, 0, -transform.position.z));
			// Each axis is corrected by its overshoot; e.g. topRight.x 5.4 against cameraMaxX 5
			// moves the object 0.4 left.
			if (topRight.x > cameraMaxX) {
				transform.position = new Vector3 (transform.position.x - (topRight.x - cameraMaxX), transform.position.y, transform.position.z);
			}
			if (topRight.y > cameraMaxY) {
				transform.position = new Vector3 (transform.position.x, transform.position.y - (topRight.y - cameraMaxY), transform.position.z);
			}
			if (bottomLeft.x < cameraMinX) {
				transform.position = new Vector3 (transform.position.x + (cameraMinX - bottomLeft.x), transform.position.y, transform.position.z);
			}
			if (bottomLeft.y < cameraMinY) {
				transform.position = new Vector3 (transform.position.x, transform.position.y + (cameraMinY - bottomLeft.y), transform.position.z);
			}
		}
	}
}
