using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Common;
using Controls;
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
        public readonly DateTime Started;
        private Form hidden;

        public RunningProgram()
        {
            // The files that the scan of the whole device meets: two infected, one clean, one it cannot read.
            ScanTests.Infected = new string[] {
                Device.WriteFile("My Documents/scan/a.txt", "mail TEST-SAMPLE-A:INFECTED end"),
                Device.WriteFile("My Documents/scan/b.bin", "TEST-SAMPLE-B:INFECTED") };
            Device.WriteFile("My Documents/scan/clean.txt", "nothing here");
            Process.Start("mkfifo", "\"" + Path.Combine(Device.Dir, "My Documents/scan/pipe") + "\"").WaitForExit();
            // A pending restart whose marker file is gone: the start clears the flag.
            RegistryHelper.WriteDword(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "Reboot", 1);
            MethodInfo main = typeof(AppLauncher).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            ui = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
            ui.Start();
            Assert.True(Device.WaitFor(() => Screen<MainForm>() != null, 60), "the main screen did not open");
            Started = DateTime.Now;
            Assert.True(Device.WaitFor(() => (hidden = Screen<HiddenForm>()) != null, 10));
            // A first start: the welcome notification comes with the main screen.
            WaitForMessage("N.Welcome.Msg");
            Host = AppState.Current.Core;
        }

        /// <summary>The open screen of the given type, or null.</summary>
        public T Screen<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Begins behind the licence check, which the server stand-in never passes: the product activated, with the
        /// subscription state and end that a server once gave.
        /// </summary>
        public void Activate(int serviceState, DateTime expiry)
        {
            Settings settings = Host.GetScanService();
            OnUi(() =>
            {
                settings.SetCurrentKey("TESTKEY");
                settings.SetServiceState(serviceState);
                settings.SetSubscriptionExpiry(expiry);
                settings.Save();
            });
        }

        /// <summary>Back to a product that is not activated.</summary>
        public void Deactivate()
        {
            OnUi(() =>
            {
                Host.GetScanService().SetCurrentKey("");
                Host.GetScanService().Save();
            });
        }

        /// <summary>The main screen, once it is open again after a job that closed it.</summary>
        public MainForm MainScreen()
        {
            Assert.True(Device.WaitFor(() => Screen<MainForm>() != null, 30), "the main screen is not open");
            return Screen<MainForm>();
        }

        /// <summary>The open screen whose type has the given name (the plug-in's forms), or null.</summary>
        public Form Screen(string typeName)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>Waits for the notification screen that shows the text of the given key.</summary>
        public MessageForm WaitForMessage(string key)
        {
            string text = ResourceLocalizer.Translate(key).Split('{')[0];
            MessageForm found = null;
            Device.WaitFor(() => (found = Application.OpenForms.OfType<MessageForm>().FirstOrDefault(f => Shows(f, text))) != null, 30);
            Assert.True(found != null, "no notification says: " + text);
            return found;
        }

        /// <summary>Whether a control of the form, or of its panels, shows the text.</summary>
        public static bool Shows(Control form, string text)
        {
            return form.Controls.Cast<Control>().Any(c => c.Text.Contains(text) || Shows(c, text));
        }

        /// <summary>Answers Yes to the program's question (a message box) with the given caption.</summary>
        public void AnswerYes(string caption)
        {
            Form question = null;
            Assert.True(Device.WaitFor(() => (question = Application.OpenForms.Cast<Form>().FirstOrDefault(
                f => f.Text == caption && f.Controls.OfType<Button>().Any(b => b.Text == "Yes"))) != null, 30), "no question: " + caption);
            question.Invoke(new MethodInvoker(() => question.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick()));
        }

        /// <summary>Chooses the soft key or menu item with the given text, as the user does.</summary>
        public void Click(Form form, string text)
        {
            OnUi(() => Find(form.Menu.MenuItems, text).PerformClick());
        }

        /// <summary>The soft key or menu item with the given text, at any depth.</summary>
        public static MenuItem Find(Menu.MenuItemCollection items, string text)
        {
            foreach (MenuItem item in items)
            {
                MenuItem found = item.Text == text ? item : Find(item.MenuItems, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Runs the action on the program's thread, as its own handlers run.</summary>
        public void OnUi(Action action)
        {
            hidden.Invoke(action);
        }

        /// <summary>Menu > Exit, answered Yes: the program's thread ends.</summary>
        public void Dispose()
        {
            MainForm main = MainScreen();
            main.BeginInvoke(new MethodInvoker(() => Find(main.Menu.MenuItems, ResourceLocalizer.Translate("F.Main.MI.Exit")).PerformClick()));
            AnswerYes(ResourceLocalizer.Translate("M.ConfirmExit.Caption"));
            Assert.True(ui.Join(30000), "the program did not end");
            Directory.Delete(Device.Dir, true);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<RunningProgram>
    {
    }
}
