/*
 * Shows one file's name, folder, size, and created, modified and last-accessed times in read-only
 * fields. These sit under a painted header with a logo, a translated title and the file's own
 * icon. The constructor builds the controls, translates them, then reads the file once; nothing
 * re-reads it afterwards. The Done menu item closes the form.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using DialogResult = System.Windows.Forms.DialogResult;
	using MainMenu = System.Windows.Forms.MainMenu;
	using MenuItem = System.Windows.Forms.MenuItem;
	using Label = System.Windows.Forms.Label;
	using TextBox = System.Windows.Forms.TextBox;
	using FileInfo = System.IO.FileInfo;
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.IO;
	using global::Common;

	public class FileDetailsForm : ScanFormBase
	{
		private IAntiVirusHost host;

		private string filePath;

		private MainMenu mainMenu;

		private MenuItem doneMenuItem;

		private Label folderLabel;

		private TextBox folderTextBox;

		private Label sizeLabel;

		private Label sizeValueLabel;

		private Label createdLabel;

		private Label createdValueLabel;

		private Label modifiedLabel;

		private Label modifiedValueLabel;

		private Label accessedLabel;

		private TextBox fileNameTextBox;

		private Label accessedValueLabel;

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.FileDetails;
		}

		public FileDetailsForm(IAntiVirusHost host, string filePath)
		{
			this.host = host;
			this.filePath = filePath;
			// InitializeComponent must come first, because the translation, the Done label and
			// ShowFileDetails all write into the controls it creates.
			this.InitializeComponent();
			ResourceLocalizer.TranslateControls(null, this);
			this.doneMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.Done");
			this.ShowFileDetails(filePath);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void FileDetailsForm_Paint(object sender, PaintEventArgs e)
		{
			Brush brush = new SolidBrush(Color.Black);
			using (Pen pen = new Pen(Color.Black))
			{
				e.Graphics.DrawLine(pen, 0, 34, base.Width, 34);
			}
			e.Graphics.DrawImage(ImageResources.Logo, 0, 0);
			using (Font font = new Font("Nina", 11f, FontStyle.Bold))
			{
				e.Graphics.DrawString(ResourceLocalizer.Translate("SP.NotScannedFileDetails.NotScannedFileDetails"), font, brush, 8f, 12f);
			}
			brush.Dispose();
			// A null icon is tolerated: using on null skips Dispose, and the draw is guarded. The
			// icon sits at (4, 38), to the left of the file name box at x 40.
			Icon icon = IconLoader.LoadIconFromFile(this.filePath, true);
			using (icon)
			{
				if (icon != null)
				{
					e.Graphics.DrawIcon(icon, 4, 38);
				}
			}
		}

		private void DoneMenuItem_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void ShowFileDetails(string path)
		{
			// Name and folder come from the path string alone, so they still show when reading the
			// file fails below.
			this.fileNameTextBox.Text = Path.GetFileName(path);
			this.folderTextBox.Text = Path.GetDirectoryName(path);
			try
			{
				FileInfo fileInfo = new FileInfo(path);
				long length = fileInfo.Length;
				// Size in kilobytes with two decimals. For example, 1536 bytes gives 1.5, shown as
				// "1.50" with the current culture's separators.
				float kilobytes = (float)length / 1024f;
				this.sizeValueLabel.Text = string.Format(ResourceLocalizer.Translate("F.NotScannedFileDetails.Xkb"), kilobytes.ToString("N2"));
				this.createdValueLabel.Text = fileInfo.CreationTime.ToShortDateString() + " " + fileInfo.CreationTime.ToShortTimeString();
				this.modifiedValueLabel.Text = fileInfo.LastWriteTime.ToShortDateString() + " " + fileInfo.LastWriteTime.ToShortTimeString();
				this.accessedValueLabel.Text = fileInfo.LastAccessTime.ToShortDateString() + " " + fileInfo.LastAccessTime.ToShortTimeString();
			}
			catch
			{
				// Any failure, such as a missing file throwing from Length, blanks all four value
				// fields, so none is left showing a partial result.
				this.sizeValueLabel.Text = "";
				this.createdValueLabel.Text = "";
				this.modifiedValueLabel.Text = "";
				this.accessedValueLabel.Text = "";
			}
		}

		/// <summary>
		/// Two-column layout: right-aligned captions at x 4 with width 64, and values at x 76, in
		/// rows 20 pixels apart starting at y 80. Caption texts start as resource keys, and the
		/// value fields start empty.
		/// </summary>
		private void InitializeComponent()
		{
			this.fileNameTextBox = new TextBox();
			this.fileNameTextBox.Parent = this;
			this.folderLabel = new Label();
			this.folderLabel.Parent = this;
			this.folderTextBox = new TextBox();
			this.folderTextBox.Parent = this;
			this.sizeLabel = new Label();
			this.sizeLabel.Parent = this;
			this.sizeValueLabel = new Label();
			this.sizeValueLabel.Parent = this;
			this.createdLabel = new Label();
			this.createdLabel.Parent = this;
			this.createdValueLabel = new Label();
			this.createdValueLabel.Parent = this;
			this.modifiedLabel = new Label();
			this.modifiedLabel.Parent = this;
			this.modifiedValueLabel = new Label();
			this.modifiedValueLabel.Parent = this;
			this.accessedLabel = new Label();
			this.accessedLabel.Parent = this;
			this.accessedValueLabel = new Label();
			this.accessedValueLabel.Parent = this;
			this.mainMenu = new MainMenu();
			this.doneMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add(this.doneMenuItem);
			this.doneMenuItem.Text = "";
			this.doneMenuItem.Click += new EventHandler(this.DoneMenuItem_Click);
			this.folderLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.folderLabel.ForeColor = SystemColors.WindowText;
			this.folderLabel.Location = new Point(4, 80);
			this.folderLabel.Size = new Size(64, 16);
			this.folderLabel.Text = "F.NotScannedFileDetails.Folder";
			this.folderLabel.TextAlign = ContentAlignment.TopRight;
			this.sizeLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.sizeLabel.ForeColor = SystemColors.WindowText;
			this.sizeLabel.Location = new Point(4, 100);
			this.sizeLabel.Size = new Size(64, 16);
			this.sizeLabel.Text = "F.NotScannedFileDetails.Size";
			this.sizeLabel.TextAlign = ContentAlignment.TopRight;
			this.folderTextBox.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.folderTextBox.Location = new Point(76, 78);
			this.folderTextBox.ReadOnly = true;
			this.folderTextBox.Size = new Size(92, 22);
			this.folderTextBox.Text = "";
			this.sizeValueLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.sizeValueLabel.ForeColor = SystemColors.WindowText;
			this.sizeValueLabel.Location = new Point(76, 100);
			this.sizeValueLabel.Size = new Size(92, 16);
			this.createdLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.createdLabel.ForeColor = SystemColors.WindowText;
			this.createdLabel.Location = new Point(4, 120);
			this.createdLabel.Size = new Size(64, 16);
			this.createdLabel.Text = "F.NotScannedFileDetails.Created";
			this.createdLabel.TextAlign = ContentAlignment.TopRight;
			this.modifiedLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.modifiedLabel.ForeColor = SystemColors.WindowText;
			this.modifiedLabel.Location = new Point(4, 140);
			this.modifiedLabel.Size = new Size(64, 16);
			this.modifiedLabel.Text = "F.NotScannedFileDetails.Modified";
			this.modifiedLabel.TextAlign = ContentAlignment.TopRight;
			this.accessedLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.accessedLabel.ForeColor = SystemColors.WindowText;
			this.accessedLabel.Location = new Point(4, 160);
			this.accessedLabel.Size = new Size(64, 16);
			this.accessedLabel.Text = "F.NotScannedFileDetails.Accessed";
			this.accessedLabel.TextAlign = ContentAlignment.TopRight;
			this.createdValueLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.createdValueLabel.ForeColor = SystemColors.WindowText;
			this.createdValueLabel.Location = new Point(76, 120);
			this.createdValueLabel.Size = new Size(92, 16);
			this.modifiedValueLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.modifiedValueLabel.ForeColor = SystemColors.WindowText;
			this.modifiedValueLabel.Location = new Point(76, 140);
			this.modifiedValueLabel.Size = new Size(92, 16);
			this.accessedValueLabel.Font = new Font("Nina", 9f, FontStyle.Regular);
			this.accessedValueLabel.ForeColor = SystemColors.WindowText;
			this.accessedValueLabel.Location = new Point(76, 160);
			this.accessedValueLabel.Size = new Size(92, 16);
			this.fileNameTextBox.Location = new Point(40, 44);
			this.fileNameTextBox.ReadOnly = true;
			this.fileNameTextBox.Size = new Size(130, 25);
			this.fileNameTextBox.Text = "";
			base.Menu = this.mainMenu;
			this.Text = "";
			base.Paint += new PaintEventHandler(this.FileDetailsForm_Paint);
		}
	}
}
