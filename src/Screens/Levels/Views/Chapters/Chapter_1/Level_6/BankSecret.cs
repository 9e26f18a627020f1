/*
 * A secret version of the bank man cycle with a 400–499 tick delay and no progress count. Tapping
 * the walking man starts a random minigame, and a win infects him and blocks further taps for that
 * walk. When an infected man finishes his route, the secret opens and all windows are marked
 * infected. Setup waits only for the level manager and the base secret setup; an already opened
 * secret shows its windows infected at once and its tick does nothing.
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

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_6 {
    public class BankSecret : Secret {
        public GameObject bankMarshrutObject;
        public List<GameObject> minigames = new List<GameObject> ();
                
        public GameObject man;
        private GameObject activeMinigameWindow;
        private int currentTicksForNextAppearing;
        private List<GameObject> bankMarshrut = new List<GameObject> ();
        private int ticksForNextAppearing = 400;
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so each delay is 400 to 499 ticks.
        /// </summary>
        private int rangeTicks = 100;
        public List<GameObject> windows;
        private bool isSetupBank = false;
        /// <summary>
        /// Set by a win and never cleared; it makes the end of the walk open the secret.
        /// </summary>
        private bool didInfected = false;

        private bool canStartMinigame = true;

        void Start () {
            foreach (var minigame in minigames) {
                minigame.GetComponent<Minigame> ().loseMinigame += new MinigameEnd(loseMinigame);
                minigame.GetComponent<Minigame> ().winMinigame += new MinigameEnd(winMinigame);
                minigame.GetComponent<Minigame> ().skipMinigame += new MinigameEnd(endGame);
            }
            this.reloadTicks ();

            this.bankMarshrut.AddRange (Utils.childrenGameObjects (bankMarshrutObject));

            man.GetComponent<BankMan>().manDestroy += new ManDestroy(manEndMarshrut);

            TouchesManager.SharedManager.tapDelegate += new TapDelegate(checkObjectTap);
        }

        private void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= new TapDelegate(checkObjectTap);
        }

        void manEndMarshrut (Man bankMan) {
            reloadTicks ();
            man.SetActive (false);

            if (activeMinigameWindow != null) {
                activeMinigameWindow.GetComponent<Minigame> ().endGame (false, false);
            }

            // After a loss or skip the man still leaves, and the delay simply restarts.
            if (didInfected) {
                didOpen ();
                updateHouseFilling ();
            }
        }

        void Update () {
            trySetup();
        }

        void reloadTicks () {
            this.currentTicksForNextAppearing = UnityEngine.Random.Range(ticksForNextAppearing, ticksForNextAppearing + rangeTicks);
        }

        void winMinigame (GameObject house, MinigameType type) {

            endGame (house, type);
            canStartMinigame = false;
            
            didInfected = true;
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
            // Every window is infected at once, unlike the proportional fill in Bank.
            for (int i = 0; i < this.windows.Count; i++) {
                var window = windows [i];
                if (!window.GetComponent<Animator> ().GetBool ("isInfected")) {
                    window.GetComponent<Animator> ().SetBool ("isInfected", true);
                    if (force) {
                        window.GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
                    }
                }
            }
        }

        void checkObjectTap (Vector3 pos) {

            if (!isSetuped || Level.CurrentLevel == null || !isSetupBank) {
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
            // Once opened, no more men appear.
            if (isOpened || man.activeInHierarchy) {
                return;
            }

            if (currentTicksForNextAppearing > 0) {
                currentTicksForNextAppearing -= 1;
            } else {
                this.man.SetActive (true);
                this.man.GetComponent<BankMan> ().currentMarshrute = this.bankMarshrut;
                this.man.GetComponent<BankMan> ().setup ();
                canStartMinigame = true;
            }
        }

        void startMinigame () {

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
            // Runs once; it does not wait for the special-house manager.
            if (!isSetupBank && LevelManager.currentManager != null && isSetuped) {
                this.isSetupBank = true;
                LevelManager.currentManager.tickDelegate += new LevelManagerTickDelegate(tick);
                if (isOpened) {
                    updateHouseFilling(force: true);
                }
                LevelManager.currentManager.changeSpeedDelegate += new LevelManagerChangeSpeedDelegate(changeSpeed);
            }
        }
    }
}
