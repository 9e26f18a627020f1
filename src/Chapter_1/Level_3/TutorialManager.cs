/*
 * Shows only the third level's welcome text. Update waits for a current level, runs setup and
 * starts showWelcomeText once, with isShowing preventing repeats. After 8 seconds the panel hides,
 * didShowWelcomeLevelText is called and a banner ad is requested. Update then ends at its guards
 * with no further steps.
 */
using HackmeGameUtils;
using Models;
using AdsCore;
using UnityEngine;
using UnityEngine.UI;

namespace Chapter_1.Level_3
{
    public class TutorialManager : LevelViews.TutorialManager
    {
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

            if (!isSetuped)
            {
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
        }

        void showWelcomeText()
        {
            isShowing = true;

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_3.level_inside1"));
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                hideTutorialObject();
                didShowWelcomeLevelText();
                AdManager.SharedManager.showBanner();
            }));
        }
    }
}
