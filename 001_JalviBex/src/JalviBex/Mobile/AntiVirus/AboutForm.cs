/*
 * Shows either a licence prompt or an about screen, depending on whether a host is passed in.
 * Without a host, ShowLicenceInformation loads a disclaimer file into a read-only text box, and
 * the Yes/No menu items set DialogResult. With a host, the constructor builds the version strings
 * and the subscription number, and AboutForm_Paint draws the logo, the title and those strings.
 * The licenceInformationDisplayed flag is fixed in the constructor, and Paint and MenuOK_Click
 * check it to tell the two modes apart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Controls;
using Common;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Show about and licence information window
	/// </summary>
	public class AboutForm : ScanFormBase
	{
		//  Controls
		private TextBox textBox1;
		private Label label1;
		private Label label2;
		private StatusLabel webLink;
		private MainMenu mainMenu1;
		private MenuItem menuOK;
		private MenuItem menuCancel;

		// Members
		private bool licenceInformationDisplayed;
		private IAntiVirusHost mParentFormInterface;
		private string versionString;
		private string avEngineString;


		#region DialogProperties
		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.Updates;
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public AboutForm(IAntiVirusHost instance)
		{
			mParentFormInterface = instance;

			//	Initialize controls
			InitializeComponent();

			// A null host selects licence mode. The early return below also matters, because the
			// about-mode code further down calls mParentFormInterface, which is null in this mode.
			this.licenceInformationDisplayed = (instance == null);

			// Licence information
			if (this.licenceInformationDisplayed)
			{
				this.ShowLicenceInformation();
				return;
			}

			//	About information
			this.menuOK.Text = ResourceLocalizer.Translate("SP.Menu.Done");
			this.textBox1.Visible = false;

			//	Set static controls text
			this.label1.Text = ResourceLocalizer.Translate("F.About.Copyright");

			// The link label is created here rather than in InitializeComponent, so it exists only
			// in about mode. Pressing any key on it runs WebLink_KeyPress.
			this.webLink = new StatusLabel();
			this.webLink.Parent = this;
			this.webLink.Text = ResourceLocalizer.Translate("F.About.Hyperlink");
			this.webLink.Bounds = new Rectangle(0, 160, 182, 16);
			this.webLink.KeyPress += new KeyPressEventHandler(this.WebLink_KeyPress);

			// About text
			this.versionString = string.Format(
				ResourceLocalizer.Translate("F.About.Version"),
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() +
					"." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString(),
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build);

			// As with the assembly version above, where 3.5 and build 1234 go in as two format
			// arguments, the engine parts are joined with dots: epoch 1, major 2 and minor 3 give
			// "1.2.3". The database build number is passed as the second argument.
			uint engineEpoch, engineMajor, engineMinor, virusDatabaseBuildNumber;
			NativeMethods.GetVersion(out engineEpoch, out engineMajor, out engineMinor, out virusDatabaseBuildNumber);
			string engineVersionString = engineEpoch + "." + engineMajor + "." + engineMinor;
			this.avEngineString = string.Format(
				ResourceLocalizer.Translate("F.About.ScannerBuild"),
				engineVersionString, virusDatabaseBuildNumber);

			//	Device information
			this.label2.Text = ResourceLocalizer.Translate("F.About.SubscriptionNumber") + "\n";
			// While the task runner reports Updating, a dash is shown instead of the number.
			ScanStatus subscriptionNumberStatus = mParentFormInterface.GetTaskRunner().GetStatus();
			if (subscriptionNumberStatus == ScanStatus.Updating)
			{
				this.label2.Text += "-";
			}
			else
			{
				string serialNumber = mParentFormInterface.GetScanService().GetSubscriptionNumber();
				// A 12-character number is split into three groups of four, so ABCD1234EFGH
				// becomes ABCD-1234-EFGH. Any other length is shown unchanged.
				if (serialNumber.Length == 12)
				{
					this.label2.Text += serialNumber.Substring(0, 4);
					this.label2.Text += "-";
					this.label2.Text += serialNumber.Substring(4, 4);
					this.label2.Text += "-";
					this.label2.Text += serialNumber.Substring(8, 4);
				}
				else
				{
					this.label2.Text += serialNumber;
				}
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void AboutForm_Paint(object o, PaintEventArgs ea)
		{
			// Only about mode is painted here. The y offsets 40, 56, 72 and 144 place the title,
			// the two version lines and the rights text between the header line at 34, label2 at
			// 88, label1 at 118 and the link at 160.
			if (!this.licenceInformationDisplayed)
			{
                // Caption
                ea.Graphics.DrawImage(ImageResources.Logo, 0, 0);

				// Draw border lines of the caption
				Brush blackBrush = new SolidBrush(Color.Black);
				using (Pen blackPen = new Pen(Color.Black))
				{
					// Upper line
                    ea.Graphics.DrawLine(
						blackPen,
						0,
						34,
						Width,
						34);
				}


				// Caption text
				using (Font titleFont = new Font("Nina", 11, FontStyle.Bold))
				{
					ea.Graphics.DrawString(ResourceLocalizer.Translate("F.Main.MI.About"), titleFont, blackBrush, 8, 12);
				}
				blackBrush.Dispose();

				using (Font textFont = new Font("Nina", 10, FontStyle.Regular))
				{
					// Version texts
					GraphicsHelper.DrawCenteredMessageOnGraphics(this.versionString, textFont, this, SeverityLevel.Medium, 56, ea.Graphics);
					GraphicsHelper.DrawCenteredMessageOnGraphics(this.avEngineString, textFont, this, SeverityLevel.Medium, 72, ea.Graphics);

					// All rights reserved text
                    GraphicsHelper.DrawCenteredMessageOnGraphics(
                        ResourceLocalizer.Translate("F.About.AllRightsReserver"), 
                        textFont, this, SeverityLevel.Medium, 144, ea.Graphics);
				}
                using (Font textFont = new Font("Nina", 10, FontStyle.Bold))
				{
					// Application title
                    GraphicsHelper.DrawCenteredMessageOnGraphics(
                        ResourceLocalizer.Translate("FullApplicationTitle"), 
                        textFont, this, SeverityLevel.Medium, 40, ea.Graphics);
				}
			}
		}

		private void MenuOK_Click(object o, EventArgs e)
		{
			// In licence mode, OK answers Yes through DialogResult, pairing with the No set by
			// MenuCancel_Click. The about screen simply closes.
			if (this.licenceInformationDisplayed)
			{
				this.DialogResult = System.Windows.Forms.DialogResult.Yes;
				return;
			}
			this.Close();
		}

		/// <summary>
		/// Cancel using menu
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		private void MenuCancel_Click(object o, EventArgs e)
		{
            base.DialogResult = DialogResult.No;
		}

		private unsafe void WebLink_KeyPress(object o, KeyPressEventArgs e)
		{
			Shellapi.SHELLEXECUTEINFO launchInfo = new Shellapi.SHELLEXECUTEINFO();
			// A '\0' is appended so the buffer passed by pointer ends in a null character. The
			// fixed block pins the array so the pointer stored in launchInfo.lpFile stays valid until
			// ShellExecuteEx returns.
			fixed (char* hyperlinkText = string.Concat(ResourceLocalizer.Translate("F.About.Hyperlink"), '\0').ToCharArray())
			{
				// ShellExecuteEx expects cbSize to hold the structure's marshalled size.
				launchInfo.cbSize = (uint)Marshal.SizeOf(launchInfo);
				launchInfo.fMask = Shellapi.SEE_MASK_NOCLOSEPROCESS;
				launchInfo.hwnd = base.GetWindowHandle();
				launchInfo.lpVerb = IntPtr.Zero;
				launchInfo.lpFile = new IntPtr((void*)hyperlinkText);
				launchInfo.lpParameters = IntPtr.Zero;
				launchInfo.lpDirectory = IntPtr.Zero;
				launchInfo.nShow = 0;
				launchInfo.hInstApp = IntPtr.Zero;
				launchInfo.lpIDList = IntPtr.Zero;
				Shellapi.ShellExecuteEx(ref launchInfo);
			}
		}

		private	void ShowLicenceInformation()
		{	
			// The localized install folder is tried first, then the plain install folder. If
			// neither holds the disclaimer file, the form is closed and the controls keep their
			// initial state.
			string licenceFilePath = AppPaths.GetLocalizedInstallPath() + "\\" + AppPaths.GetDisclaimerFileName();

			if (!File.Exists(licenceFilePath))
			{
				licenceFilePath = AppPaths.GetInstallPath() + "\\" + AppPaths.GetDisclaimerFileName();

				if (!File.Exists(licenceFilePath))
				{
					// no license file, cannot continue
					Close();
					return;
				}
			}

			//	Old about dialog
			this.Text = ResourceLocalizer.Translate("ApplicationTitle");
			this.label1.Visible = false;
			this.label2.Visible = false;
			this.textBox1.Visible = true;

			this.menuOK.Text = ResourceLocalizer.Translate("B.Yes");
			// Cancel is created disabled in InitializeComponent and is enabled only here, so No is
			// offered only in licence mode.
			this.menuCancel.Enabled = true;
			this.menuCancel.Text = ResourceLocalizer.Translate("B.No");
			
			// Read license file
			using (StreamReader r=new StreamReader(licenceFilePath))
			{
				this.textBox1.Text= r.ReadToEnd();
			}
		}

		private void InitializeComponent()
		{
			this.textBox1 = new TextBox();
			this.textBox1.Parent = this;
			this.label1 = new Label();
			this.label1.Parent = this;
			this.label2 = new Label();
			this.label2.Parent = this;
			this.mainMenu1 = new MainMenu();
			this.menuOK = new MenuItem();
			this.menuCancel = new MenuItem();

			this.label1.Font = new Font("Nina", 9.75F, FontStyle.Regular);
			this.label1.ForeColor = SystemColors.WindowText;
			this.label1.Location = new Point(4, 118);
			this.label1.Size = new Size(168, 28);
			this.label1.TextAlign = ContentAlignment.TopCenter;
			this.mainMenu1.MenuItems.Add(this.menuOK);
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			this.menuOK.Text = "";
			this.menuOK.Click += new EventHandler(this.MenuOK_Click);
			this.menuCancel.Enabled = false;
			this.menuCancel.Text = "";
			this.menuCancel.Click += new EventHandler(this.MenuCancel_Click);
			this.label2.Font = new Font("Nina", 9, FontStyle.Regular);
			this.label2.ForeColor = SystemColors.WindowText;
			this.label2.Location = new Point(4, 88);
			this.label2.Size = new Size(168, 28);
			this.label2.TextAlign = ContentAlignment.TopCenter;
			this.textBox1.Font = new Font("Nina", 9.75F, FontStyle.Regular);
			this.textBox1.Location = new Point(4, 4);
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = ScrollBars.Vertical;
			this.textBox1.Size = new Size(168, 172);
			this.textBox1.Text = "";
			this.textBox1.Visible = false;
			this.Menu = this.mainMenu1;
			this.Paint += new PaintEventHandler(this.AboutForm_Paint);
		}
	}
}
