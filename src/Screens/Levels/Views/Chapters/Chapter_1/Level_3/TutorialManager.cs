/*
 * Shows only the chapter 1 level 3 welcome text. After 8 s it hides the text, marks the welcome as
 * done and shows the ad banner. From then on Update returns without doing anything.
 */
using Common.Managers;
using Common.Models;

using UnityEngine;
using Screens.Levels.Managers;

using Utils = HackmeGameUtils.Utils;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_3
{
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        private void Start()
        {

        }

        private void Update()
        {
            if (Level.CurrentLevel == null) return;

            if (!isSetuped)
                setup();

            if (!isShownLevelText)
            {
                if (!isShowing)
                    showWelcomeText();
                return;
            }
        }

        private void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_3.level_inside1"), false);
            // The delay runs as a coroutine on this component.
            StartCoroutine(Utils.asyncActionWithDelay(8.0f, () =>
            {
                hideTutorialObject();
                didShowWelcomeLevelText();
                Common.Managers.AdManager.SharedManager.showBanner();
            }));
        }
    }
}
