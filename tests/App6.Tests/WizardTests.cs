/*
 * Drives the app's build wizard through the FormsHost test host: taps and types by visible text or
 * element name, answers dialogs, and reads the screen as a text dump. Each test instance points
 * the static database path at its own temp file, creates App, and deletes that file and every
 * generated picture in Dispose. Build confirms the build, reads the single alert and waits for the
 * build button to re-enable. Built then checks the stored row and renders it in a run page, so
 * tests compare the produced form as text. Validation tests loop over bad inputs and expect one
 * alert each while the wizard stays on its page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App6;
using App6.baza;
using SQLite;
using Xamarin.Forms;
using Xunit;

public class WizardTests : IClassFixture<AppBuilderServiceFixture>, IDisposable
{
    /// <summary>
    /// A GUID in the name gives each test its own database, since xUnit builds a new class instance
    /// for every test.
    /// </summary>
    readonly string database = Path.Combine(Path.GetTempPath(), "app6-" + Guid.NewGuid().ToString("N") + ".db3");
    readonly List<string> files = new List<string>();

    public WizardTests()
    {
        // The static path is swapped before App is constructed; Rows reads through the same field,
        // so checks hit this test's file.
        baza._pathToDatabase = database;
        new App();
    }

    public void Dispose()
    {
        // Removes the database first, then every path recorded by Picture.
        File.Delete(database);
        files.ForEach(File.Delete);
    }

    /// <summary>
    /// Carriage returns are stripped so expected dumps can be written with \n alone.
    /// </summary>
    static string Screen => FormsHost.Screen().Replace("\r", "");

    /// <summary>
    /// Six hex characters keep the name letters and digits, which the name check requires, and keep
    /// it distinct between runs, e.g. "Store" becomes "Store3fa9c1".
    /// </summary>
    static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 6);

    string Picture(int size)
    {
        var path = Path.GetTempFileName();
        // Bytes run 0,1,2,… wrapping through the byte cast, so the file length equals size, and
        // the dump shows it as "picture N bytes"; Picture(7) writes 00 to 06.
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
        files.Add(path);
        return path;
    }

    // The one open alert's message, answered with its only button.
    static string Alert()
    {
        // Single throws if more than one dialog is open, so this also asserts exactly one alert
        // with exactly one button.
        AppBuilderServiceFixture.WaitFor(() => FormsHost.Dialogs.Count > 0, "an alert");
        var dialog = FormsHost.Dialogs.Single();
        FormsHost.Answer(dialog.Buttons.Single());
        return dialog.Message;
    }

    // From home through the intro page to the chosen template's project parameters.
    static void Open(string template)
    {
        FormsHost.Tap("Build app wizard");
        FormsHost.Tap("Next");
        FormsHost.Tap(template);
    }

    static void Parameters(string name, string description, string icon = null)
    {
        FormsHost.Type("Enter project name", name);
        FormsHost.Type("Enter description", description);
        // A null icon skips the picker and leaves the default image.
        if (icon != null)
        {
            PickImage("Project icon", icon);
        }
        FormsHost.Tap("Next");
    }

    static void Account(string user, string password)
    {
        // Does not tap Next; callers do, so they can type the name first and leave the description
        // empty.
        FormsHost.Tap("cbHaveAccount");
        FormsHost.Type("Enter your username", user);
        FormsHost.Type("Enter your password", password);
    }

    static void PickImage(string button, string path)
    {
        FormsHost.Tap(button);
        FormsHost.Pick(path);
    }

    static string Build()
    {
        FormsHost.Tap("Build project");
        // The confirmation is answered before the result alert, which may come from the service.
        FormsHost.Answer("Yes");
        var message = Alert();
        // The alert can appear before the build finishes, so waiting until the button loses
        // "(disabled)" keeps the next step from racing it.
        AppBuilderServiceFixture.WaitFor(() => !Screen.Contains("[Build project] (disabled)"), "the end of the build");
        return message;
    }

    // The service can't be reached: the build warns, waits for the answer, then can be tried again.
    static void BuildOffline()
    {
        // Only the tap and the wait for the failed post run inside Offline; the asserts and the Ok
        // answer follow after it returns.
        AppBuilderServiceFixture.Offline(() =>
        {
            FormsHost.Tap("Build project");
            FormsHost.Answer("Yes");
            AppBuilderServiceFixture.WaitFor(() => FormsHost.Dialogs.Count > 0, "the failed post");
        });
        Assert.Equal("Warning", FormsHost.Dialogs.Single().Title);
        // While the warning is open the button stays disabled; it re-enables only after Ok is
        // answered.
        Assert.Contains("Button [Build project] (disabled)\n", Screen);
        FormsHost.Answer("Ok");
        AppBuilderServiceFixture.WaitFor(() => Screen.Contains("Button [Build project]\n"), "the build button again");
    }

    static List<tblAllApps> Rows(string name)
    {
        // A fresh connection on the same path, closed before returning, so no connection is held
        // across steps; the name is bound through the ? parameter.
        var db = new SQLiteConnection(baza._pathToDatabase);
        var rows = db.Query<tblAllApps>("select * from tblAllApps WHERE Projekt = ?", name);
        db.Close();
        return rows;
    }

    // After "Project successfully created!": home is shown, the sync holds the service's app, and run shows its form.
    static string Built(string name, string description)
    {
        AppBuilderServiceFixture.WaitFor(() => FormsHost.CurrentPage is home, "home");
        var row = Rows(name).Single();
        // One tuple assert checks description, i_private "0", version "1" and storno 1 together.
        Assert.Equal((description, "0", "1", 1), (row.description, row.i_private, row.version, row.storno));
        var page = new run();
        // Wait blocks until the row is loaded, so the pushed page shows the filled form when
        // Screen is read.
        page.setIDHAsync(row.IDH).Wait();
        FormsHost.CurrentPage.Navigation.PushModalAsync(page);
        return Screen;
    }

    [Fact]
    public void DataTableI_BuildsTheTableFormWithIcon()
    {
        var name = Unique("Store");
        var icon = Picture(50);
        Open("Data table I");
        Parameters(name, "My store", icon);
        FormsHost.Type("entry1", "Item");
        FormsHost.Type("entry2", "Qty");

        Assert.Equal("Project successfully created!", Build());
        // The stored icon is the Base64 of the picked file's bytes.
        Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(icon)), Rows(name).Single().Icon);
        // Fields sit at x 30 and 120, rows 30 apart from y 350, with search at y 40, and the
        // header labels come last.
        Assert.Equal(
            "== " + name + " ==\n" +
            "Label #lblNameApp \"" + name + "\" @30,10 200x25\n" +
            "Label #lblItem \"Item\" @30,350 70x25\n" +
            "Entry #inputItem \"\" () @120,350 120x25\n" +
            "Label #lblQty \"Qty\" @30,380 70x25\n" +
            "Entry #inputQty \"\" () @120,380 120x25\n" +
            "Button #btnInsert [Insert] @2,410 76x25\n" +
            "Button #btnUpdate [Update] @92,410 76x25\n" +
            "Button #btnDelete [Delete] @182,410 76x25\n" +
            "Entry #inputSearch \"\" () @10,40 120x25\n" +
            "Button #btnSearch [search] @140,40 80x25\n" +
            "Label \"Item\"\n" +
            "Label \"Qty\"\n", Built(name, "My store"));
    }

    [Fact]
    public void DataTableII_WithAccount_BuildsTheFieldsAboveTheTable()
    {
        var name = Unique("Notes");
        Open("Data table II");
        FormsHost.Type("Enter project name", name);
        Account("ana", "tajna");
        FormsHost.Tap("Next");
        FormsHost.Type("entry1", "Title");

        Assert.Equal("Project successfully created!", Build());
        var screen = Built(name, "");
        // Data table II places fields from y 40 and moves search below them to y 130.
        Assert.Contains("Entry #inputTitle \"\" () @120,40 120x25\n", screen);
        Assert.Contains("Entry #inputSearch \"\" () @10,130 120x25\n", screen);
        Assert.EndsWith("Label \"Title\"\n", screen);
    }

    [Fact]
    public void ImageWithDescription_BuildsTheImageAndItsText()
    {
        var name = Unique("Photo");
        Open("Image with description");
        Parameters(name, "One photo");
        PickImage("btnImg1", Picture(7));
        FormsHost.Type("editorImg1", "Sunset at sea");
        // A failed offline attempt must leave the wizard retryable before the real build succeeds.
        BuildOffline();

        Assert.Equal("Project successfully created!", Build());
        Assert.Equal(
            "== " + name + " ==\n" +
            "Image #img1 picture 7 bytes @10,10 240x300\n" +
            "Label #LABEL1 \"Sunset at sea\" @10,320 240x75\n", Built(name, "One photo"));
    }

    [Fact]
    public void ImagesWithWebLink_BuildsEachPickedImageWithItsText()
    {
        var name = Unique("Links");
        Open("Images with web link");
        Parameters(name, "Two links");
        PickImage("btnImg1", Picture(3));
        FormsHost.Type("entryLink1", "https://one.example/a");
        FormsHost.Type("editorImg1", "First");
        PickImage("btnImg2", Picture(4));
        FormsHost.Type("editorImg2", "Second");

        Assert.Equal("Project successfully created!", Build());
        // The link is stored inside the app's xml as an on-click event.
        Assert.Contains("<event> ON CLICK|OPEN LINK||+|https://one.example/a|||</event>", Rows(name).Single().xml);
        Assert.Equal(
            "== " + name + " ==\n" +
            "Image #img1 picture 3 bytes @10,10 240x300\n" +
            "Label #LABEL1 \"First\" @10,320 240x75\n" +
            "Image #img2 picture 4 bytes @10,410 240x300\n" +
            "Label #LABEL2 \"Second\" @10,720 240x75\n", Built(name, "Two links"));
    }

    [Fact]
    public void ImagesWithSlide_BuildsThePickedImagesSideBySide()
    {
        var name = Unique("Slide");
        Open("Images with slide");
        Parameters(name, "Two slides");
        PickImage("btnImg1", Picture(5));
        FormsHost.Type("editorImg1", "One");
        PickImage("btnImg2", Picture(6));

        Assert.Equal("Project successfully created!", Build());
        // The second slide sits at x 270 on the same row; its unfilled description gives an empty
        // label.
        Assert.Equal(
            "== " + name + " ==\n" +
            "Image #img1 picture 5 bytes @10,10 240x300\n" +
            "Label #LABEL1 \"One\" @10,320 240x75\n" +
            "Image #img2 picture 6 bytes @270,10 240x300\n" +
            "Label #LABEL2 \"\" @270,320 240x75\n", Built(name, "Two slides"));
    }

    [Fact]
    public void ProjectParameters_EachCheckWarnsAndStaysOnThePage()
    {
        Open("Data table I");
        // Each case breaks one check; the fourth has a valid name but a '!' in the description.
        foreach (var (name, description, message) in new[]
        {
            ("", "", "Project name cannot be empty!"),
            (new string('a', 31), "", "Project name cannot be larger than 30 characters!"),
            ("My-app", "", "Only letters and numbers can be in the project name!"),
            ("Myapp", "Best app!", "Only letters and numbers can be in the project description!")
        })
        {
            Parameters(name, description);
            Assert.Equal(message, Alert());
            Assert.Contains("== Build app wizard > 2 ==", Screen);
        }

        // Exactly 30 characters is accepted, and a newline in the description passes.
        Parameters(new string('a', 30), "Line one\nline 2");
        Assert.Contains("== Build app wizard > 3 ==", Screen);
    }

    [Fact]
    public void TableFields_EachCheckWarnsAndAtLeastOneFieldIsNeeded()
    {
        Open("Data table II");
        Parameters("Fields", "");
        // Building with no fields alerts; entry2 stays disabled until entry1 holds a value.
        FormsHost.Tap("Build project");
        Assert.Equal("You must fill in at least one field!", Alert());
        Assert.Contains("Entry #entry2 \"\" (Enter a field name or leave empty) (disabled)", Screen);

        foreach (var (text, message) in new[]
        {
            ("Averyveryverylong", "Field cannot be larger than 15 characters!"),
            ("2024", "Field cannot be only numbers!"),
            ("Price-EUR", "Only letters and numbers can be in the field name!")
        })
        {
            // The check fires on typing, one alert per bad value; "2024" fails as digits only.
            FormsHost.Type("entry1", text);
            Assert.Equal(message, Alert());
        }
        FormsHost.Type("entry1", "Price");
        // A valid field raises no dialog and enables entry2.
        Assert.Empty(FormsHost.Dialogs);
        Assert.Contains("Entry #entry2 \"\" (Enter a field name or leave empty)\n", Screen);
    }

    [Fact]
    public void Account_UnknownUserOrWrongPassword_WarnsAndHoldsNothing()
    {
        var name = Unique("Acc");
        Open("Data table I");
        FormsHost.Type("Enter project name", name);
        Account("ivo", "tajna");
        FormsHost.Tap("Next");
        FormsHost.Type("entry1", "Item");
        Assert.Equal("Username does not exists!", Build());

        // Back returns to the parameters page, where the username is corrected and a wrong
        // password is tried.
        FormsHost.Tap("Back");
        FormsHost.Type("Enter your username", "ana");
        FormsHost.Type("Enter your password", "kriva");
        FormsHost.Tap("Next");
        Assert.Equal("Password is incorrect!", Build());
        // An offline attempt after the failed logins must also leave the wizard on step 3 with the
        // button enabled.
        BuildOffline();

        Assert.Contains("== Build app wizard > 3 ==", Screen);
        Assert.Contains("Button [Build project]\n", Screen);
        // Syncs from the service, then checks that no failed attempt produced a row for this name.
        new sinc().sincAllAppsAsync("").Wait();
        Assert.Empty(Rows(name));
    }

    [Fact]
    public void Images_TooBigIconIsRefused_EachPickedImageOpensTheNextRow_LinksAreChecked()
    {
        Open("Images with web link");
        // One byte over 100000 is refused and the button keeps its default image.
        PickImage("Project icon", Picture(100001));
        Assert.Equal("Icon exceeds maximum size (100 kb)!", Alert());
        Assert.Contains("Button [Project icon] imgdown.png\n", Screen);
        Parameters("Links", "");

        // A row's link stays disabled and the next row is hidden until its image is picked.
        Assert.Contains("Entry #entryLink1 \"\" (Enter a web link) (disabled)", Screen);
        Assert.DoesNotContain("btnImg2", Screen);
        PickImage("btnImg1", Picture(3));
        Assert.Contains("Button #btnImg1 [Choose image] picture 3 bytes\nEntry #entryLink1 \"\" (Enter a web link)\nEditor #editorImg1 \"\" (Enter a description)\n" +
            "Button #btnImg2 [Choose image] imgdown.png\nEntry #entryLink2 \"\" (Enter a web link) (disabled)\n", Screen);

        FormsHost.Type("entryLink1", "https://one.example/?q=1");
        // A link with a query string is refused with the field-name message, while a plain path
        // passes.
        Assert.Equal("Only letters and numbers can be in the field name!", Alert());
        FormsHost.Type("entryLink1", "https://one.example/a");
        Assert.Empty(FormsHost.Dialogs);

        FormsHost.Back();
        Open("Images with slide");
        Parameters("Slides", "");
        // Picks 14 images; each pick must reveal the next row, and the trailing space makes the
        // absence check match that exact id only.
        for (int i = 1; i < 15; i++)
        {
            Assert.DoesNotContain("btnImg" + (i + 1) + " ", Screen);
            PickImage("btnImg" + i, Picture(2));
            Assert.Contains("Editor #editorImg" + i + " \"\" (Enter a description)\nButton #btnImg" + (i + 1) + " [Choose image] imgdown.png\n", Screen);
        }
    }
}
