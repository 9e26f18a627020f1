/*
 * A special house that runs five minigames in turn, one for each rise in the level's infection
 * percentage. On each level tick, once infection passes the threshold for the current stage and a
 * pause countdown has reached zero, an alert animation turns on for 6 seconds. Tapping the house
 * while the alert shows opens that stage's minigame. A win moves to the next stage, infects the
 * next group of windows and adds 20 progress points; a loss restarts the pause. The stage and the
 * countdown are stored in the level's additionalObjects, and trySetup reads them back.
 */
using System.Collections.Generic;
using UnityEngine;
using LevelViews;
using Models;
using UnityEngine.SceneManagement;

namespace Chapter_1.Level_5 {
    public class Antivirus : SpecialHouse {
        public List<GameObject> minigames = new List<GameObject>();
        public List<GameObject> windowsFirst;
        public List<GameObject> windowsSecond;
        public List<GameObject> windowsThird;
        public List<GameObject> windowsFourth;
        public List<GameObject> windowsFifth;
        /// <summary>
        /// Infection thresholds, indexed by currentIndexWin: at stage 2 the alert can only appear
        /// once procentInfected() is above 49.
        /// </summary>
        float[] procentInfected = { 23, 35, 49, 78, 90 };
        GameObject activeMinigameWindow;
        private string currentIndexWinKey = "currentIndexWinAntivirus";
        private string lastPausingTicksKey = "lastPausingTicksKeyAntivirus";
        /// <summary>
        /// Minigames won so far, from 0 to 5. It picks the minigame, the threshold and how many
        /// window groups are infected.
        /// </summary>
        private int currentIndexWin;

        /// <summary>
        /// Ticks to wait after a loss, or after an alert nobody answered, before the alert may show
        /// again.
        /// </summary>
        private int ticksPauseForNextAppear = 150;
        private int lastPausingTicks;

        bool isSetupAntivirus = false;
        Animator animator;

        void Start() {
            foreach(GameObject obj in minigames) {
                // Skipping goes straight to endGame, so the window closes without changing the
                // stage or the countdown.
                obj.GetComponent<Minigame>().loseMinigame += loseMinigame;
                obj.GetComponent<Minigame>().winMinigame += winMinigame;
                obj.GetComponent<Minigame>().skipMinigame += endGame;
            }
            animator = gameObject.GetComponent<Animator>();
        }

