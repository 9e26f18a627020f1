/*
 * Plays the chapter 1 levels through their scenes and checks each level's own content. That covers
 * the opening texts, the tutorial steps, the secrets and the special houses: police, lab, bank,
 * security service and parliament. play registers layOut on the next active-scene change before
 * loading, so test objects from build are in place as the level starts. The helpers drive the game
 * only through its inputs: simulated touches, button presses, Skip on the tutorial panel, and
 * Engine.Run for time. resume restarts from the saved files to check what persists, and each test
 * ends with World.NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Common.Models;
using Config;
using Screens.Levels.Managers;
using Screens.Levels.Views;
using Screens.MainMenu.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using C1 = Screens.Levels.Views.Chapters.Chapter_1;
using SpecialHouse = Screens.Levels.Views.SpecialHouse;
using Tutorial = Screens.Levels.Views.UI.TutorialManager;
using Window = Screens.Levels.Views.Window;

// The chapter 1 levels' own content: tutorials, secrets and special houses.
public class ChapterTests
{
    // Loads a chapter 1 level as the level menu does.
    static LevelManager play(string levelId, Action build = null)
    {
        // The config description gives nameScene, the scene to load, and also builds the Level
        // model that setupLevel receives.
        var description = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds("chapter_1", levelId);
        // layOut waits for the active-scene change that loading causes, so it has to be registered
        // before World.Load.
        layOut(build);
        World.Load(description.nameScene);
        var levelManager = World.Find<LevelManager>();
        // setupLevel gets a Level built from the same description. The 0.1 s run that follows lets
        // callers read the first tutorial text right after play returns.
        levelManager.setupLevel(Level.initFromConfigLevel("chapter_1", description));
        Engine.Run(0.1f);
        return levelManager;
    }

    // Starts the game again from its saved files and continues the saved level from the main menu.
    static void resume(Action build = null)
    {
        // The data path is read before World.Fresh and set back after it, so the restarted game
        // reads the files the previous run saved.
        var data = Application.persistentDataPath;
        World.Fresh();
        Application.persistentDataPath = data;
        World.Load("MainMenu");
        // layOut is registered only after the menu scene has loaded, because it unsubscribes on
        // its first call. It must fire on the level's scene change, not the menu's.
        layOut(build);
        World.Find<MainMenuManager>().continueButtonClick();
        // Half a second lets the continued level load and restore its saved state before the
        // caller inspects it.
        Engine.Run(0.5f);
    }

    // Before the next scene's objects start, lays out what its scene file would hold: a route,
    // a house with ten windows, the tutorial's references to it, and what `build` adds.
    static void layOut(Action build)
    {
        // The handler starts as null so the lambda can refer to itself and unsubscribe on its
        // first call; it therefore runs for exactly one scene change.
        UnityAction<Scene, Scene> layout = null;
        layout = (from, to) =>
        {
            SceneManager.activeSceneChanged -= layout;
            var manager = World.Find<LevelManager>();
            // The route is named marshrut, with point a at its parent's origin and point b moved
            // to (4, 0).
            var route = child(manager.background, "marshrut");
            child(route, "a");
            child(route, "b").transform.position = new Vector3(4, 0);
            // The house is named house and placed at (0, -2) under the houses container, where the
            // house property finds it again. Its ten windows each carry a Window that win can
            // finish.
            var home = put<Animator>(World.Find<LevelHouseManager>().housesContainer, "house", 0, -2).gameObject;
            for (int i = 0; i < 10; i++)
                child(home, "window" + i, typeof(SpriteRenderer), typeof(Animator), typeof(Window));
            var ui = World.Find<LevelUIManager>();
            // The switch matches on the runtime type of the scene's tutorial and gives it the
            // references it needs. A tutorial that matches no case, as in levels 3 and 5 to 8,
            // gets none.
            switch (World.Find<Tutorial>())
            {
                case C1.Level_01.TutorialManager t:
                    t.house = home;
                    break;
                case C1.Level_02.TutorialManager t:
                    t.house = home;
                    break;
                case C1.Level_1.TutorialManager t:
                    (t.house, t.antivirusPanel, t.virusButton) = (home, child(ui.gameObject, "antivirusPanel"), child(ui.gameObject, "virusButton"));
                    break;
                case C1.Level_2.TutorialManager t:
                    t.levelManagerObject = manager.gameObject;
                    break;
                case C1.Level_4.TutorialManager t:
                    t.houses = new List<GameObject> { home };
                    break;
            }
            // build runs last, after the house exists, so a build can use the house property or
            // hang objects on it, as the level 7 test does.
            build?.Invoke();
        };
        SceneManager.activeSceneChanged += layout;
    }

    static GameObject child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        // SetParent with worldPositionStays false leaves the local position at zero. A new child
        // therefore starts at its parent's position until a caller moves it.
        go.transform.SetParent(parent.transform, false);
        foreach (var type in components)
            go.AddComponent(type);
        return go;
    }

    // A sprite of the map with an animator and a collider that takes taps, and a T.
    static T put<T>(GameObject parent, string name, float x, float y) where T : Component
    {
        // Distinct removes a repeated type when T is itself a SpriteRenderer, Animator or
        // CircleCollider2D. For put<Animator>, AddComponent then gets Animator only once.
        var go = child(parent, name, new[] { typeof(SpriteRenderer), typeof(Animator), typeof(CircleCollider2D), typeof(T) }.Distinct().ToArray());
        go.transform.position = new Vector3(x, y);
        // Returns the T component rather than the object; callers take .gameObject when they need
        // the object.
        return go.GetComponent<T>();
    }

    static List<GameObject> sprites(GameObject parent, string name, int count)
    {
        // Names run name0, name1 and so on. Each sprite has an Animator, so the tests can read its
        // isInfected flag.
        return Enumerable.Range(0, count).Select(i => child(parent, name + i, typeof(SpriteRenderer), typeof(Animator))).ToList();
    }

    static GameObject minigame(GameObject parent, string name)
    {
        // The window gets a Minigame with maximumTime 25 and starts inactive; the tests check it
        // becomes active once its owner is tapped.
        var window = child(parent, name, typeof(Minigame));
        window.GetComponent<Minigame>().maximumTime = 25;
        window.SetActive(false);
        return window;
    }

    static GameObject secrets { get { return World.Find<LevelSecretsManager>().gameObject; } }

    static GameObject specials { get { return World.Find<LevelSpecialHouseManager>().gameObject; } }

    /// <summary>
    /// Looks the house up by name on every call, so after resume it returns the house the new
    /// layOut built, not the old one.
    /// </summary>
    static GameObject house { get { return World.Find<LevelHouseManager>().housesContainer.transform.Find("house").gameObject; } }

    static Level level { get { return Level.CurrentLevel; } }

    /// <summary>
    /// A null key stays null, so a null step in a walk matches shown() on a hidden panel.
    /// </summary>
    static string loc(string key) { return key == null ? null : LocalizationManager.SharedManager.getLocalizeStringByKey(key); }

    // The text the tutorial panel shows, or null while it is hidden.
    static string shown()
    {
        var panel = World.Find<Tutorial>().tutorialObject;
        return panel.activeSelf ? panel.transform.Find("TextTutorial").GetComponent<Text>().text : null;
    }

    static void skip()
    {
        // Presses the panel's Skip button through its onClick event, then runs 0.1 s so the next
        // text can appear.
        World.Find<Tutorial>().tutorialObject.transform.Find("Skip").GetComponent<Button>().onClick.Invoke();
        Engine.Run(0.1f);
    }

    // A finger on this place of the map for a few frames, as TouchesManager reads a tap.
    static void tap(GameObject target) { tap(target.transform.position); }

    static void tap(Vector3 at)
    {
        var camera = Camera.main;
        // Converts a world point to screen pixels for an orthographic camera, where half the
        // screen height spans orthographicSize world units. With a screen 800 high and size 5, one
        // unit is 80 pixels, so a point 2 units right of the camera lands 160 pixels right of
        // centre.
        var offset = (at - camera.transform.position) * (Screen.height / (2 * camera.orthographicSize));
        Input.SetTouches(new Touch { position = new Vector2(Screen.width / 2f + offset.x, Screen.height / 2f + offset.y), phase = TouchPhase.Began });
        Engine.Run(0.1f);
        // The touch is cleared only after a 0.1 s run, and another 0.1 s follows, so the game sees
        // the touch begin and then its release.
        Input.SetTouches();
        Engine.Run(0.1f);
    }

    // Picks the minigame type and taps the house.
    static void open(MinigameType type)
    {
        var ui = LevelUIManager.currentManager;
        // The enum value of the type serves as the index into minigameTypeButtons. Its button is
        // pressed first, then the select button.
        World.Press(ui.minigameTypeButtons[(int)type], ui.selectMinigameButton);
        // Waits until house tapping is enabled, since the tutorials keep it off while their texts
        // say so.
        World.RunUntil(() => LevelManager.currentManager.tapHouseEnabled);
        tap(house);
    }

    // The minigame ends won (the firewalls broken by taps) and reports it after its win
    // animation; the house's windows then end their infection animations.
    static void win(GameObject window, MinigameType type)
    {
        // A Tapper game is won by breaking its firewalls as a player would; every other type is
        // ended as won directly.
        if (type == MinigameType.Tapper)
            LevelScene.BreakFirewalls(window.GetComponent<TapperMinigame>());
        else
            window.GetComponent<Minigame>().endGame(true);
        Engine.Run(0.6f);
        // Every window animator still flagged isInfected is finished with endAnimation(0). The
        // closing 0.1 s lets the level take in the result.
        foreach (var w in house.GetComponentsInChildren<Window>(true))
            if (w.GetComponent<Animator>().GetBool("isInfected"))
                w.endAnimation(0);
        Engine.Run(0.1f);
    }

    static void infect(MinigameType type)
    {
        open(type);
        win(LevelUIManager.currentManager.activeMinigameWindow, type);
    }

    static Man man(TypeMan type)
    {
        // Searches only active men under the background and returns the first of the given type,
        // or null. The RunUntil loops rely on that null to keep waiting until one appears.
        return LevelManager.currentManager.background.GetComponentsInChildren<Man>(false).FirstOrDefault(m => m.Type == type);
    }

    /// <summary>
    /// Distance in the x and y plane only. The secret tests compare it with 1.5 to tap out of reach
    /// and with 0.8 to tap within reach.
    /// </summary>
    static float distance(Component a, GameObject b) { return Vector2.Distance(a.transform.position, b.transform.position); }

    [Fact]
    public void EachLevelWelcomesThePlayerAndSkipLeadsThroughItsFirstTexts()
    {
        // For each level, the texts the tutorial panel must show in turn: first the level's
        // opening text, then one entry for each further skip.
        var walks = new Dictionary<string, string[]>
        {
            { "level_01", new[] { "chapter_1.level_01.level_inside01", "tutorial.welcome", "tutorial.level01.0" } },
            { "level_02", new[] { "chapter_1.level_02.level_inside01", "tutorial.level02.0" } },
            { "level_1", new[] { "chapter_1.level_1.level_inside01", "tutorial.level1.0", "tutorial.level1.1", "tutorial.level1.2", "tutorial.level1.3" } },
            { "level_2", new[] { "chapter_1.level_2.level_inside1", "tutorial.level2.first", "tutorial.level2.second", "tutorial.level2.second1" } },
            { "level_3", new[] { "chapter_1.level_3.level_inside1" } },
        };
        foreach (var id in new[] { "level_4", "level_5", "level_6", "level_7", "level_8" })
            walks[id] = new[] { "chapter_1." + id + ".level_inside1", "chapter_1." + id + ".level_inside2", null };
        foreach (var walk in walks)
        {
            // Each level runs in a fresh world, so nothing saved by the previous level carries
            // over.
            World.Fresh();
            play(walk.Key);
            var look = house.GetComponent<SpriteRenderer>();
            for (int i = 0; i < walk.Value.Length; i++)
            {
                if (i > 0)
                    skip();
                // The shown text must differ from its own key. A null step passes this check
                // because null differs from the empty string.
                Assert.NotEqual(walk.Value[i], loc(walk.Value[i]) ?? "");
                Assert.Equal(loc(walk.Value[i]), shown());
                // While level 4 shows its second text, the house fades: after 0.3 s its sprite
                // alpha is below 1.
                if (walk.Key == "level_4" && i == 1)
                {
                    Engine.Run(0.3f);
                    Assert.True(look.color.a < 1);
                }
            }
            // Level 3 has a single text, which hides by itself; after 8.1 s the panel is gone.
            if (walk.Key == "level_3")
            {
                Engine.Run(8.1f);
                Assert.Null(shown());
            }
            // By the end of every walk the house is fully opaque again and the level has recorded
            // isShownLevelText.
            Assert.Equal(1, look.color.a);
            Assert.Equal(true, level.additionalObjects["isShownLevelText"]);
            World.NoErrors();
        }
    }

    [Fact]
    public void TheFirstLevelTeachesTheFirewallThenTheLogicGame()
    {
        World.Fresh();
        play("level_01");
        var ui = LevelUIManager.currentManager;
        var steps = World.Find<C1.Level_01.TutorialManager>();
        // pool holds the level's own Logic windows, to check at the end that the tutorial's swap
        // is undone.
        var pool = ui.secondMinigames;
        skip();
        Assert.Equal(loc("tutorial.welcome"), shown());
        Assert.False(LevelManager.currentManager.tapHouseEnabled);
        // limit is the first Tapper window's time limit before the tutorial touches it. The second
        // skip sets it to -1, and it returns to limit after the first infection.
        var limit = ui.firstMinigames[0].GetComponent<Minigame>().maximumTime;
        skip();
        Assert.Equal(-1, ui.firstMinigames[0].GetComponent<Minigame>().maximumTime);

        // The Tapper win infects one window, moves the tutorial to step 2 and turns on the second
        // light.
        infect(MinigameType.Tapper);
        Assert.Equal(1, level.infectedWindows);
        Assert.Equal(2, level.additionalObjects["step"]);
        Assert.Equal(loc("tutorial.level01.1"), shown());
        Assert.True(steps.secondLight.activeSelf);
        Assert.Equal(limit, ui.firstMinigames[0].GetComponent<Minigame>().maximumTime);

        skip();
        Assert.Equal(loc("tutorial.level01.2"), shown());
        // For the Logic lesson, the second minigames become a list holding only the tutorial's own
        // window.
        Assert.Equal(new[] { steps.secondMinigame.gameObject }, ui.secondMinigames);
        Engine.Run(0.5f);
        // Half a second later, house tapping is still off; open then waits for it to come back on.
        Assert.False(LevelManager.currentManager.tapHouseEnabled);
        open(MinigameType.Logic);
        Assert.Equal(loc("tutorial.logicdescr"), shown());
        Assert.False(steps.secondLight.activeSelf);
        Assert.True(steps.countAnimator.GetBool("isBlinking"));

        // The Logic win takes infected windows from 1 to 4 and the step to 5.
        win(steps.secondMinigame.gameObject, MinigameType.Logic);
        Assert.Equal(4, level.infectedWindows);
        Assert.Equal(5, level.additionalObjects["step"]);
        Assert.Equal(loc("tutorial.level01.3"), shown());
        // Later Logic games come from the level's own windows again.
        Assert.Same(pool, ui.secondMinigames);
        World.NoErrors();
    }

    [Fact]
    public void TheSecondLevelTeachesTheLogicThenTheBallGameAndCheersTheWin()
    {
        World.Fresh();
        play("level_02");
        var ui = LevelUIManager.currentManager;
        var steps = World.Find<C1.Level_02.TutorialManager>();
        // pools holds the level's own second and third lists. The tutorial swaps each for its own
        // window and later restores them.
        var pools = new[] { ui.secondMinigames, ui.thirdMinigames };
        var limit = steps.thirdMinigame.maximumTime;
        skip();
        Assert.Equal(loc("tutorial.level02.0"), shown());
        Assert.True(steps.secondLight.activeSelf);
        Assert.False(LevelManager.currentManager.tapHouseEnabled);

        open(MinigameType.Logic);
        Assert.Equal(loc("tutorial.logicdescr"), shown());
        Assert.True(steps.countAnimator.GetBool("isBlinking"));
        win(steps.secondMinigame.gameObject, MinigameType.Logic);
        Assert.Equal(loc("tutorial.elecricbeg"), shown());
        Assert.Same(pools[0], ui.secondMinigames);
        Assert.Equal(new[] { steps.thirdMinigame.gameObject }, ui.thirdMinigames);
        Assert.True(steps.thirdLight.activeSelf);

        // Electric is taught next, in the tutorial's third window, after the elecricbeg text.
        open(MinigameType.Electric);
        Assert.Equal(loc("tutorial.elecricbeg1"), shown());
        win(steps.thirdMinigame.gameObject, MinigameType.Electric);
        Assert.Equal(7, level.additionalObjects["step"]);
        Assert.Equal(loc("tutorial.level02.1"), shown());
        Assert.Same(pools[1], ui.thirdMinigames);
        // Once both lessons are over, the third window's time limit is back to limit and 8 windows
        // are infected.
        Assert.Equal(limit, steps.thirdMinigame.maximumTime);
        Assert.Equal(8, level.infectedWindows);

        // Each Tapper win here adds one window: 8 + 1 + 1 reaches all ten windows of the house.
        // After 1.1 s the level is won and shows its win text.
        infect(MinigameType.Tapper);
        infect(MinigameType.Tapper);
        Engine.Run(1.1f);
        Assert.True(level.isWin);
        Assert.Equal(loc("tutorial.level02.win"), shown());
        World.NoErrors();
    }

    [Fact]
    public void LevelOneHandsOnTheUpgradeTutorialAndPointsAtTheVirusButtonAfterTheFirstWindow()
    {
        World.Fresh();
        play("level_1");
        var steps = World.Find<C1.Level_1.TutorialManager>();
        var upgrades = Screens.Modification.Managers.ModificationManager.currentManager;
        // The tutorial's modification prefab is instantiated under the modification manager, found
        // by Unity's (Clone) suffix, while currentTutorialModificationPrefab stays null.
        Assert.NotNull(upgrades.transform.Find(steps.modificationTutorialManager.name + "(Clone)"));
        Assert.Null(Screens.Modification.Managers.ModificationManager.currentTutorialModificationPrefab);
        Assert.False(LevelManager.currentManager.tapHouseEnabled);
        skip();
        Assert.Equal(loc("tutorial.level1.0"), shown());
        // 24.1 s lets the timed texts run through to tutorial.level1.3, which also enables house
        // tapping.
        Engine.Run(24.1f);
        Assert.Equal(loc("tutorial.level1.3"), shown());
        Assert.True(LevelManager.currentManager.tapHouseEnabled);

        infect(MinigameType.Tapper);
        Assert.Equal(2, level.additionalObjects["step"]);
        Assert.Equal(loc("tutorial.level1.4"), shown());
        // After the first window, the virus light is on and Skip is hidden, so this text cannot be
        // skipped.
        Assert.True(steps.virusLight.activeSelf);
        Assert.False(steps.tutorialObject.transform.Find("Skip").gameObject.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void LevelTwoWaitsForTheFirstCaughtPhoneAndGoesOnFromItsSavedStepAfterARestart()
    {
        World.Fresh();
        var manager = play("level_2");
        skip();
        Assert.Equal(loc("tutorial.level2.first"), shown());
        // After the first text, 11.1 s of timers bring up the second1 hint.
        Engine.Run(11.1f);
        Assert.Equal(loc("tutorial.level2.second1"), shown());
        Man caught = null;
        // Waits for a man of type processingInfecting, then 1 s more before tapping him. The catch
        // counts one infected phone and brings the third text.
        World.RunUntil(() => (caught = man(TypeMan.processingInfecting)) != null);
        Engine.Run(1);
        tap(caught.gameObject);
        Assert.Equal(1, level.infectedPhones);
        Assert.Equal(loc("tutorial.level2.third"), shown());
        // Skip closes it: the hints shown before on their timers do not come again.
        skip();
        Assert.Null(shown());
        Engine.Run(1.1f);

        // After the restart, the level continues at saved step 2 and does not show its opening
        // text again.
        resume();
        Assert.Equal("level_2", level.levelId);
        Assert.Equal(2, level.additionalObjects["step"]);
        Assert.Equal(true, level.additionalObjects["isShownLevelText"]);
        Assert.NotEqual(loc("chapter_1.level_2.level_inside1"), shown());
        // Raising bluetooth propagation to level 1 brings up the fourth hint on the next step, and
        // it hides again within 4.1 s.
        level.virus.propagation.bluetooth.currentLevel = 1;
        Engine.Step();
        Assert.Equal(loc("tutorial.level2.fourth"), shown());
        Engine.Run(4.1f);
        Assert.Null(shown());
        World.NoErrors();
    }

    [Fact]
    public void AMoneySecretOpensOnATapCountsAmongTheLevelsSecretsAndStaysOpenAfterARestart()
    {
        World.Fresh();
        GameObject money = null;
        // build is kept in a variable so resume can lay out the same objects in the restarted
        // scene.
        Action build = () =>
        {
            // secretCoin and moneySecret give the level two secrets, counted as x/2; moneySecret
            // is checked as index 1. coinShadow is a plain child with no secret component.
            put<C1.Level_1.MoneySecret>(secrets, "secretCoin", 0, 2);
            child(secrets, "coinShadow");
            money = put<C1.Level_1.MoneySecret>(secrets, "moneySecret", 2, 2).gameObject;
            // The money sprite starts hidden and must show once its secret opens.
            money.GetComponent<SpriteRenderer>().enabled = false;
        };
        play("level_1", build);
        var ui = LevelUIManager.currentManager;
        // A tap while the game is paused does not open the secret; the same tap after clickNormal
        // does.
        ui.clickPause();
        tap(money);
        Assert.False(level.secrets[1].isOpened);
        ui.clickNormal();
        tap(money);
        Assert.Equal(new[] { false, true }, level.secrets.Select(x => x.isOpened));
        Assert.True(money.GetComponent<SpriteRenderer>().enabled);
        Assert.True(ui.secretsView.activeSelf);
        // The secrets view shows the count 1/2 and is hidden again within 2.1 s.
        Assert.Equal("1/2", ui.secretsCountTitle.text);
        Engine.Run(2.1f);
        Assert.False(ui.secretsView.activeSelf);

        resume(build);
        // After the restart, the sprite is visible again and the open flags match, so both come
        // from the save.
        Assert.True(money.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(new[] { false, true }, level.secrets.Select(x => x.isOpened));
        World.NoErrors();
    }

    [Fact]
    public void TheLampSecretOpensForAnInfectedManTappedNearTheLamp()
    {
        World.Fresh();
        GameObject lamp = null;
        var manager = play("level_2", () => lamp = put<C1.Level_2.LampSecret>(secrets, "lampSecret", 2, 0.6f).gameObject);
        Man caught = null;
        // First a tap while the infecting man is more than 1.5 from the lamp: he becomes infected
        // but the secret stays shut. Then a tap within 0.8 of the lamp opens it.
        World.RunUntil(() => (caught = man(TypeMan.processingInfecting)) != null && distance(caught, lamp) > 1.5f);
        tap(caught.gameObject);
        Assert.Contains(caught.gameObject, manager.infectedMen);
        Assert.False(level.secrets[0].isOpened);
        World.RunUntil(() => distance(caught, lamp) < 0.8f);
        tap(caught.gameObject);
        Assert.True(level.secrets[0].isOpened);
        Assert.Equal("1/1", LevelUIManager.currentManager.secretsCountTitle.text);
        World.NoErrors();
    }

    [Fact]
    public void TheLampPostSecretOpensWhenTappedWithHealingMenNearAndInfectsThemAgain()
    {
        World.Fresh();
        GameObject post = null;
        var manager = play("level_3", () => post = put<C1.Level_3.LampPostSecret>(secrets, "lampPostSecret", 2, 0.6f).gameObject);
        // As a level with three phones infected, then an antivirus strong enough to heal.
        level.infectedPhones = 3;
        Engine.Run(1.1f);
        tap(post);
        Assert.False(level.secrets[0].isOpened);
        // Adding the ticks of an antivirus of force 6 starts healing. RunUntil then waits for a
        // healing man within 0.8 of the post.
        level.ticksLivingAntivirus += level.ticksByForceAntivirus(6);
        World.RunUntil(() => manager.HealthingMen.Any(m => distance(m.transform, post) < 0.8f));
        // near takes every healing man within 1, wider than the 0.8 waited for. The tap must move
        // all of them from healing back to infected.
        var near = manager.HealthingMen.Where(m => distance(m.transform, post) < 1).ToList();
        Assert.NotEmpty(near);
        tap(post);
        Assert.True(level.secrets[0].isOpened);
        Assert.All(near, m => Assert.Contains(m, manager.infectedMen));
        Assert.All(near, m => Assert.DoesNotContain(m, manager.HealthingMen));
        World.NoErrors();
    }

    [Fact]
    public void ThePoliceFillWhileTheirHousesAreInfectedAndFreeThePrisonSecretAtTheEnd()
    {
        World.Fresh();
        C1.Level_4.Police police = null;
        C1.Level_4.FreePrisons prison = null;
        GameObject car = null;
        play("level_4", () =>
        {
            police = put<C1.Level_4.Police>(specials, "police", -2, 2);
            (police.houses, police.windows, police.ddos) = (new List<GameObject> { house }, sprites(police.gameObject, "policeWindow", 3), child(police.gameObject, "ddos"));
            car = put<C1.Level_4.PoliceCarSecret>(secrets, "policeCarSecret", 2, 0.6f).gameObject;
            // The prison secret is tied to the station. It holds one hidden prisoner with an exit
            // route from (-1, 2.5) to (0, 2.5).
            prison = put<C1.Level_4.FreePrisons>(secrets, "prisonSecret", -1, 2.5f);
            prison.specialHouse = police.gameObject;
            prison.men = new List<GameObject> { child(prison.gameObject, "prisoner", typeof(SpriteRenderer), typeof(Animator), typeof(C1.Level_4.FreeMan)) };
            prison.men[0].SetActive(false);
            prison.freeMarshrutObject = child(prison.gameObject, "exit");
            child(prison.freeMarshrutObject, "a").transform.position = new Vector3(-1, 2.5f);
            child(prison.freeMarshrutObject, "b").transform.position = new Vector3(0, 2.5f);
        });
        Engine.Run(2);
        Assert.Equal(0, police.progress);
        Assert.False(police.ddos.activeSelf);
        // With the house infected by all three types, 3 s put progress between 2/3 and 4/3, show
        // ddos and fade the first window to an alpha of 0.01 to 0.05.
        infect(MinigameType.Electric);
        infect(MinigameType.Logic);
        infect(MinigameType.Tapper);
        Engine.Run(3);
        Assert.InRange(police.progress, 2 / 3f, 4 / 3f);
        Assert.True(police.ddos.activeSelf);
        Assert.InRange(police.windows[0].GetComponent<SpriteRenderer>().color.a, 0.01f, 0.05f);

        var virus = LevelManager.currentManager.virusMen[0].GetComponent<Man>();
        // The police car opens only for a tap when the virus man is active and within 0.8; a tap
        // with him farther than 1.5 does nothing.
        World.RunUntil(() => distance(virus, car) > 1.5f);
        tap(car);
        Assert.False(level.secrets[0].isOpened);
        World.RunUntil(() => virus.isActiveVirus && distance(virus, car) < 0.8f);
        tap(car);
        Assert.True(level.secrets[0].isOpened);
        // The prison stays shut while the station is not full.
        tap(prison.gameObject);
        Assert.False(level.secrets[1].isOpened);

        // As a level saved just before the station's last step.
        level.specialHouses[0].progress = 99.9f;
        Engine.Run(1);
        Assert.True(police.GetComponent<Animator>().GetBool("freePrizons"));
        // The station's endAnimation is non-public, so reflection calls it directly once
        // freePrizons is set; progress then reads 100.
        typeof(C1.Level_4.Police).GetMethod("endAnimation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(police, null);
        Assert.Equal(100, police.progress);
        tap(prison.gameObject);
        Assert.True(level.secrets[1].isOpened);
        Assert.Equal("2/2", LevelUIManager.currentManager.secretsCountTitle.text);
        Assert.True(prison.men[0].activeSelf);
        // Within 5 s the freed prisoner walks the exit route and is hidden again.
        Engine.Run(5);
        Assert.False(prison.men[0].activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void TheAntivirusLabAlertsAboveEachMarkAWonGameFillsAFifthAndTheVirusSecretIsScratchedOpen()
    {
        World.Fresh();
        C1.Level_5.Antivirus lab = null;
        play("level_5", () =>
        {
            lab = put<C1.Level_5.Antivirus>(specials, "antivirus", -2, 2);
            // Five lab games, one per fifth of progress, each owned by the lab. The virus secret's
            // sprite is a 100 by 40 texture to be scratched.
            lab.minigames = Enumerable.Range(0, 5).Select(i => minigame(lab.gameObject, "labGame" + i)).ToList();
            (lab.windowsFirst, lab.windowsSecond) = (sprites(lab.gameObject, "first", 1), sprites(lab.gameObject, "second", 1));
            lab.lastSecondsTime = child(lab.gameObject, "timer", typeof(Text)).GetComponent<Text>();
            var scratch = put<C1.Level_5.VirusSecret>(secrets, "virusSecret", 2, 2).GetComponent<SpriteRenderer>();
            scratch.sprite = Sprite.Create(new Texture2D(100, 40), new Rect(0, 0, 100, 40), new Vector2(0.5f, 0.5f));
        });
        var alert = lab.GetComponent<Animator>();
        Engine.Run(1.1f);
        // --- is what the timer label shows while no countdown runs.
        Assert.Equal("---", lab.lastSecondsTime.text);
        tap(lab.gameObject);
        // Below the first mark, a tap on the lab opens no game.
        Assert.False(lab.minigames[0].activeSelf);

        // As a level played until more than 23 % of it is infected.
        level.infectedPhones = 30;
        Engine.Run(1);
        Assert.True(alert.GetBool("showAlert"));
        tap(lab.gameObject);
        Assert.True(lab.minigames[0].activeSelf);
        // The alert switches off within 6.5 s even with the game open.
        Engine.Run(6.5f);
        Assert.False(alert.GetBool("showAlert"));
        // A won game hides its window and adds 20, a fifth of 100, to progress. It also sets
        // currentIndexWinAntivirus to 1 and infects the first window set but not the second.
        lab.minigames[0].GetComponent<Minigame>().winMinigame(lab.gameObject, MinigameType.Logic);
        Assert.False(lab.minigames[0].activeSelf);
        Assert.Equal(20, lab.progress);
        Assert.Equal(1, level.additionalObjects["currentIndexWinAntivirus"]);
        Assert.True(lab.windowsFirst[0].GetComponent<Animator>().GetBool("isInfected"));
        Assert.False(lab.windowsSecond[0].GetComponent<Animator>().GetBool("isInfected"));
        Engine.Run(1);
        Assert.Equal("---", lab.lastSecondsTime.text);

        // The next mark is 35 %; a lost game starts the 150-tick countdown again.
        level.infectedPhones = 45;
        Engine.Run(1);
        Assert.True(alert.GetBool("showAlert"));
        tap(lab.gameObject);
        Assert.True(lab.minigames[1].activeSelf);
        lab.minigames[1].GetComponent<Minigame>().loseMinigame(lab.gameObject, MinigameType.Logic);
        Engine.Run(7);
        Assert.False(alert.GetBool("showAlert"));
        // After 7 s the countdown label reads between 140 and 149, and progress stays at 20 after
        // the loss.
        Assert.InRange(int.Parse(lab.lastSecondsTime.text), 140, 149);
        Assert.Equal(20, lab.progress);

        // Each tap paints a circle of 30 pixels; more than 95 % painted opens the secret.
        tap(new Vector3(2, 2));
        // Taps at x 2, 1.6 and 2.4 across the secret at (2, 2). Two do not paint enough, and while
        // scratching is under way all other interactions are disabled.
        tap(new Vector3(1.6f, 2));
        Assert.False(level.secrets[0].isOpened);
        Assert.True(LevelManager.currentManager.disableAllInteractions);
        tap(new Vector3(2.4f, 2));
        Assert.True(level.secrets[0].isOpened);
        World.NoErrors();
    }

    // A visitor of the bank: a man on his own route of two points, hidden until he comes.
    static GameObject visitor(GameObject parent, string name, float y, out GameObject route)
    {
        // The visitor's route runs from (-3, y) to (-1, y), and the man starts inactive.
        route = child(parent, name + "Route");
        child(route, "a").transform.position = new Vector3(-3, y);
        child(route, "b").transform.position = new Vector3(-1, y);
        var man = child(parent, name, typeof(SpriteRenderer), typeof(Animator), typeof(CircleCollider2D), typeof(C1.Level_6.BankMan));
        man.SetActive(false);
        return man;
    }

    [Fact]
    public void BankVisitorsTakeAMinigameEachAndTheSecretVisitorOpensTheSecretWhenHeLeavesInfected()
    {
        World.Fresh();
        C1.Level_6.Bank bank = null;
        C1.Level_6.BankSecret vault = null;
        play("level_6", () =>
        {
            bank = put<C1.Level_6.Bank>(specials, "bank", -2, 2);
            (bank.minigames, bank.windows) = (new List<GameObject> { minigame(bank.gameObject, "bankGame") }, sprites(bank.gameObject, "bankWindow", 6));
            bank.man = visitor(bank.gameObject, "client", 1, out bank.bankMarshrutObject);
            bank.lastSecondsTime = child(bank.gameObject, "timer", typeof(Text)).GetComponent<Text>();
            vault = put<C1.Level_6.BankSecret>(secrets, "bankSecret", 2, 2);
            (vault.minigames, vault.windows) = (new List<GameObject> { minigame(vault.gameObject, "vaultGame") }, sprites(vault.gameObject, "vaultWindow", 2));
            vault.man = visitor(vault.gameObject, "robber", 2.5f, out vault.bankMarshrutObject);
        });
        var ui = LevelUIManager.currentManager;
        // Fast speed shortens the wait for the client, with 30 passed to RunUntil as its limit.
        // Normal speed is set back before the taps.
        ui.clickFast();
        World.RunUntil(() => bank.man.activeSelf, 30);
        ui.clickNormal();
        Assert.Equal("0", bank.lastSecondsTime.text);
        tap(bank.man);
        Assert.True(bank.minigames[0].activeSelf);
        bank.minigames[0].GetComponent<Minigame>().winMinigame(bank.gameObject, MinigameType.Logic);
        // One win fills 100/6 of the bank, checked to 3 decimals: one sixth per window of six. It
        // also counts one infected man.
        Assert.Equal(100 / 6f, bank.progress, 3);
        Assert.Equal(1, level.additionalObjects["countInfectedMenKey"]);
        Assert.False(bank.minigames[0].activeSelf);
        // A second tap on the same visitor opens no game.
        tap(bank.man);
        Assert.False(bank.minigames[0].activeSelf);
        World.RunUntil(() => !bank.man.activeSelf);
        // Once he leaves, the first of the six windows is infected and the second is not.
        Assert.True(bank.windows[0].GetComponent<Animator>().GetBool("isInfected"));
        Assert.False(bank.windows[1].GetComponent<Animator>().GetBool("isInfected"));

        ui.clickFast();
        World.RunUntil(() => vault.man.activeSelf, 60);
        ui.clickNormal();
        tap(vault.man);
        vault.minigames[0].GetComponent<Minigame>().winMinigame(vault.gameObject, MinigameType.Logic);
        // Winning the robber's game alone does not open the secret. It opens when he leaves, and
        // both vault windows are then infected.
        Assert.False(level.secrets[0].isOpened);
        World.RunUntil(() => !vault.man.activeSelf);
        Assert.True(level.secrets[0].isOpened);
        Assert.All(vault.windows, w => Assert.True(w.GetComponent<Animator>().GetBool("isInfected")));
        World.NoErrors();
    }

    [Fact]
    public void TheSecurityServiceFillsWhileItsHousesAreInfectedAndThePentagonSecretSpellsOutWithAVirusManNear()
    {
        World.Fresh();
        C1.Level_7.SecurityDepartment service = null;
        C1.Level_7.PentagonSecret pentagon = null;
        Animator line = null;
        play("level_7", () =>
        {
            service = put<C1.Level_7.SecurityDepartment>(specials, "securityDepartment", -2, 2);
            service.windows = sprites(service.gameObject, "serviceWindow", 2);
            // PentagonConnect is an animator under the house whose isShowed flag turns on once the
            // service starts filling.
            line = child(house, "PentagonConnect", typeof(Animator)).GetComponent<Animator>();
            pentagon = put<C1.Level_7.PentagonSecret>(secrets, "pentagonSecret", 2, 0.6f);
            pentagon.letters = sprites(pentagon.gameObject, "letter", 3);
            pentagon.letters.ForEach(l => l.SetActive(false));
        });
        Engine.Run(2);
        Assert.Equal(0, service.progress);
        Assert.False(line.GetBool("isShowed"));
        infect(MinigameType.Electric);
        infect(MinigameType.Logic);
        Engine.Run(3);
        // With two infected types, 3 s put progress between 2/15 and 4/15, turn on the line and
        // fade the first window below 0.1 alpha.
        Assert.InRange(service.progress, 2 / 15f, 4 / 15f);
        Assert.True(line.GetBool("isShowed"));
        Assert.True(service.windows[0].GetComponent<SpriteRenderer>().color.a < 0.1f);

        var virus = LevelManager.currentManager.virusMen[0].transform;
        World.RunUntil(() => distance(virus, pentagon.gameObject) > 1.5f);
        // A tap while the virus man is more than 1.5 away shows no letter.
        tap(pentagon.gameObject);
        Assert.False(pentagon.letters[0].activeSelf);
        // On each round the virus man comes within 0.8 and two taps show one more letter; the
        // third letter opens the secret. 3 s pass before the next round.
        for (int i = 0; i < 3; i++)
        {
            World.RunUntil(() => distance(virus, pentagon.gameObject) < 0.8f);
            tap(pentagon.gameObject);
            tap(pentagon.gameObject);
            Assert.Equal(i + 1, pentagon.letters.Count(l => l.activeSelf));
            Assert.Equal(i == 2, level.secrets[0].isOpened);
            Engine.Run(3);
        }
        World.NoErrors();
    }

    [Fact]
    public void TheParliamentCountsDeliveredElectorsTakesThePasswordAfterTheQuotasAndIsLostAfter1800Ticks()
    {
        World.Fresh();
        C1.Level_8.Duma duma = null;
        C1.Level_8.PasswordKeyboard keyboard = null;
        GameObject password = null;
        play("level_8", () =>
        {
            duma = put<C1.Level_8.Duma>(specials, "duma", -2, 2);
            (duma.lines, duma.windows) = (sprites(duma.gameObject, "line", 4), sprites(duma.gameObject, "dumaWindow", 2));
            duma.textMeshObjects = Enumerable.Range(0, 4).Select(i => child(duma.gameObject, "count" + i, typeof(TextMesh), typeof(MeshRenderer))).ToList();
            duma.electingMarshrutObjects = Enumerable.Range(0, 4).Select(i => child(duma.gameObject, "electors" + i)).ToList();
            foreach (var route in duma.electingMarshrutObjects)
            {
                child(route, "a").transform.position = new Vector3(2, 2);
                child(route, "b").transform.position = new Vector3(2, 2.5f);
            }
            duma.lastDaysLabel = child(duma.gameObject, "days", typeof(Text)).GetComponent<Text>();
            var pad = child(World.Find<LevelUIManager>().gameObject, "keyboard");
            pad.SetActive(false);
            pad.AddComponent<Animator>();
            keyboard = pad.AddComponent<C1.Level_8.PasswordKeyboard>();
            keyboard.passwordText = child(pad, "code", typeof(Text)).GetComponent<Text>();
            // One key per character 1, 2, 0, ! and 8, each named and labelled with its character,
            // so type can find it by name.
            foreach (var key in "120!8")
                child(pad, key.ToString(), typeof(Text)).GetComponent<Text>().text = key.ToString();
            var secret = put<C1.Level_8.PasswordSecret>(secrets, "passwordSecret", 0, 2);
            (secret.duma, secret.passwordKeyboard, secret.windows) = (duma, pad, sprites(secret.gameObject, "passwordWindow", 2));
            password = secret.gameObject;
        });
        var manager = LevelManager.currentManager;
        var blinking = World.Find<C1.Level_8.TutorialManager>().textAnimator;
        // The first skip sets the text animator blinking, and the second stops it.
        skip();
        Assert.True(blinking.GetBool("isBlinking"));
        skip();
        Assert.False(blinking.GetBool("isBlinking"));
        Engine.Run(1.1f);
        // The days label replaces the date title and starts at 150.
        Assert.True(duma.lastDaysLabel.gameObject.activeSelf);
        Assert.False(LevelUIManager.currentManager.dateTitle.activeSelf);
        Assert.Equal("150", duma.lastDaysLabel.text);

        // The player keeps catching phones; the parliament sends the surplus as electors.
        World.RunUntil(() =>
        {
            // Two phones are added whenever the reported phones equal the infected men on the map,
            // so the parliament always has more to send. The quotas 15, 20, 25 and 20 sum to 80,
            // so a sum below 80 means at least one elector was delivered.
            if (level.infectedPhones == manager.infectedMen.Count)
                level.infectedPhones += 2;
            return duma.lastCountsPeopleForInfecting.Sum() < 80;
        });
        // route is the first counter still below its quota, and its text must start with 1 or 2
        // and a slash.
        var route = Enumerable.Range(0, 4).First(i => duma.lastCountsPeopleForInfecting[i] < new[] { 15, 20, 25, 20 }[i]);
        Assert.Matches("^[12]/", duma.textMeshObjects[route].GetComponent<TextMesh>().text);
        // Assert.Same proves the counts array is the very object stored in the level's additional
        // objects.
        Assert.Same(duma.lastCountsPeopleForInfecting, level.additionalObjects["lastCountsPeopleForInfectingKey"]);
        // Before the quotas are met, the password secret does not open the keyboard and progress
        // stays 0.
        tap(password);
        Assert.False(keyboard.gameObject.activeSelf);
        Assert.Equal(0, duma.progress);

        // As a level where every elector has been delivered.
        for (int i = 0; i < 4; i++)
            duma.lastCountsPeopleForInfecting[i] = 0;
        Engine.Run(1);
        // With every count at 0, one second moves progress to between 0.1 and 0.3.
        Assert.InRange(duma.progress, 0.1f, 0.3f);
        tap(password);
        // The keyboard opens showing **** for an empty code.
        Assert.Equal("****", keyboard.passwordText.text);
        // type presses each character's key, found by name, through buttonDown.
        Action<string> type = code => { foreach (var key in code) World.Press(keyboard.transform.Find(key.ToString()).gameObject, keyboard.buttonDown); };
        // 2018 is a wrong code and sets isLose; stopping the animations closes the keyboard.
        type("2018");
        Assert.True(keyboard.GetComponent<Animator>().GetBool("isLose"));
        keyboard.stopWinLoseAnimations();
        Assert.False(keyboard.gameObject.activeSelf);
        tap(password);
        type("20");
        // A partial code closed with closeDown is cleared, and reopening shows **** again.
        keyboard.closeDown();
        tap(password);
        Assert.Equal("****", keyboard.passwordText.text);
        // 20!8 opens the secret, closes the keyboard and infects both password windows.
        type("20!8");
        Assert.True(level.secrets[0].isOpened);
        Assert.False(keyboard.gameObject.activeSelf);
        Assert.All(password.GetComponent<C1.Level_8.PasswordSecret>().windows, w => Assert.True(w.GetComponent<Animator>().GetBool("isInfected")));

        // countTicks at 1799 puts the level one tick before the 1800 limit. Within 2 s it is lost:
        // the lose view shows, the days label hides and the panel shows the lose text.
        level.countTicks = 1799;
        Engine.Run(2);
        Assert.True(level.isLose);
        Assert.True(LevelUIManager.currentManager.loseView.activeSelf);
        Assert.False(duma.lastDaysLabel.gameObject.activeSelf);
        Assert.Equal(loc("chapter_1.level_8.lose"), shown());
        World.NoErrors();
    }

    [Fact]
    public void SpecialHousesRegisterByTheirPlaceAmongTheManagersChildrenKeepTheirSavedProgressAndAllMustBeFullToWin()
    {
        World.Fresh();
        SpecialHouse[] held = null;
        Action build = () =>
        {
            var first = put<SpecialHouse>(specials, "station", -2, 2);
            // A tree with no SpecialHouse sits between the station and the tower, and the
            // manager's houses list must skip it and keep their order.
            child(specials, "tree", typeof(SpriteRenderer));
            held = new[] { first, put<SpecialHouse>(specials, "tower", 2, 2) };
        };
        play("level_3", build);
        Assert.Equal(held.Select(h => h.gameObject), LevelSpecialHouseManager.currentManager.houses);
        Assert.True(held.All(h => h.isSetup));
        // Progress set to 150 is kept as 100 in the level's special houses, while the tower stays
        // at 0.
        held[0].progress = 150;
        Assert.Equal(new[] { 100f, 0f }, level.specialHouses.Select(h => h.progress));
        Engine.Run(1.1f);

        // After the restart, the station and tower get back 100 and 0 from the save.
        resume(build);
        Assert.Equal(new[] { 100f, 0f }, held.Select(h => h.progress));
        // All phones plus four wins give 100 % infection, yet the level is not won while the tower
        // is empty; filling it wins and shows the win view.
        level.infectedPhones = level.countPhones;
        foreach (var type in new[] { MinigameType.Electric, MinigameType.Logic, MinigameType.Tapper, MinigameType.Tapper })
            infect(type);
        Assert.Equal(100, level.procentInfected());
        Engine.Run(1.1f);
        Assert.False(level.isWin);
        held[1].progress = 100;
        Engine.Run(1.1f);
        Assert.True(level.isWin);
        Assert.True(LevelUIManager.currentManager.winView.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void AManWhoWalksOutOfTheVirusManOnAFreshFigureKeepsHisLifetimeOfFourToSixSeconds()
    {
        World.Fresh();
        play("level_2");
        Man walker = null;
        World.RunUntil(() => (walker = man(TypeMan.processingInfecting)) != null);
        // born is when the walker is first seen. gone keeps only the first manDestroy time, so a
        // later call cannot change it.
        float born = Time.time, gone = 0;
        walker.manDestroy += m => gone = gone > 0 ? gone : Time.time;
        World.RunUntil(() => gone > 0);
        // From first sight to destruction the man must last between 4 and 6.1 s.
        Assert.InRange(gone - born, 4f, 6.1f);
        World.NoErrors();
    }
}
