/*
 * Shows this level's two welcome texts once: the first right away, the second after a delay of 8,
 * and after 16 it hides the tutorial, records the welcome as shown and shows the banner ad. Update
 * waits for a current level and runs the base setup once. isShowing keeps showWelcomeText from
 * starting again while the delays run.
 */
using LevelViews;
using Models;
using UnityEngine;

namespace Chapter_1.Level_5 {
    public class TutorialManager : LevelViews.TutorialManager {
        void Start() {
        }

        void Update() {
            if (Level.CurrentLevel == null) {
                return;
            }
            if (!isSetuped) {
                setup();
            }
            if (!isShownLevelText) {
                if (!isShowing) {
                    showWelcomeText();
                }
                return;
            }
        }

        void showWelcomeText() {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_5.level_inside1"));
            // Both coroutines start at the same moment, so the delays of 8 and 16 count from the
            // same point rather than one after the other.
            StartCoroutine(HackmeGameUtils.Utils.asyncActionWithDelay(8, () => {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_5.level_inside2"));
            }));
            StartCoroutine(HackmeGameUtils.Utils.asyncActionWithDelay(16, () => {
                hideTutorialObject();
                didShowWelcomeLevelText();
                AdManager.SharedManager.showBanner();
            }));
        }
    }
}
