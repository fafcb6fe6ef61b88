using System;
using System.Diagnostics;
using System.IO;
using AndroidHost;
using App6.MainPage;
using Xamarin.Forms;
using Xunit;

public class DroidTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "app6-droid-" + Guid.NewGuid().ToString("N"));
    readonly Host host;

    public DroidTests()
    {
        Directory.CreateDirectory(dir);
        // Set before Start, so the app's database lands in the folder that Dispose deletes.
        App6.baza.baza._pathToDatabase = Path.Combine(dir, "baza.db3");
        host = new Host(dir);
        host.Start("App6.Droid.MainActivity");
        host.WaitFor(() => host.Saw("Hoş Geldiniz"), "the welcome notification");
    }

    public void Dispose()
    {
        host.Dispose();
        Directory.Delete(dir, true);
    }

    void Sguncelle(string state, string text)
    {
        // The state changes on the activity's UI thread and shows up later, so the screen is
        // polled for the expected text.
        host.Activity.RunOnUiThread(() => DependencyService.Get<IAndroidService>().Sguncelle(state));
        host.WaitFor(() => host.Screen().Contains(text), text);
    }

    [Fact]
    public void StartShowsHomeAndRunsDataSourceInTheForeground()
    {
        var screen = host.Screen();
        Assert.Contains("== Plus app builder ==", screen);
        Assert.Contains("Notification 1: txtnotificationclock: \"Hoş Geldiniz\" | PlayPaus: [Skyonline] (tap)", screen);
        Assert.Contains("Services: DataSource (foreground)", screen);
    }

    [Theory]
    [InlineData("1", "txtnotificationclock: \"Radyo Çalmıyor\" | PlayPaus: [perform10003] (tap)")]
    [InlineData("2", "txtnotificationclock: \"Radyo Çalıyor\" | PlayPaus: [perform10001] (tap)")]
    [InlineData("3", "txtnotificationclock: \"Bağlantı Kesildi\" | PlayPaus: [Skyonline] (tap)")]
    public void SguncelleChangesTheNotification(string state, string shown)
    {
        Sguncelle(state, shown);
        Assert.DoesNotContain("Hoş Geldiniz", host.Screen());
    }

    [Fact]
    public void TheNotificationButtonPlaysAndStopsTheRadioInTheWebView()
    {
        Sguncelle("1", "Radyo Çalmıyor");
        host.Do("tap notification PlayPaus");
        // Depending on the state the notification shows, each tap sets the web view's Source to
        // the play script or the stop script.
        host.WaitFor(() => vsitem.Source?.ToString() == "javascript:window.SkyRadyoCal();", "RadioPlay's script");
        Sguncelle("2", "Radyo Çalıyor");
        host.Do("tap notification PlayPaus");
        host.WaitFor(() => vsitem.Source?.ToString() == "javascript:window.SkyRadyoDur();", "RadioStop's script");
        Assert.True(host.Saw("(service RadioPlay created)") && host.Saw("(service RadioStop created)"));
    }

    // OnDestroy ends the process (Process.Kill), so it runs in the start command's own process: back on the home page finishes the activity.
    [Fact]
    public void BackOnHomeDestroysTheActivityAndStopsTheService()
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add("App6.Droid.MainActivity");
        start.ArgumentList.Add(dir);
        // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so anything the child
        // stores there also stays in the temporary folder.
        start.Environment["XDG_DATA_HOME"] = dir;
        using var process = Process.Start(start);
        process.StandardInput.WriteLine("wait Hoş Geldiniz");
        process.StandardInput.WriteLine("back");
        // Closing input ends the host's read loop if the back command left the process running.
        process.StandardInput.Close();
        // Output is read while the test waits, so a full pipe cannot stall the child; a process
        // still alive after 30 seconds is killed and the test fails.
        var output = process.StandardOutput.ReadToEndAsync();
        var exited = process.WaitForExit(30000);
        if (!exited)
            process.Kill(true);
        Assert.True(exited);
        Assert.Contains("(notification 1 removed)\n(service DataSource stopped)", output.Result);
        // 137 is 128 plus signal 9, the status of a process ended by SIGKILL, which Process.Kill
        // sends on Linux.
        Assert.Equal(137, process.ExitCode);
    }
}
