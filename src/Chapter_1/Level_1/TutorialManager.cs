/*
 * Runs the first level's tutorial as a numbered step counter that Update checks every frame. Each
 * branch tests the shared step value and a game condition, moves the counter on and shows a
 * localized hint through the inherited tutorial methods. Some steps advance outside Update:
 * endMinigame moves the counter when a forced minigame is won, lost or skipped, and the last
 * coroutine of showAntivirusIncrease moves it too. Around the logic and electric minigames, the
 * real minigame list and maximumTime are swapped for a single-minigame setup. The old values are
 * kept in lastGames and lastMaximumTime and put back afterwards.
 */
using System.Collections.Generic;
using HackmeGameUtils;
using Models;
using AdsCore;
using UnityEngine;
using UnityEngine.UI;

namespace Chapter_1.Level_1
{
    public class TutorialManager : LevelViews.TutorialManager
    {
        public GameObject house;

        public Minigame secondMinigame;
        public GameObject secondButton;
        public GameObject antivirusPanel;

        public Minigame thirdMinigame;
        public GameObject thirdButton;

        /// <summary>
        /// Holds the minigame list taken out of LevelUIManager while a forced minigame runs. The
        /// logic phase and the electric phase share this field, so the electric save overwrites
        /// whatever the logic phase left here.
        /// </summary>
        List<GameObject> lastGames;
        /// <summary>
        /// The forced minigame's own maximumTime, kept while it is replaced by -1 and restored when
        /// its phase is over.
        /// </summary>
        int lastMaximumTime;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (Level.CurrentLevel == null)
            {
                return;
            }

            // Setup takes the whole frame, and the tutorial goes on from the next one.
            if (!isSetuped)
            {
                setup();
                return;
            }

            // Nothing below runs until isShownLevelText is set. isShowing keeps showWelcomeText
            // from starting again on every frame while its timer runs.
            if (!isShownLevelText)
            {
                if (!isShowing)
                {
                    showWelcomeText();
                }
                return;
            }

            // The step checks are separate ifs, not else-ifs. If a later condition already holds,
            // several steps can pass in one frame: for example, from 0 to 1 and straight on to 2
            // when a window is already infected.
            if (step == 0)
            {
                // The counter moves first, so this block runs only once.
                step++;

                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.welcome"), false);
                StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
                {
                    hideTutorialObject();
                }));

