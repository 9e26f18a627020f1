/*
 * Acts as a level-3 secret that opens when the player taps the lamp post itself while at least one
 * healing man stands within 1 unit of it. Each of those men is then taken out of HealthingMen and
 * passed to addInfectedMan with true. The open state is shown through the isOpened animator
 * trigger, and a restored open state jumps straight to the end of the Opened animation.
 */
using Common.Managers;
using Common.Models;

using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_3
{
    public class LampPostSecret : Secret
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
            if (!isSetuped || Level.CurrentLevel == null || isOpened) return;
            // Taps over a UI button, during a pause, or while another scene is active are ignored.
            if (HackmeGameUtils.Utils.isPointerOverUIButton() || Screens.Levels.Managers.LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene) return;
            
            var obj = TouchesManager.SharedManager.objectInPosition(pos);
            if (obj == this.gameObject)
            {
                // FindAll builds a separate list, so removing men from HealthingMen inside the
                // loop below does not change the collection being iterated.
                var healthingLampMen = Screens.Levels.Managers.LevelManager.currentManager.HealthingMen.FindAll(man =>
                    Vector2.Distance(man.transform.position, transform.position) < 1.0f);
                
                if (healthingLampMen != null && healthingLampMen.Count > 0)
                {
                    didOpen();
                    foreach (var healthingMan in healthingLampMen)
                    {
                        Screens.Levels.Managers.LevelManager.currentManager.HealthingMen.Remove(healthingMan);
                        // Each nearby healing man is removed from HealthingMen first and then
                        // registered as infected through addInfectedMan with true.
                        Screens.Levels.Managers.LevelManager.currentManager.addInfectedMan(healthingMan, true);
                    }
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
                // Normalized time 1 puts the animator at the end of the Opened state, so a
                // restored secret appears open at once.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.Opened"), 0, 1);
            }
        }
    }
}
