/*
 * Acts as a level-2 secret that opens when the player taps an infected man standing within 1 unit
 * of the lamp. It listens to TouchesManager taps from Start until OnDestroy. Opening the secret,
 * and restoring one that was already opened, both fire the lampOn animator trigger.
 */
using System;

using Common.Managers;
using Common.Models;
using Screens.Levels.Managers;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_2
{
    public class LampSecret : Secret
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
            // Ignores taps before setup, without a current level, or once the secret is open, so
            // didOpen runs at most once.
            if (!isSetuped || Level.CurrentLevel == null || isOpened) return;
            // Taps are also dropped while the game is paused or while another scene is active.
            if (LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene) return;
            
            var obj = TouchesManager.SharedManager.objectInPosition(pos);
            if (obj != null && LevelManager.currentManager.infectedMen.Contains(obj))
            {
                // Vector2.Distance drops the z coordinate, so only the on-screen distance counts.
                if (Vector2.Distance(obj.transform.position, transform.position) < 1.0f)
                    didOpen();
            }
        }
        protected override void didOpen()
        {
            base.didOpen();
            
            GetComponent<Animator>().SetTrigger("lampOn");
        }

        
        public override void setup(int index)
        {
            base.setup(index);
            if (isOpened)
            {
                GetComponent<Animator>().SetTrigger("lampOn");
                // Jumping to normalized time 1 shows a secret opened earlier already lit, without
                // playing the animation again.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.LampSecret"), 0, 1);
            }
        }
    }
}
