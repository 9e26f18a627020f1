/*
 * Runs a five-stage chain of minigames on a special house, with each stage gated by how infected
 * the level is. Setup finishes inside Update, and after that each level tick counts a pause down
 * while infection is above the current stage's threshold. When the pause reaches zero, the
 * animator's showAlert flag is raised for six seconds, and tapping the house during that time
 * opens the stage's minigame. A win advances currentIndexWin, infects that stage's window group
 * and sets progress in fifths, while a loss restarts the pause. The stage index and remaining
 * pause are kept in the level's additionalObjects so setup can restore them.
 */
using System.Collections.Generic;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using Screens.Levels.Views;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_5 {
    public class Antivirus : SpecialHouse {
        /// <summary>
        /// Indexed by currentIndexWin when the house is tapped, so the list order is the order in
        /// which stages are played.
        /// </summary>
        public List<GameObject> minigames = new List<GameObject> ();

        /// <summary>
        /// Window groups for stages one to five; updateHouseFilling marks the first currentIndexWin
        /// groups as infected.
        /// </summary>
        public List<GameObject> windowsFirst;
        public List<GameObject> windowsSecond;
        public List<GameObject> windowsThird;
        public List<GameObject> windowsFourth;
        public List<GameObject> windowsFifth;
        public Text lastSecondsTime;

        private GameObject activeMinigameWindow;
        private int currentIndexWin;
        /// <summary>
        /// Starts at 0 unless restored, so the first alert fires on the first tick in which
        /// infection exceeds the first threshold.
        /// </summary>
        private int lastPausingTicks;
        private string currentIndexWinKey = "currentIndexWinAntivirus";
        private string lastPausingTicksKey = "lastPausingTicksKeyAntivirus";
        /// <summary>
        /// Pause length in level ticks after a loss or an unanswered alert.
        /// </summary>
        private int ticksPauseForNextAppear = 150;
        private bool isSetupAntivirus = false;
        /// <summary>
        /// Infection thresholds per stage, read with currentIndexWin: stage 0 waits for more than
        /// 23, and stage 4 waits for more than 90.
        /// </summary>
        private float[] procentInfected = { 23f, 35f, 49f, 78f, 90f };

        private Animator animator;

        void Start () {

            foreach (var minigame in minigames) {
                // Win, lose and skip from every minigame all route to this house; a skip only
                // closes the window and does not restart the pause.
                minigame.GetComponent<Minigame> ().loseMinigame += new MinigameEnd(loseMinigame);
                minigame.GetComponent<Minigame> ().winMinigame += new MinigameEnd(winMinigame);
                minigame.GetComponent<Minigame> ().skipMinigame += new MinigameEnd(endGame);
            }

            this.animator = this.gameObject.GetComponent<Animator>();
            // Paired with the removal in OnDestroy so the shared touch manager does not call a
            // destroyed house.
            TouchesManager.SharedManager.tapDelegate += new TapDelegate(checkObjectTap);
        }

        private void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= new TapDelegate(checkObjectTap);
        }

        void Update () {
            trySetup();
        }

        void checkObjectTap (Vector3 pos) {
            if (!isSetupAntivirus || Level.CurrentLevel == null) {
                return;
            }

            // Taps over UI buttons, taps while the game is paused and taps from another loaded
            // scene are ignored.
            if (Utils.isPointerOverUIButton () || LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause || SceneManager.GetActiveScene() != gameObject.scene) {
                return;
            }
            var obj = TouchesManager.SharedManager.objectInPosition (pos);
            // A minigame opens only while the alert animation flag is raised.
            if (obj == this.gameObject && animator.GetBool("showAlert")) {

                // Another house's open minigame is ended first, so only one minigame window is
                // active at a time.
                if (LevelUIManager.currentManager.activeMinigameWindow != null) {
                    LevelUIManager.currentManager.activeMinigameWindow.GetComponent<Minigame> ().endGame (false, true);
                }

                this.activeMinigameWindow = minigames[this.currentIndexWin];

                this.activeMinigameWindow.SetActive (true);
                this.activeMinigameWindow.GetComponent<Minigame> ().resetGame (this.gameObject);
            }
        }

        void winMinigame (GameObject house, MinigameType type) {

            // A win leaves lastPausingTicks unchanged (0 after an alert), so the next stage alerts
            // on the first tick its threshold is exceeded.
            currentIndexWin += 1;
            Level.CurrentLevel.additionalObjects[currentIndexWinKey] = this.currentIndexWin;
            updateHouseFilling();
            
            // The 1f makes the division floating point; for example, 3 wins gives 3 / 5 * 100 =
            // 60.
            progress = 1f * currentIndexWin / 5f * 100f;
            if (currentIndexWin >= 5) {
                progress = 100f;
            }
            endGame (house, type);
        }

        void endGame (GameObject house, MinigameType type) {
            // Assumes a window is open; it is reached only from minigame events, which follow
            // opening one on tap.
            this.activeMinigameWindow.SetActive (false);

            this.activeMinigameWindow = null;
        }

        void loseMinigame (GameObject house, MinigameType type) {
            endGame (house, type);
            reloadTime ();
        }

        void reloadTime () {
            lastPausingTicks = ticksPauseForNextAppear;
        }

        void tick () {
            // The countdown freezes once the house is done, while a minigame is open and while the
            // alert is shown, so the alert branch below runs once per alert.
            if (progress >= 100f || this.activeMinigameWindow != null || animator.GetBool("showAlert")) {
                return;
            }

            // Below the threshold nothing counts down and the timer text shows "---".
            if (Level.CurrentLevel.procentInfected () > procentInfected[currentIndexWin]) {
                if (lastPausingTicks > 0) {
                    lastPausingTicks -= 1;
                    // N0 prints the whole number of ticks left, for example 150 becomes "150".
                    lastSecondsTime.text = (1f * lastPausingTicks).ToString ("N0");
                } else {
                    lastSecondsTime.text = "0";
                    this.animator.SetBool("showAlert", true);
                    SoundManager.SharedManager.playFifthSixBoss();
                    // The alert is cleared after six seconds whether or not the house was tapped.
                    Invoke ("endAlert", 6f);
                }
                // Saved on every counted tick so a reload resumes the same countdown.
                Level.CurrentLevel.additionalObjects[lastPausingTicksKey] = lastPausingTicks;
            } else {
                lastSecondsTime.text = "---";
            }
        }
        
        void endAlert () {
            this.animator.SetBool("showAlert", false);
            // If the alert passed without a minigame being opened, the full pause starts again; if
            // one is open, its outcome decides the next step.
            if (this.activeMinigameWindow == null) {
                reloadTime();
            }
        }

        /// <summary>
        /// Sets isInfected on every window in groups 0 to currentIndexWin - 1; with force, the
        /// animation jumps straight to the end of the infected state (normalized time 1), which is
        /// used when restoring a saved stage.
        /// </summary>
        void updateHouseFilling (bool force = false) {
            var allWindows = new List<List<GameObject>> {windowsFirst, windowsSecond, windowsThird, windowsFourth, windowsFifth}; 
            for (int i = 0; i < currentIndexWin; i++) {
                foreach (var window in allWindows[i]) {
                    window.GetComponent<Animator>().SetBool("isInfected", true);
                    if (force) {
                        window.GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the level's pause and resume to the open minigame, if any.
        /// </summary>
        void changeSpeed (bool toPaused) {
            if (this.activeMinigameWindow == null) {
                return;
            }
            if (toPaused) {
                this.activeMinigameWindow.GetComponent<Minigame> ().pauseMinigame ();
            } else {
                this.activeMinigameWindow.GetComponent<Minigame> ().continueMinigame ();
            }
        }

        /// <summary>
        /// Polled from Update until the level manager, base setup and special-house manager are all
        /// ready, then runs once because of isSetupAntivirus.
        /// </summary>
        void trySetup () {
            if (!isSetupAntivirus && LevelManager.currentManager != null && isSetup && LevelSpecialHouseManager.currentManager != null) {
                this.isSetupAntivirus = true;

                LevelManager.currentManager.tickDelegate += new LevelManagerTickDelegate(tick);
                if (Level.CurrentLevel.additionalObjects.ContainsKey(currentIndexWinKey)) {
                    // Stored values are boxed ints, so they are cast back on restore.
                    currentIndexWin = (int)Level.CurrentLevel.additionalObjects[currentIndexWinKey];
                }
                if (Level.CurrentLevel.additionalObjects.ContainsKey(lastPausingTicksKey)) {
                    lastPausingTicks = (int)Level.CurrentLevel.additionalObjects[lastPausingTicksKey];
                }
                updateHouseFilling(force: true);
                LevelManager.currentManager.changeSpeedDelegate += new LevelManagerChangeSpeedDelegate(changeSpeed);
            }
        }
    }
}
