/*
 * Checks start-up and main-screen behaviour of the program that the fixture runs: the activation
 * soft key, the cleared restart flag, the disclaimer check, the About link, the real-time row and
 * the single-instance check. The tests reach the program on its own thread via OnUi, post messages
 * to its loop, or call protected members through reflection where no public way exists. Registry
 * values and files that a test changes are put back in finally blocks, because every test in the
 * collection shares the one running program.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using Controls;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class ProgramTests
    {
        private readonly RunningProgram program;

        public ProgramTests(RunningProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void TheMainScreenOfAProductNotActivatedOffersActivation()
        {
            // The fixture saw the main screen and the welcome notification of the first start.
            MainForm main = program.MainScreen();
            string left = null;
            // Menu text is read on the program's thread into the captured variable.
            program.OnUi(() => left = main.Menu.MenuItems[0].Text);
            Assert.Equal(ResourceLocalizer.Translate("F.Main.B.Activate"), left);
            // The task runner is expected to report Updating at this point after the first start.
            Assert.Equal(ScanStatus.Updating, program.Host.GetTaskRunner().GetStatus());
        }

        [Fact]
        public void TheStartClearsAPendingRestartWhoseMarkerFileIsGone()
        {
            uint reboot = 0;
            // The fixture wrote Reboot = 1 before the start. A false read means the value is gone,
            // not merely zero.
            Assert.False(RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "Reboot", ref reboot));
        }

        [Fact]
        public void WithoutItsFileTheLicenceDisclaimerCountsAsDeclined()
        {
            string key = AntiVirusApplication.GetRegistryKey(), text = Path.Combine(Device.InstallDir, "Disclaimer.txt");
            // Disclaimer = 1 is set and its text file moved away, so the check meets an accepted
            // flag with no file.
            RegistryHelper.WriteDword(RegistryHelper.HkeyLocalMachine, key, "Disclaimer", 1);
            File.Move(text, text + ".away");
            try
            {
                bool mayStart = true;
                program.OnUi(() => mayStart = AntiVirusApplication.CheckDisclaimerAndReboot());
                Assert.False(mayStart);
                uint disclaimer = 0;
                // The check returns false but leaves the registry value at 1.
                Assert.True(RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, key, "Disclaimer", ref disclaimer) && disclaimer == 1);
            }
            finally
            {
                // Putting the file back and deleting the value restores what later tests expect.
                File.Move(text + ".away", text);
                RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, key, "Disclaimer");
            }
        }

        [Fact]
        public void AboutOpensFromTheMenuAndItsWebLinkOpensTheAddress()
        {
            program.Click(program.MainScreen(), ResourceLocalizer.Translate("F.Main.MI.About"));
            AboutForm about = null;
            Assert.True(Device.WaitFor(() => (about = program.Screen<AboutForm>()) != null, 30), "About did not open");

            // The device's keys through the program's own loop: Down to the placeholder row, Down to the link, Enter.
            string address = ResourceLocalizer.Translate("F.About.Hyperlink");
            Control link = about.Controls.Cast<Control>().First(c => c.Text == address);
            // Each pair is a message id and its argument. They are posted to the link's handle, so
            // they pass through the program's own message loop as device keys do.
            foreach (int[] key in new[] { new[] { 0x100, (int)Keys.Down }, new[] { 0x100, (int)Keys.Down }, new[] { 0x102, '\r' } })
            {
                Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(link.Handle, key[0], (IntPtr)key[1], IntPtr.Zero);
                Microsoft.WindowsCE.Forms.MessageWindow.PostMessage(ref m);
            }
            string log = Path.Combine(Device.Dir, "shell.log");
            // The link counts as opened once shell.log in the device folder contains the address.
            Assert.True(Device.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(address), 10), "the link did not open its address");
        }

        [Fact]
        public void TheRealTimeRowSwitchesRealTimeScanningAndTheSwitchIsKept()
        {
            MainForm main = program.MainScreen();
            Control rows = main.Controls.Cast<Control>().First(c => c.GetType().Name == "ThreatBar");
            bool before = program.Host.GetScanService().GetRealTimeScanEnabled();
            // Two rounds: the first flips the switch and the second flips it back, so the test
            // ends with the original value. With before = true, the expected values are false and
            // then true.
            for (int i = 0; i < 2; i++)
            {
                // Enter on the first row, then Yes to its question.
                main.BeginInvoke(new MethodInvoker(() =>
                {
                    rows.GetType().GetProperty("SelectedIndex").SetValue(rows, 0);
                    // OnClick is protected, so reflection calls it as a tap on the selected row
                    // would.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rows, new object[] { EventArgs.Empty });
                }));
                program.AnswerYes("");
                bool expected = i == 0 ? !before : before;
                Assert.True(Device.WaitFor(() => program.Host.GetScanner().RealTimeScanningEnabled == expected, 10), "the scanner was not switched");
                // Read back as the next start reads it, once no save of the program is under way: the scanner reads the
                // switch before its save ends, and the program's thread is free only once it has.
                program.OnUi(() => { });
                Assert.True(Device.WaitFor(() =>
                {
                    // The file is read anew on every poll, so the loop waits until the save has
                    // reached it.
                    Settings saved = new Settings(AppPaths.GetIniPath());
                    return saved.TryLoad() && saved.GetRealTimeScanEnabled() == expected;
                }, 10), "the switch was not saved");
            }
        }

        [Fact]
        public void ASecondStartQuitsAtTheSingleInstanceCheck()
        {
            // The second copy runs under mono with the same device folder, so it sees the first
            // instance.
            using (System.Diagnostics.Process second = Device.Start("Anti-Virus.exe", ""))
            {
                Assert.True(second.WaitForExit(30000), "a second Anti-Virus.exe kept running");
                // Leaving with exit code 0 within 30 seconds counts as quitting at the check.
                Assert.Equal(0, second.ExitCode);
            }
        }
    }
}
