/*
 * Plays this level's welcome texts and then a single win or lose message. Update waits for the
 * level model and runs setup if needed. It then plays the welcome: two texts 8 seconds apart, the
 * second with a blinking text animation. At 16 seconds the welcome hides, is marked as shown and
 * brings up the banner. After that, reaching win or lose shows the matching localized text for 8
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using HackmeGameUtils;

namespace Chapter_1.Level_8
{
    public class TutorialManager: LevelViews.TutorialManager
    {
        public Animator textAnimator;

        void Start()
        {
            
        }

        void Update()
        {
            if ( Models.Level.CurrentLevel == null)
            {
                return;
            }

            if (isSetuped == false)
            {
                setup();
            }


            if (isShownLevelText == false)
            {
                if (isShowing == false)
                {
                    showWelcomeText();
                }
                // Nothing below runs until the welcome is marked shown, so a win or lose during
                // the welcome waits for it to finish.
                return;
            }

            if (Models.Level.CurrentLevel.isWin == true || Models.Level.CurrentLevel.isLose == true)
            {
                showWinLoseText();
            }
        }

        /// <summary>
        /// Keeps the win or lose text from being shown again on later frames.
        /// </summary>
        private bool isShownLoseWinText;
        void showWinLoseText()
        {
            if (isShownLoseWinText == true)
            {
                return;
            }
            isShownLoseWinText = true;

            string key = "chapter_1.level_8.win";
            // If both flags are set, the lose text is shown.
            if (Models.Level.CurrentLevel.isLose == true)
            {
                key = "chapter_1.level_8.lose";
            }

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey(key), false);
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                hideTutorialObject();
            }));
        }

        void showWelcomeText()
        {
            isShowing = true;

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_8.level_inside1"), false);
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_8.level_inside2"), false);
                // The text blinks while the second welcome text is up, and the blinking stops when
                // the tutorial hides.
                textAnimator.SetBool("isBlinking", true);
            }));
            StartCoroutine(Utils.asyncActionWithDelay(16f, () =>
            {
                hideTutorialObject();
                textAnimator.SetBool("isBlinking", false);

                didShowWelcomeLevelText();
                AdManager.SharedManager.showBanner();
            }));
        }
    }
}
