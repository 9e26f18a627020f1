/*
 * Runs the chapter 1 level 2 tutorial from Update. Once setup and the 10-second welcome text are
 * done, the step counter moves through four stages. Stage 0 shows three messages, at 0 s, 4 s and
 * 11 s. Stage 1 waits for the first infected phone. Stage 2 waits for a bluetooth or network
 * propagation upgrade, then hides the tutorial and shows the ad banner after 4 s. Stage 3 waits
 * for any healing man and shows two messages before hiding and showing the banner. Each stage
 * bumps step before scheduling its delays, so it fires once. Once step reaches 4 this Update does
 * nothing more.
 */
using Common.Managers;
using Common.Models;

using Screens.Levels.Managers;
using Screens.Levels.Views.UI;

using UnityEngine;

using Utils = HackmeGameUtils.Utils;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_2
{
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        public GameObject levelManagerObject;
        /// <summary>
        /// Cached in Start from levelManagerObject, and used for HealthingMen in place of
        /// LevelManager.currentManager.
        /// </summary>
        private LevelManager levelManager;
        private void Start()
        {
            levelManager = levelManagerObject.GetComponent<LevelManager>();
        }

        private void Update()
        {
            if (Level.CurrentLevel == null) return;

            // Unlike level 1, there is no return here: the rest of Update still runs in the same
            // frame after setup.
            if (!isSetuped)
                setup();

            if (!isShownLevelText)
            {
                if (!isShowing)
                    showWelcomeText();
                return;
            }

            if (step == 0)
            {
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.first"),
                    true);
                doActionWithDelay(4.0f, () =>
                {
                    showTutorialWithText(
                        LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.second"),
                        true);
                    doActionWithDelay(7.0f, () =>
                    {
                        showTutorialWithText(
                            LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.second1"),
                            true, null, true);
                    });
                });
            }

            if (step == 1 && Level.CurrentLevel.infectedPhones > 0)
            {
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.third"),
                    true);
            }


            if (step == 2)
            {
                // Either upgrade is enough to advance: bluetooth or network propagation at a level
                // above zero.
                if (Level.CurrentLevel.virus.propagation.bluetooth.currentLevel > 0 || Level.CurrentLevel.virus.propagation.network.currentLevel > 0)
                {
                    step = step + 1;
                    showTutorialWithText(
                        LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.fourth"),
                        true);
                    
                    // After 4 s the tutorial object is hidden and the ad banner is shown.
                    StartCoroutine(Utils.asyncActionWithDelay(4.0f, () =>
                    {
                        hideTutorialObject();
                        AdManager.SharedManager.showBanner();
                    }));
                }
            }

            // The last stage waits for at least one man in HealthingMen.
            if (step == 3 && levelManager.HealthingMen.Count > 0)
            {
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.fifth"),
                    true);
                // The sixth message appears after 4 s, and 4 s after that the tutorial is hidden
                // and the banner is shown.
                doActionWithDelay(4.0f,
                    () =>
                    {
                        showTutorialWithText(
                            LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.six"), true);
                        doActionWithDelay(4.0f, () =>
                        {
                            hideTutorialObject();
                            AdManager.SharedManager.showBanner();
                        });
                    });
            }
        }

        /// <summary>
        /// Sets isShowing so that Update does not start the welcome again, and calls
        /// didShowWelcomeLevelText after 10 s.
        /// </summary>
        private void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_2.level_inside1"), false);
            doActionWithDelay(10.0f, () =>
            {
                didShowWelcomeLevelText();
            });
        }
    }
}
