/*
 * Collects local and online version strings for the launcher, updater and game, and builds
 * download zip names from the online ones. Local launcher and updater versions come from each
 * exe's file version. The local game version comes from the game exe's last write time, and a
 * missing file gives "Unknown". Online versions are the raw text of version files downloaded
 * synchronously, with "Unknown" on error. All six properties stay null until CheckVersions has
 * run.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;

namespace ZTLauncher;

internal class Update
{
    private const string VERSION_FILE_NAME_LAUNCHER = "LauncherVersion.txt";
    private const string VERSION_FILE_NAME_UPDATER = "UpdaterVersion.txt";
    private const string VERSION_FILE_NAME_GAME = "GameVersion.txt";

    public string LocalVersionLauncher { get; private set; }
    public string LocalVersionUpdater { get; private set; }
    public string LocalVersionGame { get; private set; }

    public string OnlineVersionLauncher { get; private set; }
    public string OnlineVersionUpdater { get; private set; }
    public string OnlineVersionGame { get; private set; }

    /// <summary>
    /// Overwrites all six properties on each call; MainWindow calls it again after every extraction
    /// to see the new local state.
    /// </summary>
    public void CheckVersions()
    {
        // Read version info
        string rootDirectory = AppDomain.CurrentDomain.BaseDirectory;
        LocalVersionLauncher = GetLocalVersion(rootDirectory, "ZTLauncher.exe");
        LocalVersionUpdater  = GetLocalVersion(Path.Combine(rootDirectory, "Updater"), "ZTLauncher.Updater.exe");
        LocalVersionGame     = GetLocalVersion(Path.Combine(rootDirectory, "FlingRush5"), "FlingRush5.exe", true);
        OnlineVersionLauncher = GetOnlineVersion(VERSION_FILE_NAME_LAUNCHER);
        OnlineVersionUpdater = GetOnlineVersion(VERSION_FILE_NAME_UPDATER);
        OnlineVersionGame = GetOnlineVersion(VERSION_FILE_NAME_GAME);
    }

    private string GetLocalVersion(string directory, string fileName, bool isDateTime = false)
    {
        string filePath = Path.Combine(directory, fileName);
        if (File.Exists(filePath))
        {
            if(isDateTime)
            {
                var lastWriteTime = File.GetLastWriteTime(filePath);
                // H and m are unpadded, so 9:05 gives "95" and 10:30 gives "1030"; the online game
                // version must be in the same format to match.
                var version = lastWriteTime.ToString("yy.MM.dd.Hm");
                Console.WriteLine($"{fileName} local version: {version}");
                return version;
            }
            else
            {
                // FileVersion can be null when the exe has no version resource, and that case also
                // becomes "Unknown".
                var version = FileVersionInfo.GetVersionInfo(filePath).FileVersion ?? "Unknown";
                Console.WriteLine($"{fileName} local version: {version}");
                return version;
            }
        }

        Console.WriteLine($"{fileName} not found");
        return "Unknown";
    }

    private string GetOnlineVersion(string fileName)
    {
        try
        {
            string serverURL = "http://downloads.example/files/downloadManager/" + fileName;
            var client = new WebClient();
            // Blocks the calling thread, which is the UI thread when MainWindow calls it. The text
            // is returned untrimmed and compared exactly against the local version.
            return client.DownloadString(serverURL);
        }
        catch (Exception ex)
        {
            // Each failing version file shows its own message box, so one outage can show three
            // boxes in a row.
            MessageBox.Show($"Error checking for game updates: {ex}");
        }
        return "Unknown";
    }

    /// <summary>
    /// The prefix plus the online version names both the server file and the local download, so
    /// CheckVersions must have run first.
    /// </summary>
    public string GetZipNameGame()
    {
        return $"FlingRush{OnlineVersionGame}.zip";
    }

    public string GetZipNameUpdater()
    {
        return $"ZTUpdater{OnlineVersionUpdater}.zip";
    }

    public string GetZipNameLauncher()
    {
        return $"ZTLauncher{OnlineVersionLauncher}.zip";
    }

}
