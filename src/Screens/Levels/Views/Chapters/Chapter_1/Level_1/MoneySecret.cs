/*
 * Reveals a hidden money sprite when the player taps it, using the shared TouchesManager tap
 * delegate while this object lives. Taps are ignored before setup, with no level, once opened,
 * while the game is paused, or when another scene is active. A hit on this object enables the
 * SpriteRenderer and passes to the base Secret didOpen. setup shows the sprite again if the secret
 * was already opened.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_1
{
    /// <summary>
    /// Money secret.
    /// </summary>
    public class MoneySecret : Secret
    {
        // Use this for initialization
        void Start()
        {
            Common.Managers.TouchesManager.SharedManager.tapDelegate += this.checkObjectTap;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the shared delegate from calling into this object after it is
            // destroyed.
            Common.Managers.TouchesManager.SharedManager.tapDelegate -= this.checkObjectTap;
        }

        void checkObjectTap(Vector3 pos)
        {
            if (!this.isSetuped || Common.Models.Level.CurrentLevel == null || isOpened)
            {
                return;
            }

            // Taps also count only in an unpaused game whose active scene is this object's own
            // scene.
            if (Screens.Levels.Managers.LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause ||
                   SceneManager.GetActiveScene() != this.gameObject.scene)
            {
                return;
            }

            GameObject obj = Common.Managers.TouchesManager.SharedManager.objectInPosition(pos);

            if (obj == this.gameObject)
            {
                this.didOpen();
            }
        }

        protected override void didOpen()
        {
            this.gameObject.GetComponent<SpriteRenderer> ().enabled = true;
            base.didOpen();
        }

        public override void setup(int index)
        {
            base.setup(index);
            if (isOpened)
            {
                this.gameObject.GetComponent<SpriteRenderer> ().enabled = true;
            }
        }
    }
}
