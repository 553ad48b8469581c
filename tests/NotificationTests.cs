/*
 * Tests the single program instance that the "program" collection fixture starts in this process,
 * through its notification queue, menus and settings screen. Each step that touches the program
 * runs on the program's thread via OnUi, and Device.WaitFor then polls for the screen, state or
 * file that should follow. The tests share that one program, so each finally block restores the
 * settings, activation or clock file it changed. The cipher test works on memory streams and files
 * only, and does not use the running program.
 */
extern alias updater;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Common;
using Controls;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every class in this collection receives the same RunningProgram, and the assembly turns off
    /// parallel runs, so these tests run one at a time against one program.
    /// </summary>
    [Collection("program")]
    public class NotificationTests
    {
        private readonly RunningProgram program;

        public NotificationTests(RunningProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void WelcomeYesOpensThePluginsActivationScreenAndCancelReturns()
        {
            INotificationQueue queue = program.Host.GetScheduler();
            // Dismissing Welcome first clears any welcome notification still queued, so the one
            // enqueued now, due at once with no extra data, is the one the next line answers.
            program.OnUi(() =>
            {
                queue.Dismiss(new NotificationKind[] { NotificationKind.Welcome });
                queue.Enqueue(DateTime.Now, NotificationKind.Welcome, null);
            });
            // WaitForMessage matches only the text before any '{' placeholder; Click then presses
            // that screen's Yes soft key.
            program.Click(program.WaitForMessage("N.Welcome.Msg"), ResourceLocalizer.Translate("SP.Menu.Yes"));

            Form activation = null;
            // The activation screen is matched by type name, and the lambda keeps the form it
            // finds for the Cancel below.
            Assert.True(Device.WaitFor(() => (activation = program.Screen("ActivationForm")) != null, 30), "no activation screen");
            Assert.IsType<UpdateActivationState>(AppState.Current);
            program.Click(activation, "Cancel");
            // Cancel must lead back to SetupState and leave the key empty, so the product stays
            // not activated for the tests that follow.
            Assert.True(Device.WaitFor(() => AppState.Current is SetupState, 30), "cancelled activation did not end");
            Assert.Equal("", program.Host.GetScanService().GetCurrentKey());
        }

        [Fact]
        public void ChangingTheDeviceClockMakesTheProgramCheckTheSubscriptionAgain()
        {
            // The first check runs 10 seconds after the start, the next one at noon: a check now comes from the clock.
            Assert.True(Device.WaitFor(() => DateTime.Now > program.Started.AddSeconds(12), 20));
            // A valid subscription that ends in 8 days.
            program.Activate(1, DateTime.Now.AddDays(8));
            // Writing this file under the device folder is the clock change; deleting it and
            // deactivating in finally restores the earlier state even when no message comes.
            string clock = Path.Combine(Device.Dir, "clock");
            try
            {
                File.WriteAllText(clock, "3600");
                // With the expiry 8 days away, the check that the clock change starts must raise
                // the expiring notice.
                program.WaitForMessage("N.ServiceExpiring.Msg");
            }
            finally
            {
                File.Delete(clock);
                program.Deactivate();
            }
        }

        [Fact]
        public void TheSettingsScreenSwitchesBothSettingsAndSavesThem()
        {
            Settings settings = program.Host.GetScanService();
            // The original values are kept so that the finally block can save them back.
            bool realTime = settings.GetRealTimeScanEnabled(), automatic = settings.GetAutomaticUpdate();
            try
            {
                program.OnUi(() => program.Host.ShowSettings());
                SettingsForm screen = null;
                Assert.True(Device.WaitFor(() => (screen = program.Screen<SettingsForm>()) != null, 30));
                program.OnUi(() =>
                {
                    // Every check box directly on the screen is flipped; the asserts below expect
                    // these to be the real-time and automatic-update switches.
                    foreach (Control control in screen.Controls)
                    {
                        if (control is CheckBox)
                        {
                            ((CheckBox)control).Checked = !((CheckBox)control).Checked;
                        }
                    }
                });
                program.Click(screen, ResourceLocalizer.Translate("SP.Menu.Done"));

                // A fresh Settings read from the ini path shows that Done wrote the change to the
                // file, not only to memory.
                Settings saved = new Settings(AppPaths.GetIniPath());
                Assert.True(saved.TryLoad());
                Assert.Equal(!realTime, saved.GetRealTimeScanEnabled());
                Assert.Equal(!automatic, saved.GetAutomaticUpdate());
                Assert.Equal(!realTime, program.Host.GetScanner().RealTimeScanningEnabled);
                // The updater reads the same file.
                updater::Shell.SettingsStore store = new updater::Shell.SettingsStore(AppPaths.GetIniPath());
                Assert.True(store.ValidateStore());
                Assert.Equal(!realTime, store.RealtimeScan);
                Assert.Equal(!automatic, store.AutomaticUpdate);

                // The id of the file's key, stored as the device stores a string, with its terminating null,
                // still opens the file.
                string key = AntiVirusApplication.GetRegistryKey(), id = "";
                Assert.True(RegistryHelper.ReadString(RegistryHelper.HkeyLocalMachine, key, "id", ref id));
                Assert.True(RegistryHelper.WriteString(RegistryHelper.HkeyLocalMachine, key, "id", id + "\0"));
                Assert.True(new Settings(AppPaths.GetIniPath()).TryLoad(), "the settings file no longer opens");
            }
            finally
            {
                // Restoring on the program's thread and saving leaves the file as it was before
                // the test.
                program.OnUi(() =>
                {
                    settings.SetRealTimeScanEnabled(realTime);
                    settings.SetAutomaticUpdate(automatic);
                    settings.Save();
                });
            }
        }

        [Fact]
        public void TheSettingsFileCipherReadsBackTextOfEveryLengthAndRefusesAnotherKey()
        {
            // Around the cipher's chunks of 1000 bytes: nothing, a last chunk that pads to a whole chunk, a whole chunk.
            foreach (int length in new int[] { 0, 995, 1000 })
            {
                // The same input is used for each length, so a mismatch points to the length and
                // not to the content.
                byte[] text = Encoding.ASCII.GetBytes(new string('k', length));
                MemoryStream encrypted = new MemoryStream(), decrypted = new MemoryStream();
                // The output is the length rounded down to a multiple of 8, plus one block: 0
                // gives 8, 995 gives 992 + 8 = 1000, 1000 gives 1008.
                Assert.True(Cipher.FileCipher.EncryptStream(new MemoryStream(text), encrypted, "123456789012"));
                // Whatever the length, the last block carries the padding.
                Assert.Equal(length / 8 * 8 + 8, encrypted.Length);
                encrypted.Position = 0;
                // A second cipher type decrypts, so the two types must agree on the format and the
                // padding.
                Assert.True(Hosting.LegacyFileCipher.DecryptStream(encrypted, decrypted, "123456789012"));
                Assert.Equal(text, decrypted.ToArray());
            }
            // A file read with another id's key fails instead of leaving garbage as a success.
            string plain = Device.WriteFile("cipher/plain.txt", "realtime=1"), sealedFile = plain + ".enc";
            Assert.True(Cipher.FileCipher.EncryptFile(plain, sealedFile, "123456789012"));
            // Decrypting with a different key string must return false.
            Assert.False(Hosting.LegacyFileCipher.DecryptFile(sealedFile, plain + ".dec", "210987654321"));
        }
    }
}
