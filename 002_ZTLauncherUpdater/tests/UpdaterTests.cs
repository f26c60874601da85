/*
 * Runs the compiled updater as a separate dotnet process against a fresh temporary root and checks
 * what it prints and leaves behind. Each test builds its files in that root, optionally writes an
 * update zip with MakeZip, calls RunUpdater and then inspects files and processes. xUnit makes a
 * new instance per test, so every test gets its own root, deleted by Dispose.
 */
using System.Diagnostics;
using System.IO.Compression;
using Xunit;

namespace ZTLauncher.Updater.Tests;

public class UpdaterTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(root, true);

    // Runs the built updater as its own process, the way the launcher starts it: from the root's Updater folder.
    private string RunUpdater(params string[] args)
    {
        string updaterPath = Directory.CreateDirectory(Path.Combine(root, "Updater")).FullName;
        // Standard output is redirected so the updater's printed text can be returned to the test.
        var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = updaterPath, RedirectStandardInput = true, RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ZTLauncher.Updater.dll"));
        foreach (string arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        using var process = Process.Start(startInfo)!;
        // Output is read to the end before waiting, so a full pipe buffer cannot stall the child
        // while the test waits on it.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // An update zip in the root: a newer Readme.txt and a stand-in launcher that records the folder it starts in.
    private void MakeZip(string zipName)
    {
        using var zip = ZipFile.Open(Path.Combine(root, zipName), ZipArchiveMode.Create);
        using (var writer = new StreamWriter(zip.CreateEntry("Readme.txt").Open()))
        {
            writer.Write("new");
        }
        var launcher = zip.CreateEntry("ZTLauncher.exe");
        // Unix mode 0755 sits in the high 16 bits, so the extracted script is executable on Unix.
        launcher.ExternalAttributes = Convert.ToInt32("755", 8) << 16;
        using (var writer = new StreamWriter(launcher.Open()))
        {
            // pwd -P writes the launcher's working folder into started.txt beside the script.
            writer.Write("#!/bin/sh\npwd -P > \"$(dirname \"$0\")/started.txt\"\n");
        }
    }

    [Fact]
    public void Update_EndsLauncher_UnpacksZipOverRoot_DeletesIt_AndRestartsLauncherInRoot()
    {
        File.WriteAllText(Path.Combine(root, "Readme.txt"), "old");
        MakeZip("ZTLauncher1.1.zip");
        string runningLauncher = Path.Combine(root, "ZTLauncher");
        // A copy of sleep named ZTLauncher, run for 60 seconds, is the process the updater must
        // end.
        File.Copy("/bin/sleep", runningLauncher);
        using var running = Process.Start(runningLauncher, "60");

        RunUpdater(root, "ZTLauncher1.1.zip");

        Assert.True(running.WaitForExit(5000));
        Assert.Equal("new", File.ReadAllText(Path.Combine(root, "Readme.txt")));
        Assert.False(File.Exists(Path.Combine(root, "ZTLauncher1.1.zip")));
        string started = Path.Combine(root, "started.txt");
        // The restarted launcher runs on its own, so the test polls up to 5 seconds for its file.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(started), 5000));
        Assert.Equal(root, File.ReadAllText(started).Trim());
    }

    [Fact]
    public void NoArguments_PrintsUsageOnly()
    {
        Assert.Equal("Usage: Updater.exe <launcherExePath> <updateZipPath>" + Environment.NewLine, RunUpdater());
    }

    [Fact]
    public void ZipNotInRoot_SaysSo_AndUnpacksNothing()
    {
        MakeZip("ZTLauncher1.1.zip");

        // Only version 1.1 exists, so asking for 1.2 must fail.
        string output = RunUpdater(root, "ZTLauncher1.2.zip");

        Assert.Contains("Update zip file not found at " + Path.Combine(root, "ZTLauncher1.2.zip"), output);
        Assert.False(File.Exists(Path.Combine(root, "Readme.txt")));
        Assert.True(File.Exists(Path.Combine(root, "ZTLauncher1.1.zip")));
    }
}
