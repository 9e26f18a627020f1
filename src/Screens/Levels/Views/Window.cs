/*
 * Animated window of a house that stores its house and window indexes and reports them through
 * animationEnd when its animation finishes.
 */
using UnityEngine;

namespace Screens.Levels.Views
{
    public class Window : MonoBehaviour
    {
        private int houseIndex;
        private int windowIndex;
        public WindowInfectAnimationEnd animationEnd;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnEnable()
        {
        }

        public void setupIndexes(int houseIndex, int windowIndex)
        {
            this.houseIndex = houseIndex;
            this.windowIndex = windowIndex;
        }

        /// <summary>
        /// Takes an int flag: only 1 counts as healing, and any other value passes false. Nothing
        /// is reported while animationEnd is unset.
        /// </summary>
        public void endAnimation(int isHealthing)
        {
            if (animationEnd != null)
            {
                animationEnd(houseIndex, windowIndex, isHealthing == 1);
            }
        }

    }
}
