/*
 * Drives App6 end to end against an app-builder service that the fixture starts once per class,
 * with one account and one private app built from Form. Each test gets its own SQLite file and a
 * new App. It then works the pages through FormsHost taps, typing, dialog answers and screen text,
 * and checks the tblAllApps rows directly. The database path and the service link prefix are
 * static fields shared by every test, and the assembly disables test parallelization for that
 * reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using App6;
using App6.baza;
using App6.func;
using SQLite;
using Xamarin.Forms;
using Xunit;

public class AppBuilderServiceFixture : IDisposable
{
    /// <summary>
    /// The fixture registers the private app under this key, so GetByKey with it is answered with
    /// the Skladiste app, while nokey is refused.
    /// </summary>
    public const string Key = "k3y";

    // A form as the wizard writes it: a title label, a field's label and input, a button, a picture and the grid.
    public const string Form = "<form><background>rgb(255, 255, 255)</background>" +
        "<LABEL><name>lblNameApp</name><text>Skladiste</text><left>30px</left><top>10px</top><textcolor>rgb(23, 63, 168)</textcolor><width>200px</width><height>25px</height></LABEL>" +
        "<LABEL><name>lblItem</name><text>Item</text><left>30px</left><top>40px</top><textcolor>rgb(129, 129, 129)</textcolor><width>70px</width><height>25px</height></LABEL>" +
        "<INPUT><name>inputItem</name><type>text</type><left>120px</left><top>40px</top><textcolor>rgb(129, 129, 129)</textcolor><backgroundcolor>rgb(255, 255, 255)</backgroundcolor><width>120px</width><height>25px</height></INPUT>" +
        "<BUTTON><name>btnInsert</name><text>Insert</text><left>2px</left><icon> </icon><top>70px</top><textcolor>rgb(129, 129, 129)</textcolor><width>76px</width><height>25px</height><event> ON CLICK|INSERT INTO DB||+|dbConINSERT|||</event></BUTTON>" +
        "<IMG><name>img1</name><src>AAECAwQ=</src><fit>natural</fit><left>10px</left><top>110px</top><width>240px</width><height>100px</height></IMG>" +
        "<DIV><name>TABLE1</name><tip>grid</tip><columns><column>Item;Item;50%</column><column>Qty;Qty;50%</column></columns><left>2px</left><top>220px</top><width>255px</width><height>250px</height></DIV>" +
        "<I><name>iID</name><Type>int</Type><Value></Value><left>10px</left><top>500px</top></I></form>";

    /// <summary>
    /// Temporary file that holds Form for the service to read; Dispose deletes it after stopping
    /// the service.
    /// </summary>
    readonly string formFile = Path.GetTempFileName();
    readonly AppBuilderService service;

    public AppBuilderServiceFixture()
    {
        File.WriteAllText(formFile, Form);
        // The private-app argument joins the key, the app name and the form file with colons,
        // which is why the tests look for Skladiste in the lists and on the run page.
        service = AppBuilderService.Start("--account", "ana:tajna", "--private", Key + ":Skladiste:" + formFile);
    }

    public void Dispose()
    {
        service.Dispose();
        File.Delete(formFile);
    }

    // The pages answer the service on their own time: wait for what the user would see.
    public static void WaitFor(Func<bool> done, string what)
    {
        // Polls every 20 ms and gives up after 15 seconds with a TimeoutException naming what was
        // awaited. The deadline is checked only after a failed try, so a check that passes at the
        // last moment still counts.
        for (var end = DateTime.Now.AddSeconds(15); !Try(done); Thread.Sleep(20))
        {
            if (DateTime.Now > end) throw new TimeoutException("waited for " + what);
        }
    }

    static bool Try(Func<bool> done)
    {
        // A check that throws InvalidOperationException counts as not done and is tried again; any
        // other exception ends the wait.
        try { return done(); }
        catch (InvalidOperationException) { return false; }
    }

    // With the service's host name unreachable for the call.
    public static void Offline(Action action)
    {
        // The prefix is restored in finally, so later calls reach the service again even if the
        // action throws. The action must therefore read the prefix before it returns, since the
        // answer is awaited only after the prefix is back.
        var prefix = _const.link_prefix;
        _const.link_prefix = "https://app-builder.invalid/APP";
        try { action(); }
        finally { _const.link_prefix = prefix; }
    }
}

public class AppBuilderTests : IClassFixture<AppBuilderServiceFixture>, IDisposable
{
    /// <summary>
    /// Each test gets a fresh database file, because xUnit builds a new instance for every test;
    /// Dispose deletes the file.
    /// </summary>
    readonly string database = Path.Combine(Path.GetTempPath(), "app6-" + Guid.NewGuid().ToString("N") + ".db3");

    public AppBuilderTests()
    {
        // The path is set before new App(), so everything the app stores goes into this test's
        // file; the first test checks the App's main page through Application.Current.
        baza._pathToDatabase = database;
        new App();
    }

    public void Dispose() => File.Delete(database);

    static string Screen => FormsHost.Screen();

    static List<tblAllApps> Rows()
    {
        // Opens and closes its own connection on each call and reads every row of tblAllApps,
        // public and private alike.
        var db = new SQLiteConnection(baza._pathToDatabase);
        var rows = db.Query<tblAllApps>("select * from tblAllApps");
        db.Close();
        return rows;
    }

    static void SetName(string name)
    {
        var db = new SQLiteConnection(baza._pathToDatabase);
        // Renames only the private row (i_private '1') in the database, so the app learns the new
        // name only when it reads the rows again.
        db.Execute("update tblAllApps set Projekt = ? where i_private = '1'", name);
        db.Close();
    }

    static void PostPublic(string name)
    {
        using var client = new HttpClient();
        var form = new Dictionary<string, string> { ["name"] = name, ["description"] = "d", ["icon"] = "", ["xml"] = "<form></form>", ["dbQuery"] = "", ["dbStructure"] = "" };
        // Publishes a public app through the service's wizard endpoint with empty icon and
        // queries, blocking on Result, and fails the test unless the answer is exactly OK.
        Assert.Equal("OK", client.PostAsync(_const.link_prefix + "/wizard", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
    }

    static void GetByKey(string key)
    {
        // Starts from home and leaves the answer dialog open; callers read the dialog and then
        // answer it.
        FormsHost.Tap("My private apps");
        FormsHost.Tap("Get APP by key");
        FormsHost.Type("Enter APP key", key);
        FormsHost.Tap("Get APP");
        AppBuilderServiceFixture.WaitFor(() => FormsHost.Dialogs.Count > 0, "the answer to the key");
    }

    static void AddPrivateApp()
    {
        GetByKey(AppBuilderServiceFixture.Key);
        FormsHost.Answer("Ok");
        AppBuilderServiceFixture.WaitFor(() => Screen.Contains("Label \"Skladiste\""), "the private app in the list");
    }

    [Fact]
    public void Start_ShowsHomeInANavigationPage()
    {
        Assert.IsType<NavigationPage>(Application.Current.MainPage);
        Assert.IsType<home>(FormsHost.CurrentPage);
        Assert.Contains("Button [My private apps]", Screen);

        FormsHost.Tap("Build app wizard");
        Assert.IsType<build_app_wizard>(((NavigationPage)Application.Current.MainPage).CurrentPage);
    }

    [Fact]
    public void GetAppByKey_GoodKey_AddsThePrivateAppAndListsIt()
    {
        GetByKey(AppBuilderServiceFixture.Key);

        Assert.Equal("APP added to your private apps!", FormsHost.Dialogs.Single().Message);
        FormsHost.Answer("Ok");
        AppBuilderServiceFixture.WaitFor(() => FormsHost.CurrentPage is private_apps, "the private apps");
        AppBuilderServiceFixture.WaitFor(() => Screen.Contains("  Label \"Skladiste\""), "the private app in the list");
        var row = Rows().Single(r => r.i_private == "1");
        // The stored row carries the key as IDH, a shortcut of "0" and a storno of 1.
        Assert.Equal((AppBuilderServiceFixture.Key, "0", 1), (row.IDH, row.shortcut, row.storno));
    }

    [Fact]
    public void GetAppByKey_UnknownKey_SaysSoAndAddsNothing()
    {
        GetByKey("nokey");

        Assert.Equal("There is no APP with this key!", FormsHost.Dialogs.Single().Message);
        FormsHost.Answer("Ok");
        Assert.IsType<getPrivateApp>(FormsHost.CurrentPage);
        Assert.DoesNotContain(Rows(), r => r.i_private == "1");

        // The key typed earlier is still in the entry, so tapping Get APP with the host
        // unreachable gives a Warning dialog and leaves the same page showing.
        AppBuilderServiceFixture.Offline(() => FormsHost.Tap("Get APP"));
        AppBuilderServiceFixture.WaitFor(() => FormsHost.Dialogs.Count > 0, "the failed request");
        Assert.Equal("Warning", FormsHost.Dialogs.Single().Title);
        FormsHost.Answer("Ok");
        Assert.IsType<getPrivateApp>(FormsHost.CurrentPage);
    }

    [Fact]
    public void PrivateApps_TappingARowExpandsItAndTappingAgainCollapsesIt()
    {
        AddPrivateApp();
        Assert.DoesNotContain("Description:", Screen);

        // Tapping the name toggles the row: expanded, it shows the version and the gore image;
        // collapsed, it shows the dolje image and no description.
        FormsHost.Tap("Skladiste");
        Assert.Contains("Label \"version: 1.1\"", Screen);
        Assert.Contains("Image gore.png", Screen);

        FormsHost.Tap("Skladiste");
        Assert.DoesNotContain("Description:", Screen);
        Assert.Contains("Image dolje.png", Screen);
    }

    [Fact]
    public void PrivateApps_Shortcut_IsSavedAndShownOnHome()
    {
        AddPrivateApp();
        FormsHost.Tap("Skladiste");
        FormsHost.Tap("Shortcut");
        Assert.Equal("1", Rows().Single(r => r.i_private == "1").shortcut);
        FormsHost.Back();
        // A saved shortcut appears on home as a picture button named after the app; tapping
        // Shortcut again stores "0" and removes the button.
        Assert.Contains("Button [Skladiste] picture", Screen);

        FormsHost.Tap("My private apps");
        FormsHost.Tap("Skladiste");
        FormsHost.Tap("Shortcut");
        Assert.Equal("0", Rows().Single(r => r.i_private == "1").shortcut);
        FormsHost.Back();
        Assert.DoesNotContain("Skladiste", Screen);
    }

    [Fact]
    public void PrivateApps_Run_ShowsTheAppsFormWhereItSays()
    {
        AddPrivateApp();
        FormsHost.Tap("Skladiste");
        FormsHost.Tap("run.png");

        var page = Assert.IsType<run>(FormsHost.CurrentPage);
        // The form's background rgb(255, 255, 255) becomes the page's white background.
        Assert.Equal(Color.White, page.BackgroundColor);
        Assert.Equal(
            "== Skladiste ==\n" +
            "Label #lblNameApp \"Skladiste\" @30,10 200x25\n" +
            "Label #lblItem \"Item\" @30,40 70x25\n" +
            "Entry #inputItem \"\" () @120,40 120x25\n" +
            "Button #btnInsert [Insert] @2,70 76x25\n" +
            "Image #img1 picture 5 bytes @10,110 240x100\n" +
            "Label \"Item\"\n" +
            "Label \"Qty\"\n", Screen.Replace("\r", ""));
        FormsHost.Back();
        Assert.IsType<private_apps>(FormsHost.CurrentPage);
    }

    [Fact]
    public void Home_Shortcut_RunsTheApp()
    {
        AddPrivateApp();
        FormsHost.Tap("Skladiste");
        FormsHost.Tap("Shortcut");
        FormsHost.Back();

        FormsHost.Tap("Skladiste");
        Assert.IsType<run>(FormsHost.CurrentPage);
        Assert.Contains("Entry #inputItem", Screen);
    }

    [Fact]
    public void PrivateApps_UpdateAll_FetchesThePrivateAppsAgain()
    {
        AddPrivateApp();
        SetName("Old");
        // A pull-to-refresh here fetches the public apps only, so the private row keeps its local
        // name Old until UPDATE ALL asks the service again.
        FormsHost.Refresh();
        Assert.Contains("Label \"Old\"", Screen);

        FormsHost.Tap("UPDATE ALL");
        AppBuilderServiceFixture.WaitFor(() => Screen.Contains("Label \"Skladiste\""), "the updated private app");
        Assert.Equal("Skladiste", Rows().Single(r => r.i_private == "1").Projekt);
    }

    [Fact]
    public void PrivateApps_PullToRefresh_FetchesThePublicApps()
    {
        // The name is made unique for this run, because the same service serves every test of the
        // class.
        var name = "Pull" + Guid.NewGuid().ToString("N").Substring(0, 6);
        PostPublic(name);
        FormsHost.Tap("My private apps");

        FormsHost.Refresh();
        // Pull-to-refresh stores the public app as a row with i_private "0" and version "1". The
        // private list does not show it, and the refreshing state has ended by the time Refresh
        // returns.
        Assert.Contains(Rows(), r => r.Projekt == name && r.i_private == "0" && r.version == "1");
        Assert.DoesNotContain(name, Screen);
        Assert.DoesNotContain("(refreshing)", Screen);
    }

    [Fact]
    public void MainListViewApp_ListsPublicAppsMatchingTheFilter()
    {
        var id = Guid.NewGuid().ToString("N").Substring(0, 6);
        PostPublic("Alpha" + id);
        PostPublic("Beta" + id);
        // Copies the public apps into the database first, because the list is read from there. The
        // list then contains every stored app, and LoadData narrows it to the one matching name.
        new sinc().sincAllAppsAsync("").Wait();

        var list = new MainListViewApp();
        Assert.Contains(list.Monkeys, m => m.Name == "Alpha" + id);
        list.LoadData("Beta" + id);
        Assert.Equal("Beta" + id, list.Monkeys.Single().Name);
        Assert.Equal("version: 1.1", list.Monkeys.Single().version);
    }
}
