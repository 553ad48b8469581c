namespace JalviBex.Mobile.AntiVirus
{
	using System.Windows.Forms;
	using global::Common;

	/// <summary>
	/// The application's screens: creates the form of each screen kind.
	/// </summary>
	public class ScreenController : ScreenManager
	{
		private IAntiVirusHost host;

		public ScreenController(IAntiVirusHost host) : base(host)
		{
			this.host = host;
		}

		protected override string Caption
		{
			get
			{
				return ResourceLocalizer.Translate("ApplicationTitle");
			}
		}

		/// <summary>
		/// Returns null for a kind that has no screen, so OpenScreen reports false.
		/// </summary>
		protected override Form CreateScreen(ScreenKind type, object parameter)
		{
			switch (type)
			{
			case ScreenKind.Main:
				return new MainForm(host);
			case ScreenKind.ScanProgress:
				return new ScanProgressForm(host);
			case ScreenKind.Report:
				return new InfectedFilesForm(host);
			case ScreenKind.InfectedFiles:
				return new NotScannedFilesForm(host, (System.Collections.ArrayList)parameter);
			case ScreenKind.ItemDetails:
				return new InfectedFileDetailsForm(host, (uint)parameter);
			case ScreenKind.FileDetails:
				return new FileDetailsForm(host, (string)parameter);
			case ScreenKind.Updates:
				return new AboutForm(host);
			case ScreenKind.Settings:
				return new SettingsForm(host);
			case ScreenKind.Message2:
				return new MessageForm((object[])parameter);
			default:
				return null;
			}
		}
	}
}
