using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JalviBex.Mobile.AntiVirus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The device folder of this test run (the device stand-in reads DEVICE_DIR at its first call), with the
    /// built programs in the install folder that AppPaths names, as start.sh lays them out.
    /// </summary>
    public static class Device
    {
        public static readonly string OutDir = Path.GetDirectoryName(typeof(Device).Assembly.Location);
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "device-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string InstallDir;

        static Device()
        {
            Environment.SetEnvironmentVariable("DEVICE_DIR", Dir);
            InstallDir = AppPaths.GetInstallPath().Replace('\\', '/');
            Directory.CreateDirectory(InstallDir);
            foreach (string name in new string[] { "fsavppc.dat", "Disclaimer.txt", "Updater.exe", "Updater.exe.config", "fsavspl.dll", "fsavspl.dll.config" })
            {
                File.Copy(Path.Combine(OutDir, name), Path.Combine(InstallDir, name), true);
            }
        }

        /// <summary>Writes a file under the device folder; an infected one holds a signature of the engine's database.</summary>
        public static string WriteFile(string relativePath, string content)
        {
            string path = Path.Combine(Dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Starts one of the built programs under Mono with the device's environment.</summary>
        public static Process Start(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(OutDir, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = OutDir;
            info.EnvironmentVariables["DEVICE_DIR"] = Dir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>Waits up to the given seconds for the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
