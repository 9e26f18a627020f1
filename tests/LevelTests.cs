/*
 * Each test plays a level the way a player would. It starts from World.Fresh and opens Level_3, or
 * a survival level, through LevelScene. The numbers passed give each house its window count as the
 * tests read them: open(10) is one house of ten windows, and new[] { 3, 3, 3 } is three houses.
 * Time moves through Engine.Run, Engine.Step or tick. The assertions read the shared static
 * Level.CurrentLevel and LevelUIManager.currentManager. Most tests end with noErrors, so a run
 * that logged an error fails even when every assertion held.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Managers;
using Common.Models;
using Screens.Levels.Managers;
using Screens.Levels.Views;
using Screens.Levels.Views.UI;
using Window = Screens.Levels.Views.Window;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A campaign level (Level_3, whose tutorial only greets) and a survival level, opened as the
// level menu opens them, on the layout LevelScene builds.
public class LevelTests
{
    /// <summary>
    /// Read again on every use rather than cached, so after a restart, a reload or a return to the
    /// menu these follow the new level, or null.
    /// </summary>
    static Level level { get { return Level.CurrentLevel; } }
    static LevelUIManager ui { get { return LevelUIManager.currentManager; } }

    /// <summary>
    /// Every campaign test but two opens this one level. Only the window counts change, which fixes
    /// the town's size: 60 phones plus the windows, as the percentages below work out.
    /// </summary>
    static LevelScene open(params int[] windows)
    {
        return LevelScene.Open("chapter_1", "level_3", windows);
    }

    // A private message (an animation event, a physics message) sent as the engine sends it.
    static void send(object target, string method, params object[] args)
    {
        // Instance, NonPublic and Public together let GetMethod find private engine handlers such
        // as OnCollisionEnter2D and endAnimation. A name that matches nothing gives null, and
        // Invoke then throws NullReferenceException. A name with several overloads throws
        // AmbiguousMatchException.
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    static string printed(Action action)
    {
        // The current writer is kept so the finally block can restore it even when the action
        // throws. Output written before or after the action is not captured.
        var outer = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); } finally { Console.SetOut(outer); }
        return writer.ToString();
    }

    static Collision2D collision(GameObject with)
    {
        // Collision2D is built through a non-public instance constructor that takes the other
        // GameObject. This lets a test hand the player a collision with a chosen wall without any
        // physics running.
        return (Collision2D)Activator.CreateInstance(typeof(Collision2D), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { with }, null);
    }

    // Runs frames up to the next tick of the level (or its end).
    static void tick()
    {
        // The count is taken before running. The loop also stops on a win or a loss, because a
        // finished level stops counting ticks and would otherwise never return.
        int ticks = level.countTicks;
        World.RunUntil(() => level.countTicks > ticks || level.isWin || level.isLose);
    }

    static void noErrors()
    {
        World.NoErrors();
    }

    /// <summary>
    /// The Animator's isInfected flag is what the tests treat as an infected or infecting window,
    /// rather than any counter on Level.
    /// </summary>
    static bool infected(GameObject window) { return window.GetComponent<Animator>().GetBool("isInfected"); }

    /// <summary>
    /// true includes inactive windows, so a window hidden mid-animation is still counted. The sum
    /// runs over every house of the scene.
    /// </summary>
    static int infecting(LevelScene scene) { return scene.houses.Sum(h => h.GetComponentsInChildren<Window>(true).Count(w => infected(w.gameObject))); }

    [Fact]
    public void TheLevelTicksOnceASecondAtTheChosenSpeed()
    {
        World.Fresh();
        open(3);
        int ticks = level.countTicks;
        // At normal speed one second of engine time is one tick, so 2 s add 2.
        Engine.Run(2f);
        Assert.Equal(ticks + 2, level.countTicks);

        ui.clickFast();
        // Fast mode doubles Time.timeScale, so the next 2 s of engine time add 4 ticks: 2 + 4 = 6.
        Assert.Equal(2f, Time.timeScale);
        Assert.False(ui.speedButton.activeSelf);
        Engine.Run(2f);
        Assert.Equal(ticks + 6, level.countTicks);

        ui.clickPause();
        // Pause puts timeScale back to 1 and stops the level clock itself, so 3 s add nothing. The
        // play button replaces the pause button.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(ui.playButton.activeSelf && !ui.pauseButton.activeSelf);
        Engine.Run(3f);
        Assert.Equal(ticks + 6, level.countTicks);

        ui.clickNormal();
        Engine.Run(7.5f);
        // At normal speed the count reaches ticks + 14.
        Assert.Equal(ticks + 14, level.countTicks);
        // Twelve ticks make a day.
        Assert.Equal("2", ui.dateTitle.GetComponent<Text>().text);
        noErrors();
    }

    [Fact]
    public void AFirewallWinTakesFiveTapsAFirewallAndFewerFirewallsAndTapsWithUpgrades()
    {
        World.Fresh();
        var scene = open(10);
        var tapper = scene.tapper;
        // A tap on a house with no minigame chosen opens the tapper, which shows five active
        // firewalls.
        LevelScene.Tap(scene.houses[0].transform.position);
        Assert.Same(tapper.gameObject, ui.activeMinigameWindow);
        Assert.Equal(5, tapper.firewalls.Count(f => f.activeSelf));

        // A tap while paused counts nothing.
        ui.clickPause();
        World.Press(tapper.firewalls[0], tapper.clickFirewall);
        ui.clickNormal();
        // Five firewalls of five taps each need 25 taps. The press made during the pause is not
        // among them, or the count would be 24.
        Assert.Equal(25, LevelScene.BreakFirewalls(tapper));
        Engine.Run(0.9f);
        // The window closes within 0.9 s of the win, and one window is left infecting.
        Assert.Null(ui.activeMinigameWindow);
        Assert.Equal(1, infecting(scene));
        // Ends the infecting window's animation before the upgrades are bought, so the next round
        // starts from a settled house.
        scene.EndWindows();

        // Both upgrades at their top level: a firewall of five is hidden, and a tap counts 1.45.
        var upgrades = UserManager.SharedManager.currentUser.modification.firstMinigame;
        // Three progressions of each upgrade take both to the top level named in the comment
        // above.
        for (int i = 0; i < 3; i++)
        {
            upgrades.firewallsHidden.progress();
            upgrades.speedPlayer.progress();
        }
        LevelScene.Tap(scene.houses[0].transform.position);
        Assert.Equal(4, tapper.firewalls.Count(f => f.activeSelf));
        // Four firewalls remain. At 1.45 a tap, five needs ceil(5 / 1.45) = 4 taps each, so 4 × 4
        // = 16.
        Assert.Equal(16, LevelScene.BreakFirewalls(tapper));
        noErrors();
    }

    [Fact]
    public void ALogicWinInfectsThreeWindowsAndEachPaysOnce()
    {
        World.Fresh();
        var scene = open(5);
        var house = scene.houses[0];
        // Select(1) picks the logic game for the next tapped house, and the house shows as
        // selected.
        scene.Select(1);
        LevelScene.Tap(house.transform.position);
        Assert.Same(scene.logic.gameObject, ui.activeMinigameWindow);
        Assert.True(house.GetComponent<Animator>().GetBool("isSelected"));

        // The root is AND (leaf a, NAND or NOR of b and c): one leaf on is the limit, and only a lights it.
        var gate = scene.logic.root.GetComponentsInChildren<NodeLogicMinigame>(true).Single(n => n.name == "node_gate");
        Assert.Contains(gate.ruleType, new[] { RuleLogicMinigameType.NAND, RuleLogicMinigameType.NOR });
        Assert.Equal(gate.ruleType.ToString(), gate.GetComponentsInChildren<Text>(true).Single().text);
        // The x1 label is the one-leaf limit of this tree.
        Assert.Equal("x1", scene.logic.lastCountLabel.GetComponent<Text>().text);
        World.Press(scene.Leaf("node_b"), scene.logic.clickLeaf);
        // b is already on and the limit is one, so the press on a is refused and a stays off.
        World.Press(scene.Leaf("node_a"), scene.logic.clickLeaf);
        Assert.False(scene.Leaf("node_a").GetComponent<NodeLogicMinigame>().IsEnabled);
        World.Press(scene.Leaf("node_b"), scene.logic.clickLeaf);
        // b is switched off again, then a is switched on. With b and c both off, NAND and NOR both
        // give true, so AND(a, true) lights the root.
        World.Press(scene.Leaf("node_a"), scene.logic.clickLeaf);
        Assert.True(scene.logic.root.GetComponent<NodeLogicMinigame>().IsEnabled);
        Engine.Run(0.6f);

        Assert.Null(ui.activeMinigameWindow);
        Assert.False(scene.logic.gameObject.activeSelf);
        Assert.Equal(3, infecting(scene));
        double money = level.countMoney;
        scene.EndWindows();
        // EndWindows pays each of the three new windows once, at profitWindow apiece, and counts
        // them in infectedWindows.
        Assert.Equal(money + 3 * level.profitWindow, level.countMoney);
        Assert.Equal(3, level.infectedWindows);
        noErrors();
    }

    [Fact]
    public void AnElectricWinCollectsEveryPointAndInfectsFiveWindows()
    {
        World.Fresh();
        var scene = open(6);
        var electric = scene.electric;
        var player = electric.player;
        // Select(2) picks the electric game. The ball's sprite comes from the bought skin in the
        // user's third-minigame upgrades.
        scene.Select(2);
        LevelScene.Tap(scene.houses[0].transform.position);
        Assert.Same(electric.gameObject, ui.activeMinigameWindow);
        Assert.Same(UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.Image, player.GetComponent<Image>().sprite);

        // A wall stuns the ball for two seconds of the minigame's clock.
        send(player, "OnCollisionEnter2D", collision(electric.enemyWalls[0]));
        Assert.Equal(2, player.pauseSeconds);
        Engine.Run(1.1f);
        // 1.1 s of game time takes the two-second stun down to one.
        Assert.Equal(1, player.pauseSeconds);

        send(player, "OnTriggerEnter2D", electric.pointObjects[0].GetComponent<CircleCollider2D>());
        // A point the ball touches is hidden. Collecting one of the layout's points leaves the
        // game open.
        Assert.False(electric.pointObjects[0].activeSelf);
        Engine.Run(0.6f);
        Assert.Same(electric.gameObject, ui.activeMinigameWindow);
        send(player, "OnTriggerEnter2D", electric.pointObjects[1].GetComponent<CircleCollider2D>());
        // The second point is the last one. The game closes within 0.6 s and infects five windows,
        // two more than the logic game does.
        Engine.Run(0.6f);
        Assert.Null(ui.activeMinigameWindow);
        Assert.Equal(5, infecting(scene));
        noErrors();
    }

    [Fact]
    public void ClosingAnUntouchedMinigameSkipsItAndLosingOneFeedsTheAntivirus()
    {
        World.Fresh();
        var scene = open(10);
        var house = scene.houses[0].transform.position;
        scene.Select(1);
        LevelScene.Tap(house);
        // Closed without a leaf switched, the game counts as skipped, and ticksLivingAntivirus
        // stays at 0.
        scene.logic.tapClose();
        Engine.Run(0.6f);
        Assert.Null(ui.activeMinigameWindow);
        Assert.Equal(0, level.ticksLivingAntivirus);

        // Closed after a leaf was switched: a lost logic game, one force of antivirus (and a tenth).
        LevelScene.Tap(house);
        World.Press(scene.Leaf("node_b"), scene.logic.clickLeaf);
        scene.logic.tapClose();
        Engine.Run(1.7f);
        Assert.Null(ui.activeMinigameWindow);
        // ticksByForceAntivirus turns a force into living ticks. Both expected values come from
        // it, so the test holds whatever that conversion is.
        double logicPenalty = level.ticksByForceAntivirus(1.1);
        Assert.Equal(logicPenalty, level.ticksLivingAntivirus);

        // A lost electric game costs two.
        scene.Select(2);
        LevelScene.Tap(house);
        // The joystick press at x = 90 counts as a touch, so closing afterwards is a lost electric
        // game rather than a skipped one.
        scene.electric.player.VirtualJoystick.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(90, 0) });
        Engine.Step();
        scene.electric.tapClose();
        Engine.Run(1.7f);
        // The two penalties add up: 1.1 force for the lost logic game, then 2.1 for the lost
        // electric one.
        Assert.Equal(logicPenalty + level.ticksByForceAntivirus(2.1), level.ticksLivingAntivirus);

        // Where the level forgives lost games, running out of time costs nothing.
        level.penaltyAntivirusAfterLosingMinigame = false;
        double before = level.ticksLivingAntivirus;
        LevelScene.Tap(house);
        // 31 s is past the longest allowed game of 30 s, so the game times out on its own. With
        // the penalty turned off, nothing is added.
        Engine.Run(31f);
        Assert.Null(ui.activeMinigameWindow);
        Assert.Equal(before, level.ticksLivingAntivirus);
        noErrors();
    }

    [Fact]
    public void AMinigameGetsLessTimeAsTheTownFillsAndMoreWithUpgrades()
    {
        World.Fresh();
        var scene = open(10);
        var label = scene.logic.timeLabel.GetComponent<Text>();
        scene.Select(1);
        // Seconds = (100 - infected %) * 30 * coefficient / 100 within 15..30; the clock counts one at once.
        foreach (var (phones, upgrade, seconds) in new[] { (28, 0, 18), (28, 3, 27), (56, 0, 15), (0, 3, 30) })
        {
            level.infectedPhones = phones;
            level.virus.propagation.ethernet.currentLevel = upgrade;
            LevelScene.Tap(scene.houses[0].transform.position);
            Assert.Equal((seconds - 1).ToString(), label.text);
            // Each round is closed untouched, so it is skipped and leaves no penalty to disturb
            // the next one.
            scene.logic.tapClose();
            Engine.Run(0.9f);
        }

        // The clock and the leaves stop while the game is paused.
        LevelScene.Tap(scene.houses[0].transform.position);
        ui.clickPause();
        Engine.Run(2f);
        Assert.Equal("29", label.text);
        World.Press(scene.Leaf("node_a"), scene.logic.clickLeaf);
        // The leaf press made while paused is ignored, so the root stays dark.
        Assert.False(scene.logic.root.GetComponent<NodeLogicMinigame>().IsEnabled);
        ui.clickNormal();
        Engine.Run(1.1f);
        Assert.Equal("27", label.text);
        noErrors();
    }

    [Fact]
    public void TheAntivirusWakesAtItsShareHealsAWindowAndItsReinfectionPaysOnlyTheCoefficient()
    {
        World.Fresh();
        var scene = open(3);
        var house = scene.houses[0];
        double money = level.countMoney;
        // increaseCoeff 0.5 raises each window's pay by half. Three windows at 7 each come to 3 ×
        // 7 × 1.5 = 31.5.
        level.virus.profit.theft.increaseCoeff = 0.5;
        scene.WinLogic(house);
        scene.EndWindows();
        Assert.Equal(money + 3 * 7 * 1.5, level.countMoney);

        // 3 of 63 infected stays under the 20 % that wakes the antivirus; 14 of 63 passes it.
        tick();
        Assert.False(level.liveAntivirus);
        // 11 phones plus 3 windows make 14 of 63, which is 22 %, past the 20 % share.
        level.infectedPhones = 11;
        tick();
        Assert.True(level.liveAntivirus);
        double living = level.ticksLivingAntivirus;
        tick();
        tick();
        // Once awake, the antivirus lives one tick more per tick.
        Assert.Equal(living + 2, level.ticksLivingAntivirus);
        level.virus.codes.countTicksInvisibility = 2;
        tick();
        tick();
        // Two ticks of invisibility hold its count still for exactly those two ticks.
        Assert.Equal(living + 2, level.ticksLivingAntivirus);

        // Force 2 heals one window a tick.
        level.ticksLivingAntivirus = 45;
        tick();
        // One window is marked isHealthing. The counter is set back to 0 at once so no further
        // window starts healing.
        Assert.Equal(1, house.GetComponentsInChildren<Window>(true).Count(w => w.GetComponent<Animator>().GetBool("isHealthing")));
        level.ticksLivingAntivirus = 0;
        // healing: true finishes the healing animation, which cures the window: 3 infected windows
        // drop to 2.
        scene.EndWindows(healing: true);
        Assert.Equal(2, level.infectedWindows);
        Assert.Equal(2, infecting(scene));

        // The cured window infected again (one window, as Tapper takes) pays the coefficient only.
        money = level.countMoney;
        LevelHouseManager.currentManager.infectWindowInHouse(house);
        scene.EndWindows();
        Assert.Equal(3, level.infectedWindows);
        // The cured window pays 1.5, the coefficient only, and not 7 × 1.5 again.
        Assert.Equal(money + 1.5, level.countMoney);
        noErrors();
    }

    [Fact]
    public void AWindowBeingHealedCountsOnceSoTheTownIsNotWonWhileAWindowIsLeft()
    {
        World.Fresh();
        var scene = open(4);
        // Every phone is infected, so the town's share now rests on the four windows alone.
        level.infectedPhones = level.countPhones;
        scene.WinLogic(scene.houses[0]);
        scene.EndWindows();

        // Every phone and 3 of 4 windows, one of them being healed: 63 of 64.
        level.liveAntivirus = true;
        level.ticksLivingAntivirus = 45;
        tick();
        level.ticksLivingAntivirus = 0;
        // The window being healed is counted once and not as infected: 60 phones plus 3 windows of
        // 64 is 98.4 %, so 98.
        Assert.Equal(1, level.processingHealthWindows);
        Assert.Equal(98, level.procentInfected());
        tick();
        // 98 is short of the whole town, so the next tick brings no win.
        Assert.False(level.isWin);
        noErrors();
    }

    [Fact]
    public void PhonesAreCaughtByTapOrBluetoothAndAHealingOneIsTappedBack()
    {
        World.Fresh();
        open(1);
        var background = World.Find<LevelManager>().background;
        // The virus man hides for 10 s, then men he infects walk out of him.
        Engine.Run(10.5f);
        // false skips inactive men, so only a man already walking out and marked
        // processingInfecting can be caught.
        var caught = background.GetComponentsInChildren<Man>(false).First(m => m.Type == TypeMan.processingInfecting);
        double money = level.countMoney;
        LevelScene.Tap(caught.transform.position);
        Assert.Equal(TypeMan.infected, caught.Type);
        Assert.Equal(1, level.infectedPhones);
        // A tap catches the man as an infected phone and pays profitPhone once.
        Assert.Equal(money + level.profitPhone, level.countMoney);

        // Chance 100 with one automatic infection per tick makes exactly one bluetooth man on the
        // next tick.
        level.virus.propagation.bluetooth.chance = 100;
        level.virus.propagation.bluetooth.countAutomatic = 1;
        tick();
        var bluetooth = background.GetComponentsInChildren<Man>(false).Single(m => m.Type == TypeMan.autoInfecting);
        Assert.True(bluetooth.GetComponent<Animator>().GetBool("isBluetooth"));
        // The phone is counted and paid only when the man's animation ends, not when it starts.
        send(bluetooth, "endAnimation");
        Assert.Equal(2, level.infectedPhones);
        Assert.Equal(money + 2 * level.profitPhone, level.countMoney);

        // One phone cured and gone: the next one caught, short of the best count, pays the coefficient.
        level.infectedPhones = 1;
        tick();
        level.virus.propagation.bluetooth.chance = 0;
        send(background.GetComponentsInChildren<Man>(false).Single(m => m.Type == TypeMan.autoInfecting), "endAnimation");
        // With the phone count set back to 1, the next catch is short of the best count already
        // reached, so it pays 1 and not profitPhone. Chance 0 keeps a new bluetooth man from
        // appearing.
        Assert.Equal(money + 2 * level.profitPhone + 1, level.countMoney);

        // Force 4 heals a window and a phone.
        level.liveAntivirus = true;
        // 90 living ticks give force 4, enough to heal a phone as well as a window, so exactly one
        // man is healing.
        level.ticksLivingAntivirus = 90;
        tick();
        var healing = World.Find<LevelManager>().HealthingMen.Single().GetComponent<Man>();
        money = level.countMoney;
        LevelScene.Tap(healing.transform.position);
        Assert.Equal(TypeMan.infected, healing.Type);
        Assert.Empty(World.Find<LevelManager>().HealthingMen);
        // Tapping the healing man takes him back as infected, clears the healing list and pays
        // nothing.
        Assert.Equal(money, level.countMoney);
        noErrors();
    }

    [Fact]
    public void CablesAndWifiSpreadTheInfectionFromHouseToHouse()
    {
        World.Fresh();
        // Three houses of three windows each, with cables from house 0 to 1 and from 1 to 2.
        var scene = LevelScene.Open("chapter_1", "level_3", new[] { 3, 3, 3 }, (0, 1), (1, 2));
        var houses = LevelHouseManager.currentManager;
        houses.infectWindowInHouse(scene.houses[0]);
        scene.EndWindows();

        // A bought cable shows from the infected house; at its end the linked house takes a window.
        level.virus.propagation.ethernet.lastCountLines = 1;
        tick();
        var line = scene.houses[0].GetComponentsInChildren<EthernetLine>(true)[0];
        Assert.True(line.GetComponent<Animator>().GetBool("isShowed"));
        // endAnimation(0) ends the cable's showing animation. The cable becomes Visible, and house
        // 1 takes its first window.
        line.endAnimation(0);
        Assert.Equal(StateLine.Visible, level.houses[0].lines[0].state);
        Assert.Equal(2, infecting(scene));
        scene.EndWindows();

        // Wifi takes one window a tick in up to half the houses that are partly infected.
        level.virus.propagation.wifi.partAutomatic = 0.5;
        level.virus.propagation.wifi.maxPartWindows = 1;
        // Houses 0 and 1 are partly infected. Half of two is one house, and it takes one window,
        // so there are three infecting windows.
        tick();
        Assert.Equal(1, scene.houses.Count(h => h.GetComponent<Animator>().GetBool("isWifiInfecting")));
        Assert.Equal(3, infecting(scene));
        scene.EndWindows();
        // EndWindows also clears the wifi animation flag on the house.
        Assert.Equal(0, scene.houses.Count(h => h.GetComponent<Animator>().GetBool("isWifiInfecting")));
        noErrors();
    }

    [Fact]
    public void InfectingTheWholeTownWinsOpensTheNextLevelAndKeepsTheBestTicks()
    {
        World.Fresh();
        // The auth call is needed because the leaderboard line printed later by clickStats only
        // appears for a signed-in player.
        SocialStatisticManager.SharedManager.auth();
        var scene = open(3);
        var user = UserManager.SharedManager.currentUser;
        level.infectedPhones = level.countPhones;
        // One special house at 50 % blocks the win even with every phone and window infected.
        level.specialHouses = new System.Collections.Generic.List<Common.Models.SpecialHouse> { new Common.Models.SpecialHouse { progress = 50 } };
        scene.WinLogic(scene.houses[0]);
        scene.EndWindows();
        tick();
        Assert.False(level.isWin);
        level.specialHouses[0].progress = 100;
        tick();

        Assert.True(level.isWin);
        Assert.True(ui.winView.activeSelf);
        int ticks = level.countTicks;
        Engine.Run(2f);
        // A won level stops counting ticks, so 2 s change nothing.
        Assert.Equal(ticks, level.countTicks);
        Assert.Contains(user.openLevels, l => l.levelId == "level_4");
        var passed = user.passedLevels.Single(l => l.levelId == "level_3");
        Assert.Equal(ticks, passed.ticks);
        Assert.Same(passed, UserManager.SharedManager.lastPassedLevelData);
        var view = ui.winView.GetComponent<WinLoseView>();
        // The reward label reads 15.
        Assert.Equal("15", view.rewardText.GetComponent<Text>().text);
        // The leaderboard score printed is the level's day count, not its ticks.
        Assert.Contains("Leaderboard leaderboard_chapter_1_level_3: " + level.countDays, printed(view.clickStats));

        // Played again from the win screen, more slowly: the best ticks stay.
        view.restart();
        // Restart from the win view reloads the level: after 1.3 s no window is infected.
        Engine.Run(1.3f);
        Assert.Equal(0, level.infectedWindows);
        level.infectedPhones = level.countPhones;
        // Running the earlier win's tick count in seconds first makes sure the second win takes
        // longer than the first.
        Engine.Run(ticks);
        scene.WinLogic(scene.houses[0]);
        scene.EndWindows();
        tick();
        Assert.True(level.isWin && level.countTicks > ticks);
        // The passed level keeps the lower tick count from the first win.
        Assert.Equal(ticks, user.passedLevels.Single(l => l.levelId == "level_3").ticks);
        noErrors();
    }

    [Fact]
    public void AnAntivirusStrongEnoughLosesTheLevelAndTheLoseScreenLeavesForTheMenu()
    {
        World.Fresh();
        var scene = open(3);
        var user = UserManager.SharedManager.currentUser;
        scene.WinLogic(scene.houses[0]);
        scene.EndWindows();
        // Lost when (antivirus - virus) / 2 reaches the infected count: force 9 against 4 is 2, short of 3.
        level.ticksLivingAntivirus = 200;
        // 200 living ticks is still short of the loss, and 210 on the next tick is enough.
        tick();
        Assert.False(level.isLose);
        level.ticksLivingAntivirus = 210;
        tick();
        Assert.True(level.isLose);
        Assert.True(ui.loseView.activeSelf && !ui.winView.activeSelf);
        // A lost campaign level is not recorded as passed.
        Assert.Empty(user.passedLevels);

        var view = ui.loseView.GetComponent<WinLoseView>();
        var share = LocalizationManager.SharedManager.getLocalizeStringByKey("sharingscreen.lose");
        // Only the localized share text before its {0} placeholder is compared, so the test holds
        // whatever value fills it. Sharing disables the share button.
        Assert.Contains(share.Substring(0, share.IndexOf("{0}")), printed(view.clickShare));
        Assert.False(view.shareButton.enabled);
        view.goToMenu();
        Engine.Run(0.3f);
        Assert.Equal("LevelMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(Level.CurrentLevel);
        Assert.Null(user.lastLevelData);
        // Leaving from the lose view clears the current level, the user's saved level and the
        // level's save file.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "level.hack")));
        noErrors();
    }

    [Fact]
    public void TheMainMenuContinuesTheSavedLevelWhereItWas()
    {
        World.Fresh();
        var scene = open(5);
        scene.WinLogic(scene.houses[0]);
        scene.EndWindows();
        tick();
        int ticks = level.countTicks;
        double money = level.countMoney;

        // The program starts again on the same data.
        var data = Application.persistentDataPath;
        World.Fresh();
        // World.Fresh resets the persistent data path, so the old one is put back. This lets the
        // save made before be found, as on a restart.
        Application.persistentDataPath = data;
        // LevelScene.On gives the Level_3 scene the same one-house layout before the main menu
        // loads it.
        scene = LevelScene.On("Level_3", new[] { 5 });
        World.Load("MainMenu");
        World.Find<Screens.MainMenu.Managers.MainMenuManager>().continueButtonClick();
        World.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Level_3");
        Engine.Step();

        // The continued level has the saved ticks plus one for the frame stepped, and the saved
        // money.
        Assert.Equal(ticks + 1, level.countTicks);
        Assert.Equal(money, level.countMoney);
        var windows = scene.houses[0].GetComponentsInChildren<Window>(true);
        Assert.Equal(3, windows.Count(w => infected(w.gameObject)));
        // The restored infected windows sit in the Animator's infected state rather than replaying
        // the infecting animation.
        Assert.All(windows.Where(w => infected(w.gameObject)), w => Assert.Equal(Animator.StringToHash("Base Layer.infected"), w.GetComponent<Animator>().playedState));
        noErrors();
    }

    [Fact]
    public void ThePauseMenuHoldsTheLevelAndContinuesRestartsOrLeavesIt()
    {
        World.Fresh();
        var scene = open(3);
        ui.clickMenu();
        Assert.Equal("PauseMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        int ticks = level.countTicks;
        Engine.Run(2f);
        // While the pause menu scene is active the level counts no ticks.
        Assert.Equal(ticks, level.countTicks);
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().continueClick();
        Engine.Run(1f);
        Assert.Equal("Level_3", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(level.countTicks > ticks);

        scene.WinLogic(scene.houses[0]);
        ui.clickMenu();
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().restartClick();
        Engine.Run(0.3f);
        Assert.Equal("Level_3", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Restart drops the logic win that was still in progress: no window is left processing.
        Assert.Equal(0, level.processingWindows);
        // The restarted level becomes the user's saved level.
        Assert.Same(level, UserManager.SharedManager.currentUser.lastLevelData);

        ui.clickMenu();
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().exitClick();
        Engine.Run(0.3f);
        Assert.Equal("LevelMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(Level.CurrentLevel);
        noErrors();
    }

    [Fact]
    public void AHardSurvivalLevelRestartsHardAndItsPauseMenuLeavesForTheSurvivalList()
    {
        World.Fresh();
        LevelScene.On("Endless_1", new[] { 2 });
        World.Load("EndlessMenu");
        var menu = World.Find<Screens.EndlessLevels.Managers.EndlessLevelMenuManager>();
        // Row 0 opens the first survival level, and clickHard starts it at hard difficulty.
        menu.tableView.GetComponentsInChildren<Screens.LevelMenu.Views.LevelDescriptionCell>().Single(c => c.RowNumber == 0).clickImage();
        menu.clickHard();
        World.RunUntil(() => level != null);
        Engine.Run(0.3f);
        ui.clickMenu();
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().restartClick();
        World.RunUntil(() => level != null);
        Engine.Run(0.3f);
        // After a restart from the pause menu the level is still Hard, with antivirus coefficient
        // 2.9.
        Assert.Equal((LevelDifficult.Hard, 2.9), (level.difficult, level.coefAntivirus));

        ui.clickMenu();
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().exitClick();
        Engine.Run(0.3f);
        // Leaving a survival level returns to the survival list, not the campaign menu.
        Assert.Equal("EndlessMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        noErrors();
    }

    [Fact]
    public void SurvivalAddsAHouseForEveryClearedWaveUntilTheAntivirusWins()
    {
        World.Fresh();
        SocialStatisticManager.SharedManager.auth();
        var scene = LevelScene.Open("endless", "endless_1", new[] { 2 });
        var manager = (Screens.EndlessLevels.Managers.EndlessLevelManager)LevelManager.currentManager;
        scene.Select(1);
        // The survival manager's clickHouse opens the selected minigame without a map tap, once a
        // frame has stepped.
        manager.clickHouse();
        Engine.Step();
        Assert.Same(scene.logic.gameObject, ui.activeMinigameWindow);
        // With both of b and c off, leaf a alone wins, as in the campaign test.
        World.Press(scene.Leaf("node_a"), scene.logic.clickLeaf);
        Engine.Run(0.6f);
        scene.EndWindows();
        double living = level.ticksLivingAntivirus;
        tick();

        Assert.Equal("x2", manager.waveLabel.text);
        // A cleared wave raises the wave label to x2 and the window count from 2 to 4. The
        // antivirus still gains at least 0.4 force on the tick.
        Assert.Equal(4, level.countWindows);
        Assert.True(level.ticksLivingAntivirus >= living + level.ticksByForceAntivirus(0.4));
        Assert.False(level.isWin);

        // 108 ticks without a cleared wave give the antivirus force 10.
        living = level.ticksLivingAntivirus;
        // Adding 107 to countTicks, then running one tick, makes 108 ticks without a cleared wave.
        level.countTicks += 107;
        tick();
        Assert.True(level.ticksLivingAntivirus >= living + level.ticksByForceAntivirus(10));

        // The antivirus cures every infected window: lost, with the survived days as the score.
        level.ticksLivingAntivirus = 1000;
        // 1000 living ticks lets the antivirus cure the remaining windows, and the level ends
        // lost.
        World.RunUntil(() => level.isLose);
        Assert.True(ui.loseView.activeSelf);
        var user = UserManager.SharedManager.currentUser;
        // In survival the loss still records the run, with countTicks as its score, and clears the
        // saved level.
        Assert.Equal(level.countTicks, user.passedLevels.Single(l => l.levelId == "endless_1").ticks);
        Assert.Null(user.lastLevelData);
        // The leaderboard is shown for the survival level's own id, with the day count as the
        // score.
        Assert.Contains("Leaderboard leaderboard_endless_1: " + level.countDays, printed(() => SocialStatisticManager.SharedManager.showLeaderboard("leaderboard_endless_1")));
        noErrors();
    }

    [Fact]
    public void TheChatTalksAsTheLevelRunsAndSpeaksOfSpamOnceItIsBought()
    {
        World.Fresh();
        // A fixed seed makes the chat's choice of messages the same on every run.
        UnityEngine.Random.InitState(3);
        open(3);
        var text = ui.chatText.GetComponent<Text>();
        var chat = ui.chatText.GetComponent<Chat>();
        var spam = JsonUtility.FromJson<ChatMainData>(Resources.Load<TextAsset>("Localization/Chat/en/main").text).spam1;
        ui.clickFast();
        // In fast mode 15 s of engine time are 30 s of the level. That is enough for a message and
        // the unread mark, and no spam line appears while spam is not bought.
        Engine.Run(15f);
        Assert.NotEmpty(text.text);
        Assert.True(chat.notReadImage.enabled);
        Assert.DoesNotContain(spam, m => text.text.Contains(m));

        ui.clickChat();
        level.virus.profit.spam.currentLevel = 1;
        for (int i = 0; i < 60; i++)
            chat.showNewMessage();
        Assert.Contains(spam, m => text.text.Contains(m));
        Assert.False(chat.notReadImage.enabled);
        noErrors();
    }
}
