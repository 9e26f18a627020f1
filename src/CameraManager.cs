/*
 * Pans an orthographic camera with a one-finger drag and zooms it with a two-finger pinch. Start
 * captures the visible world rectangle as the pan limits. Every Update then pushes the camera back
 * so its view does not extend past those limits.
 */
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraManager : MonoBehaviour
{
	/// <summary>
	/// Converts the change in pinch distance, in pixels, into orthographic size. For example,
	/// fingers moving 100 pixels closer add 0.5 to the size, which zooms out.
	/// </summary>
	private float orthoZoomSpeed = 0.005f;

	/// <summary>
	/// The negative sign moves the camera against the drag, so the scene appears to follow the
	/// finger.
	/// </summary>
	private float panSpeed = -0.1f;

	public float maxZoom = 5f;

	public float minZoom = 2f;

	private Vector3 bottomLeft;

	private Vector3 topRight;

	public float cameraMaxY;

	public float cameraMinY;

	public float cameraMaxX;

	public float cameraMinX;

	private void Start()
	{
		// The bounds are captured before orthographicSize is set to 3, so they cover the area
		// visible at the camera's size in the scene.
		topRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Camera.main.pixelHeight, -base.transform.position.z));
		bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, -base.transform.position.z));
		cameraMaxX = topRight.x;
		cameraMaxY = topRight.y;
		cameraMinX = bottomLeft.x;
		cameraMinY = bottomLeft.y;
		Camera.main.orthographicSize = 3f;
	}

	private void Update()
	{
		// A disabled level skips input and clamping alike.
		if (LevelManager.currentManager != null && LevelManager.currentManager.disableAllInteractions)
		{
			return;
		}
		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Moved && !Utils.isPointerOverUIObject())
			{
				// The drag delta comes from the mouse axes rather than touch.deltaPosition.
				float x = Input.GetAxis("Mouse X") * panSpeed;
				float y = Input.GetAxis("Mouse Y") * panSpeed;
				base.transform.Translate(x, y, 0f);
			}
		}
		if (Input.touchCount == 2)
		{
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			// The value is positive when the fingers move together. For example, a previous
			// distance of 300 and a current distance of 200 give 100.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			if (Camera.main.orthographic)
			{
				Camera.main.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
				Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize, minZoom);
				Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize, maxZoom);
			}
		}
		topRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Camera.main.pixelHeight, -base.transform.position.z));
		bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, -base.transform.position.z));
		// Each overshoot shifts the camera back by exactly that amount. For example, topRight.x of
		// 12 against cameraMaxX of 10 moves x left by 2.
		if (topRight.x > cameraMaxX)
		{
			base.transform.position = new Vector3(base.transform.position.x - (topRight.x - cameraMaxX), base.transform.position.y, base.transform.position.z);
		}
		if (topRight.y > cameraMaxY)
		{
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y - (topRight.y - cameraMaxY), base.transform.position.z);
		}
		if (bottomLeft.x < cameraMinX)
		{
			base.transform.position = new Vector3(base.transform.position.x + (cameraMinX - bottomLeft.x), base.transform.position.y, base.transform.position.z);
		}
		if (bottomLeft.y < cameraMinY)
		{
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y + (cameraMinY - bottomLeft.y), base.transform.position.z);
		}
	}
}
