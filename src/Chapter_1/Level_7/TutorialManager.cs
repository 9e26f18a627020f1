/*
 * Plays this level's welcome tutorial once the level model exists. The first text shows at once
 * and the second after 8 seconds. At 16 seconds it hides the tutorial, marks the welcome as shown
 * and shows the banner ad. Update runs setup if needed and starts the sequence only while the
 * welcome is neither shown nor already playing.
 */
using UnityEngine;
using UnityEngine.UI;
using HackmeGameUtils;

namespace Chapter_1.Level_7
{
    public class TutorialManager: LevelViews.TutorialManager
    {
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
                return;
            }
        }

        void showWelcomeText()
        {
            // Set before the delayed actions are queued so Update does not start the sequence
            // again on later frames.
            isShowing = true;

            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_7.level_inside1"), false);
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_7.level_inside2"), false);
            }));
            StartCoroutine(Utils.asyncActionWithDelay(16f, () =>
            {
                hideTutorialObject();
                didShowWelcomeLevelText();
                AdManager.SharedManager.showBanner();
            }));
        }
    }
}