                StartCoroutine(Utils.asyncActionWithDelay(10f, () =>
                {
                    // firstMinigames is copied before house is added, so the manager's own list
                    // stays unchanged.
                    var objs = new List<GameObject>(LevelUIManager.currentManager.firstMinigames);
                    objs.Add(house);
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.0"), false, objs);
                }));
            }

            // Step 1 waits for the first infected window.
            if (step == 1 && Level.CurrentLevel.infectedWindows > 0)
            {
                step++;
                showSecondManualInfecting();
            }

            // second
            if (step == 2)
            {
                // While the logic phase waits, tapping a house is allowed only when the Logic
                // minigame type is selected. This is re-evaluated every frame.
                LevelManager.currentManager.tapHouseEnabled = LevelUIManager.currentManager.selectedType == MinigameType.Logic;
            }

            // Step 3 has no check here. Only endMinigame ends it, after
            // showSecondManualDescription subscribes it to the second minigame.
            if (step == 2 && this.secondMinigame.gameObject.activeInHierarchy)
            {
                step++;
                showSecondManualDescription();
            }

            // Step 5 has no check here either. The nested coroutine in showAntivirusIncrease moves
            // it to 6 after 6 + 5 = 11 seconds.
            if (step == 4)
            {
                step++;
                showAntivirusIncrease();
            }

            // third
            if (step == 6)
            {
                step++;
                showThirdMinigame();
            }
            if (step == 7)
            {
                // This is the electric counterpart of the step 2 rule: house taps are allowed only
                // with the Electric type selected.
                LevelManager.currentManager.tapHouseEnabled = LevelUIManager.currentManager.selectedType == MinigameType.Electric;
            }
            // Step 8 is left to endMinigame, which showThirdMinigame subscribed.
            if (step == 7 && this.thirdMinigame.gameObject.activeInHierarchy)
            {
                step++;
                showThirdMinigameDescription();
            }
            // choose touch
            if (step == 9)
            {
                step++;
                // Puts back the electric minigame's timer and list that showThirdMinigame saved,
                // before the free-play hints begin.
                thirdMinigame.maximumTime = lastMaximumTime;
                LevelUIManager.currentManager.thirdMinigames = lastGames;

                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.3"), true);
            }

            if (step == 10)
            {
                // Advances once any house has at least one line in the Visible state. Until then,
                // the search repeats every frame.
                var houseWithLine = Level.CurrentLevel.houses.Find((house) => house.lines.Find((line) => line.state == StateLine.Visible) != null);
                if (houseWithLine != null)
                {
                    step++;

                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.4"), true);

                    StartCoroutine(Utils.asyncActionWithDelay(5f, () =>
                    {
                        showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.5"), true);
                        AdManager.SharedManager.showBanner();
                    }));
                }
            }

            // Waits until wifi spreading has been raised to level 1 or higher.
            if (step == 11 && Level.CurrentLevel.virus.propagation.wifi.currentLevel > 0)
            {
                step++;

                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.6"), true);
                StartCoroutine(Utils.asyncActionWithDelay(5f, () =>
                {
                    hideTutorialObject();
                    AdManager.SharedManager.showBanner();
                }));
            }

            // 30 * 4 makes the threshold 120 ticks of the level clock.
            if (step == 12 && Level.CurrentLevel.countTicks > 30 * 4)
            {
                step++;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.7"), true);
                StartCoroutine(Utils.asyncActionWithDelay(5f, () =>
                {
                    hideTutorialObject();
                    AdManager.SharedManager.showBanner();
                }));
            }

            // This is the last step. Afterwards step is 14 and no branch matches again.
            if (step == 13 && Level.CurrentLevel.liveAntivirus && Level.CurrentLevel.forceAntivirus() >= 1)
            {
                step++;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.8"), false);
                StartCoroutine(Utils.asyncActionWithDelay(4f, () =>
                {
                    hideTutorialObject();
                    AdManager.SharedManager.showBanner();
                }));
            }
        }

        void showThirdMinigameDescription()
        {
            var objs = new List<GameObject>() { thirdMinigame.gameObject, thirdButton, house };
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.elecricbeg1"), true, objs);
        }

        void showThirdMinigame()
        {
            var objs = new List<GameObject>() { thirdMinigame.gameObject, thirdButton, house };
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.elecricbeg"), true, objs);

            // Saves the timer and the electric list, then narrows the list to this one minigame.
            // Step 9 restores both.
            lastMaximumTime = thirdMinigame.maximumTime;
            thirdMinigame.maximumTime = -1;

            lastGames = LevelUIManager.currentManager.thirdMinigames;
            LevelUIManager.currentManager.thirdMinigames = new List<GameObject>() { thirdMinigame.gameObject };

            // All three outcomes are subscribed, so whichever one ends the minigame moves the
            // counter on.
            thirdMinigame.winMinigame += endMinigame;
            thirdMinigame.loseMinigame += endMinigame;
            thirdMinigame.skipMinigame += endMinigame;
        }

        /// <summary>
        /// Every outcome adds exactly one to step and removes this handler from both minigames.
        /// Removing a delegate that was never added leaves an event unchanged, so one method serves
        /// both phases. The house and type arguments are ignored.
        /// </summary>
        void endMinigame(GameObject house, MinigameType type)
        {
            step++;

            thirdMinigame.winMinigame -= endMinigame;
            thirdMinigame.loseMinigame -= endMinigame;
            thirdMinigame.skipMinigame -= endMinigame;

            secondMinigame.winMinigame -= endMinigame;
            secondMinigame.loseMinigame -= endMinigame;
            secondMinigame.skipMinigame -= endMinigame;
        }

        /// <summary>
        /// Runs as step 4 moves to 5. It shows a first hint, a second one with the antivirus panel
        /// 6 seconds later, and after 5 more seconds hides the panel and sets step to 6.
        /// </summary>
        void showAntivirusIncrease()
        {
            // Restores the timer and list that showSecondManualInfecting saved before the forced
            // logic minigame; nothing was saved when the minigame ended before that callback ran.
            if (lastGames != null)
            {
                secondMinigame.maximumTime = lastMaximumTime;
                LevelUIManager.currentManager.secondMinigames = lastGames;
            }
            var objs = new List<GameObject>() { antivirusPanel };

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.logicdescr2"), false);
            StartCoroutine(Utils.asyncActionWithDelay(6f, () =>
            {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.antivirusdestroy"), false, objs);
                LevelUIManager.currentManager.showIncreaseAntivirusLabel(2, true, 6f);

                StartCoroutine(Utils.asyncActionWithDelay(5f, () =>
                {
                    hideTutorialObject();
                    step++;
                }));
            }));
        }

        void showSecondManualDescription()
        {
            var objs = new List<GameObject>() { secondMinigame.gameObject, secondButton, house };
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.logicdescr"), true, objs);

            // Subscribed only once step has reached 3, so the minigame's outcome takes the counter
            // to 4.
            secondMinigame.winMinigame += endMinigame;
            secondMinigame.loseMinigame += endMinigame;
            secondMinigame.skipMinigame += endMinigame;

            // Changes the text after 8 seconds and keeps the same objects. This timer is not tied
            // to the minigame ending first.
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.logicdescr1"), true, objs);
            }));
        }

        /// <summary>
        /// Runs as step 1 moves to 2. The first hint hides after 8 seconds, and the forced setup
        /// follows at 10 seconds.
        /// </summary>
        void showSecondManualInfecting()
        {
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.1"), true);

            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                hideTutorialObject();
            }));

            // Saving and replacing are deferred to the same 10 second callback, so the forced
            // single minigame only starts when the hint that points at it appears; once the
            // minigame has ended (step 4 on), neither it nor the hint is needed any more.
            StartCoroutine(Utils.asyncActionWithDelay(10f, () =>
            {
                if (step > 3)
                {
                    return;
                }

                lastMaximumTime = secondMinigame.maximumTime;
                secondMinigame.maximumTime = -1;

                var objs = new List<GameObject>() { secondMinigame.gameObject, secondButton, house };

                lastGames = LevelUIManager.currentManager.secondMinigames;
                LevelUIManager.currentManager.secondMinigames = new List<GameObject>() { secondMinigame.gameObject };

                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.2"), true, objs);
            }));
        }

        void showWelcomeText()
        {
            // Set before the delay so that Update does not start this again. After 8 seconds
            // didShowWelcomeLevelText is called.
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_1.level_inside01"));
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                didShowWelcomeLevelText();
            }));
        }
    }
}
