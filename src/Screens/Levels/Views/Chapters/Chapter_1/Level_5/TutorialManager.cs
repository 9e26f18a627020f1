/*
 * Level 5 tutorial. Once the level exists it runs base setup and then shows two localized intro
 * texts for eight seconds each. After that it hides the tutorial, records that the welcome text
 * was shown and asks the ad manager for a banner.
 */
using Common.Managers;
using Common.Models;
using Common.Views;
using HackmeGameUtils;
using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_5 {
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager {

        void Start() {        
        }

        void Update () {
            if (Level.CurrentLevel == null) {
                return;
            }
            if (!isSetuped) {
                this.setup();
            } 
            if (!isShownLevelText) {
                if (!isShowing) {
                    this.showWelcomeText ();
                }
            } else {
                return;
            }
        }

        void showWelcomeText () {
            // Set before the delayed steps are scheduled so later Update frames do not start the
            // sequence again while it is still running.
            this.isShowing = true;

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_5.level_inside1"), false, null, false);
            // The second text and the cleanup are nested in delays, so they run 8 and 16 seconds
            // after the first text appears.
            doActionWithDelay(8f, delegate
            {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_5.level_inside2"), false, null, false);
                doActionWithDelay(8f, delegate
                {
                    hideTutorialObject();
                    // Sets the base flag that makes Update return early from now on.
                    didShowWelcomeLevelText();
                    AdManager.SharedManager.showBanner();
                });
            });
        }
    }
}
