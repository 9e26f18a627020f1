/*
 * Loads the CustomLevel scene with a map parsed from JSON and checks what the map becomes: its
 * level identity, houses and cables, route, boss progress and win, restart, and the server results
 * of a public run and a publishing run. The map helper builds the archive from JSON, and play
 * hands it to CustomMapSetupManager.setupArchive with the publishing and testing flags. The infect
 * helper then edits Level.CurrentLevel directly, so it has to run after play. The saved and ask
 * helpers make callback-based NetLevelManager calls blocking by pumping World until their callback
 * has fired.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using Newtonsoft.Json;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.CustomMap.Managers.Bosses;
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.CustomMap.Views;
using Screens.DarkNet.MapCreator.Models;
using Screens.Levels.Managers;
using Screens.Levels.Models;
using Screens.Levels.Views;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CustomMapTests
{
    /// <summary>
    /// Path prefix shared by every house and boss prefabPath in the JSON that map builds.
    /// </summary>
    const string prefabs = "Prefabs/Screens/DarkNet/MapCreator/";

    /// <summary>
    /// Builds the JSON originPos member with z fixed at 0; at(-2, 0) gives
    /// "originPos":{"x":-2,"y":0,"z":0}.
    /// </summary>
    static string at(int x, int y) { return "\"originPos\":{\"x\":" + x + ",\"y\":" + y + ",\"z\":0}"; }

    /// <summary>
    /// Wraps the originPos in its own object, which is the shape of one point in a cable or route
    /// "points" array.
    /// </summary>
    static string point(int x, int y) { return "{" + at(x, y) + "}"; }

    // A map as the server hands it out: two houses with a cable from the first to the second, a
    // route and, if asked, a boss that waits for the first house to be over half infected.
    static ArchiveLevel map(bool boss)
    {
        // The boss sits at (0, 2) and its cable, with toHouseIndex 0, runs to house 0's origin at
        // (-2, 0). When boss is false this string is empty, so "bosses" ends up as an empty array.
        var bosses = boss ? "{\"prefabPath\":\"" + prefabs + "Bosses/B1\"," + at(0, 2) +
            ",\"data\":{\"type\":0,\"procInfected\":50,\"countDays\":1},\"ethernetLines\":[{\"toHouseIndex\":0,\"points\":[" + point(0, 2) + "," + point(-2, 0) + "]}]}" : "";
        // House 0 (H1 at -2,0) has a cable with toHouseIndex 1 running from its own origin to
        // house 1 (H2 at 2,0, rotated). The single route runs from (-3,-2) to (3,-2).
        return JsonConvert.DeserializeObject<ArchiveLevel>("{\"name\":\"Town\",\"data\":{\"isSetuped\":true,\"cameraSize\":5," +
            "\"level\":{\"countPhones\":2,\"procentForActivateAntivirus\":100}," +
            "\"houses\":[{\"prefabPath\":\"" + prefabs + "Houses/H1\"," + at(-2, 0) + ",\"ethernetLines\":[{\"toHouseIndex\":1,\"points\":[" + point(-2, 0) + "," + point(2, 0) + "]}]}," +
            "{\"prefabPath\":\"" + prefabs + "Houses/H2\"," + at(2, 0) + ",\"isRotated\":true}]," +
            "\"bosses\":[" + bosses + "],\"marshrutes\":[{\"points\":[" + point(-3, -2) + "," + point(3, -2) + "]}]}}");
    }

    static void play(ArchiveLevel archive, bool isPublishing, bool isTesting)
    {
        // The scene has to be loaded first, because the setup manager is looked up in it.
        World.Load("CustomLevel");
        World.Find<CustomMapSetupManager>().setupArchive(archive, isPublishing, isTesting);
        // Half a second lets the scene build the houses, cables and route before any assertion
        // reads them.
        Engine.Run(0.5f);
    }

    static void infect(int house, int windows)
    {
        var level = Level.CurrentLevel;
        // Marks the first `windows` windows of that house, counting from index 0.
        for (int i = 0; i < windows; i++)
            level.houses[house].windows[i].state = StateWindow.Infected;
        // Recounts every house instead of adding `windows`, so repeated calls don't double count:
        // infect(0, 1) and then infect(0, 2) leave 2 windows infected in house 0, not 3.
        level.infectedWindows = level.houses.Sum(h => h.windows.Count(w => w.state == StateWindow.Infected));
        // Counts every phone as infected as well, so windows are the only factor left that the
        // test controls.
        level.infectedPhones = level.countPhones;
    }

    static void saved(ArchiveLevel archive)
    {
        bool done = false;
        NetLevelManager.SharedManager.saveLevel(archive, () => done = true);
        World.RunUntil(() => done);
    }

    /// <summary>
    /// T is constrained to class so that null can mean "no answer yet"; the wait ends only when the
    /// callback delivers a non-null value.
    /// </summary>
    static T ask<T>(System.Action<System.Action<T>> request) where T : class
    {
        T answer = null;
        request(a => answer = a);
        World.RunUntil(() => answer != null);
        return answer;
    }

    [Fact]
    public void AMapBecomesALevelWonOnlyOnceItsBossFillsFromItsInfectedHouse()
    {
        World.Fresh();
        play(map(true), false, true);
        // Set here so that the restart at the end can be checked to keep the previous scene name.
        World.Find<LevelManager>().prevSceneName = "MapCreator";
        var level = Level.CurrentLevel;
        Assert.Equal(("Custom", "Testing", true), (level.chapterId, level.levelId, level.isCustom));
        Assert.Equal(9, level.availableCodes.Count);
        Assert.Empty(level.secrets);
        Assert.Null(UserManager.SharedManager.currentUser.lastLevelData);

        var houses = LevelHouseManager.currentManager.Houses;
        Assert.Equal(2, houses.Count);
        // The only cable under house 0 is connected to house 1, which matches its toHouseIndex of
        // 1.
        Assert.Same(houses[1], houses[0].GetComponentsInChildren<CustomEthernetLine>(true).Single().connectHouse);
        var route = World.Find<LevelManager>().background.transform.Find("Marshrute 0");
        // Route points are placed with their sprites hidden, and the first virus man follows the
        // route that holds the first point.
        Assert.False(route.GetChild(0).GetComponent<SpriteRenderer>().enabled);
        Assert.Contains(route.GetChild(0).gameObject, World.Find<LevelManager>().virusMen[0].GetComponent<Man>().currentMarshrute);
        // The boss is the only special house; its BossEthernetManager holds the progress.
        var boss = Assert.Single(LevelSpecialHouseManager.currentManager.houses).GetComponent<BossEthernetManager>();

        // The boss waits for its house to be over half infected, then fills by 100 / 12 a day.
        infect(0, 1);
        // With a single window of house 0 infected, the boss stays at 0 however many windows house
        // 1 has.
        infect(1, 2);
        Engine.Run(2);
        Assert.Equal(0, boss.progress);
        infect(0, 2);
        Engine.Run(3);
        // Each step adds 100 / 12 ≈ 8.33, so the range 8 to 34 accepts anything from one to four
        // steps, whatever the exact timing is.
        Assert.InRange(boss.progress, 8, 34);
        Assert.False(level.isWin);
        Engine.Run(12);
        // Twelve steps of 100 / 12 reach exactly 100, and the win is only set at that point.
        Assert.Equal(100, boss.progress);
        Assert.True(level.isWin);
        // A testing run shows the setup manager's publishingWinView rather than the UI manager's
        // winView.
        var winView = World.Find<CustomMapSetupManager>().publishingWinView;
        Assert.True(winView.activeSelf);

        // Restart: the same map in the same mode, from the start.
        var archive = CustomMapSetupManager.currentManager.currentArchive;
        // The archive is captured before the restart so the reloaded level can be checked to use
        // the same instance.
        winView.GetComponent<TestPublishingWinLoseView>().restart();
        // The wait is for a new Level object and for both houses to be rebuilt, because the old
        // level still exists for a short time.
        World.RunUntil(() => Level.CurrentLevel != null && Level.CurrentLevel != level && LevelHouseManager.currentManager?.Houses.Count == 2);
        Engine.Run(0.5f);
        Assert.Same(archive, CustomMapSetupManager.currentManager.currentArchive);
        Assert.True(World.Find<CustomLevelUIManager>().isTesting);
        Assert.Equal("MapCreator", World.Find<LevelManager>().prevSceneName);
        Assert.False(Level.CurrentLevel.isWin);
        // The boss progress starts again from 0.
        Assert.Equal(0, Assert.Single(Level.CurrentLevel.specialHouses).progress);
        World.NoErrors();
    }

    [Fact]
    public void ThePauseMenuRestartsTheMapInItsMode()
    {
        World.Fresh();
        play(map(false), false, true);
        var level = Level.CurrentLevel;
        // The menu has to be opened first so that the pause menu manager exists in the scene.
        World.Find<CustomLevelUIManager>().clickMenu();
        World.Find<Screens.PauseMenu.Managers.PauseMenuManager>().restartClick();
        World.RunUntil(() => Level.CurrentLevel != null && Level.CurrentLevel != level && LevelHouseManager.currentManager?.Houses.Count == 2);
        Engine.Run(0.5f);
        Assert.True(World.Find<CustomLevelUIManager>().isTesting);
        World.NoErrors();
    }

    [Fact]
    public void WinningAPublicMapSubmitsTheScorePaysFourBitcoinsAndTakesARate()
    {
        World.Fresh();
        Map.SignUp();
        var archive = map(false);
        saved(archive);
        // Publishing makes the map public, and only a public map gets a score and the 4-bitcoin
        // payout.
        ask<ArchiveLevel>(done => NetLevelManager.SharedManager.publishLevel(archive, done));
        bool rated = false;
        // Rating the map before playing it means the rate view opens already filled with this
        // rating.
        NetLevelManager.SharedManager.rate(archive, new Rate { stars = 2, comment = "meh" }, () => rated = true);
        World.RunUntil(() => rated);
        var bitcoins = UserManager.SharedManager.currentUser.countBitcoins;

        // Passing false for both flags makes this a public run.
        play(archive, false, false);
        var view = World.Find<CustomLevelUIManager>().winView.GetComponent<CustomWinLoseView>();
        infect(0, 2);
        infect(1, 2);
        // All three results arrive asynchronously, so the test waits for them together: one score
        // row, the stored comment and the payout.
        World.RunUntil(() => view.scoresTableView.GetComponentsInChildren<ScoreCell>().Length == 1 && view.rateView.commentTextfield.text != "" && UserManager.SharedManager.currentUser.countBitcoins == bitcoins + 4);

        Assert.True(view.gameObject.activeSelf);
        Assert.Equal(bitcoins + 4, UserManager.SharedManager.currentUser.countBitcoins);
        var score = Assert.Single(ask<List<Score>>(done => NetLevelManager.SharedManager.getScores(archive, 0, done)));
        Assert.Equal(1, score.countDays);
        Assert.Equal("meh", view.rateView.commentTextfield.text);
        Assert.Equal(2, view.rateView.starView.Stars);

        view.rateView.commentTextfield.text = "fine town";
        // The server ends up storing 4 stars, so the loop below keeps polling getMyRate until it
        // reports 4.
        view.rateView.starView.Stars = 4.5f;
        view.rateView.rateClick();
        // The rate view closes at once on click, before the server has answered.
        Assert.False(view.rateView.gameObject.activeSelf);
        Rate mine = null;
        World.RunUntil(() => (mine = ask<Rate>(done => NetLevelManager.SharedManager.getMyRate(archive, done))).stars == 4);
        Assert.Equal("fine town", mine.comment);

        World.Find<CustomLevelUIManager>().goToMenuClick();
        Map.WaitFor("DarkMenu");
        World.NoErrors();
    }

    [Fact]
    public void APublishingRunPublishesTheMapAndScoresNothing()
    {
        World.Fresh();
        Map.SignUp();
        var archive = map(false);
        saved(archive);
        var bitcoins = UserManager.SharedManager.currentUser.countBitcoins;

        // Passing true for isPublishing makes the win show the publish prompt; the success marker
        // stays hidden until publishClick.
        play(archive, true, false);
        infect(0, 2);
        infect(1, 2);
        Engine.Run(1.5f);
        var view = World.Find<CustomMapSetupManager>().publishingWinView.GetComponent<TestPublishingWinLoseView>();
        Assert.True(view.gameObject.activeSelf);
        Assert.False(view.successPublishing.activeSelf);
        view.publishClick();
        World.RunUntil(() => view.successPublishing.activeSelf);

        // The publish click sets isPublic on this same archive object, and the map then shows up
        // in the recent list.
        Assert.True(archive.isPublic);
        Assert.Contains(ask<List<ArchiveLevel>>(done => NetLevelManager.SharedManager.getLevelsByType(TypeMaps.recent, 0, done)), a => a._id == archive._id);
        // A publishing run submits no score and pays no bitcoins.
        Assert.Empty(ask<List<Score>>(done => NetLevelManager.SharedManager.getScores(archive, 0, done)));
        Assert.Equal(bitcoins, UserManager.SharedManager.currentUser.countBitcoins);
        World.NoErrors();
    }
}
