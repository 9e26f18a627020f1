/*
 * Drives the game's menu scenes the way a player would: each test starts from World.Fresh, loads
 * scenes by name, calls the same handlers the buttons call, and advances game time with Engine.Run
 * so animations and timers play out. Results are read from the shared managers, such as
 * UserManager, SoundManager and LocalizationManager, from the components of the loaded scene, and
 * from console output captured by Printed. A reload or a World.Restart between steps checks that a
 * change persists or happens only once. Every test also calls World.NoErrors at least once. The
 * helpers at the end sort menu cells, look up localized texts, wait for the rate prompt and fake
 * star taps.
 */
using System;
using System.IO;
using System.Linq;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using HackmeGameUtils;
using Screens.EndlessLevels.Managers;
using Screens.Help.Managers;
using Screens.LevelMenu.Managers;
using Screens.LevelMenu.Views;
using Screens.Levels.Managers;
using Screens.MainMenu.Managers;
using Screens.MainMenu.Views;
using Screens.Shop.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuStartGivesTheDailyBitcoinOnce()
    {
        World.Fresh();
        World.Load("MainMenu");

        var user = UserManager.SharedManager.currentUser;
        Assert.Equal(1, user.countBitcoins);
        var rewardWindow = World.Find<MainMenuManager>().rewardWindowAnimator;
        Assert.True(rewardWindow.GetBool("isShow"));
        // The reward window must still be showing right after the load and be hidden once a little
        // over three seconds of game time have passed.
        Engine.Run(3.1f);
        Assert.False(rewardWindow.GetBool("isShow"));

        // A second load in the same run must not pay the daily bitcoin again, so the count stays
        // at 1.
        World.Load("MainMenu");
        Assert.Equal(1, UserManager.SharedManager.currentUser.countBitcoins);
        World.NoErrors();
    }

    [Fact]
    public void ALockedLevelOpensForItsPriceInBitcoins()
    {
        World.Fresh();
        World.Load("MainMenu");
        World.Find<MainMenuManager>().startButtonClick();
        Engine.Run(0.5f);

        var menu = World.Find<LevelMenuManager>();
        // Cells are sorted by RowNumber so that index 1 means the second row.
        var cells = menu.tableView.GetComponentsInChildren<LevelDescriptionCell>().OrderBy(c => c.RowNumber).ToList();
        cells[1].clickImage();
        Engine.Run(0.2f);
        Assert.True(menu.buyLevelPanel.activeSelf);
        // The daily bitcoin is fewer than the price: the level stays closed.
        var user = UserManager.SharedManager.currentUser;
        menu.clickOpenLevelForMoney();
        Assert.Equal(1, user.countBitcoins);
        Assert.DoesNotContain(user.openLevels, l => l.levelId == "level_02");

        // With exactly price + 1 bitcoins the purchase goes through, and the assertion of 1
        // afterwards proves that precisely the level's price was taken, not more or less.
        user.countBitcoins = Config.ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds("chapter_1", "level_02").priceBitcoins + 1;
        menu.clickOpenLevelForMoney();
        Engine.Run(0.2f);
        Assert.Equal(1, user.countBitcoins);
        Assert.Contains(user.openLevels, l => l.chapterId == "chapter_1" && l.levelId == "level_02");
        Assert.True(menu.cardPanel.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void ContinueIsOfferedOnlyWithALevelSavedBeforeARestart()
    {
        World.Fresh();
        World.Load("MainMenu");
        var menu = World.Find<MainMenuManager>();
        Assert.False(menu.continueButton.GetComponent<Button>().interactable);

        // A level built from the config is stored as the unfinished level, and the user is saved
        // before World.Restart so the Continue button can only be enabled by data that survives
        // the restart.
        var saved = Level.initFromConfigLevel("chapter_1", Config.ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds("chapter_1", "level_1"));
        UserManager.SharedManager.currentUser.lastLevelData = saved;
        UserManager.SharedManager.saveCurrentUser();
        World.Restart();
        World.Load("MainMenu");
        menu = World.Find<MainMenuManager>();
        Assert.True(menu.continueButton.GetComponent<Button>().interactable);
        Assert.False(menu.disabledContinueMask.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void SurvivalWaitsForLevel02ThenOpensAndGoesBack()
    {
        World.Fresh();
        World.Load("MainMenu");
        var menu = World.Find<MainMenuManager>();
        // Without level_02 passed, survival must not change the scene; instead the alert is
        // raised, and it is cleared within five seconds.
        menu.startEndless();
        Engine.Run(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(menu.survivalAvailable.GetBool("showAlert"));
        Engine.Run(5);
        Assert.False(menu.survivalAvailable.GetBool("showAlert"));

        // Passing level_02 is what unlocks survival; the menu is reloaded so it reads the new
        // state.
        UserManager.SharedManager.currentUser.addPassedLevel(new PassedLevelData("chapter_1", "level_02"));
        World.Load("MainMenu");
        menu = World.Find<MainMenuManager>();
        Assert.False(menu.disabledSurvivalMask.activeSelf);
        menu.startEndless();
        Engine.Run(0.5f);
        Assert.Equal("EndlessMenu", SceneManager.GetActiveScene().name);
        World.Find<EndlessLevelMenuManager>().backPressed();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        World.NoErrors();
    }

    [Fact]
    public void RecordsShowTheLeaderboardsAndTheSocialButtonsOpenTheirPages()
    {
        World.Fresh();
        MainMenuManager.firstAuthSocial = true; // tried in an earlier visit of this run
        World.Load("MainMenu");
        var menu = World.Find<MainMenuManager>();
        // With no score reported yet the records click prints an empty-leaderboard line; after
        // reportScore the same click prints the score 7 under its leaderboard id.
        Assert.Contains("Leaderboards: no scores", Printed(menu.clickRecords));
        SocialStatisticManager.SharedManager.reportScore(7, "leaderboard_endless_1");

        // All three clicks share one capture, so the assertions only check that each line appears
        // somewhere in the combined output.
        var printed = Printed(() => { menu.clickRecords(); menu.vkClick(); menu.fbClick(); });
        Assert.Contains("Leaderboard leaderboard_endless_1: 7", printed);
        Assert.Contains("OpenURL: https://vk.com/", printed);
        Assert.Contains("OpenURL: https://www.facebook.com/", printed);
        World.NoErrors();
    }

    [Fact]
    public void HelpShowsEachMinigameAndTheStoryAndGoesBack()
    {
        World.Fresh();
        World.Load("MainMenu");
        World.Find<MainMenuManager>().helpClick();
        Engine.Run(0.5f);
        Assert.Equal("Help", SceneManager.GetActiveScene().name);
        var help = World.Find<HelpManager>();
        // On entry the first minigame example is shown with the firewall title.
        Assert.True(help.minigamesExamples[0].activeSelf);
        Assert.Equal(Loc("helpview.firewall.title"), help.titleMinigame.text);

        // Pressing the third button leaves only the third example active and shows the ball texts;
        // the first button's image goes back to white while the pressed one is tinted.
        World.Press(help.minigamesButtons[2], help.clickLeftPanelButton);
        Assert.Equal(new[] { false, false, true }, help.minigamesExamples.Select(e => e.activeSelf));
        Assert.Equal(Loc("helpview.ball.title"), help.titleMinigame.text);
        Assert.Equal(Loc("helpview.ball.description"), help.descriptionMinigame.text);
        Assert.Equal(Color.white, help.minigamesButtons[0].transform.Find("Image").GetComponent<Image>().color);
        Assert.NotEqual(Color.white, help.minigamesButtons[2].transform.Find("Image").GetComponent<Image>().color);

        // The info button switches from the minigame view to the story and hides every example.
        World.Press(help.infoButton, help.clickLeftPanelButton);
        Assert.True(help.storyView.activeSelf);
        Assert.False(help.infoMinigameView.activeSelf);
        Assert.All(help.minigamesExamples, e => Assert.False(e.activeSelf));

        help.clickBackButton();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        World.NoErrors();
    }

    [Fact]
    public void SettingsSwitchTheLanguageWithItsTextsAndMuteTheSound()
    {
        World.Fresh();
        World.Load("MainMenu");
        var settings = World.Find<Settings>();
        var langLabel = settings.langButton.GetComponent<Text>();
        Assert.Equal("RU", langLabel.text);
        // The label is built inactive so that, as Unity defers Awake and OnEnable until
        // activation, its key is already set when LocalizableText first runs.
        var label = new GameObject("label");
        label.SetActive(false);
        label.AddComponent<Text>();
        label.AddComponent<LocalizableText>().key = "helpview.logic.title";
        label.SetActive(true);
        var english = label.GetComponent<Text>().text;

        // Switching the language must change the button caption and re-localize the existing
        // label, so its text no longer equals the one captured before.
        settings.langClick();
        Assert.Equal("EN", langLabel.text);
        Assert.NotEqual(english, label.GetComponent<Text>().text);
        // After a restart the selected language is read back as "ru", which checks that the switch
        // was stored.
        World.Restart();
        Assert.Equal("ru", LocalizationManager.SharedManager.selectedLanguage);

        World.Load("MainMenu");
        settings = World.Find<Settings>();
        // Muting must reach the music sources too; the button is expected to show the unmuted
        // sprite while muted and the muted sprite once sound is back on.
        settings.soundClick();
        Assert.True(SoundManager.SharedManager.Muted);
        Assert.True(SoundManager.SharedManager.MusicAudioSources[0].mute);
        Assert.Same(settings.unmuted, settings.volumeButton.GetComponent<Image>().sprite);
        settings.soundClick();
        Assert.False(SoundManager.SharedManager.Muted);
        Assert.Same(settings.muted, settings.volumeButton.GetComponent<Image>().sprite);

        // Clicking the settings button itself only toggles the animator's selected flag.
        settings.GetComponent<Button>().onClick.Invoke();
        Assert.True(settings.GetComponent<Animator>().GetBool("isSelected"));
        World.NoErrors();
    }

    [Fact]
    public void ACardShowsItsRewardAndDescriptionAndHardOnlyWhereTheLevelHasIt()
    {
        World.Fresh();
        var user = UserManager.SharedManager.currentUser;
        // Opening level_3 and passing level_01 gives the list one passed row, one row still
        // unavailable and an open but unplayed row at index 4 with no secrets found.
        user.addOpenLevel(new OpenLevelData("chapter_1", "level_3"));
        user.addPassedLevel(new PassedLevelData("chapter_1", "level_01"));
        World.Load("LevelMenu");
        var menu = World.Find<LevelMenuManager>();
        var cells = Cells(menu);
        Assert.True(cells[0].transform.Find("TextEnabled").gameObject.activeSelf);
        Assert.True(cells[1].transform.Find("TextLevelUnavailable").gameObject.activeSelf);
        Assert.True(cells[4].transform.Find("TextDisabled").gameObject.activeSelf);
        Assert.Equal("0/1", cells[4].transform.Find("SecretNumb").GetComponent<Text>().text);

        // The first level's card shows a reward of 5 and its localized texts, and its hard button
        // stays disabled.
        cells[0].clickImage();
        Engine.Run(0.2f);
        Assert.True(menu.cardPanel.activeSelf);
        Assert.Equal("5", menu.rewardLevelLabel.GetComponent<Text>().text);
        Assert.Equal(Loc("chapter_1.level_01.description"), menu.descriptionLevelLabel.GetComponent<Text>().text);
        Assert.Equal(Loc("chapter_1.level_01.name"), menu.titleLevelLabel.GetComponent<Text>().text);
        Assert.False(menu.hardButton.GetComponent<Button>().interactable);

        // Clicking another cell closes the current card at once and reopens it for the new level
        // only after a short delay, here with reward 15 and hard mode allowed.
        cells[4].clickImage();
        Assert.False(menu.cardPanel.activeSelf);
        Engine.Run(0.2f);
        Assert.True(menu.cardPanel.activeSelf);
        Assert.Equal("15", menu.rewardLevelLabel.GetComponent<Text>().text);
        Assert.True(menu.hardButton.GetComponent<Button>().interactable);
        // A click on the background closes the card.
        menu.clickBackground();
        Assert.False(menu.cardPanel.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void NormalAndHardStartTheLevelWithTheirAntivirusValues()
    {
        World.Fresh();
        UserManager.SharedManager.currentUser.addOpenLevel(new OpenLevelData("chapter_1", "level_3"));
        World.Load("LevelMenu");
        Cells(World.Find<LevelMenuManager>())[4].clickImage();
        World.NoErrors();

        // The level scene's own start is the level's (tested there).
        World.Find<LevelMenuManager>().clickNormal();
        Engine.Run(0.5f);
        Assert.Equal("Level_3", SceneManager.GetActiveScene().name);
        Assert.Equal("LevelMenu", World.Find<LevelManager>().prevSceneName);
        // Normal mode must start level_3 with 20 and 1.7 as its antivirus values, while hard mode
        // below must start it with 10 and 2.6.
        Assert.Equal(LevelDifficult.Normal, Level.CurrentLevel.difficult);
        Assert.Equal(20, Level.CurrentLevel.procentForActivateAntivirus);
        Assert.Equal(1.7, Level.CurrentLevel.coefAntivirus);

        // The menu is reloaded and the card reopened because clickHard acts on the card's level.
        World.Load("LevelMenu");
        Cells(World.Find<LevelMenuManager>())[4].clickImage();
        World.Find<LevelMenuManager>().clickHard();
        Engine.Run(0.5f);
        Assert.Equal("Level_3", SceneManager.GetActiveScene().name);
        Assert.Equal(LevelDifficult.Hard, Level.CurrentLevel.difficult);
        Assert.Equal(10, Level.CurrentLevel.procentForActivateAntivirus);
        Assert.Equal(2.6, Level.CurrentLevel.coefAntivirus);
    }

    [Fact]
    public void APassedLevelPaysItsProfitOnce()
    {
        World.Fresh();
        var user = UserManager.SharedManager.currentUser;
        user.lastDateTimePlay = DateTime.Now;
        user.addPassedLevel(new PassedLevelData("chapter_1", "level_02"));
        // The level marked as just passed is paid when the level menu loads; the expected 10
        // bitcoins are that level's profit.
        UserManager.SharedManager.lastPassedLevelData = new PassedLevelData("chapter_1", "level_1");
        var printed = Printed(() => World.Load("LevelMenu"));
        Assert.Equal(10, user.countBitcoins);
        Assert.Equal("10", World.Find<LevelMenuManager>().bitcoinsLabel.text);
        // Clearing lastPassedLevelData after paying is what keeps the second load below from
        // paying again.
        Assert.Null(UserManager.SharedManager.lastPassedLevelData);
        Assert.Equal(1, PlayerPrefs.GetInt("isShownDarknetAndSurvival"));
        // The same load also records that darknet and survival were shown and schedules a local
        // notification, which is seen only in the printed output.
        Assert.Contains("LocalNotification 1", printed);

        World.Load("LevelMenu");
        Assert.Equal(10, user.countBitcoins);
        World.NoErrors();
    }

    [Fact]
    public void ASignedInPlayerGetsTheLevelRewardFromTheServer()
    {
        World.Fresh();
        // A unique name from eight GUID hex digits lets the sign-up succeed on every run against
        // the same server.
        var name = "menus" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var signedUp = false;
        NetUserManager.SharedManager.signUp(name, name + "@example.com", "secret", () => signedUp = true);
        // The sign-up finishes through a callback, so game time is advanced until it has fired.
        World.RunUntil(() => signedUp);
        var user = UserManager.SharedManager.currentUser;
        user.lastDateTimePlay = DateTime.Now;
        var before = user.countBitcoins;

        UserManager.SharedManager.lastPassedLevelData = new PassedLevelData("chapter_1", "level_1");
        World.Load("LevelMenu");
        // For a signed-in user the reward arrives asynchronously, so the test waits for the count
        // to reach before + 10 instead of asserting right after the load.
        World.RunUntil(() => user.countBitcoins == before + 10);
        Assert.Equal((before + 10).ToString(), World.Find<LevelMenuManager>().bitcoinsLabel.text);
        World.NoErrors();
    }

    [Fact]
    public void AVideoInTheLevelMenuPaysFiveBitcoinsAndWaitsTenMinutes()
    {
        World.Fresh();
        World.Load("LevelMenu");
        var user = UserManager.SharedManager.currentUser;
        var before = user.countBitcoins;
        var menu = World.Find<LevelMenuManager>();
        var view = menu.videoRewardView;
        // A video pays the 5 shown on its price label, hides the offer and must leave sound
        // unmuted afterwards.
        Assert.Equal("5", view.price.text);
        view.clickVideoReward();
        Assert.Equal(before + 5, user.countBitcoins);
        Assert.Equal((before + 5).ToString(), menu.bitcoinsLabel.text);
        Assert.False(view.gameObject.activeSelf);
        Assert.False(SoundManager.SharedManager.Muted);
        // The next video is allowed about ten minutes later; the lower bound of 9.9 minutes leaves
        // six seconds for the time between the click and this check.
        Assert.InRange(ShopUIManager.lastDateVideoBitcoin, DateTime.Now.AddMinutes(9.9), DateTime.Now.AddMinutes(10));
        World.NoErrors();
    }

    [Fact]
    public void TheRatePromptSendsFourStarsToTheStoreAndFewerToThanksUntilRated()
    {
        World.Fresh();
        World.Load("LevelMenu");
        // An alpha already at 1 means no fade-in is running, unlike the in-between alpha
        // ShownRating demands.
        Assert.Equal(1f, World.Find<LevelMenuManager>().rateView.alpha);

        UserManager.SharedManager.currentUser.addPassedLevel(new PassedLevelData("chapter_1", "level_02"));
        UserManager.SharedManager.saveCurrentUser();
        World.Load("LevelMenu");
        var rating = ShownRating();
        // -80 lies outside the star span, so no star is set; -10 lies in the left half, which with
        // rateDown leads to the thank-you view instead of the store.
        Tap(rating, -80);
        Assert.Equal(0f, rating.starView.Stars);
        Tap(rating, -10);
        rating.rateDown();
        Engine.Run(0.6f);
        Assert.False(rating.gameObject.activeSelf);
        Assert.True(rating.thankYouView.gameObject.activeInHierarchy);
        Assert.Equal(1f, rating.thankYouView.alpha);
        // The thank-you view disappears within 3.6 more seconds, and a reload in the same run does
        // not fade the prompt in again.
        Engine.Run(3.6f);
        Assert.False(rating.thankYouView.gameObject.activeSelf);
        World.Load("LevelMenu");
        Assert.Equal(1f, World.Find<LevelMenuManager>().rateView.alpha);

        World.Restart();
        // After a restart the last date is put two days back so the prompt is due again.
        PlayerPrefs.SetString("lastDate", DateTime.Now.AddDays(-2).ToString());
        World.Load("LevelMenu");
        rating = ShownRating();
        // The rate button stays disabled until a star is tapped; 35 lies in the last fifth of the
        // span, and that rating leads to the store view.
        Assert.False(rating.rateButton.interactable);
        Tap(rating, 35);
        Assert.True(rating.rateButton.interactable);
        rating.rateDown();
        Engine.Run(0.6f);
        Assert.True(rating.rateAppStoreView.gameObject.activeInHierarchy);
        var printed = Printed(() => rating.rateAppStoreView.GetComponent<RateComponent>().rateToAppStore());
        Assert.Contains("OpenURL: http://play.google.com/store/apps/details", printed);

        // Once the store was chosen, the same two-day-old date no longer brings the prompt back.
        World.Restart();
        PlayerPrefs.SetString("lastDate", DateTime.Now.AddDays(-2).ToString());
        World.Load("LevelMenu");
        Assert.Equal(1f, World.Find<LevelMenuManager>().rateView.alpha);
        World.NoErrors();
    }

    [Fact]
    public void TheTipsTickerShowsATipAndScrollsItAcross()
    {
        World.Fresh();
        World.Load("LevelMenu");
        var advice = World.Find<AdviceText>();
        // The shown tip must be one of the thirteen localized advices.
        var tips = Enumerable.Range(1, 13).Select(i => Loc("advices.advice" + i)).ToList();
        Assert.Contains(advice.GetComponent<Text>().text, tips);

        var rect = advice.GetComponent<RectTransform>();
        var width = advice.transform.parent.GetComponent<RectTransform>().rect.width;
        var x = rect.offsetMin.x;
        Engine.Run(0.5f);
        // After 0.5 s the text has moved 25 to the left, so it scrolls at 50 per second.
        Assert.Equal(x - 25, rect.offsetMin.x, 1);
        // Running for (x + width) / 50 seconds moves it x + width to the left; with x = 100 and
        // width = 400 that is 10 s, ending at -400, so a positive offset shows it has started
        // again from the right.
        Engine.Run((x + width) / 50);
        Assert.True(rect.offsetMin.x > 0);
        World.NoErrors();
    }

    [Fact]
    public void TheSurvivalListShowsBothLevelsOpenWithTheBestDays()
    {
        World.Fresh();
        // An endless pass with 30 ticks is expected to show as 2 days on the second survival
        // level, while the first shows 0.
        UserManager.SharedManager.currentUser.addPassedLevel(new PassedLevelData("endless", "endless_5") { ticks = 30 });
        World.Load("EndlessMenu");
        var menu = World.Find<EndlessLevelMenuManager>();
        var cells = Cells(menu);
        Assert.Equal(2, cells.Count);
        Assert.All(cells, c => Assert.True(c.transform.Find("PlayIcon").gameObject.activeSelf));
        Assert.Equal("0", cells[0].transform.Find("SecretNumb").GetComponent<Text>().text);
        Assert.Equal("2", cells[1].transform.Find("SecretNumb").GetComponent<Text>().text);

        // The survival card shows the shared endless description and allows hard mode.
        cells[1].clickImage();
        Engine.Run(0.2f);
        Assert.True(menu.cardPanel.activeSelf);
        Assert.Equal(Loc("endless.description"), menu.descriptionLevelLabel.GetComponent<Text>().text);
        Assert.True(menu.hardButton.GetComponent<Button>().interactable);
        World.NoErrors();
    }

    /// <summary>
    /// The survival menu's manager is passed here as well, so it must derive from LevelMenuManager;
    /// GetComponentsInChildren returns cells in hierarchy order, hence the sort by RowNumber.
    /// </summary>
    static System.Collections.Generic.List<LevelDescriptionCell> Cells(LevelMenuManager menu)
    {
        return menu.tableView.GetComponentsInChildren<LevelDescriptionCell>().OrderBy(c => c.RowNumber).ToList();
    }

    /// <summary>
    /// Expected texts are read through the current language, so the assertions hold whichever
    /// language is selected.
    /// </summary>
    static string Loc(string key)
    {
        return LocalizationManager.SharedManager.getLocalizeStringByKey(key);
    }

    // The rate view the level menu fades in, once it is in.
    static RatingStarsView ShownRating()
    {
        // The prompt must be caught mid-fade, then be fully shown after half a second.
        var rateView = World.Find<LevelMenuManager>().rateView;
        Assert.InRange(rateView.alpha, 0.01f, 0.99f);
        Engine.Run(0.5f);
        Assert.Equal(1f, rateView.alpha);
        return rateView.GetComponent<RatingStarsView>();
    }

    // A touch on the star view at this x (the view spans -50..50, five stars).
    static void Tap(RatingStarsView rating, float x)
    {
        rating.starView.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(x, 0) });
    }

    /// <summary>
    /// Swaps the console writer to collect what the action prints and restores the previous writer
    /// in finally, so a throwing action does not leave the console redirected for later tests.
    /// </summary>
    static string Printed(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
