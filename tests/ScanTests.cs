/*
 * Tests scanning and quarantine in the program that the fixture runs: a whole-device scan, Cancel,
 * real-time detection, a storage card, and the release, quarantine and delete actions. The
 * RunningProgram constructor fills Infected before the program starts, and the scan test checks
 * those files. Each other test writes its own infected file under the device folder. The threat
 * history is polled by file path: PathOf and Paths turn each id into a normalised path, and
 * WaitForItem waits for a path and gives its id. Actions that open screens run on the program's
 * thread, and DrawListAndClose redraws a list and goes back to the main screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Common;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class ScanTests
    {
        /// <summary>
        /// Set by the RunningProgram constructor to the two infected files it writes before the
        /// program starts.
        /// </summary>
        public static string[] Infected;
        private readonly RunningProgram program;

        public ScanTests(RunningProgram program)
        {
            this.program = program;
        }

        /// <summary>
        /// Only the path out of TryGetDetails is used. Backslashes become slashes and doubled
        /// slashes collapse, so "dir//scan\a.txt" reads "dir/scan/a.txt" and compares equal to a
        /// path from Device.WriteFile. An id with no path gives null.
        /// </summary>
        private string PathOf(uint id)
        {
            string path;
            UpdateResult state;
            bool ready;
            string[] names;
            program.Host.GetHistory().TryGetDetails(id, -1, out path, out state, out ready, false, out names);
            return path == null ? null : path.Replace('\\', '/').Replace("//", "/");
        }

        private List<string> Paths()
        {
            List<string> paths = new List<string>();
            // The list has one entry for each id and keeps the history's order; ids without a path
            // add null.
            foreach (uint id in program.Host.GetHistory().GetIds())
            {
                paths.Add(PathOf(id));
            }
            return paths;
        }

        /// <summary>Waits for the infection that real-time scanning finds in the file, and gives its id.</summary>
        private uint WaitForItem(string path)
        {
            Assert.True(Device.WaitFor(() => Paths().Contains(path), 30), "the infection was not added");
            // After the wait, the first id in history order whose path matches is returned.
            return program.Host.GetHistory().GetIds().Cast<uint>().First(id => PathOf(id) == path);
        }

        /// <summary>Draws the screen's list of the given type again, then Done: the main screen is back.</summary>
        private void DrawListAndClose(Form screen, string listType)
        {
            Control list = screen.Controls.Cast<Control>().First(c => c.GetType().Name == listType);
            // The redraw runs on the program's thread, so any failure in drawing the rows happens
            // there.
            program.OnUi(() => list.Refresh());
            program.Click(screen, ResourceLocalizer.Translate("SP.Menu.Done"));
            // Done is complete only when the main screen is open again.
            program.MainScreen();
        }

        [Fact]
        public void ScanAllFindsTheInfectedFilesAndListsWhatItCouldNotScan()
        {
            // The fixture put two infected files, one clean file and a named pipe under My
            // Documents/scan; the pipe is the file the scan cannot read.
            program.OnUi(() => program.Host.StartScan());
            // The one file it could not read opens its details straight away.
            Assert.True(Device.WaitFor(() => program.Screen<FileDetailsForm>() != null, 120), "the scan did not end with the file not scanned");
            foreach (string path in Infected)
            {
                // Each infected file must be listed and must be gone from its place, meaning it
                // was quarantined.
                Assert.Contains(path, Paths());
                Assert.False(File.Exists(path), path + " was not put into quarantine");
            }
        }

        [Fact]
        public void CancelStopsARunningScan()
        {
            // 64 GB of holes: reading them to the end would take the engine minutes, so real-time scanning
            // leaves the file alone meanwhile.
            program.OnUi(() => program.Host.GetScanner().RealTimeScanningEnabled = false);
            // SetLength makes a file of 64L << 30 = 68,719,476,736 bytes without writing them.
            string big = Path.Combine(Device.Dir, "My Documents/big/zeros.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(big));
            using (FileStream file = File.Create(big))
            {
                file.SetLength(64L << 30);
            }
            try
            {
                program.OnUi(() => program.Host.StartScan());
                ScanProgressForm scan = null;
                Assert.True(Device.WaitFor(() => (scan = program.Screen<ScanProgressForm>()) != null, 30), "no scan started");
                // The two seconds let the scan get under way before Cancel.
                System.Threading.Thread.Sleep(2000);
                DateTime asked = DateTime.Now;
                program.Click(scan, ResourceLocalizer.Translate("SP.Menu.Cancel"));
                Assert.True(Device.WaitFor(() => AppState.Current is SetupState && program.Screen<ScanProgressForm>() == null, 30), "the scan did not end");
                // The time is measured from the Cancel press, so a scan that read the whole file
                // would fail here.
                Assert.True(DateTime.Now - asked < TimeSpan.FromSeconds(30), "the scan ran on after Cancel");
            }
            finally
            {
                File.Delete(big);
                // Real-time scanning is turned on again because the later tests rely on it.
                program.OnUi(() => program.Host.GetScanner().RealTimeScanningEnabled = true);
            }
        }

        [Fact]
        public void AFileWrittenWhileRealTimeScanningIsOnIsQuarantinedAndItsNotificationOpensTheList()
        {
            // Real-time scanning must find this file on its own; nothing here starts a scan.
            string path = Device.WriteFile("My Documents/live/new.txt", "TEST-SAMPLE-A:INFECTED");
            Assert.True(Device.WaitFor(() => Paths().Contains(path), 30), "the new infection was not added");
            Assert.False(File.Exists(path));
            // Yes on the new-infection notice must open the infected files list.
            program.Click(program.WaitForMessage("N.NewInfection.Msg"), ResourceLocalizer.Translate("SP.Menu.Yes"));
            InfectedFilesForm list = null;
            Assert.True(Device.WaitFor(() => (list = program.Screen<InfectedFilesForm>()) != null, 30), "Yes did not open the infected files");
            // The quarantined file is no longer there, so its icon cannot be loaded: the row is drawn without one.
            DrawListAndClose(list, "QuarantineList");
        }

        [Fact]
        public void AStorageCardPutInIsAnnouncedAndTakenOutWithAReleasedInfectionOnIt()
        {
            string card = Path.Combine(Device.Dir, "Storage Card");
            // Creating this folder in the device folder is the card insertion that the notice
            // announces.
            Directory.CreateDirectory(card);
            program.WaitForMessage("N.MemoryCardInserted.Msg");
            uint id = WaitForItem(Device.WriteFile("Storage Card/y.txt", "TEST-SAMPLE-A:INFECTED"));
            bool released = false;
            // Releasing puts the file back on the card, so the removal below takes an infection
            // that is no longer quarantined.
            program.OnUi(() => released = program.Host.GetHistory().ReleaseItem(id));
            Assert.True(released);

            // Deleting the folder is the removal, after which the item must leave the history.
            Directory.Delete(card, true);
            program.WaitForMessage("N.MemoryCardRemoved.Msg");
            Assert.DoesNotContain(id, program.Host.GetHistory().GetIds().Cast<uint>());
        }

        [Fact]
        public void AnInfectionIsReleasedQuarantinedAgainAndDeleted()
        {
            string path = Device.WriteFile("My Documents/items/x.txt", "TEST-SAMPLE-B:INFECTED");
            uint id = WaitForItem(path);
            ThreatList history = program.Host.GetHistory();

            // Each action runs on the program's thread, as the list and details screens run them.
            bool done = false;
            // Each step depends on the one before: release restores the file, quarantine takes it
            // away, delete drops the id.
            program.OnUi(() => done = history.ReleaseItem(id));
            Assert.True(done && File.Exists(path), "release did not put the file back");
            program.OnUi(() => done = history.QuarantineItem(id));
            Assert.True(done && !File.Exists(path), "quarantine did not take the file away");
            program.OnUi(() => done = history.DeleteItem(id, -1));
            Assert.True(done);
            Assert.DoesNotContain(id, history.GetIds().Cast<uint>());
            // Once the item is deleted, release must fail and the file must not come back.
            program.OnUi(() => done = history.ReleaseItem(id));
            Assert.False(done || File.Exists(path), "a deleted file came back");

            // Details asked for once it is gone open with no infections to list, and can be drawn.
            program.OnUi(() => program.Host.ShowInfectedFileDetails(id));
            InfectedFileDetailsForm details = null;
            Assert.True(Device.WaitFor(() => (details = program.Screen<InfectedFileDetailsForm>()) != null, 30), "no details opened");
            DrawListAndClose(details, "ItemList");

            // Two infections alone: on the infected files screen Down selects the last row (the older one), which is
            // deleted and answered Yes. The screen stays with one row, and its selection lies inside the list.
            uint last = WaitForItem(Device.WriteFile("My Documents/items/second.exe", "TEST-SAMPLE-A:INFECTED"));
            // Every other item is deleted, leaving only the newest; the next write makes exactly
            // two.
            program.OnUi(() => { foreach (uint old in history.GetIds()) if (old != last) history.DeleteItem(old, -1); });
            WaitForItem(Device.WriteFile("My Documents/items/att.doc", "x TEST-SAMPLE-B:INFECTED y"));
            program.OnUi(() => program.Host.ShowInfectedFiles());
            InfectedFilesForm screen = null;
            Assert.True(Device.WaitFor(() => (screen = program.Screen<InfectedFilesForm>()) != null, 30), "the infected files did not open");
            Control rows = screen.Controls.Cast<Control>().First(c => c.GetType().Name == "QuarantineList");
            PropertyInfo selected = rows.GetType().GetProperty("SelectedIndex");
            // The row count is read through reflection from the list's Items ArrayList.
            Func<int> rowCount = () => ((ArrayList)rows.GetType().GetProperty("Items").GetValue(rows)).Count;
            Assert.True(Device.WaitFor(() => rowCount() == 2, 30), "the screen did not list the two infections");
            MethodInfo keyDown = rows.GetType().GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            // Down moves the selection from 0 to 1, the last row.
            program.OnUi(() => keyDown.Invoke(rows, new object[] { new KeyEventArgs(Keys.Down) }));
            Assert.Equal(1, (int)selected.GetValue(rows));
            MenuItem delete = RunningProgram.Find(screen.Menu.MenuItems, ResourceLocalizer.Translate("F.InfectedFiles.MI.Delete"));
            // BeginInvoke, because Delete opens a question that AnswerYes must answer while the
            // click is still running.
            screen.BeginInvoke(new MethodInvoker(delete.PerformClick));
            program.AnswerYes(ResourceLocalizer.Translate("M.ConfirmDelete.Caption"));
            Assert.True(Device.WaitFor(() => rowCount() == 1, 30), "the deleted row is still listed");
            Assert.DoesNotContain(last, history.GetIds().Cast<uint>());
            program.OnUi(() => { }); // the update of the screen ends first
            // With one row left, the selection must come back to 0 and stay inside the list.
            Assert.Equal(0, (int)selected.GetValue(rows));
            DrawListAndClose(screen, "QuarantineList");
        }
    }
}
