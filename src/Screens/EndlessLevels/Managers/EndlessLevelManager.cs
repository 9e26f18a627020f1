/*
 * Runs an endless level on top of LevelManager. Each time the level counts as won, a house is
 * stacked above the last one and the wave counter rises. The antivirus then gets extra living
 * ticks that grow with the wave, and a separate timer adds more every 108 ticks, drawn as a
 * shrinking bar. Adding a house raises the camera limit, and Update glides the camera toward the
 * new target. Update also subscribes once to the end events of every minigame, so the selection
 * shown by clickHouse is cleared. A loss is recorded and its day count reported as the score.
 */
using System.Collections.Generic;
using Common.Managers;
using Common.Models;
using Screens.EndlessLevels.Views;
using Screens.Levels.Managers;
using Screens.Levels.Models;
using UnityEngine;
using UnityEngine.UI;
using HackmeGameUtils;
using System;

namespace Screens.EndlessLevels.Managers {
    public class EndlessLevelManager : LevelManager {

        public HouseElement housePrefab;
        private const int maxDaysForFail = 9;

        public GameObject blackMask;
        public Animator selectAnimator;

        public Text waveLabel;

        public GameObject timeToFailProgress;

        /// <summary>
        /// World Y at which the next house is placed; each house raises it by the prefab's vertical
        /// size.
        /// </summary>
        public float currentY;

        // current wave
        private int wave;

        private bool testHousesAdded;

        /// <summary>
        /// Camera glide state: set by addHouse and consumed by Update until the target or the
        /// camera limit is reached.
        /// </summary>
        private bool needMoveCamera;
        private Vector3 newPosCamera;
        private float t;

        /// <summary>
        /// Ensures the minigame subscriptions are made only once.
        /// </summary>
        private bool setupedConnectLevelUIManager;

        private bool isAdding;

        private CameraManager camManager;

        /// <summary>
        /// Tick count at which the penalty timer last restarted; reset on each new wave and after
        /// each penalty.
        /// </summary>
        private int countTickForFail;

        void Start() {
            this.setupManager();

            this.camManager = Camera.main.GetComponent<CameraManager>();

            Camera.main.GetComponent<CameraManager>().panSpeed = -0.2f;

            this.waveLabel.text = "x" + (this.wave + 1).ToString();
        }

        public void clickHouse() {

            // Acts only when the house manager exists, no minigame window is open and tapping is
            // enabled.
            if (LevelHouseManager.currentManager != null && LevelUIManager.currentManager.activeMinigameWindow == null && tapHouseEnabled) {
                List<House> accordingHouses = this.currentLevel.houses.FindAll((House h) => {
                    return !h.isFullInfected();
                });

                if (accordingHouses == null || accordingHouses.Count == 0) {
                    return;
                }

                // Takes the last house that is not fully infected and uses its index in the
                // level's list to pick the scene house, so both lists must share one order; with
                // houses [full, B, C] it picks C at index 2.
                int i = this.currentLevel.houses.IndexOf(accordingHouses[accordingHouses.Count - 1]);

                LevelUIManager.currentManager.startMinigameInHouse(LevelHouseManager.currentManager.Houses[i]);

                this.selectAnimator.SetBool("isSelected", true);
            }
        }

        protected void Update() {
            if (this.needMoveCamera) {
                // t keeps growing with elapsed time and serves as MoveTowards' maximum step, so
                // the glide speeds up: once 0.5 s has passed, each frame may move up to 0.5 units.
                this.t += Time.deltaTime / 1;

                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, this.newPosCamera, this.t);

                // World position of the screen's top edge; the glide also stops once that edge
                // reaches cameraMaxY.
                Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Camera.main.pixelHeight, -Camera.main.transform.position.z));

