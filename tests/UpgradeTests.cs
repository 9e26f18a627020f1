/*
 * Checks level upgrades on the Modification screen, their effect on a level's money, profit and
 * antivirus, and the player's bitcoin-priced upgrades and skins. startLevel builds a level
 * straight from the chapter config and makes it current, and openUpgrades loads Modification over
 * it, which ShopTests reuses too. openPlayerUpgrades reaches UserModification through the menus.
 * Prices in the level tests follow from level_3's 60 starting money, which the profit test's final
 * sum shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Common.Models;
using Config;
using Screens.LevelMenu.Managers;
using Screens.MainMenu.Managers;
using Screens.Modification.Managers;
using Screens.UserModification.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UpgradeTests
{
    // A level made from its config as the level menu makes it, with one house of four windows as
    // the level's houses set it up (the level scene itself is not loaded).
    static Level startLevel(string levelId)
    {
        var level = Level.initFromConfigLevel("chapter_1", ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds("chapter_1", levelId));
        level.setupWindowsAndLines(new List<int> { 4 }, new List<List<Line>> { new List<Line>() });
        // The assignment's value is the level, so it is made current and returned in one step.
        return Level.CurrentLevel = level;
    }

    // The level's upgrade screen, loaded with that level current.
    internal static ModificationManager openUpgrades(string levelId)
    {
        startLevel(levelId);
        World.Load("Modification");
        return World.Find<ModificationManager>();
    }

    static string text(GameObject label) { return label.GetComponent<Text>().text; }

    /// <summary>
    /// Looks up a child of virusPanel by slash path, such as propagation/wifi; a wrong path makes
    /// Transform.Find return null and the .gameObject access throw.
    /// </summary>
    static GameObject button(ModificationManager screen, string path) { return screen.virusPanel.transform.Find(path).gameObject; }

    [Fact]
    public void AnUpgradeIsBoughtWithLevelMoneyAndRaisedWhenItsTimerEnds()
    {
        World.Fresh();
        var screen = openUpgrades("level_3");
        var level = Level.CurrentLevel;
        // 40$ is the price of the ability selected on opening; wifi costs 50$, so buying it leaves
        // 60 - 50 = 10.
        Assert.Equal("40$", text(screen.priceAbility));

        var wifi = button(screen, "propagation/wifi");
        World.Press(wifi, screen.tapAbility);
        Assert.False(wifi.transform.Find("Image").gameObject.activeSelf);
        Assert.True(button(screen, "propagation/ethernet").transform.Find("Image").gameObject.activeSelf);
        Assert.Equal("50$", text(screen.priceAbility));
        Assert.Equal("10 s", text(screen.durationAbility));
        screen.buyClick();
        Assert.Equal(10, level.countMoney);
        Assert.Equal("wifi", level.virus.progressingAbility.abilityName);
        Assert.True(screen.timerPanel.activeSelf);

        // The level's tick and the screen's timer both finish it through the virus, once its
        // time has passed.
        Assert.False(level.virus.makeProgressingAbility());
        Assert.Equal(0, level.virus.propagation.wifi.currentLevel);
        // With the finish time in the past, one second of engine time completes the upgrade, and
        // wifi's next level costs 110$.
        level.virus.progressingAbility.dateFinish = DateTime.Now.AddSeconds(-1);
        Engine.Run(1f);
        Assert.Equal(1, level.virus.propagation.wifi.currentLevel);
        Assert.Null(level.virus.progressingAbility);
        Assert.False(screen.timerPanel.activeSelf);
        Assert.Equal("110$", text(screen.priceAbility));
        // With nothing in progress the call returns false and wifi is not raised a second time.
        Assert.False(level.virus.makeProgressingAbility());
        Assert.Equal(1, level.virus.propagation.wifi.currentLevel);
        World.NoErrors();
    }

    [Fact]
    public void BitcoinsSkipTheTimerOnlyWhenThereAreEnough()
    {
        World.Fresh();
        var screen = openUpgrades("level_3");
        var level = Level.CurrentLevel;
        var user = UserManager.SharedManager.currentUser;
        // Buys the ability selected on opening for 40 of the 60 money; the first boost is refused
        // for lack of bitcoins, so ethernet stays at 0 and keeps running.
        screen.buyClick();
        screen.boostTimeTab();
        Assert.Equal(0, level.virus.propagation.ethernet.currentLevel);
        Assert.NotNull(level.virus.progressingAbility);

        user.countBitcoins = 3;
        // With 3 bitcoins the skip costs 2, leaving 1, and raises ethernet to level 1, whose next
        // level costs 90$.
        screen.boostTimeTab();
        Assert.Equal(1, user.countBitcoins);
        Assert.Equal(1, level.virus.propagation.ethernet.currentLevel);
        Assert.Null(level.virus.progressingAbility);
        Assert.False(screen.timerPanel.activeSelf);
        Assert.Equal("90$", text(screen.priceAbility));
        World.NoErrors();
    }

    [Fact]
    public void WithoutEnoughMoneyTheShopAlertShowsAndNothingIsBought()
    {
        World.Fresh();
        var screen = openUpgrades("level_3");
        World.Press(button(screen, "propagation/network"), screen.tapAbility);
        // 59 is below the network upgrade's price, so buying changes nothing but the alert flag,
        // which clears within 2.1 s.
        Level.CurrentLevel.countMoney = 59;
        screen.buyClick();
        Assert.Equal(59, Level.CurrentLevel.countMoney);
        Assert.Null(Level.CurrentLevel.virus.progressingAbility);
        Assert.True(screen.shopAlertAnimator.GetBool("showAlert"));
        Engine.Run(2.1f);
        Assert.False(screen.shopAlertAnimator.GetBool("showAlert"));
        World.NoErrors();
    }

    [Fact]
    public void HiddenAbilitiesAreCoveredAndOnlyTheLevelsCodesAreOffered()
    {
        World.Fresh();
        // level_1 covers bluetooth with its Unavailable child and offers invisibility_1 but not
        // masking_1.
        var screen = openUpgrades("level_1");
        var bluetooth = button(screen, "propagation/bluetooth");
        Assert.False(bluetooth.GetComponent<Button>().interactable);
        Assert.True(bluetooth.transform.Find("Unavailable").gameObject.activeSelf);
        Assert.True(button(screen, "propagation/wifi").GetComponent<Button>().interactable);
        Assert.True(button(screen, "codes/invisibility_1").activeSelf);
        Assert.False(button(screen, "codes/masking_1").activeSelf);

        // Tab 1 swaps the propagation panel for profit, priced 50$; tab 2 holds the codes at 60$.
        World.Press(screen.tabButtons[1], screen.tapTab);
        Assert.Equal("FUNCTIONS", text(screen.nameTabLabel));
        Assert.True(screen.virusPanel.transform.Find("profit").gameObject.activeSelf);
        Assert.False(screen.virusPanel.transform.Find("propagation").gameObject.activeSelf);
        Assert.Equal("50$", text(screen.priceAbility));

        World.Press(screen.tabButtons[2], screen.tapTab);
        Assert.Equal("60$", text(screen.priceAbility));
        // Skipping with 2 bitcoins completes invisibility_1, after which a code shows USED and has
        // no buy button.
        screen.buyClick();
        UserManager.SharedManager.currentUser.countBitcoins = 2;
        screen.boostTimeTab();
        Assert.Equal(1, Level.CurrentLevel.virus.codes.invisibility_1.currentLevel);
        Assert.True(screen.maximumView.activeSelf);
        Assert.False(screen.buyButton.activeSelf);
        Assert.Equal("USED", screen.maximumView.transform.Find("Text").GetComponent<Text>().text);
        World.NoErrors();
    }

    [Fact]
    public void ProfitUpgradesRaiseWhatInfectionsPayAndTheDetection()
    {
        World.Fresh();
        var level = startLevel("level_3");
        var profit = level.virus.profit;
        var config = Config.Modification.SharedConfig.virus.profit;
        // One level each of spam, theft and control brings the coefficient to 1.6 and the
        // detection to the sum of their first detection values.
        profit.spam.progress();
        profit.theft.progress();
        profit.control.progress();
        Assert.Equal(1.6, profit.increaseCoeff, 6);
        Assert.Equal(config.spam.detections[0] + config.theft.detections[0] + config.control.detections[0], profit.detection, 6);
        // Infections pay their base times the coefficient: a phone 4 × 1.6 = 6.4 and a window 7 ×
        // 1.6 = 11.2, added to the starting 60 for 77.6.
        Assert.Equal(4 * 1.6, level.infectPhone(), 6);
        Assert.Equal(7 * 1.6, level.infectWindow(0, 0), 6);
        Assert.Equal(60 + 4 * 1.6 + 7 * 1.6, level.countMoney, 6);
        World.NoErrors();
    }

    [Fact]
    public void CodesHoldTheAntivirusBackAndAreUsedUpInSurvival()
    {
        World.Fresh();
        var level = startLevel("level_8");
        var codes = level.virus.codes;
        level.activateAntivirus();
        level.ticksLivingAntivirus = 1000;

        // invisibility_1 grants 24 ticks during which forceAntivirus is 0 and a tick only counts
        // invisibility down, leaving the 1000 living ticks alone.
        codes.invisibility_1.progress();
        Assert.Equal(24, codes.countTicksInvisibility);
        Assert.Equal(0, level.forceAntivirus());
        level.tick();
        Assert.Equal(1000, level.ticksLivingAntivirus);
        Assert.Equal(23, codes.countTicksInvisibility);

        // masking_1 sets the antivirus coefficient to 0.8; rollback_1 then changes living ticks by
        // exactly ticksByForceAntivirus(-5), which must lower them.
        codes.masking_1.progress();
        Assert.Equal(0.8, level.decreaseCoefAntivirus, 6);
        codes.rollback_1.progress();
        Assert.Equal(1000 + level.ticksByForceAntivirus(-5), level.ticksLivingAntivirus);
        Assert.True(level.ticksLivingAntivirus < 1000);

        // In an endless level a finished code still applies and the call returns true, yet
        // masking_2's level stays 0; its factor of 0.65 brings the coefficient to 0.52.
        level.isEndless = true;
        level.virus.progressingAbility = new ProgressingAbility("codes", "masking_2", DateTime.Now.AddSeconds(-1));
        Assert.True(level.virus.makeProgressingAbility());
        Assert.Equal(0, codes.masking_2.currentLevel);
        Assert.Equal(0.8 * 0.65, level.decreaseCoefAntivirus, 6);
        World.NoErrors();
    }

    // The player's upgrade screen, opened from the level menu.
    static UserModificationManager openPlayerUpgrades(double bitcoins)
    {
        // Bitcoins are set once the main menu has loaded; 0.5 s and 0.2 s of engine time let each
        // scene load finish.
        World.Load("MainMenu");
        UserManager.SharedManager.currentUser.countBitcoins = bitcoins;
        World.Find<MainMenuManager>().startButtonClick();
        Engine.Run(0.5f);
        World.Find<LevelMenuManager>().clickUserModification();
        Engine.Run(0.2f);
        Assert.Equal("UserModification", SceneManager.GetActiveScene().name);
        return World.Find<UserModificationManager>();
    }

    [Fact]
    public void APlayerUpgradeIsBoughtWithBitcoinsAndSkippedForItsLevelsPrice()
    {
        World.Fresh();
        var screen = openPlayerUpgrades(100);
        var user = UserManager.SharedManager.currentUser;
        var control = user.modification.thirdMinigame.controlPlayer;
        // controlPlayer's first level costs 20 (100 to 80) with a skip price of 7 (80 to 73), and
        // it raises control to 0.1.
        Assert.Equal("20", text(screen.priceAbility));
        Assert.Equal("11 min", text(screen.durationAbility));

        screen.buyClick();
        Assert.Equal(80, user.countBitcoins);
        Assert.Equal("7", text(screen.priceSkipDevLabel));
        screen.boostTimeTab();
        Assert.Equal(73, user.countBitcoins);
        Assert.Equal(1, control.currentLevel);
        Assert.Equal(0.1, control.control, 6);

        // The second level costs 45 (73 to 28) and its skip 15.
        screen.buyClick();
        Assert.Equal(28, user.countBitcoins);
        Assert.Equal(15, user.modification.progressingAbility.priceSkip);
        // Nothing else is bought, nor its skip price set, while an upgrade runs.
        World.Press(button(screen, "thirdMinigame/wallsHidden"), screen.tapAbility);
        screen.buyClick();
        Assert.Equal(28, user.countBitcoins);
        Assert.Equal(15, user.modification.progressingAbility.priceSkip);
        // Skipping takes 28 to 13; wallsHidden, still selected, then costs more than 13, so its
        // purchase is refused with the alert.
        screen.boostTimeTab();
        screen.buyClick();
        Assert.Equal(13, user.countBitcoins);
        Assert.Null(user.modification.progressingAbility);
        Assert.True(screen.shopAlertAnimator.GetBool("showAlert"));
        World.NoErrors();
    }

    [Fact]
    public void APlayerUpgradeKeepsItsSkipPriceAfterARestart()
    {
        World.Fresh();
        openPlayerUpgrades(100).buyClick();
        World.Restart();
        // The skip price of the upgrade started before the restart is kept, 7 as set by the first
        // purchase.
        Assert.Equal(7, UserManager.SharedManager.currentUser.modification.progressingAbility.priceSkip);
        World.NoErrors();
    }

    [Fact]
    public void SkinsArePickedWhenOwnedAndBoughtWhenThereAreBitcoins()
    {
        World.Fresh();
        var screen = openPlayerUpgrades(100);
        var skins = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer;
        // Skin 2 costs 180, so 100 bitcoins are refused with the alert and a video reward offer;
        // with 200 it is bought, leaving 20, and selected.
        World.Press(screen.skinButtons[2], screen.tapSkinButton);
        Assert.Equal("180", text(screen.priceAbility));
        screen.buyClick();
        Assert.Equal(100, UserManager.SharedManager.currentUser.countBitcoins);
        Assert.True(screen.shopAlertAnimator.GetBool("showAlert"));
        Assert.True(screen.videoRewardView.gameObject.activeSelf);

        UserManager.SharedManager.currentUser.countBitcoins = 200;
        screen.buyClick();
        Assert.Equal(20, UserManager.SharedManager.currentUser.countBitcoins);
        Assert.Equal(2, skins.selectedIdSkin);
        Assert.Contains(2, skins.availableIdSkins);
        Assert.True(screen.skinButtons[2].transform.Find("Sold").gameObject.activeSelf);
        Assert.True(screen.skinButtons[2].transform.Find("Select").gameObject.activeSelf);

        // Tapping owned skin 0 selects it at once and moves the Select marker off skin 2; buying
        // it then charges nothing.
        World.Press(screen.skinButtons[0], screen.tapSkinButton);
        Assert.Equal(0, skins.selectedIdSkin);
        Assert.False(screen.skinButtons[2].transform.Find("Select").gameObject.activeSelf);
        screen.buyClick();
        Assert.Equal(20, UserManager.SharedManager.currentUser.countBitcoins);

        screen.clickBackButton();
        Assert.Equal("LevelMenu", SceneManager.GetActiveScene().name);
        World.NoErrors();
    }
}
