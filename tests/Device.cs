using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
        public static readonly int ServerPort;

        static Device()
        {
            Environment.SetEnvironmentVariable("DEVICE_DIR", Dir);
            InstallDir = AppPaths.GetInstallPath().Replace('\\', '/');
            Directory.CreateDirectory(InstallDir);
            foreach (string name in new string[] { "fsavppc.dat", "Disclaimer.txt", "Updater.exe", "Updater.exe.config", "fsavspl.dll", "fsavspl.dll.config" })
            {
                File.Copy(Path.Combine(OutDir, name), Path.Combine(InstallDir, name), true);
            }

            // The update server stand-in's address, as start.sh gives it: the key file's server part, and the
            // port whose answer tells the connection manager stand-in that the network is there.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            ServerPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("UPDATE_SERVER_PORT", ServerPort.ToString());
            File.WriteAllText(Path.Combine(InstallDir, "fsavkey.bin"), new string('0', 28) + "http://127.0.0.1:" + ServerPort + "/");
        }

        /// <summary>Starts the update server stand-in with the files it serves.</summary>
        public static Process StartServer()
        {
            Process server = Start("UpdateServer.exe", ServerPort + " \"" + Path.Combine(OutDir, "updateserver") + "\"");
            Assert.True(WaitFor(() => { try { new TcpClient("127.0.0.1", ServerPort).Close(); return true; } catch (SocketException) { return false; } }, 30));
            return server;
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
            return Process.Start(StartInfo(exe, arguments));
        }

        public static ProcessStartInfo StartInfo(string exe, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(OutDir, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = OutDir;
            info.EnvironmentVariables["DEVICE_DIR"] = Dir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return info;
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
