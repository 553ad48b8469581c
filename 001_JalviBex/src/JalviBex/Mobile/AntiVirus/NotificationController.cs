namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using DialogResult = System.Windows.Forms.DialogResult;
	using global::Common;

	/// <summary>
	/// The application's notifications: builds the entry of each kind with its texts, the
	/// "N.&lt;kind&gt;.Msg" text formatted with the arguments and, for a question, "N.&lt;kind&gt;.Question".
	/// </summary>
	public class NotificationController : NotificationScheduler
	{
		private IAntiVirusHost host;

		private NotificationCallback answerHandler;

		public NotificationController(IAntiVirusHost host) : base(host)
		{
			this.host = host;
			this.answerHandler = new NotificationCallback(this.OnAnswer);
		}

		/// <summary>
		/// A second argument of "1" marks a critical notice, shown with the warning icon.
		/// </summary>
		protected override IScanEntry CreateNotification(DateTime time, NotificationKind kind, string[] args)
		{
			AlertItem item = new AlertItem(time, args != null && args.Length > 1 && args[1] == "1");
			item.Context = host;
			item.SetKind(kind);
			if (!ApplyNotification(item, args))
			{
				return null;
			}
			item.AddChangeHandler(this.answerHandler);
			return item;
		}

		/// <summary>
		/// Yes starts what the question offers, through the same host calls as the main screen;
		/// the current state may refuse it, as it refuses the main screen. A damaged database
		/// leads to activation while not activated and to an update after, as the main screen's
		/// real-time row does with the same text.
		/// </summary>
		private void OnAnswer(object sender, IndexEventArgs e)
		{
			if (e.Index != (int)DialogResult.Yes)
			{
				return;
			}
			switch (((IScanEntry)sender).GetKind())
			{
			case NotificationKind.Welcome:
				this.host.SetAutoScan(true);
				break;
			case NotificationKind.DatabaseCorrupted:
				if (this.host.GetTaskRunner().GetStatus() == ScanStatus.Updating)
				{
					this.host.SetAutoScan(true);
				}
				else
				{
					this.host.StartUpdate(false);
				}
				break;
			case NotificationKind.NewInfection:
				this.host.ShowInfectedFiles();
				break;
			case NotificationKind.DatabaseOutdated:
			case NotificationKind.UpdateFailed:
				this.host.StartUpdate(false);
				break;
			case NotificationKind.ServiceExpiring:
			case NotificationKind.ServiceExpired:
				this.host.Shutdown();
				break;
			case NotificationKind.DatabaseUpdated:
			case NotificationKind.ScanDevicePrompt:
			case NotificationKind.MemoryCardInserted:
				this.host.StartScan();
				break;
			}
		}

		/// <summary>
		/// A question stays until it is answered; a notice expires a minute after it is shown.
		/// </summary>
		protected override bool ApplyNotification(IScanEntry notification, string[] args)
		{
			string key = "N." + notification.GetKind().ToString();
			string text = ResourceLocalizer.Translate(key + ".Msg");
			if (text == null)
			{
				return false;
			}
			if (args != null)
			{
				text = string.Format(text, (object[])args);
			}
			string question = ResourceLocalizer.Translate(key + ".Question");
			if (question != null)
			{
				text += "\n\n" + question;
			}
			notification.SetText(text);
			notification.SetCaption(ResourceLocalizer.Translate("ApplicationTitle"));
			notification.SetLifetime(question != null ? uint.MaxValue : 60);
			return true;
		}
	}
}
