/*
 * Runs the scripted tutorial for chapter 1 level 1 as a step machine that Update polls every
 * frame. Update first waits for a current level, then runs setup, then shows the welcome text.
 * After that it compares the inherited step counter with fixed values and with game state:
 * infected windows, ethernet and wifi propagation levels, and antivirus force. Each block that
 * fires bumps step first so that it runs only once. It then chains localized messages through
 * doActionWithDelay at 8-second spacing, toggles virusLight and tapHouseEnabled, and reports step
 * - 1 to analytics. Start hands modificationTutorialManager to ModificationManager as the current
 * tutorial modification prefab.
 */
using System.Collections.Generic;
using UnityEngine;

using Common.Managers;
using Common.Models;

using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using Screens.Modification.Managers;

using Utils = HackmeGameUtils.Utils;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_1
{
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        public GameObject virusButton;
        public GameObject antivirusPanel;
        public GameObject house;
        
        /// <summary>
        /// Turned on together with the highlight of virusButton and off again when a message no
        /// longer points at that button.
        /// </summary>
        public GameObject virusLight;
        
        public List<GameObject> buttonInfectings;
        
        /// <summary>
        /// Stored in ModificationManager.currentTutorialModificationPrefab by Start, before any
        /// Update runs.
        /// </summary>
        public GameObject modificationTutorialManager;
        
        /// <summary>
        /// Guards the one-time antivirus boost at step 26, so waiting frames do not queue a new
        /// coroutine every frame.
        /// </summary>
        private bool didIncreaseAntivirus;

        private void Start()
        {
            ModificationManager.currentTutorialModificationPrefab = modificationTutorialManager;
        }
        
        private void Update()
        {
            if (Level.CurrentLevel == null) return;

            if (!isSetuped)
            {
                // Returning here leaves the welcome and step checks to the next frame, after setup
                // has run.
                setup();
                return;
            }

            if (!isShownLevelText)
            {
                // House taps stay disabled for as long as the welcome text is pending; step 0
                // enables them again only at the end of its message chain.
                LevelManager.currentManager.tapHouseEnabled = false;
                // isShowing is set by showWelcomeText, so the welcome message starts once rather
                // than on every frame.
                if (!isShowing)
                    showWelcomeText();
                return;
            }

            // Start on first tutorial block with first moving
            if (step == 0)
            {
                // Incremented before the delayed chain is scheduled, so the next frame does not
                // start the three-message chain a second time.
                step = step + 1;
                LevelManager.currentManager.tapHouseEnabled = false;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.0"), false);
                // Messages follow at 0, 8, 16 and 24 seconds; house taps come back only with the
                // fourth message.
                doActionWithDelay(8.0f, () =>
                {
                    var objectsForLight = new List<GameObject> { antivirusPanel };
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.1"), false, objectsForLight);
                    doActionWithDelay(8.0f, () =>
                    {
                        showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.2"), false, new List<GameObject>());
                        doActionWithDelay(8.0f, () =>
                        {
                            LevelManager.currentManager.tapHouseEnabled = true;
                            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.3"), false, null, true);
                        });
                    });
                });
                // step - 1 is the index of the block just started, 0 here.
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Waits for the first infected window before pointing the player at the virus button.
            if (step == 1 && Level.CurrentLevel.infectedWindows > 0)
            {
                step = step + 1;
                virusLight.SetActive(true);
                var objectsForLight = new List<GameObject>{ virusButton };
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.4"), true, objectsForLight, true);
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Fires once the ethernet propagation level is above zero and moves step from 10 to
            // 11. The virus-button hint then appears 8 s later and everything is hidden 8 s after
            // that.
            if (step == 10 && Level.CurrentLevel.virus.propagation.ethernet.currentLevel > 0)
            {
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.9"), true);
                doActionWithDelay(8.0f, () =>
                {
                    virusLight.SetActive(true);
                    var objectsForLight = new List<GameObject> { virusButton };
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.10"), true, objectsForLight, true);

                    doActionWithDelay(8.0f, () =>
                    {
                        hideTutorialObject();
                        virusLight.SetActive(false);
                    });
                });
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            } 
            else if (step == 10)
            {
                LevelManager.currentManager.tapHouseEnabled = false;
                virusLight.SetActive(false);
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.9.wait"), true, null, true);
            }

            // Also requires this object's scene to be the active scene, so the wifi message does
            // not fire while another scene is active.
            if (step == 17 && Level.CurrentLevel.virus.propagation.wifi.currentLevel > 0 && gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene())
            {
                virusLight.SetActive(false);
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.11"), true);

                doActionWithDelay(8.0f, () =>
                {
                    var objectsForLight = new List<GameObject> { virusButton };
                    virusLight.SetActive(true);
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.12"), true, objectsForLight, true);
                });
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Has no game-state condition: it fires as soon as step holds 25, enables house taps
            // and hides its message after 8 s.
            if (step == 25)
            {
                step = step + 1;
                LevelManager.currentManager.tapHouseEnabled = true;
                virusLight.SetActive(false);
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.23"), false);
                doActionWithDelay(8.0f, () =>
                {
                    hideTutorialObject();
                });
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Leaves step 26 only when forceAntivirus() returns 2 or more. It first highlights
            // antivirusPanel and then, 8 s later, the virus button.
            if (step == 26 && Level.CurrentLevel.forceAntivirus() >= 2)
            {
                step = step + 1;
                List<GameObject> objectsForLight = new List<GameObject> {antivirusPanel};
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.17"), false, objectsForLight);

                doActionWithDelay(8.0f, () =>
                {
                    virusLight.SetActive(true);
                    // Reassigns the captured local list, so the second message highlights only
                    // virusButton.
                    objectsForLight = new List<GameObject> {virusButton};
                    showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.18"), true, objectsForLight, true);
                });
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            else if (step == 26 && !didIncreaseAntivirus && gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene())
            {
                didIncreaseAntivirus = true;
                StartCoroutine(Utils.asyncActionWithDelay(3.0f, () =>
                {
                    Level.CurrentLevel.ticksLivingAntivirus += Level.CurrentLevel.ticksByForceAntivirus(2.1d);
                }));
            }
            
            // Fires when step holds 34 and the scene is active, turns the light off, and hides its
            // closing message after 8 s.
            if (step == 34 && gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene())
            {
                virusLight.SetActive(false);
                step = step + 1;
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.24"), false);

                doActionWithDelay(8.0f, () =>
                {
                    hideTutorialObject();
                });
                AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
        }

        /// <summary>
        /// Shows the welcome text and, 8 s later, hands over to didShowWelcomeLevelText. isShowing
        /// stops Update from calling this again in the meantime.
        /// </summary>
        private void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_1.level_inside01"), false);
            doActionWithDelay(8.0f, didShowWelcomeLevelText);
        }
    }
}
