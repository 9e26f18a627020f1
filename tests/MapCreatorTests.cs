/*
 * Map collects the helpers the editor tests share: a fresh sign-up, opening the editor, and
 * touches given in world units. Those touches are turned into screen points through the main
 * orthographic camera and fed to Input over engine time. MapCreatorTests builds maps through the
 * house, boss, route and panel managers found in the scene. It asserts on
 * ArchiveLevel.currentArchive.data, which Map.Data reads again on every call. The tests that save
 * or sign up talk to the server, so they wait until RestClient has no pending requests before
 * asserting.
 */
using System;
using System.Linq;
using Assets.Scripts.TableView;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using Common.Views;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.MapCreator.Managers;
using Screens.DarkNet.MapCreator.Managers.Bosses;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Screens.DarkNet.MapCreator.Views;
using Screens.DarkNet.Menu.Managers;
using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using House = Screens.DarkNet.MapCreator.Models.House;

// What the map tests share: a signed-up player, the editor, touches on the map.
static class Map
{
    public static void SignUp()
    {
        // The 12 hex digits cut from a fresh Guid give each sign-up its own name and address, so
        // repeated runs do not reuse an account.
        var name = "m" + Guid.NewGuid().ToString("N").Substring(0, 12);
        bool done = false;
        NetUserManager.SharedManager.signUp(name, name + "@mail.test", "secret", () => done = true);
        // The callback only sets the flag, and frames run until the server's answer arrives.
        World.RunUntil(() => done);
    }

    public static MapCreatorManager OpenEditor()
    {
        World.Load("MapCreator");
        var editor = World.Find<MapCreatorManager>();
        // null passes no archive to the editor's setup, and the tests then expect an empty map.
        // The 0.2 s gives the setup frames to finish before the first touch.
        editor.setupArchive(null);
        Engine.Run(0.2f);
        return editor;
    }

    public static DataArchiveLevel Data { get { return ArchiveLevel.currentArchive.data; } }

    // Until the scene is active and has its answers from the server, as a player waits for them.
    public static void WaitFor(string scene)
    {
        // Both checks are needed. The scene can be active while its requests are still pending,
        // and the 0.3 s after that lets it show the answers.
        World.RunUntil(() => SceneManager.GetActiveScene().name == scene && Proyecto26.RestClient.Pending == 0);
        Engine.Run(0.3f);
    }

    static Vector2 screen(Vector3 world)
    {
        var camera = Camera.main;
        // orthographicSize is half the visible height in world units. For example, on a
        // 1080-pixel-high screen with size 5, one unit is 108 pixels, so world x = 2 with the
        // camera at x = 0 lands 216 pixels right of centre.
        float pixels = Screen.height / (2 * camera.orthographicSize);
        return new Vector2(Screen.width / 2f + (world.x - camera.transform.position.x) * pixels, Screen.height / 2f + (world.y - camera.transform.position.y) * pixels);
    }

    static void touch(Vector3 world, float seconds)
    {
        // A single touch is held at that point for the given time, which is how long the editor
        // sees the finger.
        Input.SetTouches(new Touch { position = screen(world) });
        Engine.Run(seconds);
    }

    static void lift()
    {
        // An empty touch set is the finger lifted. 0.2 s lets the editor handle the release.
        Input.SetTouches();
        Engine.Run(0.2f);
    }

    public static void Tap(Vector3 world)
    {
        touch(world, 0.1f);
        lift();
    }

    // A finger put down on one point and moved to another.
    public static void Drag(Vector3 from, Vector3 to)
    {
        // The finger stays down between the two points, so the editor sees one touch that moves
        // rather than two taps.
        touch(from, 0.1f);
        touch(to, 0.1f);
        lift();
    }

    // A palette cell held down while the finger is on the map point.
    public static void Drop(TableView palette, int row, Vector3 world)
    {
        var cell = Cell<HouseCell>(palette, row);
        // The order matters: the finger is already on the map point when the cell is pressed. It
        // is held 0.6 s there before the cell is released, then lifted.
        Input.SetTouches(new Touch { position = screen(world) });
        cell.OnPointerDown(null);
        touch(world, 0.6f);
        cell.OnPointerUp(null);
        lift();
    }

    public static T Cell<T>(TableView table, int row) where T : TableViewCell
    {
        // Inactive cells are searched but then skipped, so a hidden cell still carrying the row
        // number is never returned.
        return table.GetComponentsInChildren<T>(true).First(c => c.RowNumber == row && c.gameObject.activeSelf);
    }

