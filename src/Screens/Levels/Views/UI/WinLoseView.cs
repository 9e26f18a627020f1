/*
 * End-of-level screen: assigning Level fills its texts through updateLevelInfo, and the public
 * methods are button handlers for the menu, the leaderboard, sharing and restarting. On a win it
 * shows the day count, opened versus total secrets and the level's profit from the chapter config;
 * on a loss the texts are left as they are.
 */
using Common.Managers;
using Common.Models;
using UnityEngine.UI;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;
using Config;

namespace Screens.Levels.Views.UI
{
    public class WinLoseView : MonoBehaviour
    {
        public bool isWin = false;
        public int secretsFound = 0;
        public int allSecrets = 0;
        public GameObject descriptionText;
        public GameObject achivesText;
        public GameObject rewardText;
        protected Common.Models.Level level;
        /// <summary>
        /// Write-only; each assignment redraws the texts, so isWin must be set before it.
        /// </summary>
        public Common.Models.Level Level
        {
            set
            {
                level = value;
                updateLevelInfo();
            }
        }
        public RestartLevel restartLevel;
        public GameObject sharingMoneyText;
        public Button shareButton;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        public virtual void updatePlace(int place)
        {

        }

        /// <summary>
        /// Обновление информации об уровне
        /// </summary>
        virtual protected void updateLevelInfo()
        {
            if (isWin)
            {
                descriptionText.GetComponent<Text>().text = string.Format
                    (
                        LocalizationManager.SharedManager.getLocalizeStringByKey("winlosescreen.win.textformat"),
                        "<color=#53DDEFFF>" + level.countDays + "</color>"
                    );

                // Secrets read as opened over total, e.g. 3 of 5 open gives "3/5".
                achivesText.GetComponent<Text>().text =
                    LocalizationManager.SharedManager.getLocalizeStringByKey("winlosescreen.secrets") + " <color=#B4F43EFF>" + level.secrets.FindAll((s) => s.isOpened).Count + "/" + level.secrets.Count + "</color>";

                LevelDescription levelDesc = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(level.chapterId, level.levelId);
                // N0 formats with group separators and no decimals in the current culture, e.g.
                // 12500 becomes "12,500" under an English culture.
                rewardText.GetComponent<Text>().text = (levelDesc.profit).ToString("N0");
            }
            

        }

        /// <summary>
        /// Clearing lastLevelData before saving makes the main menu's Continue button come up
        /// disabled; the current level is dropped before the previous scene loads.
        /// </summary>
        public void goToMenu()
        {
            UserManager.SharedManager.currentUser.lastLevelData = null;
            UserManager.SharedManager.saveCurrentUser();
            SoundManager.SharedManager.stopWinGame();
            SoundManager.SharedManager.stopLoseGame();
            Common.Models.Level.CurrentLevel = null;
            StartCoroutine(Utils.loadScene(LevelManager.currentManager.prevSceneName));
        }

        public void clickStats()
        {
            SocialStatisticManager.SharedManager.showLeaderboard(Common.Models.Level.CurrentLevel.leaderboardId);
        }

        public void clickShare()
        {
            // Disabling the Button component ignores further taps; nothing here turns it back on.
            shareButton.enabled = false;

            UserManager.SharedManager.saveCurrentUser();
            string nameImage = "sharingscreen.win";
            if (!isWin)
            {
                nameImage = "sharingscreen.lose";
            }

            string sharingString = string.Format(LocalizationManager.SharedManager.getLocalizeStringByKey(nameImage), 22);
            string sharinUrl = "https://play.google.com/store/apps/details?id=com.example.game";
            NativeShare.Share(sharingString, null, sharinUrl, string.Empty, "text/html", false, "Select sharing app");
        }

        public void restart()
        {
            // restartLevel is a delegate field; calling it while unassigned throws a
            // NullReferenceException.
            restartLevel();
        }
    }
}
