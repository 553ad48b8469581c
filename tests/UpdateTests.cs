/*
 * Tests the separate updater against the running program, both as its own process and by building
 * the updater's classes in this process through the extern alias. One test starts Updater.exe with
 * no server port and reads the failure message from a window that it names on the command line.
 * The other lets a local server refuse an automatic update. It then repeats the updater's later
 * steps by hand: fetching the server's answer, downloading and installing the database, reporting
 * completion and handing a package to the installer. Finally it answers the notice of new
 * definitions by scanning the device.
 */
extern alias updater;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Common;
using JalviBex.Mobile.AntiVirus;
using Xunit;
using Localizer = updater::Interop.Localizer;
using Updater = updater::JalviBex.Mobile.AntiVirus.Updater;

namespace Tests
{
    [Collection("program")]
    public class UpdateTests
    {
        private readonly RunningProgram program;

        public UpdateTests(RunningProgram program)
        {
            this.program = program;
        }

        /// <summary>The version line of a database file of the scan engine stand-in.</summary>
        private static uint VersionOf(string database)
        {
            // This parses the text after the 8 characters of the first line starting with "version
            // ", so "version 42" gives 42. A file with no such line makes First throw, and a
            // non-numeric rest makes Parse throw.
            return uint.Parse(File.ReadAllLines(database).First(l => l.StartsWith("version ")).Substring(8));
        }

        private static uint DatabaseVersion()
        {
            uint engine, major, minor, database;
            // Only the database version, the last out value, is returned; the other three are
            // discarded.
            NativeMethods.GetVersion(out engine, out major, out minor, out database);
            return database;
        }

        [Fact]
        public void TheUpdaterStartedAloneWithNoServerReportsTheFailureToItsClientAndEnds()
        {
            // A silent run, as 001 starts it for an automatic update; the network is there but no server answers.
            ClientWindow client = null;
            program.OnUi(() => client = new ClientWindow());
            // The client window's text is the first argument; it is unique per test process
            // because it ends in the process id.
            ProcessStartInfo start = Device.StartInfo("Updater.exe", client.Text + " tneilC 1.0.0 2 0 1 False");
            // The port variable is removed from the child's environment only, not from this
            // process.
            start.EnvironmentVariables.Remove("UPDATE_SERVER_PORT");
            using (Process updater = Process.Start(start))
            {
                // The wait is capped at 60000 ms, so a hung updater fails the test instead of
                // blocking it.
                Assert.True(updater.WaitForExit(60000), "the updater did not end");
            }
            // The window is disposed on the UI thread, where it was created.
            program.OnUi(() => client.Dispose());
            // The run failed; wParam 1 tells a silent run.
            Assert.Equal(new int[] { updater::Shell.UpdateMessage.Failed, 1 }, client.Received);
        }

        /// <summary>The window that the updater reports to, as 001's UpdateWindow is.</summary>
        private class ClientWindow : Microsoft.WindowsCE.Forms.MessageWindow
        {
            /// <summary>
            /// This holds only the last message received, as its number and wParam. It is null
            /// until a message arrives, and each new message overwrites it.
            /// </summary>
            public int[] Received;

            public ClientWindow()
            {
                Text = "client" + System.Diagnostics.Process.GetCurrentProcess().Id;
            }

            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
            {
                // Every message sent to the window lands here; base.WndProc is not called.
                Received = new int[] { m.Msg, m.WParam.ToInt32() };
            }
        }

