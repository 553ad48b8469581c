using System.IO;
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
        public void AFirstStartShowsTheMainScreenAndTheWelcomeNotification()
        {
            Assert.True(program.StartScreen.Visible || program.StartScreen.IsDisposed);
            Assert.NotNull(program.StartMessage);
        }

        [Fact]
        public void TheStartClearsAPendingRestartWhoseMarkerFileIsGone()
        {
            uint reboot = 0;
            Assert.False(RegistryHelper.ReadDword(RegistryHelper.HkeyClassesRoot, AntiVirusApplication.GetRegistryKey(), "Reboot", ref reboot));
        }

        [Fact]
        public void WithoutItsFileTheLicenceDisclaimerCountsAsDeclined()
        {
            string key = AntiVirusApplication.GetRegistryKey(), text = Path.Combine(Device.InstallDir, "Disclaimer.txt");
            RegistryHelper.WriteDword(RegistryHelper.HkeyClassesRoot, key, "Disclaimer", 1);
            File.Move(text, text + ".away");
            try
            {
                bool mayStart = true;
                program.OnUi(() => mayStart = AntiVirusApplication.CheckDisclaimerAndReboot());
                Assert.False(mayStart);
                uint disclaimer = 0;
                Assert.True(RegistryHelper.ReadDword(RegistryHelper.HkeyClassesRoot, key, "Disclaimer", ref disclaimer) && disclaimer == 1);
            }
            finally
            {
                File.Move(text + ".away", text);
                RegistryHelper.DeleteKey(RegistryHelper.HkeyClassesRoot, key, "Disclaimer");
            }
        }

        [Fact]
        public void AboutOpensFromTheMenu()
        {
            program.Click(program.MainScreen(), ResourceLocalizer.Translate("F.Main.MI.About"));
            Assert.True(Device.WaitFor(() => program.Screen<AboutForm>() != null, 30), "About did not open");
        }

        [Fact]
        public void ASecondStartQuitsAtTheSingleInstanceCheck()
        {
            using (System.Diagnostics.Process second = Device.Start("Anti-Virus.exe", ""))
            {
                Assert.True(second.WaitForExit(30000), "a second Anti-Virus.exe kept running");
                Assert.Equal(0, second.ExitCode);
            }
        }
    }
}
