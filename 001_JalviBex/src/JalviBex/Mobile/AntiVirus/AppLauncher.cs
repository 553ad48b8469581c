/*
 * Starts the application only while no other instance holds the named event. It then loads string
 * resources and clears a stale reboot flag. If CheckDisclaimerAndReboot agrees, it builds an
 * AntiVirusApplication and runs a message loop on a hidden form. Errors during startup end in a
 * message box, and the finally block closes the event handle on every exit path.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Common;
using Controls2;

namespace JalviBex.Mobile.AntiVirus
{
	public class AppLauncher
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			IntPtr singleInstanceEvent = IntPtr.Zero;
			// Only one instance may run
			try
			{
			singleInstanceEvent =
				Crypto.Kernel.CreateEvent(IntPtr.Zero, false, false, "8E4DFA1513074922B3480E2DE078FAD1");
			// This reads the error CreateEvent left for an event name that already exists.
			// Returning here still runs the finally block.
			if (Marshal.GetLastWin32Error() == 183)
			{
				// Another instance is already running
				return;
			}

			ResourceLocalizer.SetResources(new ResourceManager(
				"JalviBex.Mobile.AntiVirus.Resource.Common.strings", Assembly.GetExecutingAssembly()));

			// Clear the pending reboot flag once the reboot marker file is gone
			uint rebootFlag = 0;
			// The flag is dropped only when the read succeeds, the value is 1 and the marker file
			// no longer exists. FlushKey then writes the deletion out.
			if (Controls.RegistryHelper.ReadDword(Controls.RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "Reboot", ref rebootFlag) && rebootFlag == 1)
			{
				if (!File.Exists("\\Storage\\FilesToBeDeleted\\fsavreboot"))
				{
					Controls.RegistryHelper.DeleteValue(Controls.RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "Reboot");
					Controls.RegistryHelper.FlushKey(Controls.RegistryHelper.HkeyLocalMachine);
				}
			}

			// When this returns false, no application or message loop is created, and Main falls
			// through to the finally block.
			if (AntiVirusApplication.CheckDisclaimerAndReboot())
			{
				// Start the main window loop
				IScreenFactory screenFactory = new ScreenFactory();
				AntiVirusApplication application = new AntiVirusApplication(args, screenFactory);
				MessageLoop.RegisterFilter(new MessageHook(application));
				MessageLoop.RunWithForm(new HiddenForm()); // Create a main form
			}
			}
			catch(OutOfMemoryException)
            {
                string noMemMsg = ResourceLocalizer.Translate("M.Error.NotEnoughMemoryToCompleteTheOperation");
                MessageBox.Show(noMemMsg, ResourceLocalizer.Translate("ApplicationTitle"));
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, ResourceLocalizer.Translate("ApplicationTitle"));
			}
			finally
			{
				Crypto.Kernel.CloseHandle(singleInstanceEvent);
			}
		}

		private AppLauncher()
		{
		}
	}
}