    // A press on an object's EventTrigger (the house frame's Close and Rotate, its Delete).
    public static void Press(GameObject target, string path, EventTriggerType type = EventTriggerType.PointerDown)
    {
        // The entries are copied first so a callback that changes the trigger list cannot break
        // the loop. Each callback gets null event data.
        foreach (var entry in target.transform.Find(path).GetComponent<EventTrigger>().triggers.Where(t => t.eventID == type).ToList())
            entry.callback.Invoke(null);
    }

    // The House and Boss tab buttons, as the editor's scene holds them.
    public static GameObject[] Tabs(MapCreatorManager editor)
    {
        // The tests rely on the order of the array: index 0 is the House tab and index 1 the Boss
        // tab.
        return editor.typeEditingButtons.Select(b => b.gameObject).ToArray();
    }
}

public class MapCreatorTests
{
    /// <summary>
    /// Three points two units from the centre, used as empty spots, house spots and route points.
    /// </summary>
    static readonly Vector3 left = new Vector3(-2, 0, 0), right = new Vector3(2, 0, 0), top = new Vector3(0, 2, 0);

    [Fact]
    public void TheEditorOpensFromTheDarkMenuAndClosesBackToIt()
    {
        World.Fresh();
        Map.SignUp();
        World.Load("DarkMenu");
        World.Find<DarkNetMenuManager>().createArchive();
        Map.WaitFor("MapCreator");

        // A map created from the dark menu is set up and starts with no houses.
        Assert.True(Map.Data.isSetuped);
        Assert.Empty(Map.Data.houses);
        World.Find<MapCreatorManager>().clickClose();
        Map.WaitFor("DarkMenu");
        // Closing the editor releases the current archive.
        Assert.Null(ArchiveLevel.currentArchive);
        World.NoErrors();
    }

