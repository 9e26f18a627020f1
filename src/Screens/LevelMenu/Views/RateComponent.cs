/*
 * Base behaviour for rating panels: setup caches the CanvasGroup, and hideComponent fades that
 * group out over half a second. When needHide is set, the panel hides itself three seconds after
 * each enable. rateToAppStore opens the store page, stores a "rated" flag in PlayerPrefs and then
 * hides the panel.
 */
using UnityEngine.UI;
using UnityEngine;
using HackmeGameUtils;


namespace Screens.LevelMenu.Views
{
    public class RateComponent : MonoBehaviour
    {
        protected CanvasGroup canvas;
        public bool needHide;

        void Start()
        {
            setup();
        }

        void OnEnable()
        {
            if (needHide)
            {
                // Invoke looks the method up by its name, so renaming hideComponent would silently
                // stop the auto-hide.
                Invoke("hideComponent", 3);
            }
        }

        /// <summary>
        /// Virtual and called from Start, so subclasses that declare their own Start can still
        /// cache the group by calling it.
        /// </summary>
        protected virtual void setup()
        {
            canvas = GetComponent<CanvasGroup>();
        }

        public void hideComponent()
        {
            // Relies on setup having cached canvas first.
            StartCoroutine(Utils.changeActiveWithFadeCanvasGroup(canvas, 0.5f, false));
        }

        public void rateToAppStore()
        {
            string url = string.Empty;
            url = "http://play.google.com/store/apps/details?id=APP_PACKAGE_ID";
            Application.OpenURL(url);
            PlayerPrefs.SetInt("rated", 1);

			hideComponent();
        }
    }
}
