/*
 * Destroys its own game object when it is disabled, but only for instances flagged as clones; an
 * unflagged label just stays inactive.
 */
using UnityEngine;

namespace Screens.Levels.Views.UI
{
    public class MovingUpLabel : MonoBehaviour
    {
        public bool isClone = false;

        void Start()
        {
        }

        void Update()
        {
        }


        private void OnDisable()
        {
            if (isClone)
            {
                animationEnd();
            }
                
        }

        private void animationEnd()
        {
            GameObject.Destroy(gameObject);
        }

    }
}
