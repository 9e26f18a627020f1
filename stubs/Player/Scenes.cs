// The scenes of the game, as the start registers them with the engine stand-in: no scene file is
// written, so each scene is the components on its objects (the rest of its references become
// blank placeholders; the overlays that the game opens itself start hidden), and the game's
// server address is set from a setting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Managers;
using Common.Managers.Net;
using Common.Views;
using Assets.Scripts.TableView;
using Config;
using Screens.DarkNet.Auth.Managers;
using Screens.DarkNet.Auth.Views;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.CustomMap.Views;
using Screens.DarkNet.MapCreator.Managers;
using Screens.DarkNet.MapCreator.Managers.Bosses;
using Screens.DarkNet.Menu.Managers;
using Screens.DarkNet.Menu.Views;
using Screens.EndlessLevels.Managers;
using Screens.Help.Managers;
using Screens.LevelMenu.Managers;
using Screens.LevelMenu.Views;
using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using Screens.MainMenu.Managers;
using Screens.MainMenu.Views;
using Screens.Modification.Managers;
using Screens.PauseMenu.Managers;
using Screens.Shop.Managers;
using Screens.UserModification.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Chapter1 = Screens.Levels.Views.Chapters.Chapter_1;

namespace Player
{
    public static class Scenes
    {
        // The environment variable that points the game at its server.
        public const string ApiSetting = "GAME_API_URL";

