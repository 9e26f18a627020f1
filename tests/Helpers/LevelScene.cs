using System.Collections.Generic;
using System.Linq;
using Common.Models;
using Config;
using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ViewWindow = Screens.Levels.Views.Window;
using Screens.Levels.Views;

// The layout a level scene file holds, built each time the scene loads (no scene file is
// written): a route of points under the background, houses with windows and cables under the
// houses container; and the scene's minigame type buttons and windows.
public class LevelScene
{
    public List<GameObject> houses = new List<GameObject>();
    public TapperMinigame tapper;
    public LogicMinigame logic;
    public ElectricMinigame electric;
    public List<GameObject> buttons;

    readonly int[] windows;
    readonly (int from, int to)[] lines;

    LevelScene(int[] windows, (int, int)[] lines)
    {
        this.windows = windows;
        this.lines = lines;
    }

    // Builds this layout whenever the scene of that name is loaded (and so becomes active).
    public static LevelScene On(string scene, int[] windows, params (int, int)[] lines)
    {
        var layout = new LevelScene(windows, lines);
        SceneManager.activeSceneChanged += (from, to) => { if (to.name == scene && !from.isLoaded) layout.build(); };
        return layout;
    }

    // Opens the level as the level menu does: its scene, then setupLevel with the level of the config.
    public static LevelScene Open(string chapterId, string levelId, int[] windows, params (int, int)[] lines)
    {
        var description = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(chapterId, levelId);
        var layout = On(description.nameScene, windows, lines);
        SceneManager.LoadSceneAsync(description.nameScene, LoadSceneMode.Single);
        World.RunUntil(() => SceneManager.GetActiveScene().name == description.nameScene);
        World.Find<LevelManager>().setupLevel(Level.initFromConfigLevel(chapterId, description));
        Engine.Run(1.3f); // house taps open 1.2 s after the level starts
        return layout;
    }

    static GameObject make(string name, GameObject parent, Vector3 position, params System.Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        go.transform.position = position;
        foreach (var type in components)
            go.AddComponent(type);
        return go;
    }

    void build()
    {
        var route = make("marshrut_1", World.Find<LevelManager>().background, Vector3.zero);
        for (int i = 0; i < 3; i++)
            make("point" + i, route, new Vector3(2 * i - 2, -3, 0));

        var container = World.Find<LevelHouseManager>().housesContainer;
        houses = new List<GameObject>();
        for (int h = 0; h < windows.Length; h++)
        {
            var house = make("house_" + h, container, new Vector3(3 * h - 3, 2, 0), typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Animator));
            for (int w = 0; w < windows[h]; w++)
                make("window_" + w, house, house.transform.position, typeof(ViewWindow), typeof(Animator), typeof(SpriteRenderer));
            houses.Add(house);
        }
        foreach (var (from, to) in lines)
            make("line_" + to, houses[from], Vector3.zero, typeof(EthernetLine), typeof(Animator)).GetComponent<EthernetLine>().connectHouse = houses[to];

        var ui = World.Find<LevelUIManager>();
        // The end views wait hidden; the chat shows unread messages while its panel is closed.
        ui.winView.GetComponent<WinLoseView>().isWin = true;
        ui.winView.SetActive(false);
        ui.loseView.SetActive(false);
        ui.chatText.GetComponent<Chat>().chatAnimator = ui.chatPanel.GetComponent<Animator>();
        if (World.Find<LevelManager>() is Screens.EndlessLevels.Managers.EndlessLevelManager endless)
        {
            // The survival house prefab: one floor, a left window (one of two kinds) and a right one.
            var prefab = make("HouseElement", endless.gameObject, Vector3.zero, typeof(SpriteRenderer), typeof(Screens.EndlessLevels.Views.HouseElement));
            foreach (var side in new[] { "LeftWindow_1", "LeftWindow_1", "RightWindow_1" })
                make(side, prefab, Vector3.zero, typeof(ViewWindow), typeof(Animator), typeof(SpriteRenderer));
            endless.housePrefab = prefab.GetComponent<Screens.EndlessLevels.Views.HouseElement>();
            endless.housePrefab.countWindows = 2;
            endless.housePrefab.sizeVertical = 2;
        }
        // The scene's minigame windows; these tests' gate is of the NAND family, so leaf a alone
        // lights the root.
        buttons = ui.minigameTypeButtons;
        tapper = ui.firstMinigames[0].GetComponent<TapperMinigame>();
        logic = ui.secondMinigames[0].GetComponent<LogicMinigame>();
        electric = ui.thirdMinigames[0].GetComponent<ElectricMinigame>();
        Leaf("node_gate").GetComponent<NodeLogicMinigame>().ruleType = RuleLogicMinigameType.NAND;
    }

    // A touch on this point of the map, held for the frames the touches manager takes to call it a tap.
    public static void Tap(Vector3 world)
    {
        var camera = Camera.main;
        float pixelsPerUnit = Screen.height / (2 * camera.orthographicSize);
        var screen = new Vector2(Screen.width / 2f + (world.x - camera.transform.position.x) * pixelsPerUnit,
            Screen.height / 2f + (world.y - camera.transform.position.y) * pixelsPerUnit);
        Input.SetTouches(new Touch { position = screen, phase = TouchPhase.Began });
        Engine.Run(0.1f);
        Input.SetTouches();
        Engine.Step();
    }

    public GameObject Leaf(string name)
    {
        return logic.root.GetComponentsInChildren<NodeLogicMinigame>(true).First(n => n.name == name).gameObject;
    }

    // Taps the firewalls that are left until none is; the taps it took.
    public static int BreakFirewalls(TapperMinigame tapper)
    {
        int taps = 0;
        for (; tapper.firewalls.Exists(f => f.activeSelf); taps++)
            World.Press(tapper.firewalls.Find(f => f.activeSelf), tapper.clickFirewall);
        return taps;
    }

    // Plays the logic minigame in this house and wins it: leaf a lights the root.
    public void WinLogic(GameObject house)
    {
        Select(1);
        Tap(house.transform.position);
        World.Press(Leaf("node_a"), logic.clickLeaf);
        Engine.Run(0.6f);
    }

    // Ends the animation of every window that is being infected (or healed), as the animator does.
    public void EndWindows(bool healing = false)
    {
        foreach (var window in houses.SelectMany(h => h.GetComponentsInChildren<ViewWindow>(true)))
            if (window.GetComponent<Animator>().GetBool(healing ? "isHealthing" : "isInfected"))
                window.endAnimation(healing ? 1 : 0);
    }

    // Selects the minigame type of this button (0 Tapper, 1 Logic, 2 Electric), as its press does.
    public void Select(int type)
    {
        World.Press(buttons[type], LevelUIManager.currentManager.selectMinigameButton);
    }
}
