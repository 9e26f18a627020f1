/*
 * Main menu controller. Start activates Play Games and enables Continue only when a saved level
 * exists. It signs in to the social service once per run, locks survival and darknet until
 * chapter_1 level_02 has been passed, and may grant a daily reward. Button handlers play a click,
 * then open a link or help, show leaderboards, or switch scenes, activating a scene directly when
 * it is already loaded and loading it first otherwise. Continue keeps this object alive across the
 * load so its callback can hand the saved level data to the new scene's LevelManager.
 */
using System;
using Common.Managers;
using Common.Models;
using Common.Managers.Net;
using GooglePlayGames;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Analytics;

namespace Screens.MainMenu.Managers
{
    public class MainMenuManager : MonoBehaviour
    {
        public GameObject continueButton;
        public Animator rewardWindowAnimator;
        public GameObject disabledContinueMask;
        public GameObject disabledSurvivalMask;
        public GameObject disabledDarknetMask;
        public Animator survivalAvailable;
        public Animator darknetAvailable;

        /// <summary>
        /// Static, so it outlives scene reloads and the sign-in in Start happens only on the first
        /// menu visit of the run.
        /// </summary>
        public static bool firstAuthSocial = false;

        // Use this for initialization
        void Start()
        {
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();

            // Continue needs saved level data; WinLoseView.goToMenu clears it, which disables this
            // button.
            continueButton.GetComponent<Button>().interactable = UserManager.SharedManager.currentUser.lastLevelData != null;
            disabledContinueMask.SetActive(!continueButton.GetComponent<Button>().interactable);

            if(!firstAuthSocial)
            {
                firstAuthSocial = true;
                SocialStatisticManager.SharedManager.auth();
            }

            bool hasPassedTutorial = false;
            // Same check as in clickDarkNet and startEndless: passing level_02 of chapter_1
            // unlocks both modes.
            PassedLevelData passedTutorialLevel = UserManager.SharedManager.currentUser.passedLevels.Find(
                (PassedLevelData obj) =>
                {
                    return obj.chapterId == "chapter_1" && obj.levelId == "level_02";
                }
            );
            hasPassedTutorial = passedTutorialLevel != null;

            disabledSurvivalMask.SetActive(!hasPassedTutorial);
            disabledDarknetMask.SetActive(!hasPassedTutorial);

            AdManager.SharedManager.setup();
            showRewardWindowIfCan();
            AdManager.SharedManager.hideBanner();
            UserManager.SharedManager.currentUser.modification.makeProgressingAbility(false);
            NetUserManager.SharedManager.updateUserData();
        }