        public static void Register(string apiUrl)
        {
            NetManager.urlBaseApi = apiUrl;
            Engine.LeaveUnassigned(typeof(LevelUIManager), "activeMinigameWindow");
            Engine.LeaveUnassigned(typeof(BossDetailManager), "currentManager");

            SceneManager.RegisterScene("MainMenu", ("MainMenuManager", typeof(MainMenuManager)),
                ("Settings", typeof(Settings)), ("Settings", typeof(Button)), ("Settings", typeof(Animator)));
            SceneManager.RegisterScene("LevelMenu", new[] { ("LevelMenuManager", typeof(LevelMenuManager)),
                ("LevelMenuManager/rateView", typeof(CanvasGroup)), ("LevelMenuManager/rateView", typeof(RatingStarsView)),
                ("LevelMenuManager/AdviceText", typeof(Text)), ("LevelMenuManager/AdviceText", typeof(AdviceText)) }
                .Concat(starView("LevelMenuManager/rateView/starView"))
                .Concat(new[] { "thankYouView", "rateAppStoreView" }.SelectMany(v => new[] {
                    ("LevelMenuManager/" + v, typeof(CanvasGroup)), ("LevelMenuManager/" + v, typeof(RateComponent)), ("LevelMenuManager/" + v, (Type)null) }))
                .Concat(levelMenuOverlays("LevelMenuManager")).ToArray());
            // The thank-you panel fades out by itself.
            SceneManager.SetValue("LevelMenu", "LevelMenuManager/thankYouView", "needHide", true);
            SceneManager.RegisterScene("EndlessMenu", new[] { ("EndlessLevelMenuManager", typeof(EndlessLevelMenuManager)),
                ("EndlessLevelMenuManager/rateView", typeof(CanvasGroup)) }
                .Concat(levelMenuOverlays("EndlessLevelMenuManager")).ToArray());
            SceneManager.RegisterScene("Modification", upgradeScreen("ModificationManager", typeof(ModificationManager), typeof(Config.Virus)).ToArray());
            SceneManager.RegisterScene("PauseMenu", typeof(PauseMenuManager));
            SceneManager.RegisterScene("Market", new[] { ("ShopUIManager", typeof(ShopUIManager)), ("ShopUIManager/shopManagerObject", typeof(ShopManager)),
                    ("ShopUIManager/bitcoinToMoneyObjects/transfer", typeof(Image)), ("ShopUIManager/bitcoinToMoneyObjects/moneyVideoReward", typeof(Button)),
                    ("ShopUIManager/bitcoinToMoneyObjects/moneyVideoReward/countMoneyVideoReward", typeof(Text)),
                    ("ShopUIManager/bitcoinToMoneyObjects/moneyVideoReward/moneyVideoRewardCam", typeof(Image)),
                    ("ShopUIManager/bitcoinToMoneyObjects/moneyVideoReward/moneyVideoRewardLastTime", typeof(Text)),
                    ("ShopUIManager/rootWindow", null), ("Canvas", typeof(Canvas)) }
                .Concat(Enumerable.Range(1, 7).SelectMany(i => new[] { ("ShopUIManager/bitcoinButtons/" + i, typeof(Button)), ("ShopUIManager/bitcoinPriceLabels/" + i, typeof(Text)) }))
                .ToArray());
            SceneManager.RegisterScene("UserModification", upgradeScreen("UserModificationManager", typeof(UserModificationManager), typeof(Config.UserModification))
                .Concat(Enumerable.Range(1, 10).SelectMany(i => new[] { ("UserModificationManager/skinButtons/" + i, typeof(Button)),
                    ("UserModificationManager/skinButtons/" + i + "/Price", typeof(Text)), ("UserModificationManager/skinButtons/" + i + "/Select", typeof(Image)),
                    ("UserModificationManager/skinButtons/" + i + "/Sold", typeof(Image)), ("UserModificationManager/skinExamples/" + i, typeof(Image)) }))
                .Concat(new[] { ("UserModificationManager/skinExamples", (Type)null), ("UserModificationManager/videoRewardView", typeof(RewardForVideoView)),
                    ("UserModificationManager/videoRewardView", null) })
                .ToArray());
            var help = new List<(string, Type)> { ("HelpManager", typeof(HelpManager)), ("HelpManager/infoButton", typeof(Button)), ("HelpManager/infoButton/Image", typeof(Image)) };
            foreach (var minigame in new[] { "firewall", "logic", "ball" })
            {
                help.Add(("HelpManager/minigamesButtons/" + minigame, typeof(Button)));
                help.Add(("HelpManager/minigamesButtons/" + minigame + "/Image", typeof(Image)));
                help.Add(("HelpManager/minigamesExamples/" + minigame, typeof(Image)));
            }
            SceneManager.RegisterScene("Help", help.ToArray());
            // Each input field of the auth screen is its own object, with the error border and text
            // its Start looks for.
            SceneManager.RegisterScene("Auth", new[] { ("AuthManager", typeof(AuthManager)), ("AuthManager/errorLoginView", null) }
                .Concat(new[] { "signInLoginText", "signInPasswordText", "signUpLoginText", "signUpPasswordText", "signUpEmailText" }
                    .SelectMany(f => new[] { ("AuthManager/" + f, typeof(LoginInputFieldWithError)), ("AuthManager/" + f + "/Mistake", typeof(Image)), ("AuthManager/" + f + "/Advice", typeof(Text)) }))
                .ToArray());
            // The map list, the news and the reviews are three tables; the canvas holds the loading
            // and error overlays and the reviews and report windows; beside them the tab buttons of
            // the lists (top, recent, my) and the user's name and avatar.
            SceneManager.RegisterScene("DarkMenu", new[] { ("Canvas", typeof(Canvas)),
                ("DarkNetMenuManager", typeof(DarkNetMenuManager)), ("DarkNetMenuManager/table", typeof(TableView)),
                ("DarkNetMenuManager/usernameLabels/name", typeof(Text)), ("DarkNetMenuManager/imageUsers/avatar", typeof(Image)),
                ("NewsView", typeof(NewsView)), ("NewsView/tableView", typeof(TableView)),
                ("Canvas/FeedbackView", typeof(FeedbackView)), ("Canvas/FeedbackView/tableView", typeof(TableView)),
                ("Canvas/SpamView", typeof(SpamView)), ("Canvas/FeedbackView", null), ("Canvas/SpamView", null), ("DarkNetMenuManager/exitView", null),
                ("DarkNetMenuManager/deleteConfirm", null), ("DarkNetMenuManager/isZeroView", null) }
                .Concat(tabs("DarkNetMenuManager/typeMapsButtons", "top", "recent", "my")).ToArray());
            SceneManager.RegisterScene("MapCreator", new[] {
                ("Main Camera", typeof(CameraManager)),
                ("Managers/MapCreatorManager", typeof(MapCreatorManager)),
                ("Managers/MapCreatorManager/tableBackground", typeof(TableView)),
                ("Managers/HouseDetailManager", typeof(HouseDetailManager)),
                ("Managers/HouseDetailManager/tableHouses", typeof(TableView)),
                ("Managers/MarshrutesManager", typeof(MarshrutesManager)),
                ("Managers/MarshrutesManager/tableMarshrutes", typeof(TableView)),
                ("Managers/BossDetailManager", typeof(BossDetailManager)),
                ("Managers/BossDetailManager/tableBosses", typeof(TableView)),
                // The boss panels, one per BossType in its order.
                ("Managers/BossDetailManager/bossPanels/EthernetHomeManager", typeof(EthernetHomeManager)),
                ("Managers/BossDetailManager/bossPanels/EthernetHomeManager/infoAdding", null),
                ("Managers/HouseDetailManager/houseDetail", null),
                ("Managers/HouseDetailManager/infoEthenetPanel", null),
                ("Managers/HouseDetailManager/cancelEthernetPanel", null),
                ("Managers/MarshrutesManager/readyButton", null),
                ("Managers/BossDetailManager/bossDetail", null),
                ("Managers/MapCreatorManager/typeEditingPanels/HousePanel", typeof(Image)),
                ("Managers/MapCreatorManager/typeEditingPanels/BossPanel", typeof(Image)),
                ("Canvas", typeof(Canvas)) }
                .Concat(tabs("Managers/MapCreatorManager/typeEditingButtons", "House", "Boss")).ToArray());
            // A map's level: the map is built under the scene's background (its routes), housesContainer
            // (its houses, for LevelHouseManager) and bossesContainer (its bosses, the special houses).
            var customLevel = level(typeof(LevelManager), typeof(CustomLevelUIManager));
            customLevel.RemoveAll(o => o.Item2 == typeof(LevelSpecialHouseManager));
            customLevel.AddRange(new (string, Type)[] {
                ("CustomMapSetupManager", typeof(CustomMapSetupManager)),
                ("CustomMapSetupManager/publishingWinView", typeof(TestPublishingWinLoseView)),
                ("CustomMapSetupManager/publishingWinView", null),
                ("CustomMapSetupManager/publishingWinView/successPublishing", null),
                ("CustomMapSetupManager/publishingWinView/errorPublishing", null),
                ("CustomMapSetupManager/publishingLoseView", typeof(TestPublishingWinLoseView)),
                ("CustomMapSetupManager/publishingLoseView", null),
                ("CustomMapSetupManager/publishingLoseView/successPublishing", null),
                ("CustomMapSetupManager/publishingLoseView/errorPublishing", null),
                ("Canvas/LevelUIManager/winView", typeof(CustomWinLoseView)),
                ("Canvas/LevelUIManager/winView/rateView", typeof(RateView)),
                ("Canvas/LevelUIManager/loseView", typeof(CustomWinLoseView)),
                ("Canvas/LevelUIManager/loseView/rateView", typeof(RateView)),
                ("background", typeof(SpriteRenderer)),
                ("housesContainer", typeof(SpriteRenderer)),
                ("bossesContainer", typeof(LevelSpecialHouseManager)),
                ("bossesContainer", typeof(SpriteRenderer)),
            });
            customLevel.AddRange(starView("Canvas/LevelUIManager/winView/rateView/starView").Concat(starView("Canvas/LevelUIManager/loseView/rateView/starView")));
            SceneManager.RegisterScene("CustomLevel", customLevel.ToArray());

            var tutorials = new Dictionary<string, Type>
            {
                { "level_01", typeof(Chapter1.Level_01.TutorialManager) },
                { "level_02", typeof(Chapter1.Level_02.TutorialManager) },
                { "level_1", typeof(Chapter1.Level_1.TutorialManager) },
                { "level_2", typeof(Chapter1.Level_2.TutorialManager) },
                { "level_3", typeof(Chapter1.Level_3.TutorialManager) },
                { "level_4", typeof(Chapter1.Level_4.TutorialManager) },
                { "level_5", typeof(Chapter1.Level_5.TutorialManager) },
                { "level_6", typeof(Chapter1.Level_6.TutorialManager) },
                { "level_7", typeof(Chapter1.Level_7.TutorialManager) },
                { "level_8", typeof(Chapter1.Level_8.TutorialManager) },
            };
            foreach (var chapter in ChapterConfig.SharedConfig.chapters)
                foreach (var description in chapter.levels)
                {
                    var objects = chapter.id == "endless" ? level(typeof(EndlessLevelManager), typeof(LevelUIManager)) : level(typeof(LevelManager), typeof(LevelUIManager));
                    objects.Add(("Canvas/LevelUIManager/winView", typeof(WinLoseView)));
                    objects.Add(("Canvas/LevelUIManager/loseView", typeof(WinLoseView)));
                    if (tutorials.TryGetValue(description.id, out var tutorial))
                    {
                        // The tutorial panel sits on a canvas beside the shadow it lifts objects over.
                        objects.Add(("TutorialManager", typeof(Canvas)));
                        objects.Add(("TutorialManager", tutorial));
                        objects.Add(("TutorialManager/ShadowTutorial", typeof(Image)));
                    }
                    SceneManager.RegisterScene(description.nameScene, objects.ToArray());
                }
        }