        void Update() {
            // trySetup is retried every frame until its conditions hold. Taps are ignored before
            // that.
            trySetup();
            if (!isSetupAntivirus || Level.CurrentLevel == null) {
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
        /// Taps are ignored over UI, while the game is stopped, or while another scene is active.
        /// The zero-direction raycast returns the collider under the tapped point.
        /// </summary>
        void checkObjectTap(Vector3 pos) {
            if (HackmeGameUtils.Utils.isPointerOverUIObject()
                || LevelManager.currentManager.speedGame == SpeedGame.stopped
                || SceneManager.GetActiveScene() != gameObject.scene) {
                return;;
            }
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            if (hit.collider != null) {
                GameObject obj = hit.collider.gameObject;
                if (obj == gameObject
                    && animator.GetBool("showAlert")) {
                    // Closes any other minigame the UI manager has open, so only one runs at a
                    // time.
                    if (LevelUIManager.currentManager.activeMinigameWindow != null) {
                        LevelUIManager.currentManager.activeMinigameWindow.GetComponent<Minigame>().endGame(false, true);
                    }
                    // The minigame is chosen by stage, so the order of the minigames list must
                    // match the stages.
                    activeMinigameWindow = minigames[currentIndexWin];
                    activeMinigameWindow.SetActive(true);
                    activeMinigameWindow.GetComponent<Minigame>().resetGame(gameObject);
                }
            }
        }

        /// <summary>
        /// The stage is saved before the window closes. For example, the third win gives progress 3
        /// / 5 * 100 = 60, and the fifth gives 100.
        /// </summary>
        void winMinigame(GameObject house, MinigameType type) {
            currentIndexWin++;
            Level.CurrentLevel.additionalObjects[currentIndexWinKey] = currentIndexWin;
            updateHouseFilling();
            progress = (float)currentIndexWin / 5f * 100;
            if (currentIndexWin >= 5) {
                progress = 100;
            }
            endGame(house, type);
        }

        /// <summary>
        /// Shared by win, loss and skip. It expects activeMinigameWindow to be set by
        /// checkObjectTap.
        /// </summary>
        void endGame(GameObject house, MinigameType type) {
            activeMinigameWindow.SetActive(false);
            activeMinigameWindow = null;
        }

        void loseMinigame(GameObject house, MinigameType type) {
            
            endGame(house, type);
            // After a loss the alert stays away for another 150 ticks.
            reloadTime();
        }

        void reloadTime() {
            lastPausingTicks = ticksPauseForNextAppear;
        }

        /// <summary>
        /// Does nothing once finished, while a minigame is open, or while the alert shows. The
        /// countdown only runs while infection is above the stage threshold; at zero it turns the
        /// alert on and schedules endAlert. This guard also keeps currentIndexWin below 5 when it
        /// indexes procentInfected.
        /// </summary>
        void tick() {
            if (progress >= 100 || activeMinigameWindow != null ||
                animator.GetBool("showAlert")) {
                return;
            }
                if (Level.CurrentLevel.procentInfected() > procentInfected[currentIndexWin]) {
                    if (lastPausingTicks > 0) {
                        lastPausingTicks--;
                    } else {
                        animator.SetBool("showAlert", true);
                        Invoke("endAlert", 6);
                    }
                    // The countdown is saved on every tick that passes the threshold check, so a
                    // reload resumes it.
                    Level.CurrentLevel.additionalObjects[lastPausingTicksKey] = lastPausingTicks;
                }
        }

        /// <summary>
        /// If the player did not open the minigame during the alert, the pause restarts. An open
        /// minigame leaves the countdown alone.
        /// </summary>
        void endAlert() {
            animator.SetBool("showAlert", false);
            if (activeMinigameWindow == null) {
                reloadTime();
            }
        }

        /// <summary>
        /// Marks groups 0 to currentIndexWin - 1 as infected: with currentIndexWin 2, the first and
        /// second groups. With force, the animation jumps to the end of its infected state
        /// (normalized time 1), so a restored house shows no transition.
        /// </summary>
        void updateHouseFilling(bool force = false) {
            List<GameObject>[] windows = { windowsFirst, windowsSecond, windowsThird, windowsFourth, windowsFifth };
            for (int i = 0; i < currentIndexWin; i++) {
                foreach (GameObject win in windows[i]) {
                    win.GetComponent<Animator>().SetBool("isInfected", true);
                    if (force) {
                        win.GetComponent<Animator>().Play("Base Layer.infected", 0, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Pause and resume go only to an open minigame. Without one, nothing happens.
        /// </summary>
        void changeSpeed(bool toPaused) {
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
        /// Waits until the level manager, the base setup and the special-house manager are all
        /// ready. The flag makes sure tick and changeSpeed are subscribed only once. Saved values
        /// are read back before the windows are redrawn.
        /// </summary>
        void trySetup() {
            if (!isSetupAntivirus && LevelManager.currentManager != null
                && isSetup && LevelSpecialHouseManager.currentManager != null) {
                isSetupAntivirus = true;
                LevelManager.currentManager.tickDelegate += tick;
                if (Level.CurrentLevel.additionalObjects.ContainsKey(currentIndexWinKey)) {
                    currentIndexWin = (int)Level.CurrentLevel.additionalObjects[currentIndexWinKey];
                }
                if (Level.CurrentLevel.additionalObjects.ContainsKey(lastPausingTicksKey)) {
                    lastPausingTicks = (int)Level.CurrentLevel.additionalObjects[lastPausingTicksKey];
                }
                updateHouseFilling(true);
                LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
            }
        }
    }
}
