/*
 * Acts as a level-4 secret that opens when the player taps the police car while any virus man is
 * within 1 unit of it. It listens to taps from Start until OnDestroy. Opening fires the isOpened
 * trigger, and setup replays that trigger for a restored open state, then jumps to the end of
 * PoliceCarSecret.
 */
using Common.Managers;
using Common.Models;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_4
{
    public class PoliceCarSecret : Secret
    {
        private void Start()
        {
            TouchesManager.SharedManager.tapDelegate += checkObjectTap;
        }

        void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= checkObjectTap;
        }

        private void checkObjectTap(Vector3 pos)
        {
            // Taps are ignored before setup, without a level, or once the car is open, so didOpen
            // fires at most once.
            if (!isSetuped || Level.CurrentLevel == null || isOpened) return;
            if (HackmeGameUtils.Utils.isPointerOverUIButton() || Screens.Levels.Managers.LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene) return;
            
            var obj = TouchesManager.SharedManager.objectInPosition(pos);
            if (obj == this.gameObject)
            {
                // Distances are measured in 2D, and a single virus man within 1 unit is enough.
                var virusMenNearby = Screens.Levels.Managers.LevelManager.currentManager.virusMen.FindAll(man =>
                    Vector2.Distance(man.transform.position, transform.position) < 1.0f);
                if (virusMenNearby != null && virusMenNearby.Count > 0)
                {
                    didOpen();
                }
            }
        }
        protected override void didOpen()
        {
            base.didOpen();
            GetComponent<Animator>().SetTrigger("isOpened");
        }

        public override void setup(int index)
        {
            base.setup(index);
            if (isOpened)
            {
                GetComponent<Animator>().SetTrigger("isOpened");
                // Normalized time 1 shows the opened car at once, without replaying the animation.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.PoliceCarSecret"), 0, 1);
            }
        }
    }
}
