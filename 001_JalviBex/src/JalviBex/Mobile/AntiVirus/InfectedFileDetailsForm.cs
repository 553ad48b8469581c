/*
 * Shows the details of one history entry, chosen by a uint key: the file name and folder, a
 * quarantine status and a numbered list of threat names. DataUpdate fills all of this from
 * TryGetDetails and sets the Quarantine/Release menu text. DrawScreen paints the header, two
 * separator lines and the file's icon, using the path that DataUpdate stored. The form attaches
 * one handler to the history's ItemChanged and ListChanged events and refreshes on each. It
 * disposes itself once the entry can no longer be read and detaches the handler in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Controls;
using Crypto;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Show infection detail window  
	/// </summary>
	public class InfectedFileDetailsForm : ScanFormBase
	{
		// Controls
		private MainMenu mainMenu1;
		private MenuItem menuOK;
		private MenuItem menuItem2;
		private Label label1;
		private TextBox textBoxInfectionFolder;
		private Label label2;
		private Label label4;
		private Label InfFileDetailsStatus;
		private MenuItem menuDelete;
		private TextBox textBoxInfectedFileName;
		private MenuItem menuQuarantine;

		// Members
		private UpdateResult infectionStatus;
		private uint infectionKey;
		private IAntiVirusHost antiVirusNotifier;
		private ItemList filesList;
		private string infectedFilePath;
		private System.EventHandler infectedFilesListChangedHandler;


		#region DialogProperties

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.ItemDetails;
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public InfectedFileDetailsForm(IAntiVirusHost instance, uint key)
		{
			antiVirusNotifier = instance;
			infectionKey = key;

			// InitializeComponent must run before MenuInit, which writes text into the menu items
			// that InitializeComponent creates. The Release text set there is replaced by
			// DataUpdate below.
			InitializeComponent();
			MenuInit();

			ResourceLocalizer.TranslateControls(null, this);

			// Detections list create
			filesList = new ItemList();
			filesList.Parent = this;
			// The list fills the client area below y 140, just under the second separator. A
			// client height of 268 gives a list 128 high.
			filesList.Bounds = new Rectangle(0, 140, ClientSize.Width, ClientSize.Height - 140);
			filesList.ScrollToIndex(filesList.SelectedIndex);
			filesList.AddTopReached(new EventHandler(this.FilesList_SelectionChanged));
			// This first DataUpdate sets infectedFilePath and infectionStatus before any paint or
			// menu click reads them.
			DataUpdate();

			// Make sure the given key exists
			instance.GetHistory().FlagItem(infectionKey, -1);

			// Infected files list changed handler create
			infectedFilesListChangedHandler = new EventHandler(this.InfectedFilesListChanged);
			instance.GetHistory().ItemChanged += infectedFilesListChangedHandler;
			instance.GetHistory().ListChanged += infectedFilesListChangedHandler;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaching here stops the history from calling back into a disposed form.
				antiVirusNotifier.GetHistory().ItemChanged -= infectedFilesListChangedHandler;
				antiVirusNotifier.GetHistory().ListChanged -= infectedFilesListChangedHandler;
			}
			
			base.Dispose(disposing);
		}


		private void DrawScreen(object o, PaintEventArgs ea)
		{
			// Two lines under the title
			using (Pen linePen = new Pen(Color.Black))
			{
				ea.Graphics.DrawLine(
					linePen,
					0,
					34,
					Width,
					34);
				// The status label ends at 120 + 16 = 136, so the second line is drawn at y 137.
				int halfLine = this.InfFileDetailsStatus.Bottom + 1;
				ea.Graphics.DrawLine(
					linePen,
					0,
					halfLine,
					Width,
					halfLine);
			}


			ea.Graphics.DrawImage(ImageResources.Logo, 0, 0);

			// Title
			using (Font titleFont = new Font("Nina", 11, FontStyle.Bold))
			{
				using (SolidBrush titleBrush = new SolidBrush(Color.Black))
					ea.Graphics.DrawString(
						ResourceLocalizer.Translate("F.InfectedFileDetails.InfectedFileDetails"),
						titleFont,
						titleBrush,
						8,
						12);
			}

			// Icon
			using (Icon i = IconLoader.LoadIconFromFile(this.infectedFilePath, true))
			{
				if (i != null)
				{
					ea.Graphics.DrawIcon(i, 4, 38);
				}
			}
		}

		/// <remarks>
		/// Detections list selection changed, move focus to the folder text box
		/// </remarks>
		private void FilesList_SelectionChanged(object o, EventArgs e)
		{
			this.textBoxInfectionFolder.Focus();
		}


		/// <remarks>
		/// Close dialog
		/// </remarks>
		private void MenuOK_Click(object o, EventArgs e)
		{
			this.Close();
		}

		/// <remarks>
		/// Quarantine or release file
		/// </remarks>
		private void MenuQuarantineRelease_Click(object o, EventArgs e)
		{
			// Failure is the status treated as quarantined, matching StatusText and the menu text
			// chosen in DataUpdate. The same menu item therefore toggles between releasing with
			// confirmation and quarantining directly.
			if (this.infectionStatus == UpdateResult.Failure)
			{
				// Infection is quarantined, release it
				FileActions.ConfirmRelease(this.antiVirusNotifier, this.infectionKey);
			}
			else
			{
				this.antiVirusNotifier.GetHistory().QuarantineItem(this.infectionKey);
			}
		}


		/// <remarks>
		/// Delete the infected file
		/// </remarks>
		private void MenuDelete_Click(object o, EventArgs e)
		{
			try
			{
				// The form closes only when ConfirmAndDelete returns true. Any exception leaves it
				// open.
				if (FileActions.ConfirmAndDelete(this.antiVirusNotifier, this.infectionKey))
				{
					this.Close();
				}
			}
			catch
			{
			}
		}


		/// <remarks>
		/// Infection files list were updated, update this window
		/// </remarks>
		private void InfectedFilesListChanged(object o, System.EventArgs e)
		{
			// The form is disposed when the sender is null or when TryGetDetails no longer finds
			// the entry.
			if ((o == null) ||
				(!this.DataUpdate()))
			{
				// Close dialog
				Dispose();
			}
		}


		/// <remarks>
		/// Properties
		/// </remarks>
		private string StatusText
		{
			get
			{
				switch (infectionStatus)
				{
					case UpdateResult.Failure:
						return ResourceLocalizer.Translate("F.InfectedFiles.Quarantined");
					case UpdateResult.Success:
						return ResourceLocalizer.Translate("F.InfectedFiles.Released");
					default:
						return string.Empty;
				}
			}
		}



		private bool DataUpdate()
		{
			bool isQuarantined;
			string[] threats;
			// On failure, the name, folder and threat list are cleared and both actions are
			// disabled, so nothing acts on a missing key.
			if (!antiVirusNotifier.GetHistory().TryGetDetails(this.infectionKey, -1, out this.infectedFilePath, out this.infectionStatus, out isQuarantined, true, out threats))
			{
				this.textBoxInfectedFileName.Text = "";
				this.textBoxInfectionFolder.Text = "";
				this.filesList.Items.Clear();
				this.menuDelete.Enabled = false;
				this.menuQuarantine.Enabled = false;
				return false;
			}
			this.textBoxInfectedFileName.Text = System.IO.Path.GetFileName(this.infectedFilePath);
			this.textBoxInfectionFolder.Text = System.IO.Path.GetDirectoryName(this.infectedFilePath);
			this.label1.Text = this.StatusText;
			// Clear the detections list
			this.filesList.Items.Clear();
			// Threats are numbered from 1, so {"A", "B"} becomes the rows A / "1." and B / "2.".
			int id = 1;
			foreach(string threat in threats)
			{
				this.filesList.Items.Add(new LabelPair(threat, id + "."));
				++id;
			}
			if (this.infectionStatus == UpdateResult.Failure)
			{
				// Release option
				this.menuQuarantine.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Release");
			}
			else
			{
				// Quarantine option
				this.menuQuarantine.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Quarantine");
			}

			this.menuDelete.Enabled = true;
			this.menuQuarantine.Enabled = true;
			return true;
		}

		/// <remarks>
		/// Initialize menus
		/// </remarks>
		private void MenuInit()
		{
			this.menuItem2.Text = ResourceLocalizer.Translate("SP.Menu.Menu");
			this.menuQuarantine.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Release");
			this.menuDelete.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Delete");
			this.menuOK.Text = ResourceLocalizer.Translate("SP.Menu.Done");
		}


		private void InitializeComponent()
		{
			this.textBoxInfectedFileName = new TextBox();
			this.textBoxInfectedFileName.Parent = this;
			this.label2 = new Label();
			this.label2.Parent = this;
			this.textBoxInfectionFolder = new TextBox();
			this.textBoxInfectionFolder.Parent = this;
			this.label4 = new Label();
			this.label4.Parent = this;
			this.label1 = new Label();
			this.label1.Parent = this;
			this.InfFileDetailsStatus = new Label();
			this.InfFileDetailsStatus.Parent = this;
			this.mainMenu1 = new MainMenu();
			this.menuOK = new MenuItem();
			this.menuItem2 = new MenuItem();
			this.menuQuarantine = new MenuItem();
			this.menuDelete = new MenuItem();

			this.mainMenu1.MenuItems.Add(this.menuOK);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			this.menuOK.Text = "";
			this.menuOK.Click += new EventHandler(this.MenuOK_Click);
			this.menuItem2.MenuItems.Add(this.menuQuarantine);
			this.menuItem2.MenuItems.Add(this.menuDelete);
			this.menuItem2.Text = "";
			this.menuQuarantine.Text = "";
			this.menuQuarantine.Click += new EventHandler(this.MenuQuarantineRelease_Click);
			this.menuDelete.Text = "";
			this.menuDelete.Click += new EventHandler(this.MenuDelete_Click);

			this.label2.Font = new Font("Nina", 9, FontStyle.Regular);
			this.label2.ForeColor = SystemColors.WindowText;
			this.label2.Location = new Point(4, 80);
			this.label2.Size = new Size(64, 16);
			this.label2.Text = "F.NotScannedFileDetails.Folder";
			this.label2.TextAlign = ContentAlignment.TopRight;
			this.InfFileDetailsStatus.Font = new Font("Nina", 9, FontStyle.Bold);
			this.InfFileDetailsStatus.ForeColor = SystemColors.WindowText;
			this.InfFileDetailsStatus.Location = new Point(8, 120);
			this.InfFileDetailsStatus.Size = new Size(80, 16);
			this.InfFileDetailsStatus.Text = "F.Main.Infections";
			this.textBoxInfectionFolder.Font = new Font("Nina", 9, FontStyle.Regular);
			this.textBoxInfectionFolder.Location = new Point(76, 78);
			this.textBoxInfectionFolder.ReadOnly = true;
			this.textBoxInfectionFolder.Size = new Size(92, 22);
			this.textBoxInfectionFolder.Text = "";
			this.label4.Font = new Font("Nina", 9, FontStyle.Regular);
			this.label4.ForeColor = SystemColors.WindowText;
			this.label4.Location = new Point(4, 100);
			this.label4.Size = new Size(64, 16);
			this.label4.Text = "F.NotScannedFileDetails.Status";
			this.label4.TextAlign = ContentAlignment.TopRight;
			this.label1.Font = new Font("Nina", 9, FontStyle.Regular);
			this.label1.Location = new Point(76, 100);
			this.label1.Size = new Size(92, 16);
			this.textBoxInfectedFileName.Location = new Point(40, 44);
			this.textBoxInfectedFileName.ReadOnly = true;
			this.textBoxInfectedFileName.Size = new Size(130, 25);
			this.textBoxInfectedFileName.Text = "";
			// FormInfectedFileDetails
			this.Menu = this.mainMenu1;
			this.Paint += new PaintEventHandler(this.DrawScreen);
		}
	}
}