                if (Camera.main.transform.position == this.newPosCamera || point.y >= this.camManager.cameraMaxY) {
                    this.needMoveCamera = false;
                    this.t = 0;
                }
            }

            // Called every frame but only acts the first time the UI manager exists.
            this.setupConnectToLevelUIManager();
        }

        /// <summary>
        /// Overridden with an empty body, so nothing runs for this step in endless levels.
        /// </summary>
        protected override void setupCurrentLevelOfUser() {
        }

        protected override void tickDay() {
            base.tickDay();

            // The bar's right edge moves left by the share of 108 ticks elapsed: 54 ticks in a
            // 300-wide parent gives an offset of -150, half the width.
            var w = this.timeToFailProgress.transform.parent.gameObject.GetComponent<RectTransform>().rect.width;
            this.timeToFailProgress.GetComponent<RectTransform>().offsetMax = new Vector2(
                -(float)(this.currentLevel.countTicks - this.countTickForFail) / 108f * w, 0f);

            // After 108 ticks since the last reset, the antivirus gains the ticks for force 10 and
            // the timer restarts.
            if (this.currentLevel.countTicks - this.countTickForFail >= 108) {

                this.currentLevel.ticksLivingAntivirus += this.currentLevel.ticksByForceAntivirus(10d);

                this.countTickForFail = this.currentLevel.countTicks;
            }
        }

        protected override void checkWinOrLose() {
            // Once the level is already decided, nothing more happens.
            if (this.currentLevel.isWin || this.currentLevel.isLose) {
                return;
            }

            // A win does not end the level; it adds a house and starts the next wave.
            if (this.currentLevel.checkWin()) {
                if (this.isAdding) {
                    Debug.Log("Add house when adding");
                }
                this.addHouse();

                wave++;
                this.waveLabel.text = "x" + (this.wave + 1).ToString();

                // The bonus grows 0.4 per wave and is 1.5 times larger on Hard: wave 5 gives 2.0,
                // or 3.0 on Hard.
                double countWave = this.wave * 0.4;

                if (this.currentLevel.difficult == LevelDifficult.Hard) {
                    countWave *= 1.5;
                }

                // Restarts the penalty timer so a new wave begins with a full bar.
                this.countTickForFail = this.currentLevel.countTicks;

                this.currentLevel.ticksLivingAntivirus += this.currentLevel.ticksByForceAntivirus(countWave);

            } else if (this.currentLevel.checkLose() && this.currentLevel.infectedWindows - this.currentLevel.processingHealthWindows <= 0) {
                // Loss needs checkLose and no infected windows beyond those being processed: 3
                // infected with 3 processing counts, 3 with 2 does not.
                this.currentLevel.isLose = true;

                // Records the run, then reports the number of days survived to the level's
                // leaderboard.
                UserManager.SharedManager.currentUser.addPassedLevel(new PassedLevelData(this.currentLevel));

                // fail level
                AnalyticsManager.SharedManager.didLoseLevelEvent();

                // Report score
                SocialStatisticManager.SharedManager.reportScore(this.currentLevel.countDays, this.currentLevel.leaderboardId);
            }
        }

        /// <summary>
        /// Hooks lose, win and skip on every minigame in all three lists, so the selection
        /// indicator clears however a minigame ends.
        /// </summary>
        void setupConnectToLevelUIManager() {
            if (!this.setupedConnectLevelUIManager && LevelUIManager.currentManager != null) {
                this.setupedConnectLevelUIManager = true;

                foreach (GameObject minigame in LevelUIManager.currentManager.firstMinigames) {
                    minigame.GetComponent<Minigame>().loseMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().winMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().skipMinigame += hideIndicator;
                }

                foreach (GameObject minigame in LevelUIManager.currentManager.secondMinigames) {
                    minigame.GetComponent<Minigame>().loseMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().winMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().skipMinigame += hideIndicator;
                }

                foreach (GameObject minigame in LevelUIManager.currentManager.thirdMinigames) {
                    minigame.GetComponent<Minigame>().loseMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().winMinigame += hideIndicator;
                    minigame.GetComponent<Minigame>().skipMinigame += hideIndicator;
                }
            }
        }
        void hideIndicator(GameObject house, MinigameType type) {
            this.selectAnimator.SetBool("isSelected", false);
        }

        /// <summary>
        /// Adds one house at once and a second after 2 seconds, once the house manager is set up;
        /// the flag keeps this to a single run.
        /// </summary>
        void addTestHouses() {
            if (!this.testHousesAdded && LevelHouseManager.currentManager != null && LevelHouseManager.currentManager.isSetuped) {
                this.testHousesAdded = true;

                this.addHouse();
                this.StartCoroutine(Utils.asyncActionWithDelay(2.0f, () => {
                    // Add Second House
                    this.addHouse();
                }));
            }
        }

        /// <summary>
        /// Clones the house prefab at currentY next to the first scene house and copies that
        /// house's parent, depth, layer and sorting layer. It then registers the windows the clone
        /// keeps, and raises the camera limit and the mask.
        /// </summary>
        void addHouse() {
            if (this.isAdding) {
                Debug.Log("want to add house when adding");
            }

            this.isAdding = true;

            GameObject firstHouse = LevelHouseManager.currentManager.Houses[0];

            GameObject newHouse = Instantiate(this.housePrefab.gameObject, new Vector3(this.housePrefab.startX, this.currentY, firstHouse.transform.position.z), new Quaternion());
            newHouse.transform.parent = firstHouse.transform.parent;
            newHouse.transform.position = new Vector3(this.housePrefab.startX, this.currentY, firstHouse.transform.position.z);
            // Sibling index 0 places the new house first among its siblings.
            newHouse.transform.SetSiblingIndex(0);
            newHouse.layer = background.layer;
            newHouse.GetComponent<SpriteRenderer>().sortingLayerName = firstHouse.GetComponent<SpriteRenderer>().sortingLayerName;
            newHouse.GetComponent<SpriteRenderer>().sortingOrder = 0;

            // Moves the next placement up one house: currentY 10 with size 4 gives 14.
            this.currentY += this.housePrefab.sizeVertical;

            HouseObject newHouseObject = new HouseObject();
            // getLastWindows decides which windows the new house keeps, and only those go to the
            // house manager.
            newHouseObject.windows = newHouse.GetComponent<HouseElement>().getLastWindows();

            LevelHouseManager.currentManager.addWindowsFromHouse(newHouseObject, newHouse);

            // Setup camera position
            this.newPosCamera = new Vector3(Camera.main.transform.position.x, Camera.main.GetComponent<CameraManager>().cameraMaxY, Camera.main.transform.position.z);
            // The glide target is the old camera limit; the limit then rises by one house height,
            // and the black mask below rises by the same amount.
            Camera.main.GetComponent<CameraManager>().cameraMaxY += this.housePrefab.sizeVertical;

            this.blackMask.transform.position += new Vector3(0, this.housePrefab.sizeVertical, 0);
            this.needMoveCamera = true;

            this.isAdding = false;
        }
    }
}
