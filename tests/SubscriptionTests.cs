/*
 * Drives the running program through its Subscribe menu item and checks two things: the
 * subscription screen opens holding the number stored in the scan service, and its Done item
 * returns to the setup state. The program is activated first and deactivated in a finally block,
 * so a failed assertion still leaves it deactivated for the other tests sharing the program
 * collection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Common;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class SubscriptionTests
    {
        private readonly RunningProgram program;

        public SubscriptionTests(RunningProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void SubscribeShowsThePluginsSubscriptionScreenWithTheNumberAndDoneReturns()
        {
            program.Activate(3, DateTime.Now.AddYears(1));
            program.OnUi(() =>
            {
                // The number is set and saved on the UI thread before the menu click, so it is
                // already in place when the screen opens.
                program.Host.GetScanService().SetSubscriptionNumber("ABCD1210EFGH");
                program.Host.GetScanService().Save();
            });
            try
            {
                program.Click(program.MainScreen(), ResourceLocalizer.Translate("F.Main.MI.Subscribe"));
                Form subscription = null;
                // The assignment inside the lambda keeps the form that was found, for the steps
                // below.
                Assert.True(Device.WaitFor(() => (subscription = program.Screen("SubscriptionForm")) != null, 30), "no subscription screen");
                // The number sits in a private field of the form's base class, so reflection looks
                // it up on BaseType rather than on the form's own type.
                FieldInfo number = subscription.GetType().BaseType.GetField("subNumber", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal("ABCD1210EFGH", number.GetValue(subscription));
                program.Click(subscription, "Done");
                Assert.True(Device.WaitFor(() => AppState.Current is SetupState, 30), "Done did not return");
            }
            finally
            {
                program.Deactivate();
            }
        }
    }
}
