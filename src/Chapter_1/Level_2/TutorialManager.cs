/*
 * Runs the second level's tutorial as a step counter that Update checks each frame. After the
 * welcome text, each step waits for a condition read from Level.CurrentLevel or from the
 * LevelManager, shows a localized hint and moves the counter on. The LevelManager is looked up
 * once in Start, and only the step 3 check uses it. Once step reaches 4, no branch matches and
 * Update only repeats its guards.
 */
using HackmeGameUtils;
using Models;
using AdsCore;
using UnityEngine;
using UnityEngine.UI;

namespace Chapter_1.Level_2
{
    public class TutorialManager : LevelViews.TutorialManager
    {
        public GameObject levelManagerObject;
        LevelManager levelManager;

        // Use this for initialization
        void Start()
        {
            // Step 3 reads HealthingMen through this reference, so levelManagerObject must carry a
            // LevelManager component.
            levelManager = levelManagerObject.GetComponent<LevelManager>();
        }

        // Update is called once per frame
        void Update()
        {
            if (Level.CurrentLevel == null)
            {
                return;
            }

            if (!isSetuped)
            {
                // There is no return after setup, so the rest of Update runs in the same frame.
                setup();
            }

            if (!isShownLevelText)
            {
                if (!isShowing)
                {
                    showWelcomeText();
                }
                return;
            }

            // Three hints follow one another at 0, 4 and 7 seconds. None of them is hidden here.
            if (step == 0)
            {
                step++;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.first"), true);
                StartCoroutine(Utils.asyncActionWithDelay(4f, () =>
               {
                   showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.second"), true);
               }));

                StartCoroutine(Utils.asyncActionWithDelay(7f, () =>
               {
                   showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.second1"), true);
               }));
            }

            if (step == 1 && Level.CurrentLevel.infectedPhones > 0)
            {
                step++;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.third"), true);
            }

            if (step == 2)
            {
                // Either Bluetooth or network spreading at level 1 or higher is enough to pass.
                if (Level.CurrentLevel.virus.propagation.bluetooth.currentLevel > 0 || Level.CurrentLevel.virus.propagation.network.currentLevel > 0)
                {
                    step++;
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.fourth"), true);
                    StartCoroutine(Utils.asyncActionWithDelay(4f, () =>
                    {
                        hideTutorialObject();
                        AdManager.SharedManager.showBanner();
                    }));
                }
            }

            // Waits for at least one man in HealthingMen. Two hints follow at 0 and 4 seconds, and
            // the panel hides at 8 seconds.
            if (step == 3 && levelManager.HealthingMen.Count > 0)
            {
                step++;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.fifth"), true);
                StartCoroutine(Utils.asyncActionWithDelay(4f, () =>
                {
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level2.six"), true);
                }));
                StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
                {
                    hideTutorialObject();
                    AdManager.SharedManager.showBanner();
                }));
            }
        }

        void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_2.level_inside1"));
            // Unlike levels 3 and 4, this delayed call does not hide the panel, and the wait is 10
            // seconds rather than 8.
            StartCoroutine(Utils.asyncActionWithDelay(10f, () =>
            {
                didShowWelcomeLevelText();
            }));
        }
    }
}
