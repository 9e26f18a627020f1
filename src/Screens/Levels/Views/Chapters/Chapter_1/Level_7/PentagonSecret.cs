/*
 * A secret that opens through repeated taps. A tap on the object counts only while at least one
 * virus man is within one world unit of it. Each counted tap activates the next letter in order,
 * and showing the last letter calls didOpen. A counted tap blocks further taps for three seconds.
 * If the secret is already open, setup shows all letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using Screens.Levels.Views;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_7 {
    public class PentagonSecret : Secret {

        private bool canTouch = true;

        public List<GameObject> letters;
        /// <summary>
        /// Index of the next letter to show, and also the number already shown.
        /// </summary>
        private int currentIndex;

        // Use this for initialization
        void Start () {
            TouchesManager.SharedManager.tapDelegate += new TapDelegate(checkObjectTap);
        }

        private void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= new TapDelegate(checkObjectTap);
        }

        void checkObjectTap (Vector3 pos) {
            if (!isSetuped || Level.CurrentLevel == null || isOpened) {
                return;
            }

            if (Utils.isPointerOverUIButton () || LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause || SceneManager.GetActiveScene() != gameObject.scene) {
                return;
            }

            if (!canTouch) {
                return;
            }

            var obj = TouchesManager.SharedManager.objectInPosition (pos);
            if (obj == this.gameObject) {
                // FindAll returns an empty list when no virus man is close enough, so the Count
                // check decides whether the tap counts.
                var virusMenNearby = LevelManager.currentManager.virusMen.FindAll(virusMan => Vector2.Distance(virusMan.transform.position, transform.position) < 1f);
                if (virusMenNearby != null && virusMenNearby.Count > 0) {
                    letters[currentIndex].SetActive(true);
                    currentIndex += 1;
                    canTouch = false;
                    // Only counted taps start the three-second lockout; taps with no virus man
                    // nearby can be repeated freely.
                    Invoke("enableCanTouch", 3f);
                    // Opens when the number of shown letters equals the number of letters.
                    if (currentIndex == letters.Count) {
                        didOpen();
                    }
                }
            }
        }

        void enableCanTouch () {
            canTouch = true;
        }

        protected override void didOpen () {
            base.didOpen ();
        }

        public override void setup (int index) {
            base.setup (index);

            // Restores all letters for a secret that was opened earlier.
            if (isOpened) {
                foreach (var letter in letters) {
                    letter.SetActive(true);
                }
            }
        }
    }
}
