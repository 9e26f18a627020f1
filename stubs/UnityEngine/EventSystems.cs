// Stand-in for UnityEngine.EventSystems: the selected object that a button click leaves, the
// pointer events and event triggers. Nothing is drawn, so a UI raycast hits nothing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;

        // Made on first use, as every scene of the game holds one.
        public static EventSystem current
        {
            get
            {
                if (currentSystem == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    currentSystem = go.AddComponent<EventSystem>();
                }
                return currentSystem;
            }
            set { currentSystem = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        /// <summary>
        /// Always the main camera here; Unity gives the camera that the press raycast used.
        /// </summary>
        public Camera pressEventCamera { get { return Camera.main; } }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int sortingLayer;
        public int sortingOrder;
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Without layout, a rectangle's local point is the screen point less its position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores the camera and always returns true; Unity can return false when the point
            // cannot be projected onto the rectangle.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}
