/*
 * Drives the DarkNet sign-up and login screens, the menu's map tabs, reviews, spam reports,
 * deleting and editing maps, and the news. It mixes direct NetUserManager and NetLevelManager
 * calls with calls to scene managers and cells. The server runs in-process through World.Server
 * and keeps its data between tests, so newName gives every user and map a fresh unique part, and
 * the asserts filter on names or ids. Callbacks are made blocking by pumping World.RunUntil on a
 * flag or counter set inside them. The menu helpers read cells ordered by RowNumber, and settle
 * waits until paging has finished so the asserts see the whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.TableView;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using Common.Views;
using Newtonsoft.Json.Linq;
using Screens.DarkNet.Auth.Managers;
using Screens.DarkNet.Auth.Views;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Managers;
using Screens.DarkNet.Menu.Views;
using Screens.DarkNet.Menu.Views.NewCells;
using Screens.MainMenu.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// DarkNet: the account screens, the map lists of the DarkNet menu and the news, against the
// in-process server stand-in (shared by all tests, so every test makes its own users).
public class DarkNetTests
{
    /// <summary>
    /// "u" plus the first 12 hex digits of a Guid in "N" format (which has no hyphens), 13
    /// characters in all.
    /// </summary>
    static string newName() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 12); }

    /// <summary>
    /// Always reads the shared manager's current user, so after a login replaces the local user
    /// this returns the new one.
    /// </summary>
    static User user { get { return UserManager.SharedManager.currentUser; } }

    static string scene { get { return SceneManager.GetActiveScene().name; } }

    /// <summary>
    /// A minimal map with one H1 house at (0, 1, 0). Version 2 is used further down to get the "Old
    /// version" refusal, and the unique name makes the map findable by its cell label.
    /// </summary>
    static ArchiveLevel map(string title, double version = 1)
    {
        var archive = new ArchiveLevel { name = title + " " + newName(), version = version, data = new DataArchiveLevel(true), thumbnail = "AQID" };
        archive.data.houses.Add(new Screens.DarkNet.MapCreator.Models.House { prefabPath = "Prefabs/Screens/DarkNet/MapCreator/Houses/H1", originPos = new MyVector(0, 1, 0) });
        return archive;
    }

    // A new account on the server; the local user becomes it.
    static string signUp()
    {
        // The email is derived from the username, so it is unique too; every account uses the
        // password "secret", which the login steps rely on.
        string username = newName();
        bool done = false;
        NetUserManager.SharedManager.signUp(username, username + "@mail.test", "secret", () => done = true);
        World.RunUntil(() => done);
        return username;
    }

    static List<ArchiveLevel> save(params ArchiveLevel[] maps)
    {
        // All the saves start at once, and the counter waits for every callback. The same objects
        // are returned, and later asserts read the _id that saving gives them.
        int done = 0;
        foreach (var m in maps)
            NetLevelManager.SharedManager.saveLevel(m, () => done++);
        World.RunUntil(() => done == maps.Length);
        return maps.ToList();
    }

    static void publish(ArchiveLevel archive)
    {
        bool done = false;
        // The published archive passed to the callback is ignored; only completion matters here.
        NetLevelManager.SharedManager.publishLevel(archive, a => done = true);
        World.RunUntil(() => done);
    }

    static DarkNetMenuManager openMenu()
    {
        // Loads a new DarkMenu scene every time, so the manager returned is the new one.
        World.Load("DarkMenu");
        return World.Find<DarkNetMenuManager>();
    }

    static void tab(DarkNetMenuManager menu, int index)
    {
        // Goes through World.Press with the button object and typeMapsClick. Index 2 is the tab of
        // the user's own maps, whose rows are MyLevelCell.
        World.Press(menu.typeMapsButtons[index].gameObject, menu.typeMapsClick);
    }

    static List<T> rows<T>(TableView table) where T : TableViewCell
    {
        // Ordered by RowNumber, so index 0 is the first row shown wherever the cell sits in the
        // hierarchy.
        return table.GetComponentsInChildren<T>().OrderBy(c => c.RowNumber).ToList();
    }

    static List<string> names(DarkNetMenuManager menu)
    {
        return rows<ArchiveCell>(menu.table).Select(c => c.nameLabel.text).ToList();
    }

    // Runs until the table shows this map and has paged to the end (no loading row left).
    static void settle(DarkNetMenuManager menu, string shown)
    {
        World.RunUntil(() => names(menu).Contains(shown) && rows<LoadingMoreCell>(menu.table).Count == 0);
    }

    // The loading indicator that a table shows over itself.
    static bool loading(TableView table)
    {
        // Only the table's direct children are checked, matched by the "loading" name prefix and
        // their own active flag.
        return table.transform.Cast<Transform>().Any(t => t.name.StartsWith("loading") && t.gameObject.activeSelf);
    }

    static ArchiveCell cell(DarkNetMenuManager menu, ArchiveLevel archive)
    {
        // Single throws if the label is missing or shows twice, so a duplicated row fails the test
        // here.
        return rows<ArchiveCell>(menu.table).Single(c => c.nameLabel.text == archive.name);
    }

    static string fieldError(LoginInputFieldWithError field)
    {
        // A field counts as showing an error only while both its "Mistake" and "Advice" children
        // are active; it returns the advice text, or null otherwise.
        var advice = field.transform.Find("Advice");
        return field.transform.Find("Mistake").gameObject.activeSelf && advice.gameObject.activeSelf ? advice.GetComponent<Text>().text : null;
    }

    [Fact]
    public void SignUpLogInAndUploadAMapThroughTheNetManagers()
    {
        World.Fresh();
        // The 7 bitcoins set before sign-up are uploaded with the account. After signing out they
        // are set to 0, and the login brings the 7 back from the server.
        user.countBitcoins = 7;
        string username = signUp();
        Assert.True(user.isAuth());
        Assert.Equal(username, user.username);
        // The sign-up mark is what later makes the menu show its zero-money notice once.
        Assert.True(UserManager.isSignedUp);

        user.signOut();
        user.countBitcoins = 0;
        bool loggedIn = false;
        NetUserManager.SharedManager.login(username, "secret", () => loggedIn = true);
        World.RunUntil(() => loggedIn);
        Assert.True(user.isAuth());
        Assert.Equal(7, user.countBitcoins);

        var archive = save(map("first"))[0];
        Assert.NotNull(archive._id);
        Assert.Equal(username, archive.user.username);

        List<ArchiveLevel> mine = null;
        // Page 0 of the user's own maps holds only the map just saved, because the account is new.
        NetLevelManager.SharedManager.getLevelsByType(TypeMaps.my, 0, list => mine = list);
        World.RunUntil(() => mine != null);
        Assert.Equal(archive._id, Assert.Single(mine)._id);
        World.NoErrors();
    }

    [Fact]
    public void AuthChecksItsFieldsAndShowsTheServersRefusals()
    {
        World.Fresh();
        string taken = signUp();
        user.signOut();
        World.Load("Auth");
        var auth = World.Find<AuthManager>();
        Assert.False(auth.errorLoginView.activeSelf);
        // Passing false shows the sign-up view and hides the login view.
        auth.changeVisibleLoginScreen(false);
        Assert.True(auth.signUpView.activeSelf);
        Assert.False(auth.loginView.activeSelf);

        // Only the first empty field is marked; typing in it clears the mark.
        auth.signUpClick();
        // A click with every field empty marks only the login field; the password field stays
        // clear.
        Assert.Equal("Fill in this field", fieldError(auth.signUpLoginText));
        Assert.Null(fieldError(auth.signUpPasswordText));
        auth.signUpLoginText.text = taken;
        Assert.Null(fieldError(auth.signUpLoginText));
        auth.signUpPasswordText.text = "pw";
        auth.signUpEmailText.text = "someone@mail";
        // "someone@mail" is refused locally as an invalid email.
        auth.signUpClick();
        Assert.Equal("Invalid email", fieldError(auth.signUpEmailText));

        auth.signUpEmailText.text = newName() + "@mail.test";
        auth.signUpClick();
        // The server's refusal arrives asynchronously, so the test waits until the field shows it.
        World.RunUntil(() => fieldError(auth.signUpLoginText) != null);
        Assert.Equal("This username is taken", fieldError(auth.signUpLoginText));
        auth.signUpLoginText.text = newName();
        // The email of the already taken account is refused by the server in the same way.
        auth.signUpEmailText.text = taken + "@mail.test";
        auth.signUpClick();
        World.RunUntil(() => fieldError(auth.signUpEmailText) != null);
        Assert.Equal("This email is already used", fieldError(auth.signUpEmailText));
        // Neither sign-up attempt logs the user in.
        Assert.False(user.isAuth());

        auth.changeVisibleLoginScreen(true);
        Assert.True(auth.loginView.activeSelf);
        auth.loginClick();
        Assert.Equal("Fill in this field", fieldError(auth.signInLoginText));
        auth.signInLoginText.text = taken;
        auth.signInPasswordText.text = "wrong";
        auth.loginClick();
        // A wrong password shows the error view, which hides itself about 5 seconds later while
        // the Auth scene stays open.
        World.RunUntil(() => auth.errorLoginView.activeSelf);
        Engine.Run(5.1f);
        Assert.False(auth.errorLoginView.activeSelf);
        Assert.Equal("Auth", scene);

        var password = auth.signInPasswordText;
        // Each call to changeVisibleLoginScreen's companion changeTypeVisiblePassword switches
        // between Password and Standard.
        password.contentType = InputField.ContentType.Password;
        password.changeTypeVisiblePassword();
        Assert.Equal(InputField.ContentType.Standard, password.contentType);
        password.changeTypeVisiblePassword();
        Assert.Equal(InputField.ContentType.Password, password.contentType);
        World.NoErrors();
    }

    [Fact]
    public void SignUpOnTheAuthScreenOpensTheDarkMenuWithTheZeroMoneyNoticeOnce()
    {
        World.Fresh();
        World.Load("Auth");
        // Zero bitcoins together with the sign-up mark is what gets the zero-money notice shown on
        // arrival.
        user.countBitcoins = 0;
        var auth = World.Find<AuthManager>();
        string username = newName();
        auth.signUpLoginText.text = username;
        auth.signUpPasswordText.text = "secret";
        auth.signUpEmailText.text = username + "@mail.test";
        auth.signUpClick();
        World.RunUntil(() => scene == "DarkMenu");
        // A short run lets the menu show its overlays before they are checked.
        Engine.Run(0.2f);

        Assert.Equal(username, user.username);
        Assert.True(user.isAuth());
        var menu = World.Find<DarkNetMenuManager>();
        // The notice is shown once, and no other overlay: showing it clears the sign-up mark.
        Assert.True(menu.isZeroView.activeSelf);
        // None of the other overlays opens together with the notice.
        Assert.False(menu.exitView.activeSelf || menu.deleteConfirm.activeSelf || menu.feedbackView.gameObject.activeSelf || menu.spamView.gameObject.activeSelf);
        Assert.False(UserManager.isSignedUp);
        menu.clickHideZeroView();
        Assert.False(menu.isZeroView.activeSelf);
        Map.WaitFor("DarkMenu");
        // A newly opened menu doesn't show the notice again, because the mark has been cleared.
        Assert.False(openMenu().isZeroView.activeSelf);
        World.NoErrors();
    }

    [Fact]
    public void DarkNetButtonOpensAuthWithoutATokenAndTheMenuWithOne()
    {
        World.Fresh();
        World.Load("MainMenu");
        var main = World.Find<MainMenuManager>();
        // Without a login, the click only sets the "showAlert" animator flag, which clears after
        // about 5 seconds; the scene doesn't change.
        main.clickDarkNet();
        Assert.True(main.darknetAvailable.GetBool("showAlert"));
        Engine.Run(5.1f);
        Assert.False(main.darknetAvailable.GetBool("showAlert"));
        Assert.Equal("MainMenu", scene);

        user.addPassedLevel(new PassedLevelData("chapter_1", "level_02"));
        string username = signUp();
        double serverMoney = user.countBitcoins;
        user.signOut();
        // The local money is raised by 50 after signing out. The login then overwrites it with the
        // server's value instead of merging the two.
        user.countBitcoins = serverMoney + 50;
        main.clickDarkNet();
        World.RunUntil(() => scene == "Auth");

        // Logging in replaces the local user with the server's.
        var auth = World.Find<AuthManager>();
        // The username and password filled in here are the ones that signUp created.
        auth.signInLoginText.text = username;
        auth.signInPasswordText.text = "secret";
        auth.loginClick();
        World.RunUntil(() => scene == "DarkMenu");
        Assert.True(user.isAuth());
        Assert.Equal(serverMoney, user.countBitcoins);

        World.Find<DarkNetMenuManager>().backClick();
        // Going back loads MainMenu at once.
        Assert.Equal("MainMenu", scene);
        // With a token, the DarkNet button goes straight to the menu without passing through Auth.
        main.clickDarkNet();
        Engine.Run(0.2f);
        Assert.Equal("DarkMenu", scene);
        World.NoErrors();
    }

    [Fact]
    public void MapListsShowTopRecentAndMyMapsAndPageThroughTheLoadingRow()
    {
        World.Fresh();
        signUp();
        // More than a page of own maps; the last one is published.
        var mine = save(Enumerable.Range(0, Stubs.GameServer.PageSize + 1).Select(i => map("map")).ToArray());
        var shared = mine.Last();
        publish(shared);
        var menu = openMenu();

        settle(menu, shared.name);
        // The first tab shows exactly one of these maps, which settle has already shown to be the
        // published one.
        Assert.Single(names(menu).Intersect(mine.Select(m => m.name)));

        tab(menu, 1);
        settle(menu, shared.name);
        // The map just published is the first row of tab 1.
        Assert.Equal(shared.name, names(menu)[0]);
        Assert.Single(names(menu).Intersect(mine.Select(m => m.name)));
        // The active "lumen" child marks the selected tab button.
        Assert.True(menu.typeMapsButtons[1].transform.Find("lumen").gameObject.activeSelf);
        Assert.False(menu.typeMapsButtons[0].transform.Find("lumen").gameObject.activeSelf);

        // Leaving the tab and coming back while its next page is on the way asks for that page
        // once, so no map is listed twice.
        tab(menu, 2);
        // Switching 2 → 0 → 2 fast returns to tab 2 while its second page is still pending.
        tab(menu, 0);
        tab(menu, 2);
        settle(menu, shared.name);
        var shown = rows<MyLevelCell>(menu.table);
        // The sorted names of all PageSize + 1 maps have to match the shown rows exactly, so any
        // map listed twice makes the sequences differ.
        Assert.Equal(mine.Select(m => m.name).OrderBy(n => n), shown.Select(c => c.nameLabel.text).OrderBy(n => n));
        World.NoErrors();
    }

    [Fact]
    public void ReviewsArePagedAndAMapAndAReviewCanBeReported()
    {
        World.Fresh();
        string author = signUp();
        var rated = save(map("rated"))[0];
        publish(rated);
        bool done = false;
        // The author rates his own map, which gives the reviews list a single entry.
        NetLevelManager.SharedManager.rate(rated, new Rate { stars = 4, comment = "nice" }, () => done = true);
        World.RunUntil(() => done);
        var menu = openMenu();
        tab(menu, 1);
        settle(menu, rated.name);

        var asked = new List<string>();
        // The server logs every request line. The list is locked on write and read because the
        // callback may run off the test thread.
        World.Server.Log = line => { lock (asked) asked.Add(line); };
        cell(menu, rated).showReviewsClick();
        var feedback = menu.feedbackView;
        Assert.True(feedback.gameObject.activeSelf);
        // The loading row shown again while its page is on the way (as a scroll shows it) asks
        // for that page once.
        World.RunUntil(() => rows<LoadingMoreCell>(feedback.tableView).Count == 1);
        // Reloading while the loading row is shown must not send a second request for that page.
        feedback.tableView.ReloadData();
        World.RunUntil(() => rows<RateCell>(feedback.tableView).Count == 1 && rows<LoadingMoreCell>(feedback.tableView).Count == 0);
        // The trailing space keeps, for example, "skip=10" from matching "skip=1".
        lock (asked) Assert.Single(asked, l => l.Contains("/listRates?skip=1 "));
        var review = rows<RateCell>(feedback.tableView)[0];
        // The review cell shows the reviewer's username and the comment.
        Assert.Equal(author, review.nameLabel.text);
        Assert.Equal("nice", review.descriptionLabel.text);

        var spam = menu.spamView;
        review.spamClick();
        Assert.True(spam.gameObject.activeSelf);
        // The send button stays disabled until a reason is typed and updateText is called.
        Assert.False(spam.sendButton.interactable);
        spam.reasonSpamText.text = "rude";
        spam.updateText();
        Assert.True(spam.sendButton.interactable);
        spam.sendClick();
        World.RunUntil(() => !spam.gameObject.activeSelf);
        feedback.closeClick();
        Assert.False(feedback.gameObject.activeSelf);

        // A new report starts empty.
        cell(menu, rated).spamClick();
        // After the first report was sent, the reason field is empty again.
        Assert.Equal("", spam.reasonSpamText.text);
        spam.reasonSpamText.text = "copied";
        spam.updateText();
        spam.sendClick();
        World.RunUntil(() => !spam.gameObject.activeSelf);

        // The first report, made from a review, has a "field" starting with "rate"; the second,
        // made from the map cell, has "level".
        var reports = World.Server.SpamReports.Where(r => (string)r["level"] == rated._id).ToList();
        Assert.Equal(2, reports.Count);
        Assert.StartsWith("rate", (string)reports[0]["field"]);
        Assert.Equal("rude", (string)reports[0]["text"]);
        Assert.Equal("level", (string)reports[1]["field"]);
        Assert.Equal("copied", (string)reports[1]["text"]);

        // Without the server the reviews stop loading and say so.
        World.Server.Stop();
        // With the server stopped, opening the reviews fails.
        cell(menu, rated).showReviewsClick();
        // The test waits until RestClient has no request pending, so the failure has been fully
        // handled.
        World.RunUntil(() => Proyecto26.RestClient.Pending == 0);
        var error = World.Find<ErrorView>();
        Assert.True(error.gameObject.activeInHierarchy);
        Assert.Equal("Server error", error.titleLabel.text);
        // The failed load hides the table's loading indicator and shows the error view instead.
        Assert.False(loading(feedback.tableView));
        World.NoErrors();
    }

    [Fact]
    public void WithoutTheServerTheMapListSaysSoInsteadOfLoading()
    {
        World.Fresh();
        // Together with loading MainMenu, this passed level leads to the daily bitcoin that the
        // wait below expects. The wait runs before stopping the server so that the daily bitcoin
        // request isn't the one that fails.
        user.addPassedLevel(new PassedLevelData("chapter_1", "level_02"));
        signUp();
        World.Load("MainMenu");
        World.RunUntil(() => user.countBitcoins == 1);
        World.Server.Stop();

        World.Find<MainMenuManager>().clickDarkNet();
        Map.WaitFor("DarkMenu");
        var menu = World.Find<DarkNetMenuManager>();
        var error = World.Find<ErrorView>();
        Assert.True(error.gameObject.activeInHierarchy);
        Assert.Equal("Server error", error.titleLabel.text);
        // Neither the map table nor the news table is left with its loading indicator active after
        // the failure.
        Assert.False(loading(menu.table));
        Assert.False(loading(World.Find<Screens.DarkNet.Menu.Views.NewsView>().tableView));
        error.okClick();
        // Switching tabs after the error has been dismissed doesn't bring the loading indicator
        // back.
        tab(menu, 2);
        Assert.False(loading(menu.table));
        World.NoErrors();
    }

    [Fact]
    public void MyMapsAreDeletedAfterTheConfirmAndEditedInTheMapCreatorWhileUnpublished()
    {
        World.Fresh();
        signUp();
        var maps = save(map("kept"), map("dropped"), map("public"));
        publish(maps[2]);
        var menu = openMenu();
        tab(menu, 2);
        settle(menu, maps[2].name);

        var published = (MyLevelCell)cell(menu, maps[2]);
        // A published map can't be edited or deleted, its publish button is hidden, and the
        // "published" marker is shown.
        Assert.False(published.editButton.interactable);
        Assert.False(published.deleteButton.interactable);
        Assert.False(published.publishButton.gameObject.activeSelf);
        Assert.True(published.published.activeSelf);
        var dropped = (MyLevelCell)cell(menu, maps[1]);
        Assert.True(dropped.editButton.interactable && dropped.deleteButton.interactable && dropped.publishButton.gameObject.activeSelf);
        Assert.False(dropped.published.activeSelf);

        Assert.False(menu.deleteConfirm.activeSelf);
        // Deleting asks for confirmation first; "no" closes the prompt and keeps the map.
        dropped.deleteClick();
        Assert.True(menu.deleteConfirm.activeSelf);
        menu.clickNoDelete();
        Assert.False(menu.deleteConfirm.activeSelf);
        dropped.deleteClick();
        menu.clickYesDelete();
        World.RunUntil(() => !names(menu).Contains(maps[1].name));
        // The row goes away only after the server has deleted the map, leaving the other two rows.
        Assert.Equal(2, names(menu).Count);
        List<ArchiveLevel> onServer = null;
        NetLevelManager.SharedManager.getLevelsByType(TypeMaps.my, 0, list => onServer = list);
        World.RunUntil(() => onServer != null);
        Assert.DoesNotContain(onServer, m => m._id == maps[1]._id);

        ((MyLevelCell)cell(menu, maps[0])).editClick();
        // Edit opens MapCreator with ArchiveLevel.currentArchive set to that map and its one
        // house.
        World.RunUntil(() => scene == "MapCreator");
        Engine.Run(0.2f);
        Assert.Equal(maps[0]._id, ArchiveLevel.currentArchive._id);
        Assert.Single(ArchiveLevel.currentArchive.data.houses);

        // Back in the menu, the list of the menu that was left puts no rows in the new one.
        World.Find<Screens.DarkNet.MapCreator.Managers.MapCreatorManager>().clickClose();
        // Closing the map creator returns to DarkMenu, which then has a new manager.
        Map.WaitFor("DarkMenu");
        menu = World.Find<DarkNetMenuManager>();
        tab(menu, 2);
        settle(menu, maps[2].name);
        Assert.Equal(new[] { maps[0].name, maps[2].name }.OrderBy(n => n), names(menu).OrderBy(n => n));
        // No cell belonging to the menu that was left stays behind at the root of the scene.
        Assert.Empty(SceneManager.GetActiveScene().GetRootGameObjects().Where(o => o.GetComponent<TableViewCell>() != null));
        ((MyLevelCell)cell(menu, maps[0])).deleteClick();
        menu.clickYesDelete();
        World.RunUntil(() => !names(menu).Contains(maps[0].name));
        // The confirm-and-delete step also works from the new menu, leaving only the public map.
        Assert.Equal(new[] { maps[2].name }, names(menu));
        World.NoErrors();
    }

    [Fact]
    public void AccountViewSignsOutToTheMainMenuAndTheNextUserHasOnlyHisOwnMaps()
    {
        World.Fresh();
        signUp();
        save(map("mine"));
        var menu = openMenu();
        // User.myMaps fills once the menu has loaded the own maps.
        World.RunUntil(() => User.myMaps.items.Count == 1);
        Assert.False(menu.exitView.activeSelf);
        menu.userClick();
        // The user button opens the exit view, and clicking its background closes it.
        Assert.True(menu.exitView.activeSelf);
        menu.backgroundUserViewClick();
        Assert.False(menu.exitView.activeSelf);
        menu.signOutClick();
        // Signing out loads MainMenu at once.
        Assert.Equal("MainMenu", scene);
        Assert.False(user.isAuth());
        // A new UserManager also reads a signed-out user, so the sign-out is stored and not just
        // held in memory.
        Assert.False(new UserManager().currentUser.isAuth());

        signUp();
        openMenu();
        World.RunUntil(() => User.myMaps.isLoaded);
        // The next account starts with an empty myMaps list, so the previous user's maps don't
        // carry over.
        Assert.Empty(User.myMaps.items);
        World.NoErrors();
    }

    // The CustomLevel scene's own start is the custom-map tests' part: here only what the menu hands it.
    static CustomMapSetupManager played(ArchiveLevel archive)
    {
        // A single step after the scene loads is enough for the setup manager to hold the archive
        // handed over by the menu.
        World.RunUntil(() => scene == "CustomLevel");
        Engine.Step();
        var setup = World.Find<CustomMapSetupManager>();
        Assert.Equal(archive._id, setup.currentArchive._id);
        Assert.Single(setup.currentArchive.data.houses);
        return setup;
    }

    [Fact]
    public void PlayPublishAndRandomOpenTheMapDataInTheCustomLevelAndANewerFormatIsRefused()
    {
        World.Fresh();
        signUp();
        var maps = save(map("mine"), map("newer", 2), map("shared"));
        publish(maps[2]);
        var menu = openMenu();
        tab(menu, 2);
        settle(menu, maps[2].name);
        // The main menu loaded behind asks the server for the daily bitcoin; until the reply its loading indicator keeps the error view from showing.
        World.RunUntil(() => user.countBitcoins == 1);

        // A map with version 2 is refused with "Old version", and the menu stays open.
        cell(menu, maps[1]).playClick();
        Engine.Run(0.5f);
        var error = World.Find<ErrorView>();
        Assert.True(error.gameObject.activeInHierarchy);
        Assert.Equal("Old version", error.titleLabel.text);
        error.okClick();
        Assert.False(error.gameObject.activeInHierarchy);
        Assert.Equal("DarkMenu", scene);

        // An own unpublished map plays as a test run.
        cell(menu, maps[0]).playClick();
        // The unpublished map is in testing mode and not in publishing mode.
        var setup = played(maps[0]);
        Assert.True(setup.levelUIManger.isTesting);
        Assert.False(setup.levelUIManger.isPublishing);

        menu = openMenu();
        tab(menu, 2);
        settle(menu, maps[0].name);
        ((MyLevelCell)cell(menu, maps[0])).publishClick();
        // The publish button opens the same map as a publishing run.
        setup = played(maps[0]);
        Assert.True(setup.levelUIManger.isPublishing);
        Assert.False(setup.levelUIManger.isTesting);

        // A random level is a public map with its data, played in neither testing nor publishing
        // mode.
        openMenu().randomLevelClick();
        World.RunUntil(() => scene == "CustomLevel");
        Engine.Step();
        setup = World.Find<CustomMapSetupManager>();
        Assert.True(setup.currentArchive.isPublic);
        Assert.NotNull(setup.currentArchive.data);
        Assert.False(setup.levelUIManger.isTesting || setup.levelUIManger.isPublishing);
    }

    [Fact]
    public void NewsListTheLanguagesMessagesAndEmailOffers()
    {
        World.Fresh();
        // Setting a Russian system language makes the news requests use lang=ru, so the "en" item
        // is never listed.
        Application.systemLanguage = SystemLanguage.Russian;
        string id = newName();
        World.Server.AddNews("ru", new JObject { ["type"] = 0, ["title"] = "title " + id, ["message"] = "text " + id });
        World.Server.AddNews("en", new JObject { ["type"] = 0, ["title"] = "english " + id, ["message"] = "-" });
        World.Server.AddNews("ru", new JObject { ["type"] = 1, ["title"] = "write " + id, ["message"] = "-", ["email"] = "maps@game.test", ["subject"] = "My map", ["textButton"] = "Send" });
        World.Server.AddNews("ru", new JObject { ["type"] = 2, ["title"] = "later " + id, ["message"] = "-" });
        var asked = new List<string>();
        World.Server.Log = line => { lock (asked) asked.Add(line); };
        // The scene is loaded directly here, not through openMenu.
        SceneManager.LoadSceneAsync("DarkMenu", LoadSceneMode.Single);
        World.RunUntil(() => scene == "DarkMenu");
        var news = World.Find<Screens.DarkNet.Menu.Views.NewsView>().tableView;
        // The loading row shown again while the older news are on the way (as a scroll shows it)
        // asks for them once.
        World.RunUntil(() => rows<LoadingMoreCell>(news).Count == 1);
        // Reloading while the loading row is shown must not ask for the older news a second time.
        news.ReloadData();
        World.RunUntil(() => rows<MessageCell>(news).Any(c => c.titleDescription.text == "later " + id) && rows<LoadingMoreCell>(news).Count == 0);
        // The trailing space stops longer skip values from matching.
        lock (asked) Assert.Single(asked, l => l.Contains("/news/list?lang=ru&skip=3 "));

        // Oldest at the top, the newest at the bottom; an unknown type shows as a message.
        var shown = rows<MessageCell>(news).Where(c => c.titleDescription.text.EndsWith(id)).ToList();
        // The type 2 item appears as a plain message cell after the other two.
        Assert.Equal(new[] { "title", "write", "later" }, shown.Select(c => c.titleDescription.text.Split(' ')[0]));
        Assert.Equal("text " + id, shown[0].textDescription.text);
        // Only the type 1 item becomes a SendEmailCell; its button label comes from "textButton".
        Assert.Equal(new[] { false, true, false }, shown.Select(c => c is SendEmailCell));
        var offer = (SendEmailCell)shown[1];
        Assert.Equal("Send", offer.textButton.text);

        var output = new StringWriter();
        var console = Console.Out;
        // The console is redirected to capture the OpenURL line, and the finally block restores it
        // even if the click throws.
        Console.SetOut(output);
        try { offer.sendEmailClick(); }
        finally { Console.SetOut(console); }
        // The subject is URL-encoded, so the space in "My map" becomes %20.
        Assert.Contains("OpenURL: mailto:maps@game.test?subject=My%20map", output.ToString());
        World.NoErrors();
    }

    [Fact]
    public void MoneyAndProgressGoToTheServerOnlyWithAToken()
    {
        World.Fresh();
        bool done = false;
        user.countBitcoins = 3;
        // Without a token the money is added locally and the callback runs at once: 3 + 2 = 5, and
        // a new UserManager reads the stored 5.
        NetUserManager.SharedManager.updateUserMoney(2, () => done = true);
        Assert.True(done);
        Assert.Equal(5, new UserManager().currentUser.countBitcoins);

        string username = signUp();
        // After sign-up the local value is ignored: the 5 uploaded at sign-up plus 2 on the server
        // gives 7, not 102.
        user.countBitcoins = 100;
        done = false;
        NetUserManager.SharedManager.updateUserMoney(2, () => done = true);
        World.RunUntil(() => done);
        Assert.Equal(7, user.countBitcoins);

        // With a token, updateUserData uploads the passed level to the server.
        user.addPassedLevel(new PassedLevelData("chapter_1", "level_3"));
        done = false;
        NetUserManager.SharedManager.updateUserData(() => done = true);
        World.RunUntil(() => done);
        user.signOut();
        user.passedLevels.Clear();
        done = false;
        // Without a token, the update finishes at once, so the cleared local progress is never
        // sent.
        NetUserManager.SharedManager.updateUserData(() => done = true);
        Assert.True(done);
        // The login callback sets done back to false, and the login brings level_3 back from the
        // server.
        NetUserManager.SharedManager.login(username, "secret", () => done = false);
        World.RunUntil(() => !done);
        Assert.Contains(user.passedLevels, l => l.levelId == "level_3");
        World.NoErrors();
    }
}