        [Fact]
        public void AnUpdateIsRefusedByTheServerAndBehindItsCheckANewDatabaseIsInstalledAndLoaded()
        {
            program.Activate(3, DateTime.Now.AddYears(1));
            IDefinitionsUpdater updater = program.Host.GetDefinitionsUpdater();
            bool finished = false;
            // The handler is kept in a variable so the finally block can remove the same delegate.
            EventHandler onFinished = (s, e) => finished = true;
            updater.UpdateFinished += onFinished;
            using (Process server = Device.StartServer())
            {
                try
                {
                    // The automatic update: Updater.exe checks with the server, which refuses the licence.
                    bool started = false;
                    // The call runs on the UI thread, and its result comes out through the
                    // captured variable.
                    program.OnUi(() => started = updater.StartUpdate(true));
                    Assert.True(started, "Updater.exe did not start");
                    Assert.True(Device.WaitFor(() => finished, 90), "the update did not end");
                    // A fresh Settings loaded from the ini file checks what was saved on disk, not
                    // what the program holds in memory.
                    Settings saved = new Settings(AppPaths.GetIniPath());
                    saved.TryLoad();
                    Assert.True(saved.GetSubscriptionExpiry() < DateTime.Now, "the refusal was not recorded");

                    // Behind the check, the updater's next steps, in its window as 001 named it.
                    Localizer.ResourceManager = new ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", typeof(Updater.UpdateService).Assembly);
                    // The program's definitions updater is itself a message window. Its text and
                    // that text reversed are the two names the context is built with.
                    string client = ((Microsoft.WindowsCE.Forms.MessageWindow)updater).Text;
                    Updater.UpdateContext context = null;
                    program.OnUi(() => context = new Updater.UpdateContext(new Updater.UpdateService(), new Updater.UpdateListener(new SilentUpdateForm()),
                        client, new string(client.Reverse().ToArray())));
                    MemoryStream answer = new MemoryStream();
                    // The server's answer is buffered in memory and parsed as ASCII into
                    // context.Response before the tasks below run.
                    context.Transfer.Post(context.Service.Settings.UpdateServer, "PLATFORM=" + context.Platform, answer);
                    context.Response.Parse(System.Text.Encoding.ASCII.GetString(answer.ToArray()));
                    // Before the install, the loaded database must still carry the version of the
                    // output directory's file, so the check after the server is gone shows a
                    // change.
                    Assert.Equal(VersionOf(Path.Combine(Device.OutDir, "fsavppc.dat")), DatabaseVersion());
                    new Updater.DatabaseUpdateTask(context).Execute();
                    // The downloaded file must match the server's copy byte for byte at the
                    // updater's new-database path.
                    Assert.Equal(File.ReadAllBytes(Path.Combine(Device.OutDir, "updateserver", "fsavppc.dat")), File.ReadAllBytes(updater::Shell.AppPaths.NewDatabasePath));
                    new Updater.DatabaseInstaller(context).RunDatabaseInstall();
                    Assert.Equal(1, context.UpdateDoneCode);
                    // The end of a silent run that installed new definitions, as the updater reports it.
                    context.SendClientMessage(updater::Shell.UpdateMessage.Completed, 1, 1);

                    // A software update hands its package to the device's installer.
                    new Updater.SelfUpdateInstaller(context).RunSelfUpdate();
                    // The SelfUpdate value is deleted before the assertion, so it is removed even
                    // when the assertion fails.
                    Controls.RegistryHelper.DeleteValue(Controls.RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "SelfUpdate");
                    // The hand-off is checked through the shell log, which must hold the wceload
                    // command with the quoted package path.
                    Assert.Contains("wceload.exe \"" + updater::Shell.AppPaths.CabPath + "\"", File.ReadAllText(Path.Combine(Device.Dir, "shell.log")));
                }
                finally
                {
                    // Unsubscribing and killing the server run even on failure; the using block
                    // then disposes the process.
                    updater.UpdateFinished -= onFinished;
                    server.Kill();
                }
            }
            // Once the server is gone, the engine must report the version of the server's database
            // file, which shows the installed database was loaded.
            Assert.Equal(VersionOf(Path.Combine(Device.OutDir, "updateserver", "fsavppc.dat")), DatabaseVersion());

            // The notice of the new definitions asks to scan the device, and Yes scans it: a file that real-time
            // scanning leaves alone is put into quarantine.
            program.OnUi(() => program.Host.GetScanner().RealTimeScanningEnabled = false);
            string path = Device.WriteFile("My Documents/updated/z.txt", "TEST-SAMPLE-A:INFECTED");
            try
            {
                MessageForm notice = program.WaitForMessage("N.DatabaseUpdated.Msg");
                Assert.True(RunningProgram.Shows(notice, ResourceLocalizer.Translate("N.DatabaseUpdated.Question")), "the notice asks nothing");
                program.Click(notice, ResourceLocalizer.Translate("SP.Menu.Yes"));
                // The file disappearing is taken as the scan having quarantined it.
                Assert.True(Device.WaitFor(() => !File.Exists(path), 120), "Yes did not scan the device");
                // This waits until the program is back in the setup state with no scan progress
                // screen open.
                Assert.True(Device.WaitFor(() => AppState.Current is SetupState && program.Screen<ScanProgressForm>() == null, 120), "the scan did not end");
            }
            finally
            {
                program.OnUi(() => program.Host.GetScanner().RealTimeScanningEnabled = true);
            }
        }

        /// <summary>The updater's form reduced to what a run behind the check reports to; it asks nothing.</summary>
        private class SilentUpdateForm : updater::JalviBex.Mobile.AntiVirus.Updater.IUpdateForm
        {
            /// <summary>
            /// The phase is the only state kept: every question is answered yes and every report is
            /// dropped.
            /// </summary>
            private Updater.UpdatePhase phase;
            public IntPtr GetWindowHandle() { return IntPtr.Zero; }
            public bool ConfirmAction(string question, string title, bool showCancelAlways) { return true; }
            public void HandleNotification(Updater.NotificationKind evt) { }
            public void NotifyIgnored(Updater.NotificationKind evt) { }
            public void OnIdle() { }
            public void ApplyOutcome(Updater.UpdateOutcome outcome) { }
            public void SetStatusText(string text) { }
            public Updater.UpdatePhase GetPhase() { return phase; }
            public void SetPhase(Updater.UpdatePhase value) { phase = value; }
            public void UpdateProgress(int value) { }
            public void SetTotalSteps(int value) { }
            public void SetTotalBytes(int value) { }
        }
    }
}
