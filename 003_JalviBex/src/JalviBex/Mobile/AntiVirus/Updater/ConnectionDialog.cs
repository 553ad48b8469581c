namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// The connection manager's progress dialog. The connection is made by
	/// UpdateContext.Connect without a dialog of its own, so there is nothing to close.
	/// </summary>
	public class ConnectionDialog
	{
		public static void Close()
		{
		}

		private ConnectionDialog()
		{
		}
	}
}
