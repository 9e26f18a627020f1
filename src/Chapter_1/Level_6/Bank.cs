/*
 * A special house whose progress comes from infecting a man who walks a route. Each level tick
 * counts down a random 90 to 119 ticks, then activates the man at the start of the route. Tapping
 * him opens a random minigame. A win counts one infected man, adds 1/6 of 100 to progress,
 * recolors him and blocks further taps for that walk. When he reaches the end of the route, he is
 * hidden, the countdown restarts, the windows fill in proportion and any open minigame is ended.
 * The count and the countdown are stored in additionalObjects and read back by trySetup.
 */
using System.Collections.Generic;
using UnityEngine;
using LevelViews;
using Models;
using UnityEngine.SceneManagement;
using HackmeGameUtils;
using System;

namespace Chapter_1.Level_6 {
    public class Bank : SpecialHouse {
        public List<GameObject> windows;
        public List<GameObject> minigames = new List<GameObject>();
        List<GameObject> bankMarshrut = new List<GameObject>();
        public GameObject bankMarshrutObject;
        public GameObject man;
        GameObject activeMinigameWindow;
        /// <summary>
        /// Six wins bring progress to 100.
        /// </summary>
        private int needCountInfectedMen = 6;
        private int countInfectedMen = 0;
        private string currentTicksForNextAppearingKey = "currentTicksForNextAppearingKey";
        private string countInfectedMenKey = "countInfectedMenKey";
        /// <summary>
        /// Random.Range with integer bounds excludes the maximum, so the wait is 90 to 119 ticks.
        /// </summary>
        private int ticksForNextAppearing = 90;
        private int rangeTicks = 30;
        private int currentTicksForNextAppearing = 0;
        bool canStartMinigame = true;
        bool isSetupBank = false;

        void Start() {
            foreach (GameObject obj in minigames) {
                obj.GetComponent<Minigame>().loseMinigame += loseMinigame;
                obj.GetComponent<Minigame>().winMinigame += winMinigame;
                obj.GetComponent<Minigame>().skipMinigame += endGame;
            }
            reloadTicks();
            // The route points are the children of bankMarshrutObject, in the order the helper
            // returns them.
            bankMarshrut.AddRange(HackmeGameUtils.Utils.childrenGameObjects(bankMarshrutObject));
            man.GetComponent<BankMan>().manDestroy += manEndMarshrut;
        }

        void Update() {
            trySetup();
            if (!isSetup || Level.CurrentLevel == null || !isSetupBank) {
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
        /// Called through BankMan.manDestroy when the man reaches the last route point. Windows are
        /// only updated here, so they catch up when a walk ends, not when a minigame is won.
        /// </summary>
        void manEndMarshrut(Man bankMan) {
            reloadTicks();
            man.SetActive(false);
            updateHouseFilling();
            if (activeMinigameWindow != null) {
                activeMinigameWindow.GetComponent<Minigame>().endGame(false, false);
            }
        }

        void reloadTicks() {
            currentTicksForNextAppearing = UnityEngine.Random.Range(ticksForNextAppearing, ticksForNextAppearing + rangeTicks); ;
        }

        void winMinigame(GameObject house, MinigameType type) {
            countInfectedMen += 1;
            Level.CurrentLevel.additionalObjects[countInfectedMenKey] = countInfectedMen;
            // With 4 wins, progress is 4 / 6 * 100 ≈ 66.7.
            progress = (float)countInfectedMen / (float)needCountInfectedMen * 100;
            if (countInfectedMen >= needCountInfectedMen) {
                progress = 100;
            }
            endGame(house, type);
            // Blocks further taps on this man until tick brings him back.
            canStartMinigame = false;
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
            // Integer arithmetic, with the multiplication done first. With 10 windows and 4 wins,
            // 40 / 6 = 6 windows are infected. Windows that are already infected are skipped, so
            // their animation does not replay.
            for (int i = 0; i < windows.Count * countInfectedMen / needCountInfectedMen; i++) {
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

        void tick() {
            // Does nothing once finished or while the man is walking.
            if (progress >= 100 || man.activeInHierarchy) {
                return;
            }
            if (currentTicksForNextAppearing > 0) {
                currentTicksForNextAppearing -= 1;
            } else {
                // The route is assigned before setup, because BankMan.setup places the man at its
                // first point.
                man.SetActive(true);
                man.GetComponent<BankMan>().currentMarshrute = bankMarshrut;
                man.GetComponent<BankMan>().setup();
                canStartMinigame = true;
            }
            // The countdown is saved on every tick that passes the guard, so a reload resumes it.
            Level.CurrentLevel.additionalObjects[currentTicksForNextAppearingKey] = currentTicksForNextAppearing;
        }

        /// <summary>
        /// A tap is ignored while this house's minigame is open. Otherwise any other open minigame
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
        /// Runs once, after the level manager, the base setup and the special-house manager are all
        /// ready. Saved values are restored before the windows are redrawn.
        /// </summary>
        void trySetup() {
            if (!isSetupBank && LevelManager.currentManager != null
                && isSetup && LevelSpecialHouseManager.currentManager != null) {
                isSetupBank = true;
                LevelManager.currentManager.tickDelegate += tick;
                if (Level.CurrentLevel.additionalObjects.ContainsKey(currentTicksForNextAppearingKey)) {
                    currentTicksForNextAppearing = (int)Level.CurrentLevel.additionalObjects[currentTicksForNextAppearingKey];
                }
                if (Level.CurrentLevel.additionalObjects.ContainsKey(countInfectedMenKey)) {
                    countInfectedMen = (int)Level.CurrentLevel.additionalObjects[countInfectedMenKey];
                }
                updateHouseFilling(true);
                LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
            }
        }
    }
}
