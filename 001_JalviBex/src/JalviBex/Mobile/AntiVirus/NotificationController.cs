namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using global::Common;

	/// <summary>
	/// The application's notifications: builds the entry of each kind with its texts, the
	/// "N.&lt;kind&gt;.Msg" text formatted with the arguments and, for a question, "N.&lt;kind&gt;.Question".
	/// </summary>
	public class NotificationController : NotificationScheduler
	{
		private IAntiVirusHost host;

		public NotificationController(IAntiVirusHost host) : base(host)
		{
			this.host = host;
		}

		/// <summary>
		/// A second argument of "1" marks a critical notice, shown with the warning icon.
		/// </summary>
		protected override IScanEntry CreateNotification(DateTime time, NotificationKind kind, string[] args)
		{
			AlertItem item = new AlertItem(time, args != null && args.Length > 1 && args[1] == "1");
			item.Context = host;
			item.SetThreat(kind);
			if (!ApplyNotification(item, args))
			{
				return null;
			}
			return item;
		}

		/// <summary>
		/// A question stays until it is answered; a notice expires a minute after it is shown.
		/// </summary>
		protected override bool ApplyNotification(IScanEntry notification, string[] args)
		{
			string key = "N." + notification.GetThreat().ToString();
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
			notification.SetPath(text);
			notification.SetFileName(ResourceLocalizer.Translate("ApplicationTitle"));
			notification.SetSize(question != null ? uint.MaxValue : 60);
			return true;
		}
	}
}
