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
 * <productDir> <registryDir> <connectionName> <connectTimestamp> <hideControlset> <skipControlset> <clientId>
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Entry object for the update process: parses the command line, builds the form and context,
	/// and installs the message filters.
	/// </summary>
	public class UpdateService
	{
		private string clientId = null;
		private bool userInterfaceShown = false;
		private SettingsStore settings = null;
		private bool hideControlset = false;
		private bool skipControlset = false;
		private IUpdateForm form = null;

		private int connectionTimestamp = 0;
		private string connectionName = "";

		private UpdateContext context = null;

		public UpdateService()
		{
		}

		public SettingsStore Settings
		{
			get
			{
				// The settings are loaded once; when the server or contract is empty, both are
				// filled from the key file's custom ID and identity.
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
                Kernel.CreateProcess("peghelp.exe", s, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, (Kernel.ProcessInformation)null);
            }
            catch { }
		}

		public void ShowUserInterface()
		{
			if (form != null)
			{
				if (!userInterfaceShown)
				{
					((System.Windows.Forms.Form)form).Show();
					userInterfaceShown = true;
				}
				// The window handle with its low bit set is passed to the call below.
				if (form.GetWindowHandle() != IntPtr.Zero)
				{
					global::Controls.NativeMethods.SetForegroundWindow((IntPtr)((int)form.GetWindowHandle() | 0x01));
				}
			}
		}

		public void Start(String[] args)
		{
			// extract command line arguments
			string productDir = "";
			string registryDir = "";
			string connectionName = "";
			int connectionTimestamp = 0;
			bool hideControlset = true;
			bool skipControlset = false;

			// Exactly seven arguments are required; with any other count the method returns
			// without setting anything up, leaving Context null.
			if (args.Length == 7)
			{
				productDir = args[0];
				registryDir = args[1];
				connectionName = args[2];
				// A value that is not an integer throws here. For the flags, 0 means false and any
				// other integer means true.
				connectionTimestamp = Convert.ToInt32(args[3]);
				hideControlset = Convert.ToBoolean(Convert.ToInt32(args[4]));
				skipControlset = Convert.ToBoolean(Convert.ToInt32(args[5]));
				clientId = args[6];
			}
			else
			{
				return;
			}

			// load localized string resources
			Localizer.ResourceManager = new System.Resources.ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", System.Reflection.Assembly.GetExecutingAssembly());

			this.connectionTimestamp = connectionTimestamp;
			this.connectionName = connectionName;

			this.hideControlset = hideControlset;
			this.skipControlset = skipControlset;

			form = new UpdateForm(this);

			context = new UpdateContext(this, new UpdateListener(form), productDir, registryDir);

			// When the control set is skipped, the form is not shown here; ShowUserInterface shows
			// it later.
			if (!skipControlset)
			{
				((System.Windows.Forms.Form)form).Show();
				userInterfaceShown = true;
			}

			global::Common.MessageLoop.RegisterFilter(new ForegroundMessageFilter(this));
			global::Common.MessageLoop.RunWithForm(new HiddenForm());
		}

		/// <summary>
		/// The update runs on a new thread, so the interface is updated only through the listener's
		/// dispatcher.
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

		public bool SkipControlset
		{
			get { return skipControlset; }
		}

		public int ConnectionTimestamp
		{
			get { return connectionTimestamp; }
		}

		public string ConnectionName
		{
			get { return connectionName; }
		}
	}
}
