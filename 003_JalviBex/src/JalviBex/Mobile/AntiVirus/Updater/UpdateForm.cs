/*
 * A Windows Forms screen that shows an update run as three step rows (check, download, install), a
 * progress bar and a status label, and also holds the program's Main, which builds an
 * UpdateService and starts it. Through IUpdateForm, SetPhase moves the highlight from row to row,
 * SetTotalBytes or SetTotalSteps store the progress total that UpdateProgress divides by, and
 * ApplyOutcome ends a run by setting the rows, menu items and status text. A one-shot timer starts
 * the first run half a second after construction. The Cancel/Retry menu item either sets the
 * service's stop flag or starts the run again. Closing the form or calling OnIdle quits the
 * message loop.
 */
using AsyncSupport;
using Controls;
using Drawing;
using Interop;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateForm : Form, IUpdateForm
	{
		private readonly string applicationTitle = Localizer.GetString("ApplicationTitle");

		/// <summary>
		/// Not readonly because the constructor swaps it when the scheduler hides the control set;
		/// Form1_Paint draws it as the header.
		/// </summary>
		private string configurationCaption = Localizer.GetString("F.Update.Update");

		private readonly Font myFontBoldSmall;

		private readonly Font myFontSmall;

		/// <summary>
		/// Assigned in the constructor after InitializeComponent; its Context supplies the restart,
		/// stop and subscription flags that several methods read.
		/// </summary>
		private UpdateService myScheduler;

		/// <summary>
		/// SetPhase reads it to restyle the row being left before switching, and UpdateProgress,
		/// ApplyOutcome and MarkCurrentStep branch on it.
		/// </summary>
		private UpdatePhase myPhase = UpdatePhase.Idle;

		/// <summary>
		/// Progress total while the phase is Downloaded.
		/// </summary>
		private int myTotalSteps;

		/// <summary>
		/// Progress total while the phase is Downloading.
		/// </summary>
		private int myTotalBytes;

		private IntPtr windowHandle;

		private MainMenu mainMenu1;

		private Panel panelScanner;

		private Label textStatus;

		private ImageList imageCheckBoxes;

		private MenuItem mainMenuButtonDone;

		private MenuItem mainMenuButtonCancel;

		/// <summary>
		/// Fires once, 500 ms after the form is built, to begin the first run.
		/// </summary>
		private System.Windows.Forms.Timer delayStart;

		private ProgressBar updateProgress;

		private ImageTextControl CheckUpdatesCheckBox;

		private ImageTextControl DownloadUpdatesCheckBox;

		private ImageTextControl InstallUpdatesCheckBox;

		private ImageList imageScannerTitle;

		public void SetStatusText(string text)
		{
			this.textStatus.Text = text;
		}

		public void SetTotalSteps(int value)
		{
			this.myTotalSteps = value;
		}

		/// <summary>
		/// Scales a raw count to the bar's 0 to 100 range using the total for the current phase,
		/// and leaves the bar alone in other phases. For example, 512 of 2048 bytes while
		/// Downloading gives 512 * 100 / 2048 = 25. The matching SetTotal call must have stored a
		/// nonzero total first.
		/// </summary>
		public void UpdateProgress(int value)
		{
			if (this.myPhase == UpdatePhase.Downloading)
			{
				this.updateProgress.Value = value * 100 / this.myTotalBytes;
				return;
			}
			if (this.myPhase == UpdatePhase.Downloaded)
			{
				this.updateProgress.Value = value * 100 / this.myTotalSteps;
			}
		}

		/// <summary>
		/// Capturing the mouse briefly lets GetCapture return this form's native
		/// handle; capture is released before returning.
		/// </summary>
		public IntPtr GetWindowHandle()
		{
			base.Capture = true;
			this.windowHandle = global::Controls.NativeMethods.GetCapture();
			base.Capture = false;
			return this.windowHandle;
		}

		public void SetTotalBytes(int value)
		{
			this.myTotalBytes = value;
		}

		/// <summary>
		/// Succeeded only re-enables the Cancel item and resets the cursor, leaving the rows and
		/// the bar as they are. Every other outcome zeroes and hides the bar, enables Done and
		/// grows the status label to 50 pixels, which reaches into the bar's space (label at y 120,
		/// bar at y 160).
		/// </summary>
		public void ApplyOutcome(UpdateOutcome outcome)
		{
			if (outcome == UpdateOutcome.Succeeded)
			{
				this.mainMenuButtonCancel.Enabled = true;
				Cursor.Current = Cursors.Default;
				return;
			}
			if (Cursor.Current == Cursors.WaitCursor)
			{
				Cursor.Current = Cursors.Default;
			}
			this.updateProgress.Value = 0;
			this.updateProgress.Visible = false;
			this.mainMenuButtonDone.Enabled = true;
			this.textStatus.Height = 50;
			// Only a plain up-to-date result with no restart or service stop pending sets the
			// download and install rows to image 0, the image SetPhase gives a step it leaves.
			if (!this.myScheduler.Context.IsRestartRequired() && !this.myScheduler.Context.StopService && outcome == UpdateOutcome.UpToDate)
			{
				this.DownloadUpdatesCheckBox.SetImageIndex(0);
				this.InstallUpdatesCheckBox.SetImageIndex(0);
			}
			// On failure or cancellation, the rows after the step that was running turn grey; Run
			// sets them back to WindowText.
			if (outcome != UpdateOutcome.UpToDate)
			{
				switch (this.myPhase)
				{
					case UpdatePhase.Checking:
						this.DownloadUpdatesCheckBox.ForeColor = Color.Gray;
						this.InstallUpdatesCheckBox.ForeColor = Color.Gray;
						break;
					case UpdatePhase.Downloading:
					case UpdatePhase.Downloaded:
						this.InstallUpdatesCheckBox.ForeColor = Color.Gray;
						break;
				}
			}
			switch (outcome)
			{
				case UpdateOutcome.UpToDate:
				{
					// The connection dialog stays open when a restart is still required.
					if (this.myScheduler.UsedConnectionDialog() && !this.myScheduler.Context.IsRestartRequired())
					{
						ConnectionDialog.Close();
					}
					Cursor.Current = Cursors.Default;
					string text = string.Empty;
					if (this.myScheduler.HideControlset)
					{
						text = Localizer.GetString("F.Update.ProductActivationComplete") + " ";
					}
					text += Localizer.GetString("F.Update.VirusProtectionUpToDate");
					if (this.myScheduler.Context.IsRestartRequired())
					{
						text = text + " " + Localizer.GetString("M.ConfirmDeviceRestart.Msg");
					}
					this.textStatus.Text = text;
					this.mainMenuButtonCancel.Enabled = false;
					break;
				}
				// None and Cancelled both relabel the Cancel item as Retry. MarkCurrentStep then
				// gives the running row image 2 for None and image 1 for Cancelled. An expired
				// subscription leaves Retry disabled.
				case UpdateOutcome.None:
					if (this.myScheduler.UsedConnectionDialog())
					{
						ConnectionDialog.Close();
					}
					Cursor.Current = Cursors.Default;
					this.mainMenuButtonCancel.Text = Localizer.GetString("B.Retry");
					if (this.myScheduler.Context.SubscriptionExpired)
					{
						this.mainMenuButtonCancel.Enabled = false;
					}
					else
					{
						this.mainMenuButtonCancel.Enabled = true;
					}
					this.MarkCurrentStep(2);
					break;
				case UpdateOutcome.Cancelled:
					if (this.myScheduler.UsedConnectionDialog())
					{
						ConnectionDialog.Close();
					}
					Cursor.Current = Cursors.Default;
					this.mainMenuButtonCancel.Text = Localizer.GetString("B.Retry");
					this.mainMenuButtonCancel.Enabled = true;
					this.MarkCurrentStep(1);
					break;
			}
			// A silent run whose form was never shown has nobody to press Done: it ends here.
			if (!base.Visible)
			{
				global::Common.MessageLoop.Quit();
			}
		}

		/// <summary>
		/// The download row covers both Downloading and Downloaded, and the install row covers both
		/// Installing and Installed. Idle matches no case, so nothing changes.
		/// </summary>
		private void MarkCurrentStep(int imageIndex)
		{
			switch (this.myPhase)
			{
				case UpdatePhase.Checking:
					this.CheckUpdatesCheckBox.SetImageIndex(imageIndex);
					this.CheckUpdatesCheckBox.Font = this.myFontSmall;
					break;
				case UpdatePhase.Downloading:
				case UpdatePhase.Downloaded:
					this.DownloadUpdatesCheckBox.SetImageIndex(imageIndex);
					this.DownloadUpdatesCheckBox.Font = this.myFontSmall;
					break;
				case UpdatePhase.Installing:
				case UpdatePhase.Installed:
					this.InstallUpdatesCheckBox.SetImageIndex(imageIndex);
					this.InstallUpdatesCheckBox.Font = this.myFontSmall;
					break;
			}
		}

		public UpdatePhase GetPhase()
		{
			return this.myPhase;
		}

		/// <summary>
		/// Restyles the row of the phase being left, then highlights the new phase's row in bold
		/// with image 4. Leaving Downloading while a restart is required keeps the bar visible and
		/// the row unmarked. Leaving Installed while the service is to stop leaves the install row
		/// unmarked. Entering either install phase disables Cancel.
		/// </summary>
		public void SetPhase(UpdatePhase nextPhase)
		{
			switch (this.myPhase)
			{
				case UpdatePhase.Checking:
					this.CheckUpdatesCheckBox.Font = this.myFontSmall;
					this.CheckUpdatesCheckBox.SetImageIndex(0);
					break;
				case UpdatePhase.Downloading:
					if (this.updateProgress.Value != 0)
					{
						this.updateProgress.Value = 0;
					}
					if (!this.myScheduler.Context.IsRestartRequired())
					{
						this.DownloadUpdatesCheckBox.Font = this.myFontSmall;
						this.DownloadUpdatesCheckBox.SetImageIndex(0);
						this.updateProgress.Visible = false;
					}
					break;
				case UpdatePhase.Downloaded:
					this.DownloadUpdatesCheckBox.Font = this.myFontSmall;
					this.DownloadUpdatesCheckBox.SetImageIndex(0);
					this.updateProgress.Visible = false;
					if (this.updateProgress.Value != 0)
					{
						this.updateProgress.Value = 0;
					}
					break;
				case UpdatePhase.Installed:
					if (!this.myScheduler.Context.StopService)
					{
						this.InstallUpdatesCheckBox.Font = this.myFontSmall;
						this.InstallUpdatesCheckBox.SetImageIndex(0);
					}
					break;
				case UpdatePhase.Installing:
					this.InstallUpdatesCheckBox.Font = this.myFontSmall;
					this.InstallUpdatesCheckBox.SetImageIndex(0);
					break;
			}
			// Must sit between the two switches: the first reads the old phase, the second the new
			// one.
			this.myPhase = nextPhase;
			switch (this.myPhase)
			{
				case UpdatePhase.Checking:
					this.CheckUpdatesCheckBox.Font = this.myFontBoldSmall;
					this.CheckUpdatesCheckBox.SetImageIndex(4);
					break;
				case UpdatePhase.Downloading:
				case UpdatePhase.Downloaded:
					this.updateProgress.Visible = true;
					this.DownloadUpdatesCheckBox.Font = this.myFontBoldSmall;
					this.DownloadUpdatesCheckBox.SetImageIndex(4);
					break;
				case UpdatePhase.Installing:
				case UpdatePhase.Installed:
					this.mainMenuButtonCancel.Enabled = false;
					this.InstallUpdatesCheckBox.Font = this.myFontBoldSmall;
					this.InstallUpdatesCheckBox.SetImageIndex(4);
					break;
			}
		}

		public UpdateForm(UpdateService scheduler)
		{
			this.myFontBoldSmall = new Font("Nina", 10f, FontStyle.Bold);
			this.myFontSmall = new Font("Nina", 10f, FontStyle.Regular);
			this.InitializeComponent();
			this.UpdateTexts();
			this.UpdateLabels();
			// The scheduler must be set before anything reads its Context; InitializeComponent only
			// starts the timer, whose first tick comes later.
			this.myScheduler = scheduler;
			// Swaps the header caption that Form1_Paint draws.
			if (scheduler.HideControlset)
			{
				this.configurationCaption = Localizer.GetString("F.Update.ProductActivation");
			}
			this.panelScanner.Paint += new PaintEventHandler(this.panelScanner_Paint);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Program entry point. Any exception from building or starting the service is shown in a
		/// message box, and Main then returns.
		/// </summary>
		private static void Main(string[] args)
		{
			try
			{
				UpdateService service = new UpdateService();
				service.Start(args);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Update");
			}
		}

		/// <summary>
		/// After a Yes to the restart prompt, deletes the Reboot registry value, flushes the key,
		/// then issues a kernel I/O control call with no buffers. Other notification kinds show
		/// nothing.
		/// </summary>
		public void HandleNotification(NotificationKind evt)
		{
			string text = string.Empty;
			switch (evt)
			{
				case NotificationKind.RestartRequired:
					text = Localizer.GetString("M.ConfirmDeviceRestart.Msg") + " " + Localizer.GetString("M.ConfirmDeviceRestart.Question");
					if (MessageBox.Show(text, this.applicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, "Software\\F-Secure\\Anti-Virus", "Reboot");
						RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
						KernelIo.KernelIoControl(KernelIo.IoctlCode, IntPtr.Zero, 0, IntPtr.Zero, 0, IntPtr.Zero);
					}
					break;
				case NotificationKind.SubscriptionTransferred:
					MessageBox.Show(Localizer.GetString("N.SubscriptionTransferred"), this.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					break;
			}
		}

		public void NotifyIgnored(NotificationKind evt)
		{
		}

		public void OnIdle()
		{
			global::Common.MessageLoop.Quit();
		}

		/// <summary>
		/// The wait cursor is dropped while the question is up and restored afterwards, so a busy
		/// state survives the prompt. Returns true only for Yes.
		/// </summary>
		public bool ConfirmAction(string question, string title, bool notUsed)
		{
			bool hadWaitCursor = false;
			if (Cursor.Current == Cursors.WaitCursor)
			{
				hadWaitCursor = true;
				Cursor.Current = Cursors.Default;
			}
			DialogResult dialogResult = MessageBox.Show(question, this.applicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (hadWaitCursor)
			{
				Cursor.Current = Cursors.WaitCursor;
			}
			if (dialogResult == DialogResult.Yes)
			{
				return true;
			}
			return false;
		}

		private void delayStart_Tick(object sender, EventArgs e)
		{
			// Disabling the timer first makes it a one-shot, so later runs start only from Retry.
			this.delayStart.Enabled = false;
			this.Run();
		}

		/// <summary>
		/// Resets the phase to Idle, all three rows to image 3 and normal colour, the Cancel label
		/// and the 40-pixel status label, then hands the work to the scheduler.
		/// </summary>
		private void Run()
		{
			this.myPhase = UpdatePhase.Idle;
			this.DownloadUpdatesCheckBox.ForeColor = SystemColors.WindowText;
			this.InstallUpdatesCheckBox.ForeColor = SystemColors.WindowText;
			this.CheckUpdatesCheckBox.SetImageIndex(3);
			this.DownloadUpdatesCheckBox.SetImageIndex(3);
			this.InstallUpdatesCheckBox.SetImageIndex(3);
			this.mainMenuButtonCancel.Text = Localizer.GetString("B.Cancel");
			this.mainMenuButtonCancel.Enabled = true;
			this.textStatus.Text = "";
			this.textStatus.Height = 40;
			this.myScheduler.RunInBackground();
		}

		private void mainMenuButtonCancel_Click(object sender, EventArgs e)
		{
			// The item's current text picks its role, since ApplyOutcome relabels it Retry. Cancel
			// only sets the stop flag and disables the item. The wait cursor stays until
			// ApplyOutcome or ConfirmAction changes it.
			if (this.mainMenuButtonCancel.Text == Localizer.GetString("B.Cancel"))
			{
				Cursor.Current = Cursors.WaitCursor;
				this.mainMenuButtonCancel.Enabled = false;
				this.myScheduler.Context.StopRequested = true;
				return;
			}
			if (this.mainMenuButtonCancel.Text == Localizer.GetString("B.Retry"))
			{
				this.mainMenuButtonDone.Enabled = false;
				this.Run();
			}
		}

		private void panelScanner_Paint(object sender, PaintEventArgs e)
		{
			Panel panel = (Panel)sender;
			global::System.Drawing.Rectangle rectangle = panel.ClientRectangle;
			// Shrinks the rectangle by one pixel in each direction before the status heading is
			// drawn into it.
			rectangle.Width--;
			rectangle.Height--;
			global::Common.GraphicsHelper.DrawLabelWithFont(e.Graphics, rectangle, Localizer.GetString("F.Update.Status"), Color.Black, this.myFontBoldSmall);
		}

		private void mainMenuButtonDone_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Draws the 176 by 34 title image at the top-left, a line at y 34 just beneath it, and the
		/// constructor's caption over the image at (8, 12).
		/// </summary>
		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImage(this.imageScannerTitle.Images[0], 0, 0);
			using (Pen pen = new Pen(Color.Black))
			{
				e.Graphics.DrawLine(pen, 0, 34, base.Size.Width, 34);
			}
			using (Font font = new Font("Nina", 11f, FontStyle.Bold))
			{
				using (SolidBrush brush = new SolidBrush(Color.Black))
					e.Graphics.DrawString(this.configurationCaption, font, brush, 8f, 12f);
			}
		}

		/// <summary>
		/// Detaches the form from the scheduler, quits the message loop through OnIdle, and closes
		/// any connection dialog.
		/// </summary>
		private void Form1_Closing(object sender, CancelEventArgs e)
		{
			this.myScheduler.MainForm = null;
			this.OnIdle();
			ConnectionDialog.Close();
		}

		private void UpdateTexts()
		{
			this.mainMenuButtonDone.Text = Localizer.GetString("SP.Done");
			this.mainMenuButtonCancel.Text = Localizer.GetString("B.Cancel");
		}

		private void UpdateLabels()
		{
			this.Text = this.applicationTitle;
			this.DownloadUpdatesCheckBox.Text = Localizer.GetString("F.Update.DownloadUpdates");
			this.CheckUpdatesCheckBox.Text = Localizer.GetString("F.Update.CheckForUpdates");
			this.InstallUpdatesCheckBox.Text = Localizer.GetString("F.Update.InstallUpdates");
		}

		/// <summary>
		/// Stacks the three rows 20 pixels apart in the panel (y 18, 38, 58). All rows share the
		/// five-image list whose indices the phase code uses. The progress bar starts hidden below
		/// the status label, and the menu items stay blank until UpdateTexts runs. The 500 ms start
		/// timer is enabled here.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resourceManager = new ResourceManager(typeof(UpdateForm));
			this.panelScanner = new Panel();
			this.panelScanner.Parent = this;
			this.InstallUpdatesCheckBox = new ImageTextControl();
			this.InstallUpdatesCheckBox.Parent = this.panelScanner;
			this.DownloadUpdatesCheckBox = new ImageTextControl();
			this.DownloadUpdatesCheckBox.Parent = this.panelScanner;
			this.CheckUpdatesCheckBox = new ImageTextControl();
			this.CheckUpdatesCheckBox.Parent = this.panelScanner;
			this.updateProgress = new ProgressBar();
			this.updateProgress.Parent = this;
			this.textStatus = new Label();
			this.textStatus.Parent = this;
			this.mainMenu1 = new MainMenu();
			this.mainMenuButtonDone = new MenuItem();
			this.mainMenuButtonCancel = new MenuItem();
			this.imageCheckBoxes = new ImageList();
			this.imageScannerTitle = new ImageList();
			this.delayStart = new System.Windows.Forms.Timer();
			this.panelScanner.Controls.Add(this.InstallUpdatesCheckBox);
			this.panelScanner.Controls.Add(this.DownloadUpdatesCheckBox);
			this.panelScanner.Controls.Add(this.CheckUpdatesCheckBox);
			this.panelScanner.Location = new Point(4, 38);
			this.panelScanner.Size = new Size(168, 80);
			this.InstallUpdatesCheckBox.Font = new Font("Nina", 10f, FontStyle.Regular);
			this.InstallUpdatesCheckBox.ForeColor = SystemColors.WindowText;
			this.InstallUpdatesCheckBox.SetBitmap(null);
			this.InstallUpdatesCheckBox.SetImageIndex(3);
			this.InstallUpdatesCheckBox.SetImageList(this.imageCheckBoxes);
			this.InstallUpdatesCheckBox.Location = new Point(8, 58);
			this.InstallUpdatesCheckBox.Size = new Size(156, 18);
			this.InstallUpdatesCheckBox.SetColorKey(Color.Empty);
			this.InstallUpdatesCheckBox.SetAlignment(ImageTextControl.ImageAlignment.Middle);
			this.imageCheckBoxes.Images.Add((Image)resourceManager.GetObject("resource"));
			this.imageCheckBoxes.Images.Add((Image)resourceManager.GetObject("resource1"));
			this.imageCheckBoxes.Images.Add((Image)resourceManager.GetObject("resource2"));
			this.imageCheckBoxes.Images.Add((Image)resourceManager.GetObject("resource3"));
			this.imageCheckBoxes.Images.Add((Image)resourceManager.GetObject("resource4"));
			this.imageCheckBoxes.ImageSize = new Size(16, 16);
			this.DownloadUpdatesCheckBox.Font = new Font("Nina", 10f, FontStyle.Regular);
			this.DownloadUpdatesCheckBox.ForeColor = SystemColors.WindowText;
			this.DownloadUpdatesCheckBox.SetBitmap(null);
			this.DownloadUpdatesCheckBox.SetImageIndex(3);
			this.DownloadUpdatesCheckBox.SetImageList(this.imageCheckBoxes);
			this.DownloadUpdatesCheckBox.Location = new Point(8, 38);
			this.DownloadUpdatesCheckBox.Size = new Size(156, 18);
			this.DownloadUpdatesCheckBox.SetColorKey(Color.Empty);
			this.DownloadUpdatesCheckBox.SetAlignment(ImageTextControl.ImageAlignment.Middle);
			this.CheckUpdatesCheckBox.Font = new Font("Nina", 10f, FontStyle.Regular);
			this.CheckUpdatesCheckBox.ForeColor = SystemColors.WindowText;
			this.CheckUpdatesCheckBox.SetBitmap(null);
			this.CheckUpdatesCheckBox.SetImageIndex(3);
			this.CheckUpdatesCheckBox.SetImageList(this.imageCheckBoxes);
			this.CheckUpdatesCheckBox.Location = new Point(8, 18);
			this.CheckUpdatesCheckBox.Size = new Size(156, 18);
			this.CheckUpdatesCheckBox.SetColorKey(Color.Empty);
			this.CheckUpdatesCheckBox.SetAlignment(ImageTextControl.ImageAlignment.Middle);
			this.updateProgress.Location = new Point(8, 160);
			this.updateProgress.Size = new Size(156, 16);
			this.updateProgress.Visible = false;
			this.mainMenu1.MenuItems.Add(this.mainMenuButtonDone);
			this.mainMenu1.MenuItems.Add(this.mainMenuButtonCancel);
			this.mainMenuButtonDone.Enabled = false;
			this.mainMenuButtonDone.Text = "";
			this.mainMenuButtonDone.Click += new EventHandler(this.mainMenuButtonDone_Click);
			this.mainMenuButtonCancel.Text = "";
			this.mainMenuButtonCancel.Click += new EventHandler(this.mainMenuButtonCancel_Click);
			this.textStatus.Font = new Font("Nina", 10f, FontStyle.Regular);
			this.textStatus.ForeColor = SystemColors.WindowText;
			this.textStatus.Location = new Point(4, 120);
			this.textStatus.Size = new Size(168, 40);
			this.delayStart.Enabled = true;
			this.delayStart.Interval = 500;
			this.delayStart.Tick += new EventHandler(this.delayStart_Tick);
			this.imageScannerTitle.Images.Add((Image)resourceManager.GetObject("resource5"));
			this.imageScannerTitle.ImageSize = new Size(176, 34);
			base.Menu = this.mainMenu1;
			this.Text = "Anti-Virus";
			base.Closing += new CancelEventHandler(this.Form1_Closing);
			base.Paint += new PaintEventHandler(this.Form1_Paint);
		}
	}
}
