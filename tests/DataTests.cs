/*
 * Checks the game's chapter, modification, localization and chat data, and its save file, through
 * the game's own readers and managers. Each test starts with World.Fresh, which gives it an empty
 * engine, its own data folder and server, and cleared singletons. Each test ends with
 * World.NoErrors, so an error the engine logged also fails the test. The Abilities helper reads
 * ability settings out of the modification configs by reflection. Its tab and name pairs drive
 * both the localization keys and the lookups by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Managers;
using Common.Models;
using Config;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Ability = Config.Ability;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's data files, read through the game's own readers, hold what the game relies on.
public class DataTests
{
    /// <summary>
    /// Shared by the localization and chat tests, which switch to each language in this order.
    /// </summary>
    static readonly string[] languages = { "ru", "en" };

    [Fact]
    public void EveryLevelOfTheChaptersLoadsWithWhatTheGameReadsFromIt()
    {
        World.Fresh();
        var config = ChapterConfig.SharedConfig;
        Assert.Equal(new[] { "chapter_1", "endless" }, config.chapters.Select(c => c.id));
        // A level id that is unknown in a known chapter gives null, but an unknown chapter throws,
        // so both cases are pinned here.
        Assert.Null(config.getLevelByChapterAndLevelIds("chapter_1", "no_such_level"));
        Assert.Throws<NullReferenceException>(() => config.getLevelByChapterAndLevelIds("no_such_chapter", "level_01"));
        // The levels the game names in its code.
        foreach (var id in "level_01 level_02 level_1 level_2 level_4 level_5 level_6 level_7 level_8".Split(' '))
            Assert.NotNull(config.getLevelByChapterAndLevelIds("chapter_1", id));
        Assert.NotNull(config.getLevelByChapterAndLevelIds("endless", "endless_1"));
        Assert.NotNull(config.getLevelByChapterAndLevelIds("endless", "endless_5"));

        var abilities = Abilities(Modification.SharedConfig.virus).Select(a => a.name).ToList();
        // A passed level of the chapter opens the next one; survival levels open none.
        var chain = config.chapters[0].levels;
        // Each level's next id must be the id of the level after it, and the last one's must be
        // null: levels a, b, c must give b, c, null.
        Assert.Equal(chain.Skip(1).Select(l => l.id).Append(null), chain.Select(l => l.nextLevelId));
        Assert.All(config.chapters[1].levels, l => Assert.Null(l.nextLevelId));
        foreach (var chapter in config.chapters)
        {
            foreach (var description in chapter.levels)
            {
                var level = Level.initFromConfigLevel(chapter.id, description);
                // Compared as one tuple, so a failure shows all three values at once.
                Assert.Equal((chapter.id, description.id, description.nameScene), (level.chapterId, level.levelId, level.nameScene));
                Assert.False(level.isSetup);
                Assert.Equal(chapter.id == "endless", level.isEndless);
                Assert.StartsWith("leaderboard_", level.leaderboardId);
                // Every code a level hides or makes available must be one of the virus ability
                // names, which are the config's field names in lower case.
                Assert.Subset(abilities.ToHashSet(), level.hiddenAbilities.Concat(level.availableCodes).ToHashSet());
            }
        }
        World.NoErrors();
    }

    [Fact]
    public void BothLanguagesLocalizeEveryKeyTheConfigsAndTheMenusName()
    {
        World.Fresh();
        var keys = new List<string> { "endless.description", "common.notification.title", "common.notification.message",
            "common.errors.save", "common.errors.server", "common.errors.unknown", "common.errors.version", "usermodif.skins.description" };
        // Yields advices.advice1 through advices.advice13.
        keys.AddRange(Enumerable.Range(1, 13).Select(i => "advices.advice" + i));
        keys.AddRange(new[] { "firewall", "logic", "ball" }.SelectMany(m => new[] { "helpview." + m + ".title", "helpview." + m + ".description" }));
        // Each level contributes its name and description keys, and each chapter its own name key.
        keys.AddRange(ChapterConfig.SharedConfig.chapters.SelectMany(c => c.levels.SelectMany(l => new[] { l.name, l.description }).Append(c.name)));
        var virus = Abilities(Modification.SharedConfig.virus).Select(a => a.ability);
        var player = Abilities(Config.UserModification.SharedConfig).Select(a => a.ability).Concat(Config.UserModification.SharedConfig.thirdMinigame.skins);
        foreach (var ability in virus.Concat(player))
        {
            // Empty keys are left out, because not every ability has a description or a profit
            // text.
            keys.AddRange(new[] { ability.title, ability.descriptionKey, ability.profitKey }.Where(k => k != ""));
            // Each per-level array must hold at least one entry for every level up to maxLevel.
            Assert.All(new[] { ability.prices.Length, ability.profits.Length, ability.duration.Length }, n => Assert.True(n >= ability.maxLevel));
        }

        // The player's upgrades are found by the names the config gives them.
        var user = UserManager.SharedManager.currentUser;
        // A fresh Level's virus must resolve every tab and lowercased name that the config
        // declares.
        foreach (var (tab, name, _) in Abilities(Modification.SharedConfig.virus))
            Assert.NotNull(new Level().virus.getAbilityByName(tab, name));
        foreach (var (tab, name, _) in Abilities(Config.UserModification.SharedConfig))
            Assert.NotNull(user.modification.getAbilityByName(tab, name));

        foreach (var language in languages)
        {
            LocalizationManager.SharedManager.changeLangTo(language);
            // A key that comes back unchanged counts as untranslated.
            Assert.All(keys, key => Assert.NotEqual(key, LocalizationManager.SharedManager.getLocalizeStringByKey(key)));
        }
        World.NoErrors();
    }

    [Fact]
    public void TheChatSpeaksBothLanguagesAtEveryUpgradeLevel()
    {
        World.Fresh();
        var go = new GameObject("Chat");
        var text = go.AddComponent<Text>();
        var chat = go.AddComponent<Chat>();
        chat.scrollRect = new GameObject("scroll");
        chat.scrollRect.AddComponent<ScrollRect>();
        chat.notReadImage = new GameObject("notRead").AddComponent<Image>();
        chat.chatAnimator = go.AddComponent<Animator>();
        // One frame runs after the components are added, before a current level exists.
        Engine.Step();
        Level.CurrentLevel = new Level { infectedPhones = 1 };
        // The profit upgrades are set so that messages depending on upgrade level have values to
        // fill in.
        Level.CurrentLevel.virus.profit.theft.currentLevel = Level.CurrentLevel.virus.profit.spam.currentLevel = Level.CurrentLevel.virus.profit.control.currentLevel = 3;

        var said = new List<string>();
        foreach (var language in languages)
        {
            LocalizationManager.SharedManager.changeLangTo(language);
            // Messages are loaded again after each language switch, so they come in the new
            // language.
            chat.initDataMessages("chapter_1", "level_1");
            // The text is cleared so that each entry of said holds only one language's output.
            text.text = "";
            for (int i = 0; i < 20; i++)
                chat.showNewMessage();
            // A leftover placeholder means a message was shown without its value filled in.
            Assert.DoesNotContain("{0}", text.text);
            said.Add(text.text);
        }
        // Identical output would mean the language switch changed nothing.
        Assert.NotEqual(said[0], said[1]);
        Assert.All(said, s => Assert.Contains("<color=", s));
        World.NoErrors();
    }

    [Fact]
    public void AnUnreadableUserFileIsKeptAsideBeforeANewUserIsSaved()
    {
        World.Fresh();
        // The same path is checked again after the restart, because Restart keeps the data folder.
        var path = Application.persistentDataPath + "/user.hack";
        UserManager.SharedManager.saveCurrentUser();
        // Keeping only the first 300 bytes makes the saved user unreadable.
        var broken = File.ReadAllBytes(path).Take(300).ToArray();
        File.WriteAllBytes(path, broken);
        World.Restart();
        Assert.NotNull(UserManager.SharedManager.currentUser);
        // The unreadable bytes must survive unchanged in the backup, even though a new user now
        // exists.
        Assert.Equal(broken, File.ReadAllBytes(path + ".bak"));
        World.NoErrors();
    }

    // The abilities of a modification config: tab, name and settings of each.
    static IEnumerable<(string tab, string name, Ability ability)> Abilities(object config)
    {
        // Each instance field of the config is a tab. Each field of the tab's type that holds an
        // Ability yields the tab's name, the field's name in lower case, and the Ability's value:
        // a field Theft yields the name theft.
        foreach (var tab in config.GetType().GetFields().Where(f => !f.IsStatic))
            foreach (var field in tab.FieldType.GetFields().Where(f => typeof(Ability).IsAssignableFrom(f.FieldType)))
                yield return (tab.Name, field.Name.ToLower(), (Ability)field.GetValue(tab.GetValue(config)));
    }
}
