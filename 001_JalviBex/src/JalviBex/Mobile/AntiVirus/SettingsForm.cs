/*
 * Copies both scan-service flags into the check boxes when the form is built and writes them back
 * only from Done, so closing any other way changes nothing. The check boxes start with texts in
 * the same dotted form as the keys passed to Translate, and those texts are set before the form is
 * handed to TranslateControls.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using MainMenu = System.Windows.Forms.MainMenu;
	using MenuItem = System.Windows.Forms.MenuItem;
	using CheckBox = System.Windows.Forms.CheckBox;
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using global::Common;

	/// <summary>
	/// The two switches the settings keep: real-time scanning and automatic update. Done saves
	/// both and closes; closing otherwise keeps the saved values.
	/// </summary>
	public class SettingsForm : ScanFormBase
	{
		private IAntiVirusHost host;

		private MainMenu mainMenu;

		private MenuItem doneMenuItem;

		private CheckBox realTimeCheckBox;

		private CheckBox automaticUpdateCheckBox;

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.Settings;
		}

		public SettingsForm(IAntiVirusHost host)
		{
			this.host = host;
			this.InitializeComponent();
			// This call comes after InitializeComponent, so the check boxes and menu already exist
			// when the form is handed over.
			ResourceLocalizer.TranslateControls(null, this);
			this.doneMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.Done");
			this.realTimeCheckBox.Checked = host.GetScanService().GetRealTimeScanEnabled();
			this.automaticUpdateCheckBox.Checked = host.GetScanService().GetAutomaticUpdate();
		}

		private void SettingsForm_Paint(object sender, PaintEventArgs e)
		{
			this.DrawHeader(e.Graphics, ResourceLocalizer.Translate("F.Main.MI.Settings"));
		}

		/// <summary>
		/// Saved as the main screen saves its real-time switch; Save tells the settings' listeners,
		/// which switch the scanner and refresh the main screen.
		/// </summary>
		private void DoneMenuItem_Click(object sender, EventArgs e)
		{
			// Both setters run before Save so that one Save stores the pair. Close comes last,
			// after the values are stored.
			this.host.GetScanService().SetRealTimeScanEnabled(this.realTimeCheckBox.Checked);
			this.host.GetScanService().SetAutomaticUpdate(this.automaticUpdateCheckBox.Checked);
			this.host.GetScanService().Save();
			base.Close();
		}

		private void InitializeComponent()
		{
			this.realTimeCheckBox = new CheckBox();
			this.realTimeCheckBox.Parent = this;
			this.automaticUpdateCheckBox = new CheckBox();
			this.automaticUpdateCheckBox.Parent = this;
			this.mainMenu = new MainMenu();
			this.doneMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add(this.doneMenuItem);
			this.doneMenuItem.Text = "";
			this.doneMenuItem.Click += new EventHandler(this.DoneMenuItem_Click);
			this.realTimeCheckBox.Font = new Font("Nina", 9.75f, FontStyle.Regular);
			this.realTimeCheckBox.Location = new Point(4, 44);
			this.realTimeCheckBox.Size = new Size(168, 24);
			this.realTimeCheckBox.Text = "F.Main.RealTimeScanning";
			this.automaticUpdateCheckBox.Font = new Font("Nina", 9.75f, FontStyle.Regular);
			this.automaticUpdateCheckBox.Location = new Point(4, 72);
			this.automaticUpdateCheckBox.Size = new Size(168, 24);
			this.automaticUpdateCheckBox.Text = "F.Settings.AutomaticUpdate";
			base.Menu = this.mainMenu;
			this.Text = "";
			base.Paint += new PaintEventHandler(this.SettingsForm_Paint);
		}
	}
}
