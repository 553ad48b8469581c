/*
 * Runs the main screen: a ThreatBar list of four status rows (real-time scanning, updates,
 * subscription, infections) below a painted header, plus a two-key menu. Events from the host,
 * scan service, history, task runner and definitions updater call the Update methods. Each of
 * these rebuilds its row as a new MenuEntry with text and priority, then the list is repainted.
 * Taps on rows and menu items go through HandleEntry or straight to host calls. The menu labels
 * encode state: UpdateMenus renames items by task runner status, and the click handlers compare
 * those labels to pick an action.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using DialogResult = System.Windows.Forms.DialogResult;
	using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
	using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
	using MessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
	using MainMenu = System.Windows.Forms.MainMenu;
	using MenuItem = System.Windows.Forms.MenuItem;
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using Cipher;
	using global::Common;
	using Controls2;
	using Crypto;
	using Hosting;

	public class MainForm : ScanFormBase
	{
		private IAntiVirusHost host;

		private ThreatBar statusList;

		private EventHandler settingsChangedHandler;

		private EventHandler statusHandler;

		private EventHandler historyChangedHandler;

		private EventHandler subscriptionChangedHandler;

		private EventHandler definitionsChangedHandler;

		private MainMenu mainMenu;

		private MenuItem infectedFilesMenuItem;

		private MenuItem separator1MenuItem;

		private MenuItem separator2MenuItem;

		private MenuItem menuMenuItem;

		private MenuItem aboutMenuItem;

		private MenuItem exitMenuItem;

		private MenuItem subscribeMenuItem;

		private MenuItem primaryMenuItem;

		private MenuItem scanMenuItem;

		private MenuItem settingsMenuItem;

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.Main;
		}

		public MainForm(IAntiVirusHost host)
		{
			this.InitializeComponent();
			// LocalizeMenus writes to the menu items, so it must follow InitializeComponent.
			this.LocalizeMenus();
			this.host = host;
			this.statusList = new ThreatBar(host);
			this.statusList.Parent = this;
			// The list fills the client area below the header line drawn at y 34.
			this.statusList.Bounds = new Rectangle(0, 35, base.ClientSize.Width, base.ClientSize.Height - 35);
			this.statusList.Clicked += new EventHandler(this.StatusList_Clicked);
			// The delegates are kept in fields, so AttachHandlers and DetachHandlers register and
			// remove the same instances.
			this.settingsChangedHandler = new EventHandler(this.OnSettingsChanged);
			this.statusHandler = new EventHandler(this.OnStatusChanged);
			this.historyChangedHandler = new EventHandler(this.OnHistoryChanged);
			this.subscriptionChangedHandler = new EventHandler(this.OnSubscriptionChanged);
			this.definitionsChangedHandler = new EventHandler(this.OnDefinitionsStatusChanged);
			this.AttachHandlers();
		}

		protected override void Dispose(bool disposing)
		{
			// Detaching here as well as in MainForm_Closing covers a form that is disposed without
			// a Closing event.
			this.DetachHandlers();
			base.Dispose(disposing);
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// Each Update method writes one fixed slot of statusList.Items: 0 real-time, 1
			// updates, 2 subscription, 3 infections. All four are filled before the first row is
			// selected and the menus are labelled.
			this.UpdateRealTimeEntry();
			this.UpdateDefinitionsEntry();
			this.UpdateSubscriptionEntry();
			this.UpdateInfectionsEntry();
			this.statusList.SelectedIndex = 0;
			this.UpdateMenus();
		}

		private void MainForm_Paint(object sender, PaintEventArgs e)
		{
			// Header: a line at y 34 under the logo and title. The list starts at y 35, so it does
			// not cover the header.
			Brush brush = new SolidBrush(Color.Black);
			using (Pen pen = new Pen(Color.Black))
			{
				e.Graphics.DrawLine(pen, 0, 34, base.Width, 34);
			}
			e.Graphics.DrawImage(ImageResources.Logo, 0, 0);
			using (Font font = new Font("Nina", 11f, FontStyle.Bold))
			{
				e.Graphics.DrawString("F-Secure Anti-Virus", font, brush, 8f, 12f);
			}
			brush.Dispose();
		}

		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			this.DetachHandlers();
		}

		private void ScanMenuItem_Click(object sender, EventArgs e)
		{
			// The label decides the action. While Updating, UpdateMenus names this item ScanAll
			// and it starts a scan. Otherwise it is named Update and acts like tapping the updates
			// row in slot 1.
			if (this.scanMenuItem.Text == ResourceLocalizer.Translate("F.Main.MI.ScanAll"))
			{
				this.host.StartScan();
				return;
			}
			this.HandleEntry((MenuEntry)this.statusList.Items[1]);
		}

		private void PrimaryMenuItem_Click(object sender, EventArgs e)
		{
			// Labelled Activate only while the task runner status is Updating; it then turns on
			// auto-scan, and otherwise it starts a scan.
			if (this.primaryMenuItem.Text == ResourceLocalizer.Translate("F.Main.B.Activate"))
			{
				this.host.SetAutoScan(true);
				return;
			}
			this.host.StartScan();
		}

		private void AboutMenuItem_Click(object sender, EventArgs e)
		{
			this.host.ShowAbout();
		}

		private void ExitMenuItem_Click(object sender, EventArgs e)
		{
			// Quit runs only after ConfirmExit returns true.
			if (this.host.ConfirmExit())
			{
				this.host.Quit();
			}
		}

		private void SettingsMenuItem_Click(object sender, EventArgs e)
		{
			this.host.ShowSettings();
		}

		private void InfectedFilesMenuItem_Click(object sender, EventArgs e)
		{
			this.host.ShowInfectedFiles();
		}

		private void SubscribeMenuItem_Click(object sender, EventArgs e)
		{
			// Makes the same choice as the subscription row in HandleEntry, minus its Updating
			// case; UpdateMenus disables this item while Updating. The item is labelled
			// CancelSubscription under the same condition that selects SaveState here.
			ScanStatus status = this.host.GetTaskRunner().GetStatus();
			if (status != ScanStatus.Paused || !SubscriptionPluginProxy.CanCancelSubscription())
			{
				this.host.Shutdown();
				return;
			}
			this.host.SaveState();
		}

		private void OnHistoryChanged(object sender, EventArgs e)
		{
			this.UpdateInfectionsEntry();
			this.statusList.Refresh();
		}

		private void OnSettingsChanged(object sender, EventArgs e)
		{
			// A settings change can affect any row, so all four are rebuilt before a single
			// Refresh repaints the list.
			this.UpdateRealTimeEntry();
			this.UpdateDefinitionsEntry();
			this.UpdateSubscriptionEntry();
			this.UpdateInfectionsEntry();
			this.statusList.Refresh();
		}

		private void OnStatusChanged(object sender, EventArgs e)
		{
			// Host status changes only relabel and re-enable the menus; no row is rebuilt.
			this.UpdateMenus();
		}

		private void OnSubscriptionChanged(object sender, EventArgs e)
		{
			this.UpdateSubscriptionEntry();
			this.statusList.Refresh();
		}

		private void StatusList_Clicked(object sender, EventArgs e)
		{
			// Row taps do nothing for an unlicensed host, and UpdateMenus disables the Menu key in
			// the same case.
			if (!this.host.IsLicensed())
			{
				return;
			}
			MenuEntry entry = (MenuEntry)this.statusList.Items[this.statusList.SelectedIndex];
			this.HandleEntry(entry);
		}

		private void OnDefinitionsStatusChanged(object sender, EventArgs e)
		{
			this.UpdateDefinitionsEntry();
			this.statusList.Refresh();
		}

		private void HandleEntry(MenuEntry entry)
		{
			// Status is read once, so every branch acts on the same snapshot.
			ScanStatus status = this.host.GetTaskRunner().GetStatus();
			switch (entry.Kind)
			{
			case MenuEntry.MenuKind.RealTimeScanning:
			{
				// Detail and Buttons (always YesNo) come from UpdateRealTimeEntry. Only a Yes
				// answer leads to any action.
				DialogResult result = this.host.GetAppContext().ShowMessage(entry.Detail, null, entry.Buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.Yes)
				{
					// With real-time scanning off but its setting on, Yes goes to the
					// same Updating-based choice as the Updates row, not to toggling real-time
					// scanning.
					if (!this.host.GetScanner().RealTimeScanningEnabled && this.host.GetScanService().GetRealTimeScanEnabled())
					{
						if (status == ScanStatus.Updating)
						{
							this.host.SetAutoScan(true);
						}
						else
						{
							this.host.StartUpdate(false);
						}
					}
					else
					{
						// Otherwise Yes flips the stored setting and saves it. For example, an
						// enabled setting becomes disabled.
						this.host.GetScanService().SetRealTimeScanEnabled(!this.host.GetScanService().GetRealTimeScanEnabled());
						this.host.GetScanService().Save();
					}
				}
				break;
			}
			case MenuEntry.MenuKind.Updates:
			{
				if (status == ScanStatus.Updating)
				{
					this.host.SetAutoScan(true);
					return;
				}
				this.host.StartUpdate(false);
				return;
			}
			case MenuEntry.MenuKind.Subscription:
			{
				if (status == ScanStatus.Updating)
				{
					this.host.SetAutoScan(true);
				}
				else if (status == ScanStatus.Paused && SubscriptionPluginProxy.CanCancelSubscription())
				{
					this.host.SaveState();
				}
				else
				{
					this.host.Shutdown();
				}
				break;
			}
			case MenuEntry.MenuKind.Infections:
			{
				this.host.ShowInfectedFiles();
				break;
			}
			default:
				break;
			}
		}

		private void UpdateMenus()
		{
			bool licensed = this.host.IsLicensed();
			// Disabling the Menu key blocks its whole submenu for an unlicensed host.
			this.menuMenuItem.Enabled = licensed;
			ScanStatus status = this.host.GetTaskRunner().GetStatus();
			// There are two label sets, and the click handlers compare against them, so keep both
			// sides in step. While Updating, the primary item reads Activate (needs a connection)
			// and the scan item reads ScanAll (needs an initialized scanner). Otherwise the
			// primary item reads ScanAll and the scan item reads Update.
			if (status == ScanStatus.Updating)
			{
				this.primaryMenuItem.Text = ResourceLocalizer.Translate("F.Main.B.Activate");
				this.subscribeMenuItem.Enabled = false;
				this.primaryMenuItem.Enabled = licensed && this.host.CheckConnection();
				this.scanMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.ScanAll");
				this.scanMenuItem.Enabled = licensed && this.host.GetScanner().IsInitialized();
			}
			else
			{
				this.primaryMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.ScanAll");
				this.scanMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.Update");
				this.primaryMenuItem.Enabled = licensed && this.host.GetScanner().IsInitialized();
				this.scanMenuItem.Enabled = licensed && this.host.IsBusy();
				this.subscribeMenuItem.Enabled = true;
				if (status == ScanStatus.Paused && SubscriptionPluginProxy.CanCancelSubscription())
				{
					this.subscribeMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.CancelSubscription");
				}
				else
				{
					this.subscribeMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.Subscribe");
				}
			}
		}

		private void UpdateDefinitionsEntry()
		{
			MenuEntry entry;
			ScanStatus status = this.host.GetTaskRunner().GetStatus();
			int definitionsCount;
			ScanMode mode = this.host.GetDefinitionsUpdater().GetVirusDefinitionsStatus(out definitionsCount);
			// Updating, or a mode whose numeric value is 0, shows NotUpdated at Maximum priority.
			// Otherwise the row shows the last-update date, and the mode sets the category:
			// Automatic gives Minimal, Manual gives Low, any other mode gives High.
			if (status == ScanStatus.Updating || (int)mode == 0)
			{
				entry = new MenuEntry(MenuEntry.MenuKind.Updates, Priority.Maximum, ResourceLocalizer.Translate("F.Main.NotUpdated"));
			}
			else
			{
				string text = string.Format(ResourceLocalizer.Translate("F.Main.LastUpdateDateTime"), this.host.GetScanService().GetLastUpdate().ToShortDateString());
				// The Low passed here is replaced by the Category set in the switch below.
				entry = new MenuEntry(MenuEntry.MenuKind.Updates, Priority.Low, text);
				switch (mode)
				{
				case ScanMode.Automatic:
					entry.Category = Priority.Minimal;
					break;
				case ScanMode.Manual:
					entry.Category = Priority.Low;
					break;
				default:
					entry.Category = Priority.High;
					break;
				}
			}
			this.statusList.Items[1] = entry;
		}

		private void UpdateRealTimeEntry()
		{
			MenuEntry entry;
			// Three cases, all with YesNo. Scanner running gives Low priority and a
			// confirm-disable question. Scanner off but setting on gives Maximum and the
			// database-corrupted message, matching HandleEntry's update branch. Both off gives
			// Maximum and a confirm-enable question.
			if (this.host.GetScanner().RealTimeScanningEnabled)
			{
				entry = new MenuEntry(MenuEntry.MenuKind.RealTimeScanning, Priority.Low, ResourceLocalizer.Translate("SP.Main.RealTimeScanningIsEnabled"));
				entry.Detail = ResourceLocalizer.Translate("F.Main.RealTimeScanningIsEnabled") + ".\n\n" + ResourceLocalizer.Translate("SP.Main.RealTimeScanningConfirmDisable");
			}
			else
			{
				entry = new MenuEntry(MenuEntry.MenuKind.RealTimeScanning, Priority.Maximum, ResourceLocalizer.Translate("SP.Main.RealTimeScanningIsDisabled"));
				if (this.host.GetScanService().GetRealTimeScanEnabled())
				{
					entry.Detail = ResourceLocalizer.Translate("N.DatabaseCorrupted.Msg") + "\n\n" + ResourceLocalizer.Translate("N.DatabaseCorrupted.Question");
				}
				else
				{
					entry.Detail = ResourceLocalizer.Translate("F.Main.RealTimeScanningIsDisabled") + ".\n\n" + ResourceLocalizer.Translate("SP.Main.RealTimeScanningConfirmEnable");
				}
			}
			entry.Buttons = MessageBoxButtons.YesNo;
			this.statusList.Items[0] = entry;
		}

		private void UpdateSubscriptionEntry()
		{
			MenuEntry entry;
			ScanStatus status = this.host.GetTaskRunner().GetStatus();
			// Checked in order. Updating gives NotActivated and a numeric status of 0 gives
			// Expired, both at Maximum; Paused gives Valid at Low. Any other status shows the date
			// from TryGetLastScanTime, at High when that call reports Paused, Minimal for Running
			// and Low otherwise.
			if (status == ScanStatus.Updating)
			{
				entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.Maximum, ResourceLocalizer.Translate("F.Main.NotActivated"));
			}
			else if ((int)status == 0)
			{
				entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.Maximum, ResourceLocalizer.Translate("F.Main.Expired"));
			}
			else if (status == ScanStatus.Paused)
			{
				entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.Low, ResourceLocalizer.Translate("F.Main.Valid"));
			}
			else
			{
				DateTime expiry;
				ScanState state = this.host.GetTaskRunner().TryGetLastScanTime(out expiry);
				string text = string.Format(ResourceLocalizer.Translate("F.Main.ValidUntilDate"), expiry.ToShortDateString());
				if (state == ScanState.Paused)
				{
					entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.High, text);
				}
				else if (state == ScanState.Running)
				{
					entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.Minimal, text);
				}
				else
				{
					entry = new MenuEntry(MenuEntry.MenuKind.Subscription, Priority.Low, text);
				}
			}
			this.statusList.Items[2] = entry;
		}

		/// <summary>
		/// Priority uses the history's GetActiveCount() first, then Count or GetKnownInfections(); a negative
		/// count leaves the text empty.
		/// </summary>
		private void UpdateInfectionsEntry()
		{
			// Example: Count 2 with no active items gives Minimal priority and NInfections
			// formatted with 2. Count 1 gives OneInfection, and any active item forces High.
			int count = this.host.GetHistory().Count;
			Priority priority = Priority.High;
			string text = string.Empty;
			if (this.host.GetHistory().GetActiveCount() > 0)
			{
				priority = Priority.High;
			}
			else if (this.host.GetHistory().Count > 0 || this.host.GetScanService().GetKnownInfections())
			{
				priority = Priority.Minimal;
			}
			else
			{
				priority = Priority.Low;
			}
			if (count == 0)
			{
				text = ResourceLocalizer.Translate("F.Main.NoInfections");
			}
			else if (count > 0)
			{
				if (count == 1)
				{
					text = ResourceLocalizer.Translate("F.Main.OneInfection");
				}
				else
				{
					text = string.Format(ResourceLocalizer.Translate("F.Main.NInfections"), count);
				}
			}
			this.statusList.Items[3] = new MenuEntry(MenuEntry.MenuKind.Infections, priority, text);
		}

		private void AttachHandlers()
		{
			// Each registration here has a matching removal in DetachHandlers; add or remove
			// sources in both.
			this.host.GetScanService().AddChanged(this.settingsChangedHandler);
			this.host.AddStatusListener(this.statusHandler);
			// Both history events feed the same handler; DetachHandlers removes it from both.
			this.host.GetHistory().ItemChanged += this.historyChangedHandler;
			this.host.GetHistory().ListChanged += this.historyChangedHandler;
			this.host.GetTaskRunner().AddStatusListener(this.subscriptionChangedHandler);
			this.host.GetDefinitionsUpdater().VirusDefinitionsStatusChanged += this.definitionsChangedHandler;
		}

		private void DetachHandlers()
		{
			this.host.GetScanService().RemoveChanged(this.settingsChangedHandler);
			this.host.RemoveStatusListener(this.statusHandler);
			this.host.GetHistory().ItemChanged -= this.historyChangedHandler;
			this.host.GetHistory().ListChanged -= this.historyChangedHandler;
			this.host.GetTaskRunner().RemoveStatusListener(this.subscriptionChangedHandler);
			this.host.GetDefinitionsUpdater().VirusDefinitionsStatusChanged -= this.definitionsChangedHandler;
		}

		private void LocalizeMenus()
		{
			// These are starting labels only. UpdateMenus relabels the primary, scan and subscribe
			// items on Load and on each host status change.
			this.primaryMenuItem.Text = ResourceLocalizer.Translate("F.Main.B.Activate");
			this.menuMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.Menu");
			this.scanMenuItem.Text = ResourceLocalizer.Translate("F.Main.B.Scan");
			this.infectedFilesMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.InfectedFiles");
			this.settingsMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.Settings");
			this.aboutMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.About");
			this.exitMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.Exit");
			this.subscribeMenuItem.Text = ResourceLocalizer.Translate("F.Main.MI.Subscribe");
		}

		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu();
			this.primaryMenuItem = new MenuItem();
			this.menuMenuItem = new MenuItem();
			this.scanMenuItem = new MenuItem();
			this.infectedFilesMenuItem = new MenuItem();
			this.separator1MenuItem = new MenuItem();
			this.subscribeMenuItem = new MenuItem();
			this.settingsMenuItem = new MenuItem();
			this.aboutMenuItem = new MenuItem();
			this.separator2MenuItem = new MenuItem();
			this.exitMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add(this.primaryMenuItem);
			this.mainMenu.MenuItems.Add(this.menuMenuItem);
			this.primaryMenuItem.Text = "";
			this.primaryMenuItem.Click += new EventHandler(this.PrimaryMenuItem_Click);
			this.menuMenuItem.MenuItems.Add(this.scanMenuItem);
			this.menuMenuItem.MenuItems.Add(this.infectedFilesMenuItem);
			this.menuMenuItem.MenuItems.Add(this.separator1MenuItem);
			this.menuMenuItem.MenuItems.Add(this.subscribeMenuItem);
			this.menuMenuItem.MenuItems.Add(this.settingsMenuItem);
			this.menuMenuItem.MenuItems.Add(this.aboutMenuItem);
			this.menuMenuItem.MenuItems.Add(this.separator2MenuItem);
			this.menuMenuItem.MenuItems.Add(this.exitMenuItem);
			this.menuMenuItem.Text = "";
			this.scanMenuItem.Text = "";
			this.scanMenuItem.Click += new EventHandler(this.ScanMenuItem_Click);
			this.infectedFilesMenuItem.Text = "";
			this.infectedFilesMenuItem.Click += new EventHandler(this.InfectedFilesMenuItem_Click);
			this.separator1MenuItem.Text = "-";
			this.subscribeMenuItem.Text = "";
			this.subscribeMenuItem.Click += new EventHandler(this.SubscribeMenuItem_Click);
			this.subscribeMenuItem.Enabled = true;
			this.settingsMenuItem.Text = "";
			this.settingsMenuItem.Click += new EventHandler(this.SettingsMenuItem_Click);
			this.aboutMenuItem.Text = "";
			this.aboutMenuItem.Click += new EventHandler(this.AboutMenuItem_Click);
			this.separator2MenuItem.Text = "-";
			this.exitMenuItem.Text = "";
			this.exitMenuItem.Click += new EventHandler(this.ExitMenuItem_Click);
			base.Menu = this.mainMenu;
			this.Text = "";
			base.Closing += new CancelEventHandler(this.MainForm_Closing);
			base.Load += new EventHandler(this.MainForm_Load);
			base.Paint += new PaintEventHandler(this.MainForm_Paint);
		}
	}
}
