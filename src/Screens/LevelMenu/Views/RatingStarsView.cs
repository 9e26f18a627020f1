/*
 * Star-rating step of the rating flow. The rate button stays disabled until the StarView reports a
 * value. rateDown then sends ratings of 4 or more to the store panel and lower ones to the
 * thank-you panel, fading that panel in and this one out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Screens.LevelMenu.Views
{
    public class RatingStarsView : RateComponent
    {
        public StarView starView;
        public Button rateButton;
        public CanvasGroup thankYouView;
        public CanvasGroup rateAppStoreView;

        private float lastStars;

        void Start()
        {
            // Subscribes before setup caches the group, so rateDown can fade this panel once a
            // star value has arrived.
            starView.starViewDelegate += changeStars;
            setup();
        }

        void OnEnable()
        {
            // Declaring OnEnable here means the base auto-hide does not run for this panel; the
            // button is disabled again on every enable, so a fresh star choice is required.
            rateButton.interactable = false;
        }

        private void changeStars(float stars)
        {
            rateButton.interactable = true;
            lastStars = stars;
        }
        public void rateDown()
        {
            RateComponent rateScript = null;
            CanvasGroup targetView = null;
            
            // A rating of 4.0 goes to the store view, while 3.5 gets the thank-you view.
            if (lastStars >= 4.0f)
            {
                rateScript = rateAppStoreView.gameObject.GetComponent<RateComponent>();
                targetView = rateAppStoreView;
            }
            else
            {
                rateScript = thankYouView.gameObject.GetComponent<RateComponent>();
                targetView = thankYouView;
            }

            // The target is activated first because a coroutine cannot start on an inactive
            // object.
            targetView.gameObject.SetActive(true);
            // The fade-in runs on the target's own component, so it keeps running after this panel
            // fades out and stops its own coroutines.
            rateScript.StartCoroutine(HackmeGameUtils.Utils.changeActiveWithFadeCanvasGroup(targetView, 0.5f, true));
            StartCoroutine(HackmeGameUtils.Utils.changeActiveWithFadeCanvasGroup(canvas, 0.5f, false));
        }
    }
}
