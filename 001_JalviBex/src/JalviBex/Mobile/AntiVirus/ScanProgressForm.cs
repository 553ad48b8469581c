using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Common;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Scans the device's storage on a worker thread and shows the file being scanned and the
	/// counts. At the end the infections go to the infected files screen and the files that could
	/// not be scanned to the not-scanned files screen.
	/// </summary>
	public class ScanProgressForm : ScanFormBase
	{
		// Controls
		private MainMenu mainMenu1;
		private MenuItem menuCancel;
		private Label labelFile;
		private Label labelScanned;
		private Label labelInfected;
		private Label labelNotScanned;

		// Members
		private IAntiVirusHost antiVirusNotifier;
		private Thread scanThread;
		private bool scanning;
		private bool updatePending;
		private string currentFile = "";
		private int filesScanned;
		private int filesInfected;
		private ArrayList filesNotScanned = new ArrayList();


		#region DialogProperties

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.ScanProgress;
		}

		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="instance">Anti-virus host</param>
		public ScanProgressForm(IAntiVirusHost instance)
		{
			antiVirusNotifier = instance;
			this.DialogInit();
			this.menuCancel.Text = ResourceLocalizer.Translate("SP.Menu.Cancel");
			this.ShowProgress(null, EventArgs.Empty);
		}


		protected override void Dispose(bool disposing)
		{
			// A scan still running when the screen goes away is stopped as a cancel by the user.
			if (disposing && this.scanning)
			{
				this.scanning = false;
				this.antiVirusNotifier.GetScanner().CancelScan(true);
			}
			base.Dispose(disposing);
		}


		/// <remarks>
		/// The scan starts once the form is shown, so that its window can receive the progress.
		/// </remarks>
		private void StartScan(object o, EventArgs e)
		{
			this.scanning = true;
			this.scanThread = new Thread(new ThreadStart(this.ScanDevice));
			this.scanThread.IsBackground = true;
			this.scanThread.Start();
		}


		/// <remarks>
		/// Worker thread: the whole storage, from the root folder that holds the program files
		/// folder ("\" on the device).
		/// </remarks>
		private void ScanDevice()
		{
			try
			{
				string root = Path.GetDirectoryName(AppPaths.GetProgramFilesPath());
				this.antiVirusNotifier.GetScanner().Scan(root, true, new EventHandler(this.FileChecked));
			}
			finally
			{
				this.PostToForm(new EventHandler(this.ScanFinished));
			}
		}


		/// <remarks>
		/// Called on the worker thread for every file: sender is the file name, the state is the
		/// scan result (Unknown before the file is scanned).
		/// </remarks>
		private void FileChecked(object o, EventArgs e)
		{
			switch (((ScanProgressEventArgs)e).State)
			{
				case ScanEventKind.Unknown:
					this.currentFile = (string)o;
					break;
				case ScanEventKind.Clean:
					this.filesScanned++;
					break;
				case ScanEventKind.Infected:
					this.filesScanned++;
					this.filesInfected++;
					break;
				case ScanEventKind.Skipped:
					this.filesNotScanned.Add(o);
					break;
			}

			// One redraw at a time is queued; it reads the latest values when it runs.
			if (!this.updatePending)
			{
				this.updatePending = true;
				this.PostToForm(new EventHandler(this.ShowProgress));
			}
		}


		/// <remarks>
		/// Runs the handler on the form's UI thread without waiting for it; nothing is done
		/// when the form is already gone.
		/// </remarks>
		private void PostToForm(EventHandler handler)
		{
			try
			{
				this.BeginInvoke(handler, new object[] { this, EventArgs.Empty });
			}
			catch
			{
			}
		}


		/// <remarks>
		/// Show the file being scanned and the counts
		/// </remarks>
		private void ShowProgress(object o, EventArgs e)
		{
			this.updatePending = false;
			if (this.IsDisposed)
			{
				return;
			}
			this.labelFile.Text = this.currentFile;
			this.labelScanned.Text = string.Format(ResourceLocalizer.Translate("F.ScanProgress.Scanned"), this.filesScanned);
			this.labelInfected.Text = string.Format(ResourceLocalizer.Translate("F.ScanProgress.Infected"), this.filesInfected);
			this.labelNotScanned.Text = string.Format(ResourceLocalizer.Translate("F.ScanProgress.NotScanned"), this.filesNotScanned.Count);
		}


		/// <remarks>
		/// The scan has ended: the screen closes, which ends the scan's state as ManualScanFinished
		/// does, then hands the infections and the files that were not scanned on to their
		/// screens (opened after it closes, since closing a screen closes those ranked above it).
		/// </remarks>
		private void ScanFinished(object o, EventArgs e)
		{
			if (this.IsDisposed || !this.scanning)
			{
				return;
			}
			this.scanning = false;
			this.Close();

			if (this.filesInfected > 0)
			{
				this.antiVirusNotifier.ShowInfectedFiles();
			}
			if (this.filesNotScanned.Count > 0)
			{
				this.antiVirusNotifier.ShowNotScannedFiles(this.filesNotScanned);
			}
		}


		/// <remarks>
		/// Cancel stops the scan
		/// </remarks>
		private void MenuCancel_Click(object o, EventArgs e)
		{
			if (this.scanning)
			{
				this.scanning = false;
				this.antiVirusNotifier.GetScanner().CancelScan(true);
			}
			this.Close();
		}


		/// <remarks>
		/// Draw the caption
		/// </remarks>
		private void DrawScreen(object o, PaintEventArgs ea)
		{
			this.DrawHeader(ea.Graphics, ResourceLocalizer.Translate("F.ScanProgress.Scanning"));
		}


		/// <remarks>
		/// Initialize dialog controls
		/// </remarks>
		private void DialogInit()
		{
			this.mainMenu1 = new MainMenu();
			this.menuCancel = new MenuItem();
			this.labelFile = new Label();
			this.labelFile.Parent = this;
			this.labelScanned = new Label();
			this.labelScanned.Parent = this;
			this.labelInfected = new Label();
			this.labelInfected.Parent = this;
			this.labelNotScanned = new Label();
			this.labelNotScanned.Parent = this;

			this.mainMenu1.MenuItems.Add(this.menuCancel);
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new EventHandler(this.MenuCancel_Click);

			this.labelFile.Font = new Font("Nina", 9, FontStyle.Regular);
			this.labelFile.ForeColor = SystemColors.WindowText;
			this.labelFile.Location = new Point(4, 40);
			this.labelFile.Size = new Size(168, 32);
			this.labelScanned.Font = new Font("Nina", 9, FontStyle.Regular);
			this.labelScanned.ForeColor = SystemColors.WindowText;
			this.labelScanned.Location = new Point(4, 80);
			this.labelScanned.Size = new Size(168, 16);
			this.labelInfected.Font = new Font("Nina", 9, FontStyle.Regular);
			this.labelInfected.ForeColor = SystemColors.WindowText;
			this.labelInfected.Location = new Point(4, 100);
			this.labelInfected.Size = new Size(168, 16);
			this.labelNotScanned.Font = new Font("Nina", 9, FontStyle.Regular);
			this.labelNotScanned.ForeColor = SystemColors.WindowText;
			this.labelNotScanned.Location = new Point(4, 120);
			this.labelNotScanned.Size = new Size(168, 16);

			this.Menu = this.mainMenu1;
			this.Text = "";
			this.Load += new EventHandler(this.StartScan);
			this.Paint += new PaintEventHandler(this.DrawScreen);
		}
	}
}
