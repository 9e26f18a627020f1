using System.Linq;
using Common.Managers;
using Screens.LevelMenu.Managers;
using Screens.LevelMenu.Views;
using Screens.MainMenu.Managers;
using UnityEngine;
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
        Engine.Run(3.1f);
        Assert.False(rewardWindow.GetBool("isShow"));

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
        var cells = menu.tableView.GetComponentsInChildren<LevelDescriptionCell>().OrderBy(c => c.RowNumber).ToList();
        cells[1].clickImage();
        Engine.Run(0.2f);
        Assert.True(menu.buyLevelPanel.activeSelf);
        menu.clickOpenLevelForMoney();
        Engine.Run(0.2f);

        var user = UserManager.SharedManager.currentUser;
        Assert.Equal(1 - Config.ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds("chapter_1", "level_02").priceBitcoins, user.countBitcoins);
        Assert.Contains(user.openLevels, l => l.chapterId == "chapter_1" && l.levelId == "level_02");
        Assert.True(menu.cardPanel.activeSelf);
        World.NoErrors();
    }
}
