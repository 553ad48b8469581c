namespace JalviBex.Mobile.AntiVirus
{
	using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
	using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
	using DateTime = System.DateTime;
	using IComparable = System.IComparable;
	using MethodImplAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
	using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;
	using global::Common;

	/// <summary>
	/// One notification entry: file details, scan date, kind, and the icon and buttons for its
	/// message screen. Items sort by scan date.
	/// </summary>
	public class AlertItem : IScanEntry, IComparable
	{
		private ResultCallback completedHandler;

		private NotificationCallback changeHandler;

		private bool isMonitoring;

		/// <summary>
		/// Stored in UTC; the getter converts back to local time, so callers always pass and
		/// receive local times.
		/// </summary>
		private DateTime scanDate;

		private NotificationKind threat = NotificationKind.Information;

		private bool isQuarantined;

		private uint size;

		private IAntiVirusHost context;

		private string path;

		private string fileName;

		private MessageBoxIcon icon;

		private MessageBoxButtons buttons;

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddCompleted(ResultCallback handler)
		{
			this.completedHandler += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveCompleted(ResultCallback handler)
		{
			this.completedHandler -= handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddChangeHandler(NotificationCallback handler)
		{
			this.changeHandler += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveChangeHandler(NotificationCallback handler)
		{
			this.changeHandler -= handler;
		}

		public DateTime GetScanDate()
		{
			return this.scanDate.ToLocalTime();
		}

		public void SetScanDate(DateTime value)
		{
			this.scanDate = value.ToUniversalTime();
		}

		public NotificationKind GetThreat()
		{
			return this.threat;
		}

		/// <summary>
		/// Sets the buttons from the kind. The Question and Asterisk icons are set only when not
		/// quarantined, so the quarantine Exclamation icon stays.
		/// </summary>
		public void SetThreat(NotificationKind value)
		{
			this.threat = value;
			NotificationKind kind = value;
			switch (kind)
			{
			case NotificationKind.Welcome:
				this.buttons = MessageBoxButtons.YesNo;
				return;
			case NotificationKind.NewInfection:
			case NotificationKind.DatabaseUpdated:
			case NotificationKind.ServiceExpiring:
			case NotificationKind.ServiceExpired:
			case NotificationKind.UpdateFailed:
			case NotificationKind.DatabaseOutdated:
			case NotificationKind.MemoryCardInserted:
			case NotificationKind.ScanDevicePrompt:
			case NotificationKind.DatabaseCorrupted:
				this.buttons = MessageBoxButtons.YesNo;
				if (!this.GetIsQuarantined())
				{
					this.icon = MessageBoxIcon.Question;
				}
				break;
			case NotificationKind.InternalError:
				this.buttons = MessageBoxButtons.YesNo;
				this.icon = MessageBoxIcon.Hand;
				return;
			default:
				this.buttons = MessageBoxButtons.OK;
				if (!this.GetIsQuarantined())
				{
					this.icon = MessageBoxIcon.Asterisk;
				}
				break;
			}
		}

		public bool GetIsQuarantined()
		{
			return this.isQuarantined;
		}

		/// <summary>
		/// Resets the icon whatever the kind; call SetThreat afterwards to restore a Question or
		/// Hand icon.
		/// </summary>
		public void SetIsQuarantined(bool value)
		{
			this.isQuarantined = value;
			if (value)
			{
				this.icon = MessageBoxIcon.Exclamation;
			}
			else
			{
				this.icon = MessageBoxIcon.Asterisk;
			}
		}

		public IAntiVirusHost Context
		{
			get
			{
				return this.context;
			}
			set
			{
				this.context = value;
			}
		}

		public uint GetSize()
		{
			return this.size;
		}

		public void SetSize(uint value)
		{
			this.size = value;
		}

		public string GetFileName()
		{
			return this.fileName;
		}

		public void SetFileName(string value)
		{
			this.fileName = value;
		}

		public bool GetIsInfected()
		{
			return this.isMonitoring;
		}

		public void IsMonitoring(bool value)
		{
			this.isMonitoring = value;
		}

		public void SetPath(string value)
		{
			this.path = value;
		}

		public string GetPath()
		{
			return this.path;
		}

		/// <summary>
		/// SetIsQuarantined here gives the icon its first value before any SetThreat.
		/// </summary>
		public AlertItem(DateTime scanDate, bool isQuarantined)
		{
			this.scanDate = scanDate.ToUniversalTime();
			this.SetIsQuarantined(isQuarantined);
		}

		/// <summary>
		/// Replaces any completed handlers added through AddCompleted with OnDialogResult, then
		/// passes icon, buttons, path, name and that callback to the message screen in this order.
		/// </summary>
		public void Delete()
		{
			this.IsMonitoring(true);
			this.completedHandler = new ResultCallback(this.OnDialogResult);
			object[] array = new object[5];
			array[0] = this.icon;
			array[1] = this.buttons;
			array[2] = this.path;
			array[3] = this.fileName;
			array[4] = this.completedHandler;
			this.context.GetAppContext().OpenScreen(ScreenKind.Message2, array);
		}

		public void Quarantine()
		{
			this.IsMonitoring(false);
			this.context.GetAppContext().CloseScreens(ScreenKind.Message2);
		}

		/// <summary>
		/// Objects that are not AlertItem compare as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is AlertItem)
			{
				AlertItem other = (AlertItem)obj;
				return this.scanDate.CompareTo(other.scanDate);
			}
			return 0;
		}

		/// <summary>
		/// Passes the dialog result on to change listeners as an integer index.
		/// </summary>
		private void OnDialogResult(object sender, DialogResultEventArgs e)
		{
			if (this.changeHandler != null)
			{
				this.changeHandler(this, new IndexEventArgs((int)e.Result));
			}
		}
	}
}
