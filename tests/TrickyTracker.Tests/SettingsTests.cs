using System.Globalization;
using System.Net;
using System.Net.Sockets;
using TrickyTracker.Core;
using TrickyTracker.Stubs;
using Xunit;

namespace TrickyTracker.Tests;

public class SettingsTests : SongTest
{
    private const string ConfigFile = "TrickyTracker.conf";

    [Fact]
    public void FirstRunWritesDefaultsAndSaveLoadKeepsEachSetting()
    {
        File.Delete(ConfigFile);
        ConfigManager.Load();
        Assert.True(ConfigManager.IsFirstRun);
        Assert.Contains("CycleSegmentIds=True", File.ReadAllText(ConfigFile));

        ConfigManager.SetString("LastFile", "songs/a.tt");
        ConfigManager.SetFloat("FontScale", 1.5f);
        ConfigManager.SetWrappedScrolling(true);
        ConfigManager.SetCycleSegmentIds(false);
        ConfigManager.SetAutoCheckForUpdates(false);
        ConfigManager.SetInt("DefaultOctave", 4);
        CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = "," } };
        ConfigManager.Save();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        ConfigManager.SetString("LastFile", "");
        ConfigManager.SetFloat("FontScale", 1f);
        ConfigManager.SetWrappedScrolling(false);
        ConfigManager.SetCycleSegmentIds(true);
        ConfigManager.SetAutoCheckForUpdates(true);
        ConfigManager.Load();

        Assert.Equal(("songs/a.tt", 1.5f, true, false, false, 4),
            (ConfigManager.GetString("LastFile"), ConfigManager.GetFontScale(), ConfigManager.GetWrappedScrolling(),
             ConfigManager.GetCycleSegmentIds(), ConfigManager.GetAutoCheckForUpdates(), Input.NoteInput.CurrentOctave));
        File.Delete(ConfigFile);
        ConfigManager.Load();
    }

    [Fact]
    public void UnparsableValuesReadAsTheirDefaults()
    {
        File.WriteAllLines(ConfigFile, ["FontScale=big", "CycleSegmentIds=maybe", "WrappedScrolling=1"]);

        ConfigManager.Load();

        Assert.Equal((1.0f, true, false), (ConfigManager.GetFontScale(), ConfigManager.GetCycleSegmentIds(), ConfigManager.GetWrappedScrolling()));
        File.Delete(ConfigFile);
        ConfigManager.Load();
    }

    [Fact]
    public void FileBrowserListsParentFoldersThenSongsAndKeepsItsPlaceOnAMissingFolder()
    {
        string root = Directory.CreateTempSubdirectory("browser").FullName;
        Directory.CreateDirectory(Path.Combine(root, "b"));
        Directory.CreateDirectory(Path.Combine(root, "a"));
        File.WriteAllText(Path.Combine(root, "z.tt"), "");
        File.WriteAllText(Path.Combine(root, "song.tt"), "");
        File.WriteAllText(Path.Combine(root, "notes.txt"), "");
        var browser = new FileSystemBrowser(root);

        Assert.Equal(new[] { "..", "a", "b", "song.tt", "z.tt" }, browser.GetItems().Select(i => i.Name));
        Assert.False(browser.NavigateTo(Path.Combine(root, "missing")));
        Assert.Equal(root, browser.CurrentPath);
        Assert.True(browser.NavigateTo(Path.Combine(root, "a")));
        Assert.Equal(new[] { ".." }, browser.GetItems().Select(i => i.Name));
    }

    [Fact]
    public async Task UpdateCheckAgainstTheStandInServer()
    {
        string firstLine = File.ReadLines(Path.Combine("data", "changelog.txt")).First();
        int localBuild = int.Parse(firstLine.Split("Build")[1]);
        string release = Path.Combine(WorkDirectory, "release-changelog.txt");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("TRICKYTRACKER_UPDATE_URL", $"http://127.0.0.1:{port}/");
        try
        {
            using (HttpListener server = UpdateServer.Start(port, release))
            {
                File.WriteAllText(release, $"V 9.0, Build {localBuild + 1}\n- next");
                UpdateChecker.ResetCache();
                await UpdateChecker.CheckForUpdatesAsync();
                Assert.Equal(UpdateChecker.CheckStatus.UpdateAvailable, UpdateChecker.CurrentStatus);
                Assert.Equal($"{localBuild + 1}", UpdateChecker.LatestVersion?.Version);

                File.WriteAllText(release, firstLine);
                UpdateChecker.ResetCache();
                await UpdateChecker.CheckForUpdatesAsync();
                Assert.Equal(UpdateChecker.CheckStatus.UpToDate, UpdateChecker.CurrentStatus);
            }

            UpdateChecker.ResetCache();
            await UpdateChecker.CheckForUpdatesAsync();
            Assert.Equal(UpdateChecker.CheckStatus.Error, UpdateChecker.CurrentStatus);
            Assert.False(string.IsNullOrEmpty(UpdateChecker.ErrorMessage));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TRICKYTRACKER_UPDATE_URL", null);
        }
    }
}