    [Fact]
    public void TabsSendMapTapsToTheHouseOrTheBossEditor()
    {
        World.Fresh();
        var editor = Map.OpenEditor();
        var tabs = Map.Tabs(editor);
        var bosses = World.Find<BossDetailManager>();

        World.Press(tabs[1], editor.clicktypeEditingButton);
        Assert.Equal(TypeEditing.Boss, editor.selectedType);
        Assert.True(editor.typeEditingPanels[1].activeSelf);
        Assert.False(editor.typeEditingPanels[0].activeSelf);
        Assert.True(tabs[1].transform.Find("lumen").gameObject.activeSelf);
        // With the Boss tab chosen, selecting row 0 places a boss at the centre. A tap on an empty
        // spot hides its detail, and a tap on the boss shows it again.
        bosses.tableBosses.SelectRow(0);
        Map.Tap(left);
        Assert.False(bosses.bossDetail.activeSelf);
        Map.Tap(Vector3.zero);
        Assert.True(bosses.bossDetail.activeSelf);

        World.Press(tabs[0], editor.clicktypeEditingButton);
        Assert.Equal(TypeEditing.House, editor.selectedType);
        Assert.True(editor.typeEditingPanels[0].activeSelf);
        Map.Tap(left);
        // Back on the House tab, map taps no longer reach the boss editor, so its detail stays
        // open.
        Assert.True(bosses.bossDetail.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void ABackgroundSetsTheMapAndTheLockedOnesWaitForTheirLevel()
    {
        World.Fresh();
        var editor = Map.OpenEditor();
        editor.tableBackground.SelectRow(1);
        Assert.Equal("img/Map_creation/Font/Background_2", Map.Data.backgroundPath);

        // Background_5 needs the eighth level of chapter 1, level_6.
        Assert.True(Map.Cell<BackgroundCell>(editor.tableBackground, 3).unavailable.activeSelf);
        editor.tableBackground.SelectRow(3);
        Assert.Equal("img/Map_creation/Font/Background_2", Map.Data.backgroundPath);

        UserManager.SharedManager.currentUser.passedLevels.Add(new PassedLevelData("chapter_1", "level_6"));
        // Reopening the editor rebuilds the palette, so the newly passed level unlocks row 3.
        editor = Map.OpenEditor();
        Assert.False(Map.Cell<BackgroundCell>(editor.tableBackground, 3).unavailable.activeSelf);
        editor.tableBackground.SelectRow(3);
        Assert.Equal("img/Map_creation/Font/Background_5", Map.Data.backgroundPath);
        Assert.Equal(6f, Map.Data.cameraSize);
        // The background also sets the camera size: 6 in the map data and on the main camera.
        Assert.Equal(6f, Camera.main.orthographicSize);
        World.NoErrors();
    }

    [Fact]
    public void HousesArePlacedMovedRotatedAndDeleted()
    {
        World.Fresh();
        Map.OpenEditor();
        var editor = World.Find<HouseDetailManager>();
        var houses = Map.Data.houses;

        // Selecting a palette row places that house at the centre and opens its detail.
        editor.tableHouses.SelectRow(1);
        Assert.Equal("Prefabs/Screens/DarkNet/MapCreator/Houses/H2", houses[0].prefabPath);
        Assert.Equal(Vector3.zero, houses[0].linkGameObject.transform.position);
        Assert.True(editor.houseDetail.activeSelf);

        Map.Drop(editor.tableHouses, 0, right);
        Assert.Equal(2, houses.Count);
        // Drop places a second house at the point where the finger was released. The x is compared
        // to 3 decimals.
        Assert.Equal(right.x, houses[1].originPos.x, 3);
        // H9 waits for chapter_1 level_4.
        Assert.True(Map.Cell<HouseCell>(editor.tableHouses, 8).unavailable.activeSelf);
        Map.Drop(editor.tableHouses, 8, left);
        // Row 8 is locked, so dropping it adds nothing.
        Assert.Equal(2, houses.Count);

        // Dragging from the house moves it and selects it, which shows its frame.
        Map.Drag(right, top);
        Assert.Equal(top.y, houses[1].originPos.y, 3);
        var frame = houses[1].linkGameObject.transform.Find("Frame").gameObject;
        Assert.True(frame.activeSelf);

        // The rotate press also reaches the map as a tap, which must not drop the selection.
        Map.Press(houses[1].linkGameObject, "Frame/Rotate");
        Map.Press(houses[1].linkGameObject, "Frame/Rotate");
        Map.Tap(left);
        // After the rotate presses the house is rotated, and the first tap on the empty map leaves
        // the frame shown.
        Assert.True(houses[1].isRotated);
        Assert.True(frame.activeSelf);
        Map.Tap(left);
        Assert.False(frame.activeSelf);

        var deleted = houses[1].linkGameObject;
        Map.Press(deleted, "Frame/Close");
        // The house object is destroyed at the end of a frame, so one step is needed before the
        // engine's == null comparison reports it gone.
        Engine.Step();
        Assert.Single(houses);
        Assert.True(deleted == null);
        World.NoErrors();
    }

    [Fact]
    public void ACableLinksTheSelectedHouseToTheTappedOne()
    {
        World.Fresh();
        Map.OpenEditor();
        var editor = World.Find<HouseDetailManager>();
        Map.Drop(editor.tableHouses, 0, left);
        Map.Drop(editor.tableHouses, 0, right);
        var from = Map.Data.houses[0];

        Map.Tap(left);
        editor.addEthernetClick();
        Assert.True(editor.cancelEthernetPanel.activeSelf);
        // The first tap lands on the selected house itself and adds no cable. The tap on the right
        // house makes the one link, to index 1.
        Map.Tap(left);
        Map.Tap(right);
        var cable = Assert.Single(from.ethernetLines);
        Assert.Equal(1, cable.toHouseIndex);
        Assert.False(cable.toBoss);
        // The cable's two ends sit on the two houses, compared to 3 decimals.
        Assert.Equal(new[] { left.x, right.x }, cable.points.Select(p => p.originPos.x).Select(x => (float)Math.Round(x, 3)));
        // After linking, add is disabled, remove is enabled, and map taps select objects again.
        Assert.False(editor.addEthernetButton.interactable);
        Assert.True(editor.removeEthernetButton.interactable);
        Assert.True(World.Find<MapCreatorManager>().allowTouchForSelectingMovingObject);

        // The cable's end follows its house.
        Map.Drag(left, top);
        Assert.Equal(top.y, cable.points[0].originPos.y, 3);

        editor.removeEthernetClick();
        Assert.Empty(from.ethernetLines);
        editor.addEthernetClick();
        // Cancel ends linking mode, so the next tap on a house adds nothing.
        editor.cancelEthenetClick();
        Map.Tap(right);
        Assert.Empty(from.ethernetLines);

        // Deleting a house takes the cables to it away; the cables to the houses after it follow
        // them down.
        var bottom = new Vector3(0, -2, 0);
        // The dropped house at the bottom becomes index 2 and is selected. Its link goes to house
        // 1. The tap on top selects house 0, which then links to house 2.
        Map.Drop(editor.tableHouses, 0, bottom);
        editor.addEthernetClick();
        Map.Tap(right);
        Map.Tap(top);
        editor.addEthernetClick();
        Map.Tap(bottom);
        Map.Press(Map.Data.houses[1].linkGameObject, "Frame/Close");
        // Deleting house 1 removes the bottom house's cable to it. House 0's cable pointed at
        // index 2 and now points at 1.
        Assert.Equal(1, Assert.Single(from.ethernetLines).toHouseIndex);
        Assert.Empty(Map.Data.houses[1].ethernetLines);
        World.NoErrors();
    }

    [Fact]
    public void RouteTapsAddPointsOnlyWhileARouteIsEdited()
    {
        World.Fresh();
        var editor = Map.OpenEditor();
        var routes = World.Find<MarshrutesManager>();

        routes.clickAddMarshrute();
        Assert.True(routes.readyButton.activeSelf);
        // While a route is edited, map taps add points instead of selecting objects.
        Assert.False(editor.allowTouchForSelectingMovingObject);
        Map.Tap(left);
        Map.Tap(right);
        routes.clickStop();
        Assert.False(routes.readyButton.activeSelf);
        Assert.True(editor.allowTouchForSelectingMovingObject);
        // After Stop the tap on top adds no point, so the route keeps only left and right.
        Map.Tap(top);
        Assert.Equal(new[] { left.x, right.x }, Map.Data.marshrutes[0].points.Select(p => (float)Math.Round(p.originPos.x, 3)));

        routes.clickAddMarshrute();
        Map.Tap(top);
        routes.clickStop();
        routes.tableMarshrutes.SelectRow(0);
        // Selecting row 0 edits route 0 again, so the bottom tap is its third point. The second
        // route keeps its single point.
        Map.Tap(new Vector3(0, -2, 0));
        Assert.Equal(3, Map.Data.marshrutes[0].points.Count);
        Assert.Single(Map.Data.marshrutes[1].points);

        Map.Cell<MarshruteCell>(routes.tableMarshrutes, 0).clickDelete();
        Assert.Single(Map.Data.marshrutes);
        // Deleting row 0 leaves the second route, whose point is the top one.
        Assert.Equal(top.y, Map.Data.marshrutes[0].points[0].originPos.y, 3);
        Assert.False(routes.readyButton.activeSelf);

        // A route deleted or cleared away while it is edited gives the taps back to the map's
        // objects, as Stop does, now that Stop is hidden.
        routes.clickAddMarshrute();
        Map.Cell<MarshruteCell>(routes.tableMarshrutes, 1).clickDelete();
        Assert.False(routes.readyButton.activeSelf);
        Assert.True(editor.allowTouchForSelectingMovingObject);
        routes.clickAddMarshrute();
        editor.clickClearAll();
        Assert.True(editor.allowTouchForSelectingMovingObject);
        World.NoErrors();
    }

    [Fact]
    public void ABossPanelSetsTheBossAndLinksItToHousesAndBosses()
    {
        World.Fresh();
        var editor = Map.OpenEditor();
        var panel = World.Find<EthernetHomeManager>();
        // The sliders are given ranges here so the values set below are not clipped.
        panel.procInfectedSlider.maxValue = 100;
        panel.countTicksSlider.minValue = 1;
        panel.countTicksSlider.maxValue = 30;
        Map.Drop(World.Find<HouseDetailManager>().tableHouses, 0, right);
        World.Press(Map.Tabs(editor)[1], editor.clicktypeEditingButton);
        var bosses = World.Find<BossDetailManager>();
        // B4 waits for chapter_1 level_6.
        Map.Drop(bosses.tableBosses, 3, top);
        Assert.Empty(Map.Data.bosses);
        Map.Drop(bosses.tableBosses, 1, left);
        bosses.tableBosses.SelectRow(0);
        // The dropped boss is index 0. Selecting row 0 places a second boss at the centre, which
        // the test then edits.
        var boss = Map.Data.bosses[1];

        Assert.Same(panel, bosses.currentManager);
        Assert.Equal(1, panel.countTicksSlider.value);
        panel.procInfectedSlider.value = 60;
        panel.countTicksSlider.value = 7.6f;
        panel.onSliderDidChange();
        var data = Assert.IsType<EthernetBossData>(boss.data);
        Assert.Equal(60, data.procInfected);
        // The ticks slider's 7.6 is stored as 7 days.
        Assert.Equal(7, data.countDays);

        panel.addClick();
        Assert.False(panel.mainView.activeSelf);
        Map.Tap(right);
        Map.Tap(right);
        // The second tap on the same house adds no second link. The tap on the left boss adds a
        // link to boss 0, marked toBoss.
        Map.Tap(left);
        panel.doneClick();
        Assert.True(panel.mainView.activeSelf);
        Assert.Equal(new[] { (0, false), (0, true) }, boss.ethernetLines.Select(l => (l.toHouseIndex, l.toBoss)));

        var house = Map.Data.houses[0].linkGameObject;
        Assert.True(house.transform.Find("Delete").gameObject.activeSelf);
        Map.Press(house, "Delete");
        // The Delete press removes the house link, and the link's Delete mark is hidden again.
        Assert.False(house.transform.Find("Delete").gameObject.activeSelf);
        Map.Press(Map.Data.bosses[0].linkGameObject, "Frame/Close");
        // Deleting boss 0 removes the link pointing to it, which leaves the edited boss with none.
        Assert.Empty(boss.ethernetLines);
        Assert.Single(Map.Data.bosses);

        // A boss placed from the palette takes the panel over: the last boss's link is no longer
        // offered for removal.
        Map.Tap(Vector3.zero);
        panel.addClick();
        Map.Tap(right);
        panel.doneClick();
        Assert.True(house.transform.Find("Delete").gameObject.activeSelf);
        bosses.tableBosses.SelectRow(0);
        // The new boss from the palette takes the panel over, so the house's Delete mark is
        // hidden. The earlier boss keeps its link.
        Assert.False(house.transform.Find("Delete").gameObject.activeSelf);
        Assert.Single(boss.ethernetLines);
        World.NoErrors();
    }

    [Fact]
    public void ClearAllEmptiesTheMap()
    {
        World.Fresh();
        var editor = Map.OpenEditor();
        World.Find<HouseDetailManager>().tableHouses.SelectRow(0);
        World.Find<BossDetailManager>().tableBosses.SelectRow(0);
        World.Find<MarshrutesManager>().clickAddMarshrute();
        Map.Tap(left);
        var objects = new[] { Map.Data.houses[0].linkGameObject, Map.Data.bosses[0].linkGameObject, Map.Data.marshrutes[0].linkGameObject };

        editor.clickClearAll();
        // One step lets the destroyed objects compare equal to null. Clearing also ends route
        // editing, so Ready is hidden.
        Engine.Step();
        Assert.Empty(Map.Data.houses);
        Assert.Empty(Map.Data.bosses);
        Assert.Empty(Map.Data.marshrutes);
        Assert.All(objects, o => Assert.True(o == null));
        Assert.False(World.Find<MarshrutesManager>().readyButton.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void SavingNeedsANameAHouseAndARoute()
    {
        World.Fresh();
        Map.SignUp();
        var editor = Map.OpenEditor();
        Func<string> error = () =>
        {
            // Runs 0.2 s for the error view to show. It returns its text, or null if none shows,
            // and always presses OK so the next check starts without an open error.
            Engine.Run(0.2f);
            var view = World.Find<ErrorView>();
            var text = view.gameObject.activeSelf ? view.descriptionLabel.text : null;
            view.okClick();
            return text;
        };

        editor.clickPlay();
        // A second tap while the error is shown leaves that one error.
        editor.clickPlay();
        // The checks run in order: the name, then a house, then a route. Publish checks the same
        // things as Play.
        Assert.Equal("Give the map a name.", error());
        editor.nameLevelTextField.text = "Town";
        editor.clickPublish();
        Assert.Equal("Add at least one house.", error());
        World.Find<HouseDetailManager>().tableHouses.SelectRow(0);
        editor.clickPlay();
        Assert.Equal("Add at least one route.", error());
        Engine.Run(1);
        // No failed check sent anything: the archive has no id and the user's map list is empty.
        Assert.Null(ArchiveLevel.currentArchive._id);
        Assert.Empty(User.myMaps.items);
        Assert.Equal("MapCreator", SceneManager.GetActiveScene().name);
        World.NoErrors();
    }

    [Fact]
    public void SaveSendsTheMapWithItsBossThenPlaysItAndASecondSaveUpdatesIt()
    {
        World.Fresh();
        Map.SignUp();
        var editor = Map.OpenEditor();
        var houses = World.Find<HouseDetailManager>();
        Map.Drop(houses.tableHouses, 0, left);
        Map.Drop(houses.tableHouses, 1, right);
        Map.Tap(left);
        houses.addEthernetClick();
        Map.Tap(right);
        World.Find<MarshrutesManager>().clickAddMarshrute();
        Map.Tap(new Vector3(-3, -2, 0));
        Map.Tap(new Vector3(3, -2, 0));
        World.Find<BossDetailManager>().tableBosses.SelectRow(0);
        var panel = World.Find<EthernetHomeManager>();
        panel.procInfectedSlider.maxValue = 100;
        panel.procInfectedSlider.value = 40;
        panel.countTicksSlider.maxValue = 30;
        panel.countTicksSlider.value = 3;
        panel.onSliderDidChange();
        editor.nameLevelTextField.text = "Town";
        editor.countPeopleSlider.maxValue = 300;
        editor.countPeopleSlider.value = 30;
        editor.coefAntivirusSlider.maxValue = 5;
        editor.coefAntivirusSlider.value = 2.5f;
        editor.phoneMoneySlider.maxValue = editor.compMoneySlider.maxValue = 20;
        editor.phoneMoneySlider.value = 5;
        editor.compMoneySlider.value = 9;

        editor.clickPlay();
        Map.WaitFor("CustomLevel");
        var archive = ArchiveLevel.currentArchive;
        Assert.NotNull(archive._id);
        // The saved map carries a thumbnail in base64 that decodes to some bytes.
        Assert.NotEmpty(Convert.FromBase64String(archive.thumbnail));
        Assert.Same(archive, Assert.Single(User.myMaps.items));
        // Play runs the map as a test, not as a publishing run.
        Assert.True(World.Find<CustomLevelUIManager>().isTesting);
        Assert.False(World.Find<CustomLevelUIManager>().isPublishing);
        Assert.Equal("MapCreator", World.Find<LevelManager>().prevSceneName);

        var copy = new ArchiveLevel { _id = archive._id };
        bool loaded = false;
        NetLevelManager.SharedManager.loadLevel(copy, a => loaded = true);
        World.RunUntil(() => loaded);
        var level = copy.data.level;
        // The reloaded map has the slider values and the starting money of 100, which this test
        // does not set.
        Assert.Equal((30, 2.5, 5.0, 9.0, 100.0), (level.countPhones, level.coefAntivirus, level.profitPhone, level.profitWindow, level.countMoney));
        Assert.Equal(1, copy.data.houses[0].ethernetLines[0].toHouseIndex);
        Assert.Equal(2, copy.data.marshrutes[0].points.Count);
        var boss = Assert.Single(copy.data.bosses);
        var data = Assert.IsType<EthernetBossData>(boss.data);
        // The boss data comes back as 40 % and 3 days.
        Assert.Equal((40.0, 3), (data.procInfected, data.countDays));

        // The level goes back to the editor, which keeps the map; a second save replaces it.
        Level.CurrentLevel.isLose = true;
        Engine.Run(1.1f);
        World.Find<LevelUIManager>().loseView.GetComponent<WinLoseView>().goToMenu();
        Map.WaitFor("MapCreator");
        // Back from the lost level, the editor still holds the two placed houses.
        Assert.Equal(2, World.Find<HouseDetailManager>().housesContainer.transform.childCount);
        editor = World.Find<MapCreatorManager>();
        editor.nameLevelTextField.text = "Town 2";
        editor.clickPlay();
        Map.WaitFor("CustomLevel");
        // The second save keeps the same archive in the user's list, and the server's list shows
        // the new name.
        Assert.Same(archive, Assert.Single(User.myMaps.items));
        System.Collections.Generic.List<ArchiveLevel> mine = null;
        NetLevelManager.SharedManager.getLevelsByType(TypeMaps.my, 0, list => mine = list);
        World.RunUntil(() => mine != null);
        Assert.Equal("Town 2", Assert.Single(mine).name);

        // Left by its menu button, the map is let go: a new map in the editor starts empty.
        Level.CurrentLevel.isLose = true;
        Engine.Run(1.1f);
        World.Find<CustomLevelUIManager>().goToMenuClick();
        Map.WaitFor("DarkMenu");
        Assert.Null(Level.CurrentLevel);
        World.Find<DarkNetMenuManager>().createArchive();
        Map.WaitFor("MapCreator");
        // Leaving by the level's menu button releases the map, so the next new map starts with no
        // houses.
        Assert.Equal(0, World.Find<HouseDetailManager>().housesContainer.transform.childCount);
        World.NoErrors();
    }
}
