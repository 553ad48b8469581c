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
