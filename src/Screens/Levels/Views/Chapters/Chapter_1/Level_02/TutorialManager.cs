/*
 * Runs the level 02 tutorial as a step counter that Update advances, one step per frame. After
 * setup and the welcome text, it walks the player through the logic minigame (secondMinigame) and
 * then the electric minigame (thirdMinigame). For each one it saves the UI manager's minigame list
 * and the minigame's maximumTime in lastGames and lastMaximumTime, replaces them with only that
 * minigame and -1, and restores them later. Because both phases share those two fields, the phases
 * must run in order. Winning either tutorial minigame calls endMinigame, which advances the step
 * and detaches the event handlers, and a win message is shown once when the level is won.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_02
{
    /// <summary>
    /// Second level tutorial mananger.
    /// </summary>
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        /// <summary>
        /// Highlighted together with each minigame and its button in the tutorial texts.
        /// </summary>
        public GameObject house;
        public Minigame secondMinigame;
        public GameObject secondButton;
        public GameObject secondLight;
        /// <summary>
        /// Hint lights matched by index to the logic minigame's currentWinVariant.
        /// </summary>
        public List<GameObject> lightSecondMinigame;

        public Minigame thirdMinigame;
        public GameObject thirdButton;
        public GameObject thirdLight;
        public Animator countAnimator;

        /// <summary>
        /// Saved minigame list of the level UI, used first for the second minigame and then for the
        /// third.
        /// </summary>
        private List<GameObject> lastGames;
        /// <summary>
        /// Saved maximumTime, reused in the same order as lastGames.
        /// </summary>
        private int lastMaximumTime;
        /// <summary>
        /// Keeps the win message from being shown more than once.
        /// </summary>
        private bool isShownLoseWinText = false;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing runs until a level model exists, because every later step reads CurrentLevel
            // or the level managers.
            if (Common.Models.Level.CurrentLevel == null)
            {
                return;
            }

            // Base setup takes a whole frame, so the tutorial only proceeds on later frames.
            if (!isSetuped)
            {
                setup();

                return;
            }

            // House taps stay off until the welcome text has finished. isShowing stops
            // showWelcomeText from running again on each frame of its 8 second wait.
            if (!isShownLevelText)
            {
                Screens.Levels.Managers.LevelManager.currentManager.tapHouseEnabled = false;

                if (!isShowing)
                {
                    showWelcomeText();
                }

                return;
            }

            // Start manual mode and set up tutorial step
            if (step == 1)
            {
                // During step 1, house taps are allowed only while the logic type is selected.
                // This block comes before the step 0 block, so it is not applied in the frame
                // where step becomes 1.
                Screens.Levels.Managers.LevelManager.currentManager.tapHouseEnabled =
                    Screens.Levels.Managers.LevelUIManager.currentManager.selectedType == MinigameType.Logic;
            }

            // On the first pass step goes from 0 to 1 here, and the step 1 check further down runs
            // in the same frame.
            if (step == 0)
            {
                step++;
                Screens.Levels.Managers.LevelManager.currentManager.tapHouseEnabled = false;

                this.secondMinigame.startMinigame += this.startMinigame;

                // The original limit is kept in lastMaximumTime and replaced by -1 until
                // showThirdMinigame restores it.
                this.lastMaximumTime = this.secondMinigame.maximumTime;
                this.secondMinigame.maximumTime = -1;

                var list = new List<GameObject>
                {
                    this.secondMinigame.gameObject,
                    this.secondButton,
                    this.house
                };
                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level02.0"),
                                     true, list, true);
                // Narrows the UI's second-minigame list to this one minigame and keeps the old
                // list for restoration.
                this.lastGames = Screens.Levels.Managers.LevelUIManager.currentManager.secondMinigames;
                Screens.Levels.Managers.LevelUIManager.currentManager.secondMinigames =
                    new List<GameObject> { this.secondMinigame.gameObject };

                // Analytics reports the step just completed, hence step - 1 after the increment;
                // every later step change follows the same pattern.
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");
                this.secondLight.SetActive(true);
            }

            // Step 1 ends once the second minigame's object becomes active in the hierarchy. Step
            // then stays at 2 until endMinigame reports a win.
            if (step == 1 && this.secondMinigame.gameObject.activeInHierarchy)
            {
                this.secondLight.SetActive(false);
                step++;
                this.showSecondManualDescription();
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");
            }

            // Step 3 is reached only through endMinigame, after the logic minigame is won.
            if (step == 3)
            {
                step++;
                this.showThirdMinigame();
                this.thirdLight.SetActive(true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");
            }
            if (step == 4)
            {
                // As in step 1, house taps are allowed only while the electric type is selected.
                Screens.Levels.Managers.LevelManager.currentManager.tapHouseEnabled =
                    Screens.Levels.Managers.LevelUIManager.currentManager.selectedType == MinigameType.Electric;
            }

            // Opening the third minigame moves to step 5, which waits for endMinigame to raise it
            // to 6.
            if (step == 4 && this.thirdMinigame.gameObject.activeInHierarchy)
            {
                this.thirdLight.SetActive(false);
                step++;
                this.showThirdMinigameDescription();

                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");
            }

            if (step == 6)
            {
                step++;
                // Step 6 restores the third minigame's limit and list saved by showThirdMinigame,
                // then shows the closing text and hides it after 8 seconds.
                this.thirdMinigame.maximumTime = this.lastMaximumTime;
                Screens.Levels.Managers.LevelUIManager.currentManager.thirdMinigames = this.lastGames;
                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level02.1"),
                                     true, null, manual: false);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");

                doActionWithDelay(8, () => hideTutorialObject());
            }

            // Checked on every frame whatever the step is. The flag lets the win text and its 8
            // second hide happen once.
            if (Common.Models.Level.CurrentLevel.isWin)
            {
                if (this.isShownLoseWinText)
                {
                    return;
                }

                this.isShownLoseWinText = true;

                var key = ("tutorial.level02.win");

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey(key),
                                     auto: false, objects: null, manual: false);

                doActionWithDelay(8, () => hideTutorialObject());
            }
        }

        /// <summary>
        /// Used at step 5 while the third minigame is open; it highlights that minigame, its button
        /// and the house.
        /// </summary>
        private void showThirdMinigameDescription()
        {
            var list = new List<GameObject>
                {
                    this.thirdMinigame.gameObject,
                    this.thirdButton,
                    this.house
                };

            showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.elecricbeg1"),
                                 auto: true, manual: true, objects: list);
        }

        /// <summary>
        /// Order matters here. The second minigame's saved limit and list are restored before
        /// lastMaximumTime and lastGames are overwritten with the third minigame's values;
        /// reversing this would lose the second minigame's originals.
        /// </summary>
        private void showThirdMinigame()
        {
            this.secondMinigame.maximumTime = this.lastMaximumTime;
            Screens.Levels.Managers.LevelUIManager.currentManager.secondMinigames = this.lastGames;
            Screens.Levels.Managers.LevelManager.currentManager.tapHouseEnabled = true;

            var list = new List<GameObject>
                {
                    this.thirdMinigame.gameObject,
                    this.thirdButton,
                    this.house
                };

            showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.elecricbeg"),
                                 true, list, true);

            this.lastMaximumTime = this.thirdMinigame.maximumTime;
            this.thirdMinigame.maximumTime = -1;
            this.lastGames = Screens.Levels.Managers.LevelUIManager.currentManager.thirdMinigames;
            Screens.Levels.Managers.LevelUIManager.currentManager.thirdMinigames =
                new List<GameObject> { this.thirdMinigame.gameObject };

            // With this subscription, a win of the third minigame also advances step through
            // endMinigame.
            this.thirdMinigame.winMinigame += this.endMinigame;
        }

        /// <summary>
        /// Handles a win of either tutorial minigame. It stops any coroutine held in
        /// currentEnumenator, turns off the hint lights, and advances step (2 to 3, or 5 to 6).
        /// </summary>
        private void endMinigame(GameObject house, MinigameType type)
        {
            if (this.currentEnumenator != null)
            {
                StopCoroutine(this.currentEnumenator);
                this.currentEnumenator = null;
            }

            foreach (var item in this.lightSecondMinigame)
            {
                item.SetActive(false);
            }

            step++;

            // All three handlers are removed on every call, so the second minigame's events stop
            // reaching this class after its first win. Removing a handler that is not subscribed
            // has no effect.
            this.thirdMinigame.winMinigame -= this.endMinigame;
            this.secondMinigame.winMinigame -= this.endMinigame;
            this.secondMinigame.startMinigame -= this.startMinigame;
            Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 02");
        }

        /// <summary>
        /// Show rule for second manual mode (between houses).
        /// </summary>
        private void showSecondManualDescription()
        {
            var list = new List<GameObject>
                {
                    this.secondMinigame.gameObject,
                    this.secondButton,
                    this.house
                };

            var key = "tutorial.logicdescr";

            showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey(key),
                                 true, objects: list, manual: false);
            // The count animation blinks only until the first delayed action turns it off.
            this.countAnimator.SetBool("isBlinking", true);

            // From here on, a win of the second minigame calls endMinigame, which moves step from
            // 2 to 3.
            this.secondMinigame.winMinigame += this.endMinigame;

            // Two nested 11 second delays: logicdescr shows at 0 s, logicdescr0 at 11 s and
            // logicdescr1 at 22 s, and only the last one is manual.
            doActionWithDelay(11, () =>
            {
                this.countAnimator.SetBool("isBlinking", false);

                key = "tutorial.logicdescr0";
                this.showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey(key),
                                          true, objects: list, manual: false);

                this.doActionWithDelay(11, () =>
                {
                    key = "tutorial.logicdescr1";
                    this.showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey(key),
                                              true, objects: list, manual: true);
                    // secondMinigame must be a LogicMinigame or the cast throws. Each entry of
                    // currentWinVariant switches the matching hint light, so lightSecondMinigame
                    // needs at least as many entries.
                    List<bool> onStates = ((LogicMinigame)this.secondMinigame).currentWinVariant;

                    for (int i = 0; i < onStates.Count; i++)
                    {
                        this.lightSecondMinigame[i].SetActive(onStates[i]);
                    }
                });
            });
        }

        /// <summary>
        /// Subscribed at step 0 and removed in endMinigame; it does nothing.
        /// </summary>
        void startMinigame(GameObject house, MinigameType type)
        {
        }

        /// <summary>
        /// Shows the welcome text.
        /// </summary>
        private void showWelcomeText()
        {
            // Set before the text is shown, so Update does not call this again during the wait.
            this.isShowing = true;
            var key = "chapter_1.level_02.level_inside01";
            showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey(key), true, null, false);
            // After 8 seconds, control passes to the base class's didShowWelcomeLevelText.
            doActionWithDelay(8, this.didShowWelcomeLevelText);
        }
    }
}