        /// <summary>
        /// Проверка, нужно ли показать окно дополнительной награды
        /// </summary>
        void showRewardWindowIfCan()
        {
            // TimeSpan.Days counts whole days only: 23 hours 59 minutes gives 0 and no reward,
            // while 1 day 3 hours gives 1.
            TimeSpan timeSpan = System.DateTime.Now.Subtract(UserManager.SharedManager.currentUser.lastDateTimePlay);
            bool canShow = timeSpan.Days >= 1;
            if (canShow)
            {
                // The timestamp is reset and saved even if the money request later fails, so the
                // next reward needs another full day.
                UserManager.SharedManager.currentUser.lastDateTimePlay = System.DateTime.Now;
                ProgressIndicatorManager.SharedManager.showLoadingIndicator();
                // Adds 1 to the user's money through the network manager; the loading indicator is
                // hidden in both the success and the failure callback.
                NetUserManager.SharedManager.updateUserMoney(1, () => ProgressIndicatorManager.SharedManager.hideLoadingIndicator(), () => ProgressIndicatorManager.SharedManager.hideLoadingIndicator());
                UserManager.SharedManager.saveCurrentUser();
                rewardWindowAnimator.SetBool("isShow", true);
                // Invoke looks the method up by name, so renaming hideRewardWindow stops the
                // window from closing after 3 seconds.
                Invoke("hideRewardWindow", 3.0f);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void hideRewardWindow()
        {
            if(rewardWindowAnimator.GetBool("isShow"))
                rewardWindowAnimator.SetBool("isShow", false);
        }

        public void vkClick()
        {
            Application.OpenURL("https://vk.com/examplestudio");
            SoundManager.SharedManager.playClick();
        }

        public void helpClick()
        {
            SoundManager.SharedManager.playClick();
            Help.Managers.HelpManager.ShowHelp(this, true);
        }

        public void fbClick()
        {
            Application.OpenURL("https://www.facebook.com/examplestudio");
            SoundManager.SharedManager.playClick();
        }

        public void clickRecords()
        {
            SoundManager.SharedManager.playClick();
            SocialStatisticManager.SharedManager.showLeaderboards();
        }

        public void clickDarkNet()
        {
            SoundManager.SharedManager.playClick();
            bool hasPassedTutorial = false;
            PassedLevelData passedTutorialLevel = UserManager.SharedManager.currentUser.passedLevels.Find(
                (PassedLevelData obj) =>
                {
                    return obj.chapterId == "chapter_1" && obj.levelId == "level_02";
                }
            );
            hasPassedTutorial = passedTutorialLevel != null;
            // Locked mode: shows the alert for 5 seconds instead of navigating.
            if (!hasPassedTutorial)
            {
                darknetAvailable.SetBool("showAlert", true);
                Invoke("hideAlertDarknet", 5);
                return;
            }

            // Users with a non-empty token go straight to DarkMenu; others go to Auth first.
            string nameScene = "Auth";
            if (UserManager.SharedManager.currentUser.token != null &&
                UserManager.SharedManager.currentUser.token != string.Empty)
            {
                nameScene = "DarkMenu";
            }

            // GetSceneByName returns a scene with buildIndex -1 when no loaded scene has that
            // name, so an already loaded scene is reused rather than loaded twice.
            if (SceneManager.GetSceneByName(nameScene).buildIndex != -1)
            {
                Utils.changeActiveSceneToSceneWithName(nameScene, true);
            }
            else
            {
                StartCoroutine(Utils.loadScene(nameScene, true,
                   () =>
                   {
                       Utils.changeActiveSceneToSceneWithName(nameScene, true);
                   }
               )
               );
            }
        }

        void hideAlertDarknet()
        {
            darknetAvailable.SetBool("showAlert", false);
        }

        public void startButtonClick()
        {
            SoundManager.SharedManager.playClick();
            if (SceneManager.GetSceneByName("LevelMenu").buildIndex != -1)
            {
                Utils.changeActiveSceneToSceneWithName("LevelMenu", true);
            }
            else
            {
                StartCoroutine(Utils.loadScene("LevelMenu", true,
                    () =>
                        {
                            Utils.changeActiveSceneToSceneWithName("LevelMenu", true);
                        }
                )
                );
            }
        }

        public void startEndless()
        {
            SoundManager.SharedManager.playClick();
            bool hasPassedTutorial = false;
            PassedLevelData passedTutorialLevel = UserManager.SharedManager.currentUser.passedLevels.Find(
                (PassedLevelData obj) =>
                {
                    return obj.chapterId == "chapter_1" && obj.levelId == "level_02";
                }
            );
            hasPassedTutorial = passedTutorialLevel != null;
            if (!hasPassedTutorial)
            {
                survivalAvailable.SetBool("showAlert", true);
                Invoke("hideAlertSurvival", 5);
                return;
            }


            if (SceneManager.GetSceneByName("EndlessMenu").buildIndex != -1)
            {
                Utils.changeActiveSceneToSceneWithName("EndlessMenu", true);
            }
            else
            {
                StartCoroutine(Utils.loadScene("EndlessMenu", true,
                    () =>
                    {
                        Utils.changeActiveSceneToSceneWithName("EndlessMenu", true);
                    }
                )
                );
            }
        }

        void hideAlertSurvival()
        {
            survivalAvailable.SetBool("showAlert", false);
        }

        public void continueButtonClick()
        {
            SoundManager.SharedManager.playClick();
            // Keeps this object, and the coroutine it runs, alive through the scene load; it
            // destroys itself once the level is set up.
            DontDestroyOnLoad(gameObject);
            StartCoroutine(Utils.loadScene(UserManager.SharedManager.currentUser.lastLevelData.nameScene, false, () =>
            {
                Scene scene = SceneManager.GetSceneByName(UserManager.SharedManager.currentUser.lastLevelData.nameScene);
                // First throws if no root object of the loaded scene has a LevelManager.
                LevelManager levelManager = scene.GetRootGameObjects().First(
                    (obj) => obj.GetComponent<LevelManager>() != null
                ).GetComponent<LevelManager>();
                levelManager.setupLevel(UserManager.SharedManager.currentUser.lastLevelData);
                Destroy(gameObject);
            },
                (float progress) => { }
            )
            );
        }
    }
}
