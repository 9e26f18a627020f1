/*
 * A bank special house sends a man along a route at random intervals, and tapping him starts a
 * random minigame. While no man is walking, each level tick counts down a delay of 90–119 ticks.
 * At zero the man is activated on the route built from bankMarshrutObject's children, and tapping
 * is allowed again. A win infects the man, blocks taps for the rest of the walk and adds one of
 * six needed infections to progress. When the man reaches the end of the route he is hidden, the
 * delay restarts, the windows are updated and any open minigame is ended. The delay and the
 * infection count are saved in additionalObjects.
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
using UnityEngine.UI;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_6 {
    public class Bank : SpecialHouse {
        public List<GameObject> minigames = new List<GameObject> ();

        private List<GameObject> bankMarshrut = new List<GameObject> ();
        public GameObject bankMarshrutObject;
        public List<GameObject> windows;
        public GameObject man;
        public Text lastSecondsTime;
        private GameObject activeMinigameWindow;
        private int countInfectedMen;
        private int currentTicksForNextAppearing;
        private string currentTicksForNextAppearingKey = "currentTicksForNextAppearingKey";
        private string countInfectedMenKey = "countInfectedMenKey";
        /// <summary>
        /// Number of infected men needed for 100% progress.
        /// </summary>
        private int needCountInfectedMen = 6;
        private int ticksForNextAppearing = 90;
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so each delay is 90 to 119 ticks.
        /// </summary>
        private int rangeTicks = 30;
        private bool isSetupBank = false;

        /// <summary>
        /// Cleared by a win so the same walk cannot be infected twice, and set again when the next
        /// man appears.
        /// </summary>
        private bool canStartMinigame = true;

        void Start () {
            foreach (var minigame in minigames) {
                minigame.GetComponent<Minigame> ().loseMinigame += new MinigameEnd(loseMinigame);
                minigame.GetComponent<Minigame> ().winMinigame += new MinigameEnd(winMinigame);
                minigame.GetComponent<Minigame> ().skipMinigame += new MinigameEnd(endGame);
            }
            // Gives an initial delay; trySetup replaces it if a saved value exists.
            this.reloadTicks ();

            this.bankMarshrut.AddRange (Utils.childrenGameObjects (this.bankMarshrutObject));

            // The man raises manDestroy at the end of his route, and that drives the reset cycle
            // below.
            man.GetComponent<BankMan>().manDestroy += new ManDestroy(manEndMarshrut);

            TouchesManager.SharedManager.tapDelegate += new TapDelegate(checkObjectTap);
        }

        private void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= new TapDelegate(checkObjectTap);
        }

        void Update () {
            trySetup();
        }

        void manEndMarshrut (Man bankMan) {
            reloadTicks ();
            man.SetActive (false);

            // Windows are updated only when the walk ends, so a win's window appears after the man
            // leaves.
            updateHouseFilling ();

            if (activeMinigameWindow != null) {
                // A minigame still open when the man leaves is ended as unfinished.
                activeMinigameWindow.GetComponent<Minigame> ().endGame (false, false);
            }
        }

        void reloadTicks () {
            this.currentTicksForNextAppearing = UnityEngine.Random.Range(ticksForNextAppearing, ticksForNextAppearing + rangeTicks);
        }

        void winMinigame (GameObject house, MinigameType type) {

            this.countInfectedMen += 1;
            Level.CurrentLevel.additionalObjects[countInfectedMenKey] = this.countInfectedMen;
            
            // For example, 4 of 6 infections gives 4 / 6 * 100 ≈ 66.7.
            progress = 1f * this.countInfectedMen / this.needCountInfectedMen * 100;
            if (this.countInfectedMen >= this.needCountInfectedMen) {
                progress = 100f;
            }
            endGame (house, type);
            canStartMinigame = false;
            // Recolors the man to show the infection.
            man.GetComponent<BankMan>().didInfect();
        }

        void endGame (GameObject house, MinigameType type) {
            this.activeMinigameWindow.SetActive (false);

            this.activeMinigameWindow = null;
        }

        void loseMinigame (GameObject house, MinigameType type) {
            endGame (house, type);
        }

        void updateHouseFilling (bool force = false) {
            // Integer math with multiplication first; for example, with 10 windows and 4 of 6
            // infections, 40 / 6 gives 6 windows.
            for (int i = 0; i < windows.Count * countInfectedMen / needCountInfectedMen; i++) {
                var window = windows [i];
                // Windows already infected are skipped so their animation is not restarted.
                if (!window.GetComponent<Animator> ().GetBool ("isInfected")) {
                    window.GetComponent<Animator> ().SetBool ("isInfected", true);
                    if (force) {
                        window.GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
                    }
                }
            }
        }

        void checkObjectTap (Vector3 pos) {

            if (!isSetup || Level.CurrentLevel == null || !isSetupBank) {
                return;
            }

            if (Utils.isPointerOverUIButton () || LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause || SceneManager.GetActiveScene() != gameObject.scene) {
                return;
            }

            if (!this.canStartMinigame) {
                return;
            }

            var obj = TouchesManager.SharedManager.objectInPosition (pos);
            if (obj == this.man) {
                this.startMinigame ();
            }
        }

        void tick () {
            // Counting stops once progress is complete and while a man is walking.
            if (progress >= 100f || man.activeInHierarchy) {
                return;
            }

            if (currentTicksForNextAppearing > 0) {
                currentTicksForNextAppearing -= 1;
            } else {
                this.man.SetActive (true);
                // The route must be assigned before setup, which places the man on its first
                // waypoint.
                this.man.GetComponent<BankMan> ().currentMarshrute = this.bankMarshrut;
                this.man.GetComponent<BankMan> ().setup ();
                canStartMinigame = true;
                SoundManager.SharedManager.playFifthSixBoss();
            }

            // Shows the ticks left; after the man appears it stays at 0 until the next reset.
            this.lastSecondsTime.text = (1f * currentTicksForNextAppearing).ToString ("N0");
            
            // Saved on every counted tick so a reload resumes the countdown.
            Level.CurrentLevel.additionalObjects[currentTicksForNextAppearingKey] = currentTicksForNextAppearing;
        }

        void startMinigame () {

            // Repeated taps on the man while a minigame is open do nothing.
            if (this.activeMinigameWindow != null) {
                return;
            }

            if (LevelUIManager.currentManager.activeMinigameWindow != null) {
                LevelUIManager.currentManager.activeMinigameWindow.GetComponent<Minigame> ().endGame (false, true);
            }

            // Any minigame in the list may be chosen, because the int upper bound is exclusive.
            this.activeMinigameWindow = minigames[UnityEngine.Random.Range(0, minigames.Count)];

            this.activeMinigameWindow.SetActive (true);
            this.activeMinigameWindow.GetComponent<Minigame> ().resetGame (this.gameObject);
        }

        void changeSpeed(bool toPaused)
        {
            // The walking man pauses with the level as well as the minigame.
            if (man.activeInHierarchy) {
                this.man.GetComponent<BankMan>().isPaused = toPaused;
            }

            if (this.activeMinigameWindow == null) {
                return;
            }
            if (toPaused) {
                this.activeMinigameWindow.GetComponent<Minigame> ().pauseMinigame ();
            } else {
                this.activeMinigameWindow.GetComponent<Minigame> ().continueMinigame ();
            }
        }

        void trySetup () {
            // Polled from Update and runs once, after the level manager, base setup and
            // special-house manager exist.
            if (!isSetupBank && LevelManager.currentManager != null && isSetup && LevelSpecialHouseManager.currentManager != null) {
                this.isSetupBank = true;
                LevelManager.currentManager.tickDelegate += new LevelManagerTickDelegate(tick);
                if (Level.CurrentLevel.additionalObjects.ContainsKey(currentTicksForNextAppearingKey)) {
                    currentTicksForNextAppearing = (int)Level.CurrentLevel.additionalObjects[currentTicksForNextAppearingKey];
                }
                if (Level.CurrentLevel.additionalObjects.ContainsKey(countInfectedMenKey)) {
                    countInfectedMen = (int)Level.CurrentLevel.additionalObjects[countInfectedMenKey];
                }
                updateHouseFilling(force: true);
                LevelManager.currentManager.changeSpeedDelegate += new LevelManagerChangeSpeedDelegate(changeSpeed);
            }
        }
    }
}
