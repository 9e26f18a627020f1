using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen stick: a press or drag on the control gives the direction from its centre, which
/// ElectricMinigamePlayer pushes its ball with.
/// </summary>
public class VirtualJoystick : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// The pointer's offset from the control's centre in x and y (z is 0), over half the control's
	/// size and cut to length 1 at most; zero while the control is not held.
	/// </summary>
	public Vector3 InputVector { get; private set; }

	public void OnDrag(PointerEventData eventData)
	{
		RectTransform area = (RectTransform)transform;
		Vector2 point;
		if(!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out point))
			return;

		Rect rect = area.rect;
		Vector3 offset = new Vector3(
			(point.x - (rect.x + rect.width / 2)) / (rect.width / 2),
			(point.y - (rect.y + rect.height / 2)) / (rect.height / 2),
			0);
		InputVector = offset.magnitude > 1 ? offset.normalized : offset;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		OnDrag(eventData);
	}

	/// <summary>
	/// Releases the stick; ElectricMinigame also calls it with null when the minigame closes.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		InputVector = Vector3.zero;
	}
}
