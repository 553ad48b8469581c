/*
 * Runs one update pass on a worker thread and reports to two parties: the in-process form through
 * UpdateListener, and an external client window through the numbers in UpdateMessage. Run resets
 * its flags, asks UpdateChecker what is available, then runs the key, database and software tasks
 * in order, passing each one this context. It reads StopRequested between the main steps. As a
 * MessageWindow, the class also receives messages the client sends back, and WndProc handles them.
 * The catch blocks tell the client about a cancel or a failure, and the finally block releases the
 * connection and reports Completed after a normal end.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Microsoft.WindowsCE.Forms;
using Controls;
using Crypto;
using Drawing;
using Interop;
using Shell;
using JalviBex.Mobile.AntiVirus;


/**
 *
 * Controls product's updates, runs in a separate thread and
 * communicates with the user interface using messages
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateContext : MessageWindow
	{
		// Utility exception used internally when user cancels operation
		public class UpdateCancelledException : Exception
		{
			public UpdateCancelledException()
			{
			}
		}

		// Fields

		private bool hideUserInterface = false;
		/// <summary>
		/// Set from outside during a run. After a software update it makes Run write
		/// ActivationDone=1; otherwise it makes Run send Restarted to the client.
		/// </summary>
		private bool hasRestarted = false;
		private UpdateListener listener = null;
		private UpdateService service = null;
		private HttpTransfer transfer = null;
		/// <summary>
		/// Created once in the constructor and reused by every run; each call to Parse overwrites
		/// its fields.
		/// </summary>
		private UpdateResponse response = null;
		private global::Crypto.DeviceInfo deviceInfo = null;
		private String windowTitle = null;
		/// <summary>
		/// Filled by Connect. Run resets it to zero at the start, so its finally block releases
		/// only a handle obtained in that run.
		/// </summary>
		private IntPtr connectionHandle = IntPtr.Zero;
		private bool connected = false;
		private bool stopService = false;

		private bool newSoftwareOffered = false;
		private bool subscriptionExpired = false;
		private bool updateDone = false;
		private int updateDoneCode = 0;
		private bool updateSoftware = false;
		private bool updateDatabase = false;
		private bool stopRequested = false;
		/// <summary>
		/// cancelled and failed record how the try block in Run ended, so finally can choose the
		/// client messages and the outcome.
		/// </summary>
		private bool cancelled = false;
		private bool failed = false;

		private IntPtr clientWindow = IntPtr.Zero;
		private IntPtr clientProcess = IntPtr.Zero;

		private string clientWindowName = "";


		// Properties

		public String WindowTitle
		{
			get { return windowTitle; }
			set
			{
				// The client name is passed to the window call first, so WindowTitle is only
				// stored after that call returns.
				global::Controls.NativeMethods.SetWindowText(Hwnd, value);

				windowTitle = value;
			}
		}
		/// <summary>
		/// While true, NotifyClient drops every message meant for the client window.
		/// </summary>
		public bool HideUserInterface
		{
			set { hideUserInterface = value; }
		}
		public bool HasRestarted
		{
			set { hasRestarted = value; }
		}
		public bool NewSoftwareOffered
		{
			get { return newSoftwareOffered; }
			set { newSoftwareOffered = value; }
		}

		public UpdateResponse Response
		{
			get { return response; }
		}
		public bool SubscriptionExpired
		{
			get { return subscriptionExpired; }
			set { subscriptionExpired = value; }
		}
		public String ClientWindowName
		{
			get { return clientWindowName; }
			// Finds the top-level window with this title, then opens its process through
			// Kernel.OpenProcess. When no window matches, clientWindow stays zero and NotifyClient
			// sends nothing.
			set
			{
				clientWindowName = value;
				clientWindow = global::Controls.NativeMethods.FindWindow(null, value);
				UInt32 processId = 0;
				global::Controls.NativeMethods.GetWindowThreadProcessId(clientWindow, ref processId);
				clientProcess = Kernel.OpenProcess(0, false, processId);
			}
		}

		public global::Crypto.DeviceInfo DeviceInfo
		{
			// Loads device information on first use. If loading fails or the IMEI is empty, the
			// field goes back to null so the next read tries again, and an exception with a
			// localized message is thrown.
			get
			{
				if (deviceInfo == null)
				{
					deviceInfo = new global::Crypto.DeviceInfo();
					if (!deviceInfo.Load() || deviceInfo.Imei() == "")
					{
						deviceInfo = null;
						throw new Exception(Localizer.GetString("M.Error.UnableToGetDeviceInformation"));
					}
				}
				return deviceInfo;
			}
		}
		public IntPtr ClientProcess
		{
			get { return clientProcess; }
		}
		public IntPtr ClientWindow
		{
			get { return clientWindow; }
		}

		public bool StopRequested
		{
			// Reading this property consumes a pending stop request. It clears the flag, pauses
			// the transfer and asks the user to confirm, using the activation wording when
			// HideControlset is set and the update wording otherwise. It returns true only if the
			// user confirms. A declined cancel unpauses the transfer and sets the outcome back to
			// Succeeded.
			get
			{
				bool stopRequest = false;

				if (stopRequested)
				{
					stopRequest = true;
					stopRequested = false;

					Transfer.Paused = true;
					if (service.HideControlset == true)
					{
						if (Listener.Confirm(Localizer.GetString("M.CancelProductActivation"), Localizer.GetString("M.ConfirmCancel.Caption"), true) != true)
						{
							stopRequest = false;
						}
					}
					else
					{
						if (Listener.Confirm(Localizer.GetString("M.CancelUpdate"), Localizer.GetString("M.ConfirmCancel.Caption"), true) != true)
						{
							stopRequest = false;
						}
					}

					if (stopRequest == false)
					{
						Transfer.Paused = false;
						Listener.SetOutcome(UpdateOutcome.Succeeded);
					}
				}

				return stopRequest;
			}
			// Only records the request; nothing stops until code on the worker thread reads the
			// getter.
			set { stopRequested = value; }
		}

		public bool UpdateDatabase
		{
			get { return updateDatabase; }
			set { updateDatabase = value; }
		}

		public bool UpdateSoftware
		{
			get { return updateSoftware; }
			set { updateSoftware = value; }
		}
		public HttpTransfer Transfer
		{
			get { return transfer; }
		}
		public bool Connected
		{
			get { return connected; }
		}

		/// <summary>
		/// Platform name sent with every request; the same id the subscription plug-in reports.
		/// </summary>
		public string Platform
		{
			get { return "SmartPhone"; }
		}

		/// <summary>
		/// Set once the old software is being replaced: the client is not told anything more and
		/// the database is left for the new software to install.
		/// </summary>
		public bool StopService
		{
			get { return stopService; }
			set
			{
				stopService = value;
				HideUserInterface = value;
			}
		}

		/// <summary>
		/// The client leaves Reboot=1 in the registry when the device must restart.
		/// </summary>
		public bool IsRestartRequired()
		{
			uint reboot = 0;
			return RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, SettingsStore.RegistryPath, "Reboot", ref reboot) && reboot == 1;
		}

		public UpdateListener Listener
		{
			get { return listener; }
		}
		public UpdateService Service
		{
			get { return service; }
		}
		public bool UpdateDone
		{
			get { return updateDone; }
		}
		public int UpdateDoneCode
		{
			get { return updateDoneCode; }
		}



		/// <summary>
		/// Setting WindowTitle also renames this message window. ClientWindowName looks up the
		/// client window and process once, here, so a client window created later is not found.
		/// </summary>
		public UpdateContext(UpdateService updater, UpdateListener listener, string clientWindowName, string windowTitle)
		{
			WindowTitle = windowTitle;
			service = updater;
			this.listener = listener;
			transfer = new HttpTransfer(this);
			ClientWindowName = clientWindowName;
			response = new UpdateResponse();
		}


		// Public general methods

		public void SendClientMessage(int type, UInt32 wParam, UInt32 lParam)
		{
			NotifyClient(type, false, wParam, lParam);
		}
		public void SendClientMessage(int type)
		{
			NotifyClient(type, false, 0, 0);
		}
		/// <summary>
		/// Posts rather than sends, so the call returns without waiting for the client to handle
		/// the message.
		/// </summary>
		public void PostClientMessage(int type)
		{
			NotifyClient(type, true, 0, 0);
		}

		/// <summary>
		/// Asks the connection manager for a network that supports an HTTP proxy, at
		/// user-interactive priority, and blocks until it connects or fails. A non-zero return
		/// value, or any status other than connected, throws a connection error. Run's finally
		/// block releases any non-zero handle left here, even when this throws.
		/// </summary>
		public void Connect()
		{
			Guid guidDestId = ConnectionManager.ProxyGuid;

			ConnectionManager.ConnectionInfo connectionInfo;
			connectionInfo = new ConnectionManager.ConnectionInfo();
			connectionInfo.Size = (uint)Marshal.SizeOf(connectionInfo);
			connectionInfo.Params = ConnectionManager.ParamGuidDestNet;
			connectionInfo.Flags = ConnectionManager.FlagProxyHttp;
			connectionInfo.Priority = ConnectionManager.PriorityUserInteractive;
			connectionInfo.Exclusive = 0;
			connectionInfo.Disabled = 0;
			connectionInfo.DestinationNetwork = guidDestId;
			connectionInfo.WindowHandle = IntPtr.Zero;
			connectionInfo.Message = 0;
			connectionInfo.LParam = IntPtr.Zero;
			connectionInfo.MaxCost = 0;
			connectionInfo.MinReceiveBandwidth = 0;
			connectionInfo.MaxConnectionLatency = 0;

			UInt32 pdwStatus = 0;

			// Wait for a maximum of x sec for the connection to be established or failed...
			UInt32 dwTimeout = 90;
			// The timeout is passed in milliseconds: 90 * 1000 = 90000.
			int ret = ConnectionManager.EstablishConnectionSync(ref connectionInfo, ref connectionHandle, (dwTimeout * 1000), ref pdwStatus);

			if (ret != 0)
			{
				// could not even try to connect, no more tries

				throw new Exception(Localizer.GetString("M.Error.ConnectionError"));
			}

			if (pdwStatus == ConnectionManager.StatusConnected)
			{
				connected = true;
			}

			if (!connected)
			{
				// could not connect, no more tries

				throw new Exception(Localizer.GetString("M.Error.ConnectionError"));
			}
		}
		private void Disconnect()
		{
			ConnectionManager.ReleaseConnection(connectionHandle, 0);
		}

		/// <summary>
		/// Every flag is reset at the start, so the same context can run several passes.
		/// </summary>
		public void Run()
		{
			// reset some variables
			connectionHandle = IntPtr.Zero;
			connected = false;

			subscriptionExpired = false;
			updateDoneCode = 0;
			updateDone = false;
			updateSoftware = false;
			updateDatabase = false;
			failed = false;
			cancelled = false;
			NewSoftwareOffered = false;

			Transfer.Paused = false;
			hasRestarted = false;

			hideUserInterface = false; // UI not hidden yet
			stopService = false;

			try
			{
				if (service.Silent == true)
				{
					Listener.Notify(NotificationKind.None);
				}

				// A stop can already be pending before any network work starts, so it is checked
				// first.
				if (StopRequested == true)
				{
					throw new UpdateCancelledException();
				}

				Listener.SetPhase(UpdatePhase.Checking);

				new UpdateChecker(this).RunUpdateCheck();

				// cancel marks a run that is not silent where software was offered but not chosen
				// for update. The user is asked after the key update, and this flag also keeps Run
				// from returning early below.
				bool cancel = false;

				if (!UpdateSoftware && newSoftwareOffered && !Service.Silent)
				{
					cancel = true;
				}

				// Nothing to do: no database or software update, no activation run and no offer to
				// ask about. The finally block still sends Completed, with lParam 0.
				if (!updateSoftware && !updateDatabase && !service.HideControlset && !cancel)
				{
					if (SubscriptionExpired == true)
					{
						throw new Exception(Localizer.GetString("M.Error.SubscriptionExpired"));
					}

					if (service.Silent == true)
					{
						Listener.Notify(NotificationKind.None, true);
					}
					return;
				}

				if (StopRequested == true)
				{
					throw new UpdateCancelledException();
				}

				// The key update runs whenever the pass goes on past the early return.
				new KeyUpdateTask(this).Execute();

				if (SubscriptionExpired == true)
				{
					throw new Exception(Localizer.GetString("M.Error.SubscriptionExpired"));
				}

				if (StopRequested == true)
				{
					throw new UpdateCancelledException();
				}

				if (cancel == true)
				{
					// new software version?
					string msg = String.Format(Localizer.GetString("F.Update.NewSoftwareAvailable.Message"), Convert.ToInt32(Response.SoftwareSize) / 1024) + Localizer.GetString("F.Update.NewSoftwareAvailable.Question");
					// SoftwareSize is the server's byte count as a string, and dividing by 1024
					// gives whole kilobytes: 1572864 shows as 1536. A non-numeric size throws, and
					// the run fails.
					if (Listener.Confirm(msg, Localizer.GetString("M.ConfirmDownload"), false) == true)
					{
						updateSoftware = true;
					}
				}

				// A software update always brings a database update with it.
				if (updateSoftware == true)
				{
					updateDatabase = true;
				}

				Listener.SetStatusText("");

				if (updateDatabase)
				{
					if (service.Silent == true)
					{
						Listener.Notify(NotificationKind.None, true);
						Listener.Notify(NotificationKind.Ignored);
					}

					Listener.SetPhase(UpdatePhase.Downloading);

					new DatabaseUpdateTask(this).Execute();
				}

				if (StopRequested == true)
				{
					throw new UpdateCancelledException();
				}

				if (updateSoftware)
				{
					// In silent mode the notification is switched here only when the database
					// branch above has not already done it.
					if (service.Silent == true && updateDatabase == false)
					{
						Listener.Notify(NotificationKind.None, true);
						Listener.Notify(NotificationKind.Ignored);
					}

					Listener.SetPhase(UpdatePhase.Downloaded);

					new SoftwareUpdateTask(this).Execute();
				}

				if (service.Silent == true)
				{
					if (updateDatabase == true || updateSoftware == true)
					{
						Listener.Notify(NotificationKind.Ignored, true);
					}
				}

				if (StopRequested == true)
				{
					throw new UpdateCancelledException();
				}

				// The software is installed before the database, and no stop check runs between
				// the two or after them.
				if (updateSoftware)
				{
					Listener.SetPhase(UpdatePhase.Installed);

					new SelfUpdateInstaller(this).RunSelfUpdate();
				}

				if (updateDatabase)
				{
					Listener.SetPhase(UpdatePhase.Installing);

					new DatabaseInstaller(this).RunDatabaseInstall();
				}

				Listener.SetStatusText("");

				if (service.Silent == true)
				{
					if (!updateDatabase && !updateSoftware)
						Listener.Notify(NotificationKind.None, true);
				}

			}
			catch (UpdateCancelledException)
			{
				SendClientMessage(UpdateMessage.Cancelled);
				Listener.SetStatusText(Localizer.GetString("F.Update.OperationCancelled"));
				cancelled = true;
			}
			catch (Exception e)
			{
				// wParam tells the client whether the run was silent (1) or not (0).
				SendClientMessage(UpdateMessage.Failed, (uint)(service.Silent ? 1 : 0), 0);
				Listener.SetStatusText(e.Message);
				failed = true;
			}
			finally
			{
				// The connection is released on every exit path, whenever Connect got a handle.
				if (connectionHandle != IntPtr.Zero)
				{
					Disconnect();
				}
				// Client messages for a cancel or a failure were already sent from the catch
				// blocks; this branch only updates the form.
				if (this.cancelled || this.failed)
				{
					// work out which control set is visible
					if (service.Silent == true)
					{
						if (updateDatabase || updateSoftware)
						{
							Listener.Notify(NotificationKind.Ignored, true);
						}
						else
						{
							Listener.Notify(NotificationKind.None, true);
						}
					}

					// remotely restarted?
					if (hasRestarted)
						SendClientMessage(UpdateMessage.Restarted);

					if (cancelled)
					{
						Listener.SetOutcome(UpdateOutcome.Cancelled);
					}
					else if (failed)
					{
						Listener.SetOutcome(UpdateOutcome.None);
					}
				}
				else
				{
					// store last update date 
					if (updateSoftware == true)
					{
						if (hasRestarted)
						{
							RegistryHelper.WriteDword(RegistryHelper.HkeyLocalMachine, "Software\\F-Secure\\Anti-Virus", "ActivationDone", 1);
							RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
						}

						// resets timestamp
						RegistryHelper.WriteString(RegistryHelper.HkeyLocalMachine,
							"Software\\F-Secure\\Anti-Virus",
							"LastUpdateDate",
							DateTime.Now.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));

						RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
					}
					else if (hasRestarted)
					{
						SendClientMessage(UpdateMessage.Restarted);
					}

					// Completed carries wParam 1 for an activation run (HideControlset) and 0
					// otherwise; lParam is 1 when a database or software update ran.
					int bVersionsUpdated = 0; // notify update client that no update happened

					if (updateDatabase || updateSoftware)
						bVersionsUpdated = 1; // notify update client that updates have happened

					if (service.HideControlset)
					{
						SendClientMessage(UpdateMessage.Completed, 1, (uint)bVersionsUpdated);
					}
					else
					{
						SendClientMessage(UpdateMessage.Completed, 0, (uint)bVersionsUpdated);
					}

					if (IsRestartRequired())
						Listener.Notify(NotificationKind.RestartRequired);

					Listener.SetPhase(UpdatePhase.Idle);
					Listener.SetOutcome(UpdateOutcome.UpToDate);
				}
			}
		}


		// Inherited methods

		protected override void WndProc(ref Message msg)
		{

			// Handles messages the client sends back to this window. Every message, handled or
			// not, still goes to base.WndProc.
			switch (msg.Msg)
			{

				// used to bring the user interface to the foreground
				case UpdateMessage.ShowUserInterface:
					service.ShowUserInterface();
					break;

				// used to report user cancel request from ssl client
				case UpdateMessage.UpdateDone:
					// Only records the result; the worker thread reads UpdateDone itself.
					updateDoneCode = (int)msg.WParam;
					updateDone = true;
					break;

				default:
					break;
			}

			base.WndProc(ref msg);
		}

		/// <summary>
		/// Nothing is sent when the user interface is hidden or no client window was found. Sending
		/// blocks until the client's window procedure returns; posting queues the message and
		/// returns at once.
		/// </summary>
		private void NotifyClient(int type, bool post, UInt32 wParam, UInt32 lParam)
		{
			if (hideUserInterface == true)
			{
				return;
			}

			if (ClientWindow == IntPtr.Zero)
			{
				return;
			}

			if (post == false)
			{
				global::Controls.NativeMethods.SendMessage(ClientWindow, (UInt32)type, wParam, lParam);
			}
			else
			{
				global::Controls.NativeMethods.PostMessage(ClientWindow, (UInt32)type, wParam, lParam);
			}
		}
	}
}
