/*
 * Applies a zip update to a launcher folder from the console. It resolves the launcher exe and the
 * zip against the folder given as the first argument, kills every running ZTLauncher process until
 * none remain, and extracts the zip over the folder with overwrite on. It then deletes the zip and
 * starts the launcher again. A missing zip or exe pauses for a key press so the message stays
 * readable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace ZTLauncher.Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both arguments are required: args[0] is used as the folder and args[1] as the zip
            // name inside it, and any extra arguments are ignored.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Updater.exe <launcherExePath> <updateZipPath>");
                return;
            }

            string root = args[0];
            Console.WriteLine("root path: " + root);

            string zipName = args[1];
            Console.WriteLine("zip name: " + zipName);

            string launcherProcessPath = Path.Combine(root, "ZTLauncher.exe");
            Console.WriteLine("launcher full path: " + launcherProcessPath);

            string updateZipPath = Path.Combine(root, zipName);
            Console.WriteLine("zip full path: " + updateZipPath);

            // verify paths
            if (!File.Exists(updateZipPath))
            {
                Console.WriteLine("Update zip file not found at " + updateZipPath);
                Console.WriteLine("\n\nPress any key to exit...");
                Console.ReadKey();
                return;
            }

            // wait until launcher exits
            while (Process.GetProcessesByName(Path.GetFileNameWithoutExtension("ZTLauncher.exe")).Length > 0)
            {
                Console.WriteLine("Closing launcher as it is still running...");
                // This matches every process named ZTLauncher, wherever it runs from, and the
                // outer loop repeats until none are found so no launcher file stays locked during
                // extraction.
                foreach (var proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("ZTLauncher.exe")))
                {
                    try
                    {
                        proc.Kill(); // Force kill the process
                        proc.WaitForExit(); // Wait for the process to exit
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed to kill process {proc.Id}: {ex.Message}");
                    }
                }

                Thread.Sleep(500); // Wait a bit before checking again
                Console.WriteLine("Process running. Waiting to close...");
                Thread.Sleep(500);
            }

            // extract update
            Console.WriteLine("extracting from \n" + updateZipPath + " \nto \n" + root);
            // Extraction exceptions are not caught, so after a failure the zip is neither deleted
            // nor is the launcher restarted.
            ZipFile.ExtractToDirectory(updateZipPath, root, true);
            Console.WriteLine("Update extracted successfully.");

            // delete zip file
            File.Delete(updateZipPath);
            Console.WriteLine("Update zip file deleted.");

            // restart launcher
            Console.WriteLine("Update complete. Restarting launcher...");

            // The exe is checked only after extraction, so the update zip itself may supply it.
            if (!File.Exists(launcherProcessPath))
            {
                Console.WriteLine("Launcher executable not found at " + launcherProcessPath);
                Console.WriteLine("\n\nPress any key to exit...");
                Console.ReadKey();
                return;
            }

            Process.Start(new ProcessStartInfo(launcherProcessPath) { WorkingDirectory = root });
            Console.WriteLine("Launcher restarted");

            // exit updater
            Console.WriteLine("Exiting...");
            // Keeps the output on screen briefly before the process ends.
            Thread.Sleep(3000);
        }
    }
}
