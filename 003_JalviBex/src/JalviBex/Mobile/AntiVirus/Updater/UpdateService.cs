/*
 * Drives the updater process. Start parses seven command-line arguments, loads localized strings
 * and builds the form, the listener and the UpdateContext. It then hands control to
 * Common.MessageLoop with a HiddenForm and a filter that calls ShowUserInterface. RunInBackground
 * starts UpdateContext.Run on a new thread, so it needs the context Start created. Settings load
 * lazily from the ini file, and the server and contract come from the key file when either is
 * empty.
 */
using System;
using Microsoft.WindowsCE.Forms;
using JalviBex.Mobile.AntiVirus;
using Shell;
using Interop;
using Crypto;


/**
 *
 * Main class for update client module, creates user interface classes
 *
 * Uses the command line as follows:
 * 
 * <clientWindowName> <windowTitle> <installedSoftwareVersion> <installedDatabaseVersion> <hideControlset> <silent> <clientId>
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateService
	{
		private string clientId = null;
		private bool userInterfaceShown = false;
		private SettingsStore settings = null;
		private bool hideControlset = false;
		private bool silent = false;
		private IUpdateForm form = null;

		private int installedDatabaseVersion = 0;
		private string installedSoftwareVersion = "";

		private UpdateContext context = null;

		public UpdateService()
		{
		}

		public SettingsStore Settings
		{
			get
			{
				// ValidateStore runs only on first access. If either the server or the contract is
				// empty, both are replaced with values from the key file.
				if (settings == null)
				{
					settings = new SettingsStore(AppPaths.IniPath);
					settings.ValidateStore();
					if (settings.UpdateServer == "" || settings.UpdateContract == "")
					{
						DeviceIdentity device = new DeviceIdentity();
						// When the key file cannot be read these stay empty.
						settings.UpdateServer = device.CustomId ?? "";
						settings.UpdateContract = device.Identity ?? "";
					}
				}
				return settings;
			}
		}

		public string ClientId
		{
			get { return clientId; }
		}

		public UpdateContext Context
		{
			get { return context; }
		}

		/// <summary>
		/// True when the run went through the connection manager.
		/// </summary>
		public bool UsedConnectionDialog()
		{
			return context.Connected;
		}

		public IUpdateForm MainForm
		{
			get { return form; }
			set { form = value; }
		}

		public void ShowHelp()
		{
            try
            {
                String s = "file:" + AppPaths.HelpPagePath;
                Kernel.CreateProcess("peghelp.exe", s, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null);
            }
            catch { }
		}

		/// <summary>
		/// Shows the form only the first time and afterwards only brings it forward. The window
		/// handle is passed to SetForegroundWindow with its lowest bit set.
		/// </summary>
		public void ShowUserInterface()
		{
			if (form != null)
			{
				if (!userInterfaceShown)
				{
					((System.Windows.Forms.Form)form).Show();
					userInterfaceShown = true;
				}
				if (form.GetWindowHandle() != IntPtr.Zero)
				{
					global::Controls.NativeMethods.SetForegroundWindow((IntPtr)((int)form.GetWindowHandle() | 0x01));
				}
			}
		}

		/// <summary>
		/// Any argument count other than seven returns at once, before strings are loaded or a form
		/// exists. args[3] must be an integer, and args[4] and args[5] must be integers where any
		/// non-zero value means true, so "1" gives true and "0" gives false. Other text makes
		/// Convert throw out of Start.
		/// </summary>
		public void Start(String[] args)
		{
			// extract command line arguments
			string clientWindowName = "";
			string windowTitle = "";
			string installedSoftwareVersion = "";
			int installedDatabaseVersion = 0;
			bool hideControlset = true;
			bool silent = false;

			if (args.Length == 7)
			{
				clientWindowName = args[0];
				windowTitle = args[1];
				installedSoftwareVersion = args[2];
				installedDatabaseVersion = Convert.ToInt32(args[3]);
				hideControlset = Convert.ToBoolean(Convert.ToInt32(args[4]));
				silent = Convert.ToBoolean(Convert.ToInt32(args[5]));
				clientId = args[6];
			}
			else
			{
				return;
			}

			// load localized string resources
			Localizer.ResourceManager = new System.Resources.ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", System.Reflection.Assembly.GetExecutingAssembly());

			this.installedDatabaseVersion = installedDatabaseVersion;
			this.installedSoftwareVersion = installedSoftwareVersion;

			this.hideControlset = hideControlset;
			this.silent = silent;

			// The form is created before the context because the listener passed to the context
			// needs it.
			form = new UpdateForm(this);

			context = new UpdateContext(this, new UpdateListener(form), clientWindowName, windowTitle);

			// In a silent run the form is not shown here; ShowUserInterface shows
			// it later.
			if (!silent)
			{
				((System.Windows.Forms.Form)form).Show();
				userInterfaceShown = true;
			}

			global::Common.MessageLoop.RegisterFilter(new ForegroundMessageFilter(this));
			global::Common.MessageLoop.RunWithForm(new HiddenForm());
		}

		/// <summary>
		/// The new thread is a foreground thread by default, so the process keeps running until Run
		/// returns.
		/// </summary>
		public void RunInBackground()
		{
			System.Threading.ThreadStart work = new System.Threading.ThreadStart(context.Run);
			System.Threading.Thread thread = new System.Threading.Thread(work);
			thread.Start();
		}


		// getters...

		public bool HideControlset
		{
			get { return hideControlset; }
			set { hideControlset = value; }
		}

		public bool Silent
		{
			get { return silent; }
		}

		public int InstalledDatabaseVersion
		{
			get { return installedDatabaseVersion; }
		}

		public string InstalledSoftwareVersion
		{
			get { return installedSoftwareVersion; }
		}
	}
}