        // An upgrade screen: the manager with a tab button per part of its config and, under
        // virusPanel, a panel per part holding a button per ability with its "Image" and
        // "Unavailable" children, all named after the config's fields as the manager finds them.
        static IEnumerable<(string, Type)> upgradeScreen(string root, Type manager, Type config)
        {
            yield return (root, manager);
            foreach (var part in config.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                yield return (root + "/tabButtons/" + part.Name, typeof(Image));
                foreach (var ability in part.FieldType.GetFields().Where(f => typeof(Config.Ability).IsAssignableFrom(f.FieldType)))
                {
                    var button = root + "/virusPanel/" + part.Name + "/" + ability.Name;
                    yield return (button, typeof(Button));
                    yield return (button + "/Image", typeof(Image));
                    yield return (button + "/Unavailable", typeof(Image));
                }
            }
        }

        // Tab buttons that light up when selected (their "lumen" and "white" children), in order.
        static IEnumerable<(string, Type)> tabs(string parent, params string[] names)
        {
            foreach (var name in names)
            {
                yield return (parent + "/" + name, typeof(Button));
                yield return (parent + "/" + name, typeof(ButtonWithLumen));
                yield return (parent + "/" + name + "/white", typeof(Image));
                yield return (parent + "/" + name + "/lumen", typeof(Image));
            }
        }

