using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Anti-Virus.exe started in this process as its Main starts it, on its own thread, for the tests of the
    /// running program; ended as Menu > Exit ends it.
    /// </summary>
    public sealed class RunningProgram : IDisposable
    {
        private readonly Thread ui;
        public readonly IAntiVirusHost Host;
        public readonly MainForm StartScreen;
        private Form hidden;

        public RunningProgram()
        {
            // The files that the scan of the whole device meets: two infected, one clean, one it cannot read.
            ScanTests.Infected = new string[] {
                Device.WriteFile("My Documents/scan/a.txt", "mail TEST-SAMPLE-A:INFECTED end"),
                Device.WriteFile("My Documents/scan/b.bin", "TEST-SAMPLE-B:INFECTED") };
            Device.WriteFile("My Documents/scan/clean.txt", "nothing here");
            Process.Start("mkfifo", "\"" + Path.Combine(Device.Dir, "My Documents/scan/pipe") + "\"").WaitForExit();
            MethodInfo main = typeof(AppLauncher).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            ui = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
            ui.Start();
            Assert.True(Device.WaitFor(() => Screen<MainForm>() != null, 60), "the main screen did not open");
            StartScreen = Screen<MainForm>();
            Assert.True(Device.WaitFor(() => (hidden = Screen<HiddenForm>()) != null, 10));
            Host = AppState.Current.Core;
        }

        /// <summary>The open screen of the given type, or null.</summary>
        public T Screen<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        /// <summary>Runs the action on the program's thread, as its own handlers run.</summary>
        public void OnUi(Action action)
        {
            hidden.Invoke(action);
        }

        public void Dispose()
        {
            OnUi(() => MessageLoop.Quit());
            ui.Join(30000);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<RunningProgram>
    {
    }
}
