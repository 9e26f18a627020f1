/*
 * The secret version of the bank. It uses the same walking man, route and minigames, with a longer
 * wait of 400 to 499 ticks. A win only marks the man as infected; the secret opens, and every
 * window fills, when that infected man finishes his route. Nothing is stored in additionalObjects:
 * the countdown starts from a new random value in each Start. When setup finds the secret already
 * open, the windows fill right away. Ticks stop once the secret is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Models;
using HackmeGameUtils;
using System;

namespace Chapter_1.Level_6 {
    public class BankSecret : Secret {
        public List<GameObject> windows;
        public List<GameObject> minigames = new List<GameObject>();
        List<GameObject> bankMarshrut = new List<GameObject>();
        public GameObject bankMarshrutObject;
        public GameObject man;
        GameObject activeMinigameWindow;
        /// <summary>
        /// Random.Range excludes the maximum, so the wait is 400 to 499 ticks.
        /// </summary>
        private int ticksForNextAppearing = 400;
        private int rangeTicks = 100;
        private int currentTicksForNextAppearing = 0;
        bool canStartMinigame = true;
        bool isSetupBank = false;
        bool didInfected = false;

        void Start() {
            foreach (GameObject obj in minigames) {
                obj.GetComponent<Minigame>().loseMinigame += loseMinigame;
                obj.GetComponent<Minigame>().winMinigame += winMinigame;
                obj.GetComponent<Minigame>().skipMinigame += endGame;
            }
            reloadTicks();
            bankMarshrut.AddRange(HackmeGameUtils.Utils.childrenGameObjects(bankMarshrutObject));
            man.GetComponent<BankMan>().manDestroy += manEndMarshrut;
        }

        void Update() {
            trySetup();
            if (!isSetuped || Level.CurrentLevel == null || !isSetupBank) {
                return;
            }
            if (Input.touchCount > 0) {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended) {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        /// <summary>
        /// Called when the man reaches the last route point. The secret opens only if a minigame
        /// was won during a walk. didInfected is never cleared, and once the secret is open tick no
        /// longer brings the man back.
        /// </summary>
        void manEndMarshrut(Man bankMan) {
            reloadTicks();
            man.SetActive(false);
            if (activeMinigameWindow != null) {
                activeMinigameWindow.GetComponent<Minigame>().endGame(false, false);
            }
            if (didInfected) {
                didOpen();
                updateHouseFilling();
            }
        }

        void reloadTicks() {
            currentTicksForNextAppearing = UnityEngine.Random.Range(ticksForNextAppearing, ticksForNextAppearing + rangeTicks); ;
        }

        /// <summary>
        /// Unlike Bank, a win adds no progress. It only marks this walk's man as infected.
        /// </summary>
        void winMinigame(GameObject house, MinigameType type) {        
            endGame(house, type);
            canStartMinigame = false;
            // Checked by manEndMarshrut when the walk ends.
            didInfected = true;
            man.GetComponent<BankMan>().didInfect();
        }

        void endGame(GameObject house, MinigameType type) {
            activeMinigameWindow.SetActive(false);
            activeMinigameWindow = null;
        }

        void loseMinigame(GameObject house, MinigameType type) {
            endGame(house, type);
        }

        void updateHouseFilling(bool force = false) {
            // Every window is infected, not a share of them.
            for (int i = 0; i < windows.Count; i++) {
                GameObject win = windows[i];
                if (!win.GetComponent<Animator>().GetBool("isInfected")) {
                    win.GetComponent<Animator>().SetBool("isInfected", true);
                    if (force) {
                        win.GetComponent<Animator>().Play("Base Layer.infected", 0, 1);
                    }
                }
            }
        }

        void checkObjectTap(Vector3 pos) {
            if (HackmeGameUtils.Utils.isPointerOverUIObject()
                || LevelManager.currentManager.speedGame == SpeedGame.stopped
                || SceneManager.GetActiveScene() != gameObject.scene
                || !canStartMinigame) {
                return; ;
            }
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            if (hit.collider != null) {
                GameObject obj = hit.collider.gameObject;
                if (obj == man) {
                    startMinigame();
                }
            }
        }

        /// <summary>
        /// Stops once the secret is open or while the man walks. The countdown is not saved, so a
        /// reload starts a new random wait.
        /// </summary>
        void tick() {
            if (isOpened || man.activeInHierarchy) {
                return;
            }
            if (currentTicksForNextAppearing > 0) {
                currentTicksForNextAppearing -= 1;
            } else {
                man.SetActive(true);
                // The route is assigned before setup, because BankMan.setup reads its first point.
                man.GetComponent<BankMan>().currentMarshrute = bankMarshrut;
                man.GetComponent<BankMan>().setup();
                canStartMinigame = true;
            }
        }

        /// <summary>
        /// A tap is ignored while this secret's minigame is open. Otherwise any other open minigame
        /// is ended and one is picked at random.
        /// </summary>
        void startMinigame() {
            if (activeMinigameWindow != null) {
                return;
            }
            if (LevelUIManager.currentManager.activeMinigameWindow != null) {
                LevelUIManager.currentManager.activeMinigameWindow.GetComponent<Minigame>().endGame(false, true);
            }
            activeMinigameWindow = minigames[UnityEngine.Random.Range(0, minigames.Count)];
            activeMinigameWindow.SetActive(true);
            activeMinigameWindow.GetComponent<Minigame>().resetGame(gameObject);
        }

        /// <summary>
        /// The walking man is paused and resumed along with the minigame.
        /// </summary>
        void changeSpeed(bool toPaused) {
            if (man.activeInHierarchy) {
                man.GetComponent<BankMan>().isPaused = toPaused;
            }
            if (activeMinigameWindow == null) {
                return;
            }
            if (toPaused) {
                activeMinigameWindow.GetComponent<Minigame>().pauseMinigame();
            } else {
                activeMinigameWindow.GetComponent<Minigame>().continueMinigame();
            }
        }

        /// <summary>
        /// Unlike Bank, this does not wait for the special-house manager. The only state it
        /// restores is the opened flag, shown as filled windows.
        /// </summary>
        void trySetup() {
            if (!isSetupBank && LevelManager.currentManager != null
                && isSetuped) {
                isSetupBank = true;
                LevelManager.currentManager.tickDelegate += tick;
                if (isOpened) {
                    updateHouseFilling(true);
                }
                LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
            }
        }
    }
}