        // The level lists' panels that a selected level or the screen's own checks open.
        static IEnumerable<(string, Type)> levelMenuOverlays(string root)
        {
            foreach (var overlay in new[] { "buyLevelPanel", "rateView", "openDarknetView" })
                yield return (root + "/" + overlay, null);
        }

        // A star view with its five stars.
        static IEnumerable<(string, Type)> starView(string path)
        {
            yield return (path, typeof(StarView));
            foreach (var i in Enumerable.Range(1, 5))
                yield return (path + "/stars/" + i, typeof(Image));
        }

        // What every level scene holds; the UI sits on a canvas that takes the raycasts and
        // holds the minigame type buttons (Tapper, Logic, Electric) with their icons, the end
        // views, and a window of each minigame, hidden until a house opens it (named as the
        // tutorials' fields name them): the firewall game with five firewall buttons, a small
        // logic tree (root AND (leaf a, gate of leaves b and c)), and the ball game with its
        // player, stick, two points, a wall and a starting point.
        static List<(string, Type)> level(Type manager, Type ui)
        {
            const string tapper = "Canvas/LevelUIManager/firstMinigames/firstMinigame";
            const string logic = "Canvas/LevelUIManager/secondMinigames/secondMinigame", electric = "Canvas/LevelUIManager/thirdMinigames/thirdMinigame";
            var objects = new List<(string, Type)>
            {
                ("Main Camera", typeof(CameraManager)),
                ("LevelManager", manager),
                ("LevelManager", typeof(MenPooler)),
                ("Canvas", typeof(GraphicRaycaster)),
                ("Canvas/LevelUIManager", ui),
                ("Canvas/LevelUIManager/minigameTypeButtons/Tapper", typeof(TypeMinigameButton)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Tapper", typeof(Button)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Tapper/icon", typeof(Image)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Logic", typeof(TypeMinigameButton)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Logic", typeof(Button)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Logic/icon", typeof(Image)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Electric", typeof(TypeMinigameButton)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Electric", typeof(Button)),
                ("Canvas/LevelUIManager/minigameTypeButtons/Electric/icon", typeof(Image)),
                (tapper, null),
                (tapper, typeof(Animator)),
                (tapper, typeof(TapperMinigame)),
                (tapper + "/bg", typeof(Image)),
                (logic, null),
                (logic, typeof(Animator)),
                (logic, typeof(LogicMinigame)),
                (logic + "/bg", typeof(Image)),
                (logic + "/root", typeof(NodeLogicMinigame)),
                (logic + "/root/node_a", typeof(NodeLogicMinigame)),
                (logic + "/root/node_gate", typeof(NodeLogicMinigame)),
                (logic + "/root/node_gate/Text", typeof(Text)),
                (logic + "/root/node_gate/node_b", typeof(NodeLogicMinigame)),
                (logic + "/root/node_gate/node_c", typeof(NodeLogicMinigame)),
                (electric, null),
                (electric, typeof(Animator)),
                (electric, typeof(ElectricMinigame)),
                (electric + "/bg", typeof(Image)),
                (electric + "/player", typeof(Image)),
                (electric + "/player", typeof(Rigidbody2D)),
                (electric + "/player", typeof(ElectricMinigamePlayer)),
                (electric + "/joystick", typeof(VirtualJoystick)),
                (electric + "/pointObjects/point_1", typeof(CircleCollider2D)),
                (electric + "/pointObjects/point_2", typeof(CircleCollider2D)),
                (electric + "/enemyWalls/wall", typeof(Image)),
                (electric + "/beginPoints/begin", typeof(Image)),
                ("Canvas/LevelUIManager/winView", null),
                ("Canvas/LevelUIManager/loseView", null),
                ("Canvas/LevelUIManager/secretsView", null),
                ("Canvas/LevelUIManager/codesView", null),
                ("Canvas/LevelUIManager/playButton", null),
                ("LevelHouseManager", typeof(LevelHouseManager)),
                ("LevelSecretsManager", typeof(LevelSecretsManager)),
                ("LevelSpecialHouseManager", typeof(LevelSpecialHouseManager)),
            };
            foreach (var i in Enumerable.Range(1, 5))
                objects.Add((tapper + "/firewalls/" + i, typeof(Button)));
            return objects;
        }
    }
}
