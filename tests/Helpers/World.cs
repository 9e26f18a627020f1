using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// A fresh start of the game for each test: an empty engine, an empty data folder, an empty
// server, the game's singletons cleared, and the scenes registered as the start registers them.
public static class World
{
    static Stubs.GameServer server;

    public static string ServerUrl
    {
        get
        {
            if (server == null)
            {
                server = new Stubs.GameServer();
                server.Start(0);
            }
            return server.BaseUrl;
        }
    }

    public static Stubs.GameServer Server { get { var _ = ServerUrl; return server; } }

    public static void Fresh()
    {
        // Each test has a server of its own, with nothing in it.
        server?.Stop();
        server = null;
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Application.systemLanguage = SystemLanguage.English;
        // The men walk the same way in every run.
        UnityEngine.Random.InitState(1);
        clearGame();
        Player.Scenes.Register(ServerUrl);
    }

    // The game started again on the data it saved: an empty engine and the game's singletons
    // cleared.
    public static void Restart()
    {
        Engine.Reset();
        clearGame();
    }

    static void clearGame()
    {
        foreach (var field in new[] {
            "Common.Managers.UserManager.sharedManager", "Common.Managers.UserManager.isSignedUp", "Common.Managers.UserManager.isZeroUserMoney",
            "Common.Models.Level.currentLevel", "Common.Managers.LocalizationManager.sharedManager",
            "Common.Managers.AdManager.sharedManager", "Common.Managers.SocialStatisticManager.sharedManager",
            "Screens.MainMenu.Managers.MainMenuManager.firstAuthSocial", "Screens.LevelMenu.Managers.LevelMenuManager.isRated",
            "Screens.DarkNet.MapCreator.Models.ArchiveLevel.currentArchive", "Screens.Shop.Managers.ShopManager.m_StoreController",
            "Screens.Shop.Managers.ShopManager.m_StoreExtensionProvider", "Screens.Modification.Managers.ModificationManager.currentTutorialModificationPrefab",
            "Screens.Shop.Managers.ShopUIManager.lastDateVideoBitcoin", "Screens.Shop.Managers.ShopUIManager.lastDateVideoMoney" })
        {
            int dot = field.LastIndexOf('.');
            var type = typeof(Common.Managers.UserManager).Assembly.GetType(field.Substring(0, dot));
            var info = type.GetField(field.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            info.SetValue(null, info.FieldType.IsValueType ? Activator.CreateInstance(info.FieldType) : null);
        }
        Common.Models.User.myMaps = new Screens.DarkNet.Menu.Models.LoadingList<Screens.DarkNet.MapCreator.Models.ArchiveLevel>();
        // The requests of the engine that was reset are never delivered.
        typeof(Proyecto26.RestClient).GetProperty("Pending").SetValue(null, 0);
    }

    // Loads a scene as the game does and runs its first frames, until the server has answered
    // what they asked (as the start waits after each line).
    public static void Load(string scene)
    {
        SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single);
        Engine.Run(0.2f);
        RunUntil(() => Proyecto26.RestClient.Pending == 0);
    }

    // The component of this type in the active scene.
    public static T Find<T>() where T : Component
    {
        return SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<T>(true)).First();
    }

    // A button press: the event system selects the button, then its handler runs.
    public static void Press(GameObject button, Action handler)
    {
        EventSystem.current.SetSelectedGameObject(button);
        handler();
    }

    // Runs frames until the condition holds (the server answers on the frame loop).
    public static void RunUntil(Func<bool> condition, float seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException("the condition did not hold in time");
            Engine.Step();
        }
    }

    public static void NoErrors()
    {
        Assert.Empty(Engine.errors);
    }
}
