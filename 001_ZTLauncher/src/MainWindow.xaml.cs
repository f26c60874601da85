/*
 * Compares local and online versions through a shared Update object and brings one component up to
 * date at a time, in the order updater, launcher, game. The chosen update's zip is downloaded with
 * WebClient, extracted on a thread-pool task, and CheckVersions runs again on the UI thread to
 * pick the next step. A launcher update is not extracted here: the external updater executable is
 * started with the root path and zip name, and the application shuts down. The Status property
 * drives the button and spinner, and InstallUpdate reads it to choose a download, so Status must
 * be set before InstallUpdate is called.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace ZTLauncher;

public partial class MainWindow : Window
{
    /// <summary>
    /// Base for download URIs; a zip name from Update is appended to it with Path.Combine.
    /// </summary>
    private const string SERVER_PATH = "http://downloads.example/files/downloadManager";
    private readonly string rootPath;
    private readonly string gamePath;
    private readonly string updaterPath;
    private readonly string gameExe;

    private LauncherStatus _status;

    /// <summary>
    /// Setting Status also updates the action button and spinner, so it must be set on the UI
    /// thread. Values with no case in the switch change only the stored field and leave the UI as
    /// it was.
    /// </summary>
    internal LauncherStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            switch (_status)
            {
                case LauncherStatus.ready:
                    ActionButton.Content = "Play Fling Rush";
                    LoadingSpinner.Visibility = Visibility.Hidden;
                    ActionButton.IsEnabled = true;
                    break;
                case LauncherStatus.failed:
                    ActionButton.Content = "Update failed - retry";
                    LoadingSpinner.Visibility = Visibility.Hidden;
                    ActionButton.IsEnabled = true;
                    break;
                case LauncherStatus.updaterUpdateRequired:
                    ActionButton.Content = "Update updater";
                    IsLoading(true);
                    break;
                case LauncherStatus.updaterDownloading:
                    ActionButton.Content = "Downloading updater";
                    IsLoading(true);
                    break;
                case LauncherStatus.updaterExtracting:
                    ActionButton.Content = "Extracting updater";
                    IsLoading(true);
                    break;
                case LauncherStatus.launcherUpdateRequired:
                    ActionButton.Content = "Update launcher";
                    IsLoading(true);
                    break;
                case LauncherStatus.launcherDownloading:
                    ActionButton.Content = "Downloading launcher";
                    IsLoading(true);
                    break;
                // This is the one progress state that re-enables the button, because the launcher
                // is about to hand over to the external updater.
                case LauncherStatus.launcherUpdate:
                    ActionButton.Content = "Update launcher";
                    IsLoading(false);
                    break;
                case LauncherStatus.gameUpdateRequired:
                    ActionButton.Content = "Update game";
                    IsLoading(true);
                    break;
                case LauncherStatus.gameDownloading:
                    ActionButton.Content = "Downloading game";
                    IsLoading(true);
                    break;
                case LauncherStatus.gameExtracting:
                    ActionButton.Content = "Extracting game";
                    IsLoading(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the spinner and disables the button together, so no click can start a second download
    /// while one is in progress.
    /// </summary>
    private void IsLoading(bool isLoading)
    {
        if(isLoading)
        {
            LoadingSpinner.Visibility = Visibility.Visible;
            ActionButton.IsEnabled = false;
        }
        else
        {
            LoadingSpinner.Visibility = Visibility.Hidden;
            ActionButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Shared source of local and online versions; its online values also build the zip names, so
    /// its CheckVersions must run before any GetZipName call.
    /// </summary>
    private Update updater = new Update();


    public MainWindow()
    {
        InitializeComponent();
        // First version check, run before the window is shown; Window_ContentRendered runs another
        // one and applies the results to the UI.
        updater.CheckVersions();
        // The game and updater folders are subfolders of the launcher's base directory, the same
        // folders that Update.CheckVersions reads.
        rootPath = AppDomain.CurrentDomain.BaseDirectory;
        gamePath = Path.Combine(rootPath, "FlingRush5");
        updaterPath = Path.Combine(rootPath, "Updater");
        gameExe = Path.Combine(rootPath, "FlingRush5", "FlingRush5.exe");
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
        CheckVersions();
    }

    private void CheckVersions()
    {
        updater.CheckVersions();
        // Display versions
        LauncherVersionTextLocal.Text = $"{updater.LocalVersionLauncher}";
        LauncherVersionTextOnline.Text = $"{updater.OnlineVersionLauncher}";
        Title = $"Cytenex Launcher v{updater.LocalVersionLauncher}";
        UpdaterVersionTextLocal.Text = $"{updater.LocalVersionUpdater}";
        UpdaterVersionTextOnline.Text = $"{updater.OnlineVersionUpdater}";
        VersionTextLocal.Text = $"{updater.LocalVersionGame}";
        VersionTextOnline.Text = $"{updater.OnlineVersionGame}";


        // Update logic
        if (updater.OnlineVersionUpdater == "Unknown" || updater.OnlineVersionLauncher == "Unknown" || updater.OnlineVersionGame == "Unknown")
        {
            Status = LauncherStatus.failed;
        }
        else
        if (updater.OnlineVersionUpdater != updater.LocalVersionUpdater)
        {
            // Status is set before InstallUpdate because InstallUpdate switches on it to choose
            // which zip to fetch.
            Status = LauncherStatus.updaterUpdateRequired;
            InstallUpdate();
        }
        else
        if (updater.OnlineVersionLauncher != updater.LocalVersionLauncher)
        {
            Status = LauncherStatus.launcherUpdateRequired;
            InstallUpdate();
        }
        else
        if (updater.OnlineVersionGame != updater.LocalVersionGame)
        {
            Status = LauncherStatus.gameUpdateRequired;
            InstallUpdate();
        }
        else
        {
            Status = LauncherStatus.ready;
        }
    }

    /// <summary>
    /// Acts on the current status. Ready launches the game only if its exe exists, and failed
    /// re-runs the version check. During downloads the button is disabled, so nothing happens.
    /// </summary>
    private void ActionButton_Click(object sender, RoutedEventArgs e)
    {
        if (Status == LauncherStatus.ready && File.Exists(gameExe))
        {
            // The game runs with its own folder as working directory, and the launcher window then
            // closes.
            Process.Start(new ProcessStartInfo(gameExe) { WorkingDirectory = gamePath });
            Close();
        }
        else if (Status == LauncherStatus.updaterUpdateRequired)
        {
            InstallUpdate();

        }
        else if (Status == LauncherStatus.launcherUpdateRequired)
        {
            InstallUpdate();
        }
        else if (Status == LauncherStatus.gameUpdateRequired)
        {
            InstallUpdate();
        }
        else if (Status == LauncherStatus.failed)
        {
            CheckVersions();
        }
    }

    private void InstallUpdate()
    {
        try
        {
            var client = new WebClient();

            switch (Status)
            {
                case LauncherStatus.launcherUpdateRequired:
                    Status = LauncherStatus.launcherDownloading;
                    client.DownloadFileCompleted += DownloadLauncherCompletedCallback;
                    client.DownloadFileAsync(new Uri(Path.Combine(SERVER_PATH, updater.GetZipNameLauncher())), Path.Combine(rootPath, updater.GetZipNameLauncher()));
                    break;
                    case LauncherStatus.updaterUpdateRequired:
                    Status = LauncherStatus.updaterDownloading;
                    client.DownloadFileCompleted += DownloadUpdaterCompletedCallback;
                    client.DownloadFileAsync(new Uri(Path.Combine(SERVER_PATH, updater.GetZipNameUpdater())), Path.Combine(rootPath, updater.GetZipNameUpdater()));
                    break;

                case LauncherStatus.gameUpdateRequired:
                    Status = LauncherStatus.gameDownloading;
                    client.DownloadFileCompleted += DownloadGameCompletedCallback;
                    client.DownloadFileAsync(new Uri(Path.Combine(SERVER_PATH, updater.GetZipNameGame())), Path.Combine(rootPath, updater.GetZipNameGame()));
                    break;

            }
            
        }
        catch (Exception ex)
        {
            Status = LauncherStatus.failed;
            MessageBox.Show($"Error installing game files: {ex}");
        }
    }

    /// <summary>
    /// Returns true when the download ended with an error, after setting failed and showing the
    /// error; callbacks return early on true.
    /// </summary>
    private bool DownloadFailed(AsyncCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            Status = LauncherStatus.failed;
            MessageBox.Show($"Error downloading update: {e.Error}");
        }
        return e.Error != null;
    }

    /// <summary>
    /// Runs once the game zip has downloaded. Extraction happens on a thread-pool task so the
    /// window stays responsive.
    /// </summary>
    void DownloadGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        if (DownloadFailed(e)) return;
        // Set on the UI thread before the background work starts, so the spinner stays up during
        // extraction.
        Status = LauncherStatus.gameExtracting;
        string zipFileName = Path.Combine(rootPath, updater.GetZipNameGame());
        Task.Run(() =>
        {
            try
            {
                if (!Directory.Exists(gamePath))
                {
                    Directory.CreateDirectory(gamePath);
                }
                // Overwrites existing files, so a new version replaces the old one in place; the
                // zip is deleted only after extraction succeeds.
                ZipFile.ExtractToDirectory(zipFileName, gamePath, true);
                File.Delete(zipFileName);
                // CheckVersions updates controls, so it is marshalled back to the UI thread; it
                // re-reads the game exe's write time as set by extraction.
                Dispatcher.Invoke(() =>
                {
                    CheckVersions();
                });
            }
            catch (Exception ex)
            {
                // Errors from creating the folder, extracting or deleting are reported on the UI
                // thread and leave the retry button enabled.
                Dispatcher.Invoke(() =>
                {
                    Status = LauncherStatus.failed;
                    MessageBox.Show($"Error finishing download: {ex}");
                });
            }
        });
    }

    /// <summary>
    /// Same flow as the game callback, but it extracts into the Updater folder that Update reads
    /// for the updater's local version.
    /// </summary>
    void DownloadUpdaterCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        if (DownloadFailed(e)) return;
        Status = LauncherStatus.updaterExtracting;
        string zipFileName = Path.Combine(rootPath, updater.GetZipNameUpdater());
        Task.Run(() =>
        {
            try
            {
                if (!Directory.Exists(updaterPath))
                {
                    Directory.CreateDirectory(updaterPath);
                }
                ZipFile.ExtractToDirectory(zipFileName, updaterPath, true);
                File.Delete(zipFileName);
                Dispatcher.Invoke(() =>
                {
                    CheckVersions();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    Status = LauncherStatus.failed;
                    MessageBox.Show($"Error finishing download: {ex}");
                });
            }
        });
    }

    /// <summary>
    /// Does not extract the launcher zip. Instead it starts the updater with rootPath and the bare
    /// zip name, which sits in rootPath, and ends this process.
    /// </summary>
    void DownloadLauncherCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        if (DownloadFailed(e)) return;
        Status = LauncherStatus.launcherUpdate;
        string zipFileName = updater.GetZipNameLauncher();

        try
        {
            string updaterExe = Path.Combine(updaterPath, "ZTLauncher.Updater.exe");
            if (File.Exists(updaterExe))
            {
                var startInfo = new ProcessStartInfo(updaterExe)
                {
                    WorkingDirectory = updaterPath
                };
                startInfo.ArgumentList.Add(rootPath);
                startInfo.ArgumentList.Add(zipFileName);
                Process.Start(startInfo);

                // Ends the launcher right after the updater process starts.
                Application.Current.Shutdown();
            }
            else
            {
                Status = LauncherStatus.failed;
                MessageBox.Show("Updater executable not found.");
            }
        }
        catch (Exception ex)
        {
            Status = LauncherStatus.failed;
            MessageBox.Show($"Error starting updater: {ex}");
        }
    }
}
