/*
 * Holds one alert's text, caption, kind, criticality and time, and turns kind and criticality into
 * the icon and buttons of a message box. Show opens a Message2 screen with those values.
 * OnDialogResult then passes the dialog result, as an integer index, to handlers added through
 * AddChangeHandler. Hide closes screens of that kind. Time is kept in UTC, so CompareTo orders
 * alerts the same whatever the local offset. The icon depends on call order: the constructor sets
 * it from criticality, and a later SetIsCritical overwrites whatever SetKind chose.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
	using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
	using DateTime = System.DateTime;
	using IComparable = System.IComparable;
	using MethodImplAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
	using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;
	using global::Common;

	public class AlertItem : IScanEntry, IComparable
	{
		private ResultCallback completedHandler;

		/// <summary>
		/// Receives the dialog result from OnDialogResult, with this item as sender.
		/// </summary>
		private NotificationCallback changeHandler;

		private bool isShown;

		/// <summary>
		/// Stored in UTC: the constructor and SetTime convert on the way in, and GetTime converts
		/// back to local time.
		/// </summary>
		private DateTime time;

		private NotificationKind kind = NotificationKind.Information;

		private bool isCritical;

		private uint lifetime;

		private IAntiVirusHost context;

		private string text;

		private string caption;

		private MessageBoxIcon icon;

		private MessageBoxButtons buttons;

		/// <summary>
		/// Synchronized locks on this instance, so concurrent add and remove calls cannot lose a
		/// delegate in the read-combine-write that += and -= perform.
		/// </summary>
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

		public DateTime GetTime()
		{
			return this.time.ToLocalTime();
		}

		public void SetTime(DateTime value)
		{
			this.time = value.ToUniversalTime();
		}

		public NotificationKind GetKind()
		{
			return this.kind;
		}

		/// <summary>
		/// Sets the buttons from the kind. The Question and Asterisk icons are set only when not
		/// critical, so the critical Exclamation icon stays.
		/// </summary>
		public void SetKind(NotificationKind value)
		{
			this.kind = value;
			// Welcome and InternalError return without the criticality check. Welcome keeps
			// whatever icon is already set, and InternalError always gets Hand, even for a
			// critical item. Example: a non-critical item given DatabaseUpdated gets YesNo and
			// Question, while a critical one keeps Exclamation.
			switch (value)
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
				if (!this.GetIsCritical())
				{
					this.icon = MessageBoxIcon.Question;
				}
				break;
			case NotificationKind.InternalError:
				this.buttons = MessageBoxButtons.YesNo;
				this.icon = MessageBoxIcon.Hand;
				return;
			// Any other kind, including the initial Information, gets a single OK button.
			default:
				this.buttons = MessageBoxButtons.OK;
				if (!this.GetIsCritical())
				{
					this.icon = MessageBoxIcon.Asterisk;
				}
				break;
			}
		}

		public bool GetIsCritical()
		{
			return this.isCritical;
		}

		/// <summary>
		/// Resets the icon whatever the kind; call SetKind afterwards to restore a Question or
		/// Hand icon.
		/// </summary>
		public void SetIsCritical(bool value)
		{
			this.isCritical = value;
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

		public uint GetLifetime()
		{
			return this.lifetime;
		}

		public void SetLifetime(uint value)
		{
			this.lifetime = value;
		}

		public string GetCaption()
		{
			return this.caption;
		}

		public void SetCaption(string value)
		{
			this.caption = value;
		}

		public bool GetIsShown()
		{
			return this.isShown;
		}

		public void SetIsShown(bool value)
		{
			this.isShown = value;
		}

		public void SetText(string value)
		{
			this.text = value;
		}

		public string GetText()
		{
			return this.text;
		}

		/// <summary>
		/// SetIsCritical here gives the icon its first value before any SetKind.
		/// </summary>
		public AlertItem(DateTime time, bool isCritical)
		{
			this.time = time.ToUniversalTime();
			this.SetIsCritical(isCritical);
		}

		/// <summary>
		/// Replaces any completed handlers added through AddCompleted with OnDialogResult, then
		/// passes icon, buttons, text, caption and that callback to the message screen in this order.
		/// </summary>
		public void Show()
		{
			this.SetIsShown(true);
			this.completedHandler = new ResultCallback(this.OnDialogResult);
			object[] array = new object[5];
			array[0] = this.icon;
			array[1] = this.buttons;
			array[2] = this.text;
			array[3] = this.caption;
			array[4] = this.completedHandler;
			// Context must already be set, since Show and Hide both reach the application context
			// through it.
			this.context.GetAppContext().OpenScreen(ScreenKind.Message2, array);
		}

		public void Hide()
		{
			this.SetIsShown(false);
			this.context.GetAppContext().CloseScreens(ScreenKind.Message2);
		}

		public int CompareTo(object obj)
		{
			// A later time sorts after an earlier one, comparing the stored UTC values. Anything
			// that is not an AlertItem, including null, compares as equal (0).
			if (obj is AlertItem)
			{
				AlertItem other = (AlertItem)obj;
				return this.time.CompareTo(other.time);
			}
			return 0;
		}

		private void OnDialogResult(object sender, DialogResultEventArgs e)
		{
			if (this.changeHandler != null)
			{
				// The dialog result is cast to its integer value and wrapped in IndexEventArgs.
				// With no change handler added, the result goes nowhere.
				this.changeHandler(this, new IndexEventArgs((int)e.Result));
			}
		}
	}
}
