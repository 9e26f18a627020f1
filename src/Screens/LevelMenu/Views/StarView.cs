/*
 * Star-rating widget: pointer presses and drags over the rect are turned into a fractional star
 * count, which fills the star images left to right and is reported through starViewDelegate. The
 * Stars property reads the rating as the sum of fill amounts and writes it the same way, so both
 * paths share the images' fill state.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Screens.LevelMenu.Views
{

    public class StarView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public List<Image> stars;

        public bool isEnabled = true;

        public StarViewDelegate starViewDelegate;

        public bool wholeNumbers;

        private RectTransform rect;

        /// <summary>
        /// Caches the RectTransform that OnDrag measures touch positions against.
        /// </summary>
        void Start()
        {
            this.rect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Each enable starts the widget at zero stars.
        /// </summary>
        void OnEnable()
        {
            for (int i = 0; i < stars.Count; i++)
            {
                stars[i].fillAmount = 0;
            }
        }

        public float Stars
        {
            get
            {
                return stars.Aggregate(0f, (acc, x) => acc + x.fillAmount);
            }
            // Example: 2.5 fills stars 0 and 1, sets star 2 to 0.5 and clears the rest; any value
            // above the star count fills all stars.
            set
            {
                int full = (int)System.Math.Truncate(value);
                float partial = value - full;
                for (int i = 0; i < full && i < stars.Count; i++)
                {
                    stars[i].fillAmount = 1;
                }
                if (full >= 0 && full < stars.Count)
                {
                    stars[full].fillAmount = partial;
                }
                for (int i = System.Math.Max(full + 1, 0); i < stars.Count; i++)
                {
                    stars[i].fillAmount = 0;
                }
            }
        }

        /// <summary>
        /// A tap sets the rating the same way a drag does.
        /// </summary>
        public void OnPointerDown(PointerEventData e)
        {
            OnDrag(e);
        }

        public void OnDrag(PointerEventData e)
        {
            if (!isEnabled) { return; }
            Vector2 localPos;
            if (RectTransformUtility
                .ScreenPointToLocalPointInRectangle(rect, e.position, e.pressEventCamera, out localPos))
            {
                // The fraction of the width left of the touch, times 5; e.g. 60 of 200 units gives
                // 1.5, so star 0 fills and star 1 is half filled.
                float count = ((localPos.x - rect.rect.xMin) / rect.sizeDelta.x) * 5;
                // Rounds up to the touched star, so 1.5 becomes 2.
                if (wholeNumbers) { count = (int)count + 1; }
                if (count > stars.Count) { count = stars.Count; }
                // A touch left of the first star gives no stars.
                if (count < 0) { count = 0; }
                for (int i = 0; i < (int)count; i++)
                {
                    stars[i].fillAmount = 1;
                }
                if ((int)count < stars.Count)
                {
                    stars[(int)count].fillAmount = count - (int)count;
                }
                for (int i = (int)count + 1; i < stars.Count; i++)
                {
                    stars[i].fillAmount = 0;
                }

                // The listener gets the clamped count, not the raw position.
                if (starViewDelegate != null)
                {
                    starViewDelegate(count);
                }
            }
        }

        public void OnPointerUp(PointerEventData e)
        {

        }

    }

}
