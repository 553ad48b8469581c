using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Common;
using Controls;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Shows the files a scan could not scan; choosing one shows its details.
	/// </summary>
	public class NotScannedFilesForm : ScanFormBase
	{
		// Controls
		private MainMenu mainMenu1;
		private MenuItem menuDone;
		private MenuItem menuDetails;

		// Members
		private IAntiVirusHost antiVirusNotifier;
		private FileList FilesList;
		private ArrayList files;


		#region DialogProperties

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.InfectedFiles;
		}

		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="instance">Anti-virus host</param>
		/// <param name="files">Paths of the files that were not scanned</param>
		public NotScannedFilesForm(IAntiVirusHost instance, ArrayList files)
		{
			this.DialogInit();
			this.menuDone.Text = ResourceLocalizer.Translate("SP.Menu.Done");
			this.menuDetails.Text = ResourceLocalizer.Translate("F.NotScannedFiles.MI.Details");

			antiVirusNotifier = instance;
			this.files = files;

			FilesList = new FileList(files);
			FilesList.Parent = this;
			// Bounds before Items: the list sizes its buffer from both. One empty slot per file,
			// FileList builds each row from the path on first paint.
			FilesList.Bounds = new Rectangle(0, 35, ClientSize.Width, ClientSize.Height-35);
			FilesList.Items = new ArrayList(new object[files.Count]);
			FilesList.SelectedIndex = 0;
			FilesList.Clicked += new System.EventHandler(this.MenuDetails_Click);
		}


		/// <remarks>
		/// Draw the caption
		/// </remarks>
		private void DrawScreen(object o, PaintEventArgs ea)
		{
			this.DrawHeader(ea.Graphics, ResourceLocalizer.Translate("F.NotScannedFiles.NotScannedFiles"));
		}


		private void MenuDone_Click(object o, EventArgs e)
		{
			this.Close();
		}


		/// <remarks>
		/// Show the details of the selected file
		/// </remarks>
		private void MenuDetails_Click(object o, EventArgs e)
		{
			if (this.files.Count > 0)
			{
				this.antiVirusNotifier.ShowFileDetails((string)this.files[FilesList.SelectedIndex]);
			}
		}


		/// <remarks>
		/// Initialize dialog controls
		/// </remarks>
		private void DialogInit()
		{
			this.mainMenu1 = new MainMenu();
			this.menuDone = new MenuItem();
			this.menuDetails = new MenuItem();

			this.mainMenu1.MenuItems.Add(this.menuDone);
			this.mainMenu1.MenuItems.Add(this.menuDetails);
			this.menuDone.Text = "Done";
			this.menuDone.Click += new EventHandler(this.MenuDone_Click);
			this.menuDetails.Text = "Details";
			this.menuDetails.Click += new EventHandler(this.MenuDetails_Click);

			this.Menu = this.mainMenu1;
			this.Text = "";
			this.Paint += new PaintEventHandler(this.DrawScreen);
		}
	}
}
