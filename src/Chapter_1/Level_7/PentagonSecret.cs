/*
 * A secret opened by tapping the object while a virus man stands near it. Each such tap reveals
 * the next letter, then taps are ignored for 3 seconds. When every letter is shown, the secret
 * opens. When setup finds it already open, all letters are shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Models;
using System;
using System.Linq;

namespace Chapter_1.Level_7 {
    public class PentagonSecret : Secret {
        private int currentIndex;
        public List<GameObject> letters;
        bool canTouch = true;

        void Start() {
        }

        void Update() {
            if (!isSetuped || Level.CurrentLevel == null || isOpened) {
                return;
            }
            if (Input.touchCount > 0) {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended) {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        void checkObjectTap(Vector3 pos) {
            if (HackmeGameUtils.Utils.isPointerOverUIObject()
                || LevelManager.currentManager.speedGame == SpeedGame.stopped
                || SceneManager.GetActiveScene() != gameObject.scene
                || !canTouch) {
                return;;
            }
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            if (hit.collider != null) {
                GameObject obj = hit.collider.gameObject;
                if (obj == gameObject) {
                    // A virus man counts as near when his position is less than 1 world unit away.
                    // FindAll returns an empty list when no one matches.
                    var nearVirusMen = LevelManager.currentManager.virusMen.FindAll((GameObject virusMan)=> {
                        return Vector2.Distance(virusMan.transform.position, transform.position) < 1;
                    });
                    if (nearVirusMen != null && nearVirusMen.Count > 0) {
                        // Letters are revealed in list order. A tap with no virus man near does
                        // nothing and does not start the 3-second wait.
                        letters[currentIndex].SetActive(true);
                        currentIndex += 1;
                        canTouch = false;
                        Invoke("enableCanTouch", 3);
                        // Matching the letter count opens the secret. After that, Update ignores
                        // taps because isOpened is set.
                        if (currentIndex == letters.Count) {
                            didOpen();
                        }
                    }
                }
            }
        }

        void enableCanTouch() {
            canTouch = true;
        }

        protected override void didOpen() {
            base.didOpen();
        }

        public override void setup(int index) {
            base.setup(index);
            if (isOpened) {
                foreach (GameObject obj in letters) {
                    obj.SetActive(true);
                }
            }
        }
    }
}
