/*
 * Drives the shop through the game's own scenes and checks failed purchases, their error view and
 * the in-level trades. Each test starts from World.Fresh() and ends with World.NoErrors(); the
 * in-level test enters through UpgradeTests.openUpgrades, so its back button returns to
 * Modification.
 */
using System.Linq;
using Common.Managers;
using Common.Models;
using Common.Views;
using Screens.LevelMenu.Managers;
using Screens.MainMenu.Managers;
using Screens.Shop.Managers;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

public class ShopTests
{
    // The shop, opened from the level menu.
    static ShopUIManager openShopFromMenu(double bitcoins)
    {
        World.Load("MainMenu");
        UserManager.SharedManager.currentUser.countBitcoins = bitcoins;
        World.Find<MainMenuManager>().startButtonClick();
        Engine.Run(0.5f);
        World.Find<LevelMenuManager>().clickShop();
        Engine.Run(0.2f);
        Assert.Equal("Market", SceneManager.GetActiveScene().name);
        return World.Find<ShopUIManager>();
    }

    /// <summary>
    /// Returns null when no error view exists, which tells a dismissed error from a shown one.
    /// </summary>
    static ErrorView shownError() { return Object.FindObjectOfType<ErrorView>(); }

    [Fact]
    public void ABitcoinPurchaseInTheShopFailsAsUnpaidWithItsErrorShown()
    {
        World.Fresh();
        var shop = openShopFromMenu(1);
        // Outside a level there is no money to trade for, nor a money video.
        Assert.False(shop.moneyVideoReward.gameObject.activeInHierarchy);
        // Without a paid purchase the pack fails: the balance stays at 1 and the server error view
        // shows until okClick removes it.
        World.Press(shop.bitcoinButtons[2], shop.clickBitcoinButton);
        Engine.Step();
        Assert.Equal(1, UserManager.SharedManager.currentUser.countBitcoins);
        Assert.Equal("The purchase failed.", shownError().descriptionLabel.text);
        Assert.Equal("Server error", shownError().titleLabel.text);
        shownError().okClick();
        Assert.Null(shownError());

        // The restore button is hidden here, and calling restorePurchases directly still leaves
        // ads on.
        Assert.False(shop.restoreButton.activeSelf);
        shop.restorePurchases();
        Assert.False(UserManager.SharedManager.currentUser.disableAds);
        World.NoErrors();
    }

    [Fact]
    public void APaidPurchaseIsRefusedByTheServersReceiptCheck()
    {
        World.Fresh();
        var shop = openShopFromMenu(1);
        UnityPurchasing.PayNextPurchase();
        World.Press(shop.bitcoinButtons[0], shop.clickBitcoinButton);
        // No error appears right away; it shows only after RunUntil lets the refused receipt check
        // finish.
        Assert.Null(shownError());
        World.RunUntil(() => shownError() != null);
        Assert.Equal(1, UserManager.SharedManager.currentUser.countBitcoins);
        shownError().okClick();

        UnityPurchasing.PayNextPurchase();
        shop.clickNoAdsButton();
        World.RunUntil(() => shownError() != null);
        Assert.False(UserManager.SharedManager.currentUser.disableAds);
        Assert.True(shop.noAdsButton.interactable);
        World.NoErrors();
    }

    [Fact]
    public void InALevelTheShopTradesBitcoinsAndVideosForMoneyAndGoesBack()
    {
        World.Fresh();
        var upgrades = UpgradeTests.openUpgrades("level_3");
        var user = UserManager.SharedManager.currentUser;
        user.countBitcoins = 15;
        upgrades.clickShopButton();
        Engine.Run(0.2f);
        var shop = World.Find<ShopUIManager>();
        Assert.True(shop.bitcoinToMoneyObjects[0].activeSelf);

        // level_3 starts with 60 money, so two trades of 5 bitcoins for 250 money take 15 to 5
        // bitcoins and 60 to 560.
        shop.clickBitcoinToMoneyButton();
        shop.clickBitcoinToMoneyButton();
        Assert.Equal(5, user.countBitcoins);
        Assert.Equal(560, Level.CurrentLevel.countMoney);

        // The bitcoin video adds 5 bitcoins (5 to 10) and locks with its cooldown shown; the money
        // video adds 500 (560 to 1060) and locks too.
        shop.clickBitcoinVideoReward();
        Assert.Equal(10, user.countBitcoins);
        Assert.False(shop.bitcoinVideoReward.interactable);
        Assert.Equal("9 min.", shop.bitcoinVideoRewardLastTime.text);
        Assert.True(shop.moneyVideoReward.interactable);
        shop.clickMoneyVideoReward();
        Assert.Equal(1060, Level.CurrentLevel.countMoney);
        Assert.False(shop.moneyVideoReward.interactable);

        shop.clickBackButton();
        Assert.Equal("Modification", SceneManager.GetActiveScene().name);
        // The upgrade screen's label uses the current culture's group separator, hence the n0
        // format.
        Assert.Equal(1060.ToString("n0") + "$", upgrades.sumLabel.GetComponent<UnityEngine.UI.Text>().text);
        World.NoErrors();
    }
}
