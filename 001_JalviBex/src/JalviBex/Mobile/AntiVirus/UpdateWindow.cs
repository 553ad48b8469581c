/*
 * Hidden message window that drives virus definition updates: it launches a copied updater
 * process, talks to it through custom window messages, and tracks how old the definitions are. Two
 * form timers share the work. The scheduling timer fires 15 seconds after construction and then at
 * noon of the next day, or sooner after a failure; when the last update was not today it starts a
 * background scan, and when that scan completes the host is asked for a silent update. The UI
 * check timer polls the updater process every 100 ms and, once the process has ended, deletes the
 * copy and raises UpdateFinished. The updater finds this window by its random title and is itself
 * found by that title reversed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Forms;
using Common;
using Controls;
using Cipher;
using Controls2;
using WindowApi = JalviBex.Common.PInvokeLibrary.Winuser;
using ShellApi = JalviBex.Common.PInvokeLibrary.Shellapi;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Idle processor for AntiVirus.
	/// </summary>
	public class UpdateWindow : MessageWindow, IDefinitionsUpdater
	{
		public event EventHandler VirusDefinitionsStatusChanged;
		public event EventHandler UpdateFinished;


#region Standard methods

		public UpdateWindow(IAntiVirusHost host)
		{
			m_uiEngine = host;

			// A random 20-character title names this window. The setter also stores the title in
			// the registry, and the reversed string is the name of the updater's window.
			this.Title = TextUtil.GenerateRandomText(20);

			m_UiCheckTimer.Interval = 100;
			m_UiCheckTimer.Tick += new EventHandler(this._UiCheckTimer_Tick);

			m_updateSchedulingTimer.Tick += new EventHandler(this._updateSchedulingTimer_Tick);

			this._StartUpdatesChecking(15);

			m_backgroundScanner.RegisterScanCompleted(new EventHandler(_BackgroundScanCompleted));

			// Registry values left by an earlier updater run are consumed here, in the
			// constructor, before any timer tick can run.
			this._ProcessSavedMessages();
		}


		public void Close()
		{
			// A new delegate for the same method and target compares equal to the one registered
			// in the constructor, so the registration is removed.
			m_backgroundScanner.UnregisterScanCompleted(new EventHandler(_BackgroundScanCompleted));
				
			m_updateSchedulingTimer.Dispose();
			m_UiCheckTimer.Dispose();
			m_backgroundScanner.StopScan();

			// With the name cleared, BringUpdaterUiToFront returns false after closing.
			m_strUpdaterWnd = "";
			this.Dispose();
		}

#endregion


#region "Provide interface for UI messages"

		/// <summary>
		/// Maps the age of the definitions to a ScanMode. The result is Off, with days set to
		/// int.MaxValue, when the database version is at most 1 or no update date was ever saved.
		/// Otherwise it is Scheduled at or past the critical threshold, Automatic at or past the
		/// warning threshold, and Manual below both. For example, with a warning threshold of 7 and
		/// a critical threshold of 14, an age of 10 days gives Automatic.
		/// </summary>
		public ScanMode GetVirusDefinitionsStatus(out int days)
		{
			uint engineEpoch, engineMajor, engineMinor, databaseVersion;
			NativeMethods.GetVersion(out engineEpoch, out engineMajor, out engineMinor, out databaseVersion);

			if (databaseVersion <= 1 || m_uiEngine.GetScanService().GetLastUpdate() == DateTime.MinValue)
			{
				days = int.MaxValue;
				return ScanMode.Off;
			}

			TimeSpan timeSpan = DateTime.Now - m_uiEngine.GetScanService().GetLastUpdate();
			// TimeSpan.Days truncates, so 1 day and 23 hours counts as 1 day.
			days = timeSpan.Days;

			if (timeSpan.Days >= m_uiEngine.GetScanService().GetUpdateCriticalWarning())
				return ScanMode.Scheduled;
			else if (timeSpan.Days >= m_uiEngine.GetScanService().GetUpdateWarning())
				return ScanMode.Automatic;
			else
				return ScanMode.Manual;
		}


		public bool StartProductActivation()
		{
			return this._StartOrContinueUpdate(true, false);
		}


		public bool StartUpdate(bool silent)
		{
			return this._StartOrContinueUpdate(false, silent);
		}


		public bool BringUpdaterUiToFront()
		{
			// Nothing is posted in silent mode or before an updater has been started; callers then
			// fall back to their own screen.
			if (m_bSilent || (m_strUpdaterWnd == null) || (m_strUpdaterWnd == ""))
				return false;

			// The handle is looked up by the reversed title on every call. A zero handle means no
			// such window exists, and false is returned.
			m_hndUpdaterUiWindow = WindowApi.FindWindow(null, m_strUpdaterWnd);
			if (m_hndUpdaterUiWindow == IntPtr.Zero)
				return false;

			// PostMessage returns without waiting for the updater to handle the message.
			Message msg = Message.Create(m_hndUpdaterUiWindow, UpdateMessages.MsgBringToFront, IntPtr.Zero, IntPtr.Zero);
			MessageWindow.PostMessage(ref msg);

			return true;
		}


		public void ResetUpdatesChecking()
		{
			// Moves the next scheduled check to one second from now.
			this._StartUpdatesChecking(1);
		}

#endregion


		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case UpdateMessages.MsgNotifyUser:
				{
					// Queues the notice only when automatic update is on and the task runner
					// status is non-zero, the same test the timer handlers use.
					if (m_uiEngine.GetScanService().GetAutomaticUpdate() && (int)m_uiEngine.GetTaskRunner().GetStatus() != 0)
						m_uiEngine.GetScheduler().Enqueue(DateTime.Now, NotificationKind.AutoUpdatesEnabled, null);
				}
				break;

				case UpdateMessages.MsgUpdateCompleted:
				{
					// Reloads settings, stamps the last update as now and saves it.
					// VirusDefinitionsStatusChanged is raised only if the recomputed ScanMode
					// differs from the stored one.
					m_uiEngine.GetScanService().TryLoad();
					m_uiEngine.GetScanService().SetLastUpdate(DateTime.Now);
					m_uiEngine.GetScanService().Save();

					int days;
					ScanMode newVDStatus = this.GetVirusDefinitionsStatus(out days);
					if (newVDStatus != m_virusDefinitionsStatus)
					{
						m_virusDefinitionsStatus = newVDStatus;
						this._OnVirusDefinitionsStatusChanged();
					}
				}

				// This check is still part of the MsgUpdateCompleted case. DatabaseUpdated is
				// queued when wParam is 1, or when lParam is 1 and automatic update is off.
				if (((int)m.WParam == 1)
						|| (((int)m.LParam == 1) && !m_uiEngine.GetScanService().GetAutomaticUpdate()))
				{
					m_uiEngine.GetScheduler().Enqueue(DateTime.Now, NotificationKind.DatabaseUpdated, null);
				}
				break;

				case UpdateMessages.MsgUpdateFailed:
				{
					// With wParam 1 the next check is moved forward to 30 minutes (1800 s);
					// otherwise the schedule is unchanged.
					if ((int)m.WParam == 1)
						this._StartUpdatesChecking(30 * 60);
				}
				break;

				case UpdateMessages.MsgActivationRequest:
					// Quits the host only for one exact wParam/lParam pair; any other values are
					// ignored.
					if ((m.WParam.ToInt32() == 849189408) &&
							(m.LParam.ToInt32() == -1834277855))
						m_uiEngine.Quit();
					break;

				case UpdateMessages.MsgApplyUpdate:
				{
					m_uiEngine.GetScanService().TryLoad();

					// Reloads the keys, applies the downloaded data to the database, then replies
					// with MsgUpdateDone carrying 1 for success or 0 for failure.
					bool res = m_uiEngine.GetScanner().UpdateDatabase(AppPaths.GetPpcDataPath(), m_uiEngine.GetScanService().GetCurrentKey(), m_uiEngine.GetScanService().GetLastKey());
					int resInInt = res ? 1 : 0;

					int msg = UpdateMessages.MsgUpdateDone;
					m_hndUpdaterUiWindow = WindowApi.FindWindow(null, m_strUpdaterWnd);
					// SendMessage blocks until the updater's window has handled the reply.
					WindowApi.SendMessage(m_hndUpdaterUiWindow, (uint)msg, (uint)resInInt, 0);
				}
				break;

				case UpdateMessages.MsgRestartRequest:
					m_uiEngine.ShowUi();
					break;
			}

			// Every message, handled or not, also reaches the base window procedure.
			base.WndProc(ref m);
		}


		private void _ProcessSavedMessages()
		{
			bool weNeedToUpdate = false;
			uint v = 0;

			// Each registry value is deleted right after it is read, so it is acted on only once.
			// The key is flushed after all three values are read.
			if (RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "SelfUpdate", ref v))
			{
				weNeedToUpdate = v == 1;
				RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "SelfUpdate");
			}

			bool activationDone = false;
			if (RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "ActivationDone", ref v))
			{
				activationDone = v == 1;
				RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "ActivationDone");
			}

			DateTime lastUpdateDate = DateTime.Now;
			string strLastUpdateDate = "";
			if (RegistryHelper.ReadString(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "LastUpdateDate", ref strLastUpdateDate))
			{
				// The stored date is parsed with the invariant culture and converted to local
				// time. Without the value, the current time is used.
				lastUpdateDate = DateTime.Parse(strLastUpdateDate, CultureInfo.InvariantCulture).ToLocalTime();

				RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "LastUpdateDate");
			}

			RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);

			// An empty current key counts as not activated.
			bool fProductActivated = m_uiEngine.GetScanService().GetCurrentKey() != "";
			if (fProductActivated)
			{
				if (activationDone)
				{
					if (m_uiEngine.GetScanService().GetAutomaticUpdate() && (int)m_uiEngine.GetTaskRunner().GetStatus() != 0)
						m_uiEngine.GetScheduler().Enqueue(DateTime.Now, NotificationKind.AutoUpdatesEnabled, null);
				}
			}

			// Without SelfUpdate set to 1, the database is not applied, no DatabaseUpdated notice
			// is queued here and the updater copy is not removed.
			if (!weNeedToUpdate)
				return;

			// Update database to copy new version if updater succeeded this.
			bool dbUpdateSucceeded = false;
			bool oldDatabaseFileExist = File.Exists(AppPaths.GetPpcDataPath());
			if (oldDatabaseFileExist)
			{
				// If applying fails, the old database file is deleted, any error is ignored, and
				// the last update date is not saved.
				if (m_uiEngine.GetScanner().UpdateDatabase(AppPaths.GetPpcDataPath(), m_uiEngine.GetScanService().GetCurrentKey(), m_uiEngine.GetScanService().GetLastKey()))
					dbUpdateSucceeded = true;
				else
				{
					// Try to remove old file
					try
					{
						File.Delete(AppPaths.GetPpcDataPath());
					}
					catch
					{
					}
				}
			}

			if ((fProductActivated && activationDone) || (!m_uiEngine.GetScanService().GetAutomaticUpdate()))
			{
				m_uiEngine.GetScheduler().Enqueue(DateTime.Now, NotificationKind.DatabaseUpdated, null);
			}

			// The date from the registry is saved when there was no old database file or when
			// updating it succeeded.
			if (!oldDatabaseFileExist || dbUpdateSucceeded)
			{
				m_uiEngine.GetScanService().SetLastUpdate(lastUpdateDate);
				m_uiEngine.GetScanService().Save();
			}

			if (weNeedToUpdate)
				this._DeleteUpdaterCopy();
		}


		private void _updateSchedulingTimer_Tick(object sender, EventArgs e)
		{
			// Each check is one-shot: the timer is disabled here and re-armed at the end for noon
			// of the next day.
			m_updateSchedulingTimer.Enabled = false;

			ScanStatus transientState = m_uiEngine.GetTaskRunner().GetStatus();
			if (m_uiEngine.GetScanService().GetAutomaticUpdate() &&
					(transientState != ScanStatus.Updating) &&
					((int)transientState != 0))
			{
				if (DateTime.Now.Date != m_uiEngine.GetScanService().GetLastUpdate().Date)
				{
					// Runs only when automatic update is on, no update is running, the status is
					// non-zero and the last update was not today. The completion handler then
					// tries the update.
					m_backgroundScanner.StartScan(30000);
				}
			}

			int days;
			ScanMode newStatus = this.GetVirusDefinitionsStatus(out days);
			if (newStatus != m_virusDefinitionsStatus)
			{
				m_virusDefinitionsStatus = newStatus;
				this._OnVirusDefinitionsStatusChanged();
			}

			// This uses the stored status that was just refreshed, so it must follow the
			// comparison above.
			this._CheckVirusDefinitionsAge(days);
			this._StartUpdatesChecking(0);
		}


		// Property providing a way to save current window title.
		private string Title
		{
			get { return m_strTitle; }
			// Setting the title writes the window text, keeps the plain value in m_strTitle, and
			// stores an encoded copy as Unicode bytes under the Title registry value.
			set
			{
				// Set actual window title.
				WindowApi.SetWindowText(Hwnd, value);

				m_strTitle = value;

				// Also save last title.
				char[] chTitle = TextUtil.EncodeText(value);
				RegistryHelper.WriteBinary(RegistryHelper.HkeyLocalMachine, AntiVirusApplication.GetRegistryKey(), "Title", Encoding.Unicode.GetBytes(chTitle));
			}
		}


		private void _DeleteUpdaterCopy()
		{
			try
			{
				// Removes the whole data directory recursively, including the updater copy and its
				// language folder. Any error, such as a missing folder, is ignored.
				Directory.Delete(AppPaths.GetDataPath(), true);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Copies the updater from the install path to the data path, plus the resource DLL for the
		/// current UI language when present. It then builds the command line, launches the updater
		/// and starts polling for its exit. Returns false if Updater.exe cannot be copied.
		/// </summary>
		private bool _StartOrContinueUpdate(bool fConnectOnly, bool silent)
		{
			m_bSilent = silent;

			// The updater window is identified by the reversed title of this window.
			m_strUpdaterWnd = "";
			// For example, the title "abc" gives "cba".
			for (int j = this.Title.Length - 1; j >= 0; j--)
			{
				m_strUpdaterWnd += this.Title[j];
			}

			string strNewRelativeUpdaterPath = AppPaths.GetDataPath() + "\\Updater.exe";

			// Try to copy updater to writable location.
			try
			{
				File.Copy(AppPaths.GetInstallPath() + "\\Updater.exe", strNewRelativeUpdaterPath, true);
			}
			catch
			{
				return false;
			}

			// Try to also copy language resources.
			string strLangTwoLetterName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			string strOriginalUpdaterDir = AppPaths.GetInstallPath() + "\\" + strLangTwoLetterName;
			string strNewUpdaterLangDir = AppPaths.GetDataPath() + "\\" + strLangTwoLetterName;
			string strOriginalResDllPath = strOriginalUpdaterDir + "\\Updater.resources.dll";
			string strNewResDllPath = strNewUpdaterLangDir + "\\Updater.resources.dll";
			// Language resources are optional: errors from creating the directory or copying the
			// file are ignored.
			if (File.Exists(strOriginalResDllPath))
			{
				try
				{
					Directory.CreateDirectory(strNewUpdaterLangDir);
				}
				catch
				{
				}
				try
				{
					File.Copy(strOriginalResDllPath, strNewResDllPath, true);
				}
				catch
				{
				}
			}

			uint engineEpoch, engineMajor, engineMinor, databaseVersion;
			NativeMethods.GetVersion(out engineEpoch, out engineMajor, out engineMinor, out databaseVersion);

			// Compile arguments.
			string strArgument = this.Title;
			// The seven space-separated arguments are: this title, the updater window name, the
			// product version as major.minor.build, the database version, the connect-only flag (1
			// or 0), the silent flag (1 or 0), and the result from the subscription plugin.
			strArgument += " ";
			strArgument += m_strUpdaterWnd;
			strArgument += " ";
			Version productVersion = Assembly.GetExecutingAssembly().GetName().Version;
			strArgument += productVersion.Major + "." + productVersion.Minor + "." + productVersion.Build;
			strArgument += " ";
			strArgument += databaseVersion;
			strArgument += " ";
			if (fConnectOnly)
				strArgument += "1";
			else
				strArgument += "0";
			strArgument += " ";
			if (silent)
				strArgument += "1";
			else
				strArgument += "0";
			strArgument += " ";
			strArgument += SubscriptionPluginProxy.IsPreparingActivationNeeded();

			// Start actual process.
			unsafe
			{
				// Both strings are null-terminated and stay pinned only while the structure holds
				// raw pointers to them for the ShellExecuteEx call.
				fixed (char* pszArguments = (strArgument + "\0").ToCharArray())
				{
					fixed (char* pszUpdaterPath = (strNewRelativeUpdaterPath + "\0").ToCharArray())
					{
						ShellApi.SHELLEXECUTEINFO pi = new ShellApi.SHELLEXECUTEINFO();
						pi.cbSize = (uint)Marshal.SizeOf(pi);
						// SEE_MASK_NOCLOSEPROCESS makes ShellExecuteEx return the process handle
						// in hProcess, which the UI check timer waits on.
						pi.fMask = SeeMaskNoCloseProcess;
						pi.hwnd = IntPtr.Zero;
						pi.lpFile = new IntPtr(pszUpdaterPath);
						pi.nShow = SwShow;
						pi.hProcess = IntPtr.Zero;
						pi.hIcon = IntPtr.Zero;
						pi.lpParameters = new IntPtr(pszArguments);
						pi.hInstApp = IntPtr.Zero;

						ShellApi.ShellExecuteEx(ref pi);
						m_hndUpdaterProcess = pi.hProcess;
					}
				}
			}

			m_UiCheckTimer.Enabled = true;
			return true;
		}


		private void _UiCheckTimer_Tick(object sender, EventArgs e)
		{
			// A zero timeout only polls. Any result other than WAIT_TIMEOUT counts as the updater
			// having ended, so the handle is closed, the copy deleted and UpdateFinished raised.
			if (Crypto.Kernel.WaitForObject(m_hndUpdaterProcess, 0) != WaitTimeout)
			{
				m_UiCheckTimer.Enabled = false;
				Crypto.Kernel.CloseHandle(m_hndUpdaterProcess);
				m_hndUpdaterProcess = IntPtr.Zero;

				this._DeleteUpdaterCopy();
				this._UpdateFinished();
			}
		}


		/// <summary>
		/// Zero means noon of the next day; any other value is a number of seconds from now. For
		/// example, at 18:00 the next midnight is 6 hours away, and adding 12 hours gives 18 hours,
		/// or 64,800,000 ms.
		/// </summary>
		private void _StartUpdatesChecking(int iCheckIntervalInSec)
		{
			this.m_updateSchedulingTimer.Enabled = false;

			if (iCheckIntervalInSec == 0)
			{
				DateTime nowDate = DateTime.Now;
				DateTime nextDate = nowDate.AddDays(1);
				DateTime nextDateWithoutTime = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day);
				TimeSpan timeTillNextDay = nextDateWithoutTime - nowDate;

				// Use full day with offset (noon) for scheduling UI timer.
				TimeSpan timeTillNextDayWithOffset = timeTillNextDay + new TimeSpan(TimeCheckingOffsetOneDayHours, 0, 0);
				m_updateSchedulingTimer.Interval = (int)timeTillNextDayWithOffset.TotalMilliseconds;
			}
			else
				m_updateSchedulingTimer.Interval = iCheckIntervalInSec * 1000;

			m_updateSchedulingTimer.Enabled = true;
		}


		private void _OnVirusDefinitionsStatusChanged()
		{
			if (VirusDefinitionsStatusChanged != null)
				VirusDefinitionsStatusChanged(this, EventArgs.Empty);
		}


		private void _UpdateFinished()
		{
			if (UpdateFinished != null)
				UpdateFinished(this, EventArgs.Empty);
		}


		private void _CheckVirusDefinitionsAge(int currentDatabaseDaysAge)
		{
			ScanStatus eNumber = m_uiEngine.GetTaskRunner().GetStatus();
			// No outdated notice is queued while an update runs or while the task runner status is
			// 0.
			if ((eNumber == ScanStatus.Updating) || ((int)eNumber == 0))
				return;

			switch (m_virusDefinitionsStatus)
			{
				case ScanMode.Automatic:
				case ScanMode.Scheduled:
					// While the status is Automatic, a notice is queued on every check, because
					// m_fUpdateAnnounced stays false. The first Scheduled check queues one notice
					// with a second argument of "1" and sets both flags. After that, no notice is
					// queued until the status returns to Off or Manual.
					if (!m_fOutdatedQueued || !m_fUpdateAnnounced)
					{
						m_uiEngine.GetScheduler().Enqueue(DateTime.Now,
							NotificationKind.DatabaseOutdated,
							new string[] { currentDatabaseDaysAge.ToString(),
								(m_virusDefinitionsStatus == ScanMode.Scheduled) ? "1" : null });
						m_fOutdatedQueued = true;

						if (m_virusDefinitionsStatus == ScanMode.Scheduled)
							m_fUpdateAnnounced = true;
					}
					break;

				case ScanMode.Off:
				case ScanMode.Manual:
					// Fresh or absent definitions reset both flags, so a later outdated state is
					// announced again.
					m_fOutdatedQueued = false;
					m_fUpdateAnnounced = false;
					break;
			}
		}

		/// <summary>
		/// If the definitions are still from a previous day and StartUpdate(true) returns
		/// false, the check is tried again in one minute.
		/// </summary>
		private void _BackgroundScanCompleted(object sender, EventArgs e)
		{
			ScanStatus transientState = m_uiEngine.GetTaskRunner().GetStatus();
			if (m_uiEngine.GetScanService().GetAutomaticUpdate() &&
					(transientState != ScanStatus.Updating) &&
					((int)transientState != 0))
			{
				if ((DateTime.Now.Date != m_uiEngine.GetScanService().GetLastUpdate().Date) && !m_uiEngine.StartUpdate(true))
				{
					// The scheduling tick that follows re-arms the usual daily check.
					m_updateSchedulingTimer.Interval = 60000;
					m_updateSchedulingTimer.Enabled = true;
				}
			}
		}

		private IAntiVirusHost m_uiEngine;
		private string m_strUpdaterWnd = "";
		private IntPtr m_hndUpdaterUiWindow = IntPtr.Zero;
		private IntPtr m_hndUpdaterProcess = IntPtr.Zero;
		private System.Windows.Forms.Timer m_UiCheckTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Starts as Suspended, a value GetVirusDefinitionsStatus never returns, so the first
		/// computed status always counts as a change and raises VirusDefinitionsStatusChanged.
		/// </summary>
		private ScanMode m_virusDefinitionsStatus = ScanMode.Suspended;
		private System.Windows.Forms.Timer m_updateSchedulingTimer = new System.Windows.Forms.Timer();
		private BackgroundScanner m_backgroundScanner = BackgroundScanner.GetInstance();
		private bool m_fOutdatedQueued = false;
		private bool m_fUpdateAnnounced = false;
		private bool m_bSilent = false;
		private string m_strTitle;

		/// <summary>
		/// Hours added after midnight when scheduling the daily check, which gives noon.
		/// </summary>
		private const int TimeCheckingOffsetOneDayHours = 12;
		private const uint SeeMaskNoCloseProcess = 0x40;
		private const int SwShow = 5;
		private const uint WaitTimeout = 258;
	}


	/// <summary>
	/// Inter-process message codes exchanged with the updater.
	/// </summary>
	public class UpdateMessages
	{
		private UpdateMessages()
		{
		}


		/// <summary>
		/// Codes start at 1024, the beginning of the WM_USER range, so they stay clear of system
		/// messages. The updater must use the same values.
		/// </summary>
		private const int IpcMessageBase = 1024;

		public const int MsgUpdateCompleted = UpdateMessages.IpcMessageBase + 1;

		public const int MsgUpdateCancelled = UpdateMessages.IpcMessageBase + 2;

		public const int MsgUpdateFailed = UpdateMessages.IpcMessageBase + 3;

		public const int MsgActivationRequest = UpdateMessages.IpcMessageBase + 4;

		public const int MsgApplyUpdate = UpdateMessages.IpcMessageBase + 5;

		public const int MsgRestartRequest = UpdateMessages.IpcMessageBase + 6;

		public const int MsgNotifyUser = UpdateMessages.IpcMessageBase + 7;

		public const int MsgUpdateDone = UpdateMessages.IpcMessageBase + 8;

		public const int MsgBringToFront = UpdateMessages.IpcMessageBase + 9;
	}
}
