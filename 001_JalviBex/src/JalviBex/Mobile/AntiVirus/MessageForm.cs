namespace JalviBex.Mobile.AntiVirus
{
	using DialogResult = System.Windows.Forms.DialogResult;
	using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
	using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
	using MainMenu = System.Windows.Forms.MainMenu;
	using MenuItem = System.Windows.Forms.MenuItem;
	using Label = System.Windows.Forms.Label;
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using global::Common;

	/// <summary>
	/// Message screen of a notification: the parameter is {icon, buttons, text, caption, callback}
	/// as AlertItem.Delete passes it. A YesNo message gets Yes and No soft keys, any other one OK;
	/// the chosen key closes the screen and answers through the callback. Closed without a key
	/// (another message replaces it, or the notification is withdrawn), it does not answer.
	/// </summary>
	public class MessageForm : ScanFormBase
	{
		private MessageBoxIcon icon;

		private DialogResult leftResult = DialogResult.OK;

		private string caption;

		private ResultCallback callback;

		private MainMenu mainMenu;

		private MenuItem leftMenuItem;

		private MenuItem rightMenuItem;

		private Label textLabel;

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.Message2;
		}

		public MessageForm(object[] parameter)
		{
			this.icon = (MessageBoxIcon)parameter[0];
			this.caption = (string)parameter[3];
			this.callback = (ResultCallback)parameter[4];
			this.InitializeComponent();
			this.textLabel.Text = (string)parameter[2];
			if ((MessageBoxButtons)parameter[1] == MessageBoxButtons.YesNo)
			{
				this.leftResult = DialogResult.Yes;
				this.leftMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.Yes");
				this.rightMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.No");
			}
			else
			{
				this.leftMenuItem.Text = ResourceLocalizer.Translate("SP.Menu.OK");
				this.mainMenu.MenuItems.Remove(this.rightMenuItem);
			}
		}

		private void MessageForm_Paint(object sender, PaintEventArgs e)
		{
			this.DrawHeader(e.Graphics, this.caption);
			// AlertItem gives every notification one of these four icons.
			e.Graphics.DrawIcon(this.icon == MessageBoxIcon.Question ? SystemIcons.Question : this.icon == MessageBoxIcon.Hand ? SystemIcons.Hand : this.icon == MessageBoxIcon.Exclamation ? SystemIcons.Exclamation : SystemIcons.Asterisk, 4, 40);
		}

		private void LeftMenuItem_Click(object sender, EventArgs e)
		{
			this.Answer(this.leftResult);
		}

		private void RightMenuItem_Click(object sender, EventArgs e)
		{
			this.Answer(DialogResult.No);
		}

		/// <summary>
		/// The screen closes before the answer is acted on, so the screen the answer opens comes
		/// out on top.
		/// </summary>
		private void Answer(DialogResult result)
		{
			base.Close();
			this.callback(this, new DialogResultEventArgs(result));
		}

		private void InitializeComponent()
		{
			this.textLabel = new Label();
			this.textLabel.Parent = this;
			this.mainMenu = new MainMenu();
			this.leftMenuItem = new MenuItem();
			this.rightMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add(this.leftMenuItem);
			this.mainMenu.MenuItems.Add(this.rightMenuItem);
			this.leftMenuItem.Text = "";
			this.leftMenuItem.Click += new EventHandler(this.LeftMenuItem_Click);
			this.rightMenuItem.Text = "";
			this.rightMenuItem.Click += new EventHandler(this.RightMenuItem_Click);
			this.textLabel.Font = new Font("Nina", 9.75f, FontStyle.Regular);
			this.textLabel.ForeColor = SystemColors.WindowText;
			this.textLabel.Location = new Point(40, 40);
			this.textLabel.Size = new Size(132, 136);
			base.Menu = this.mainMenu;
			this.Text = "";
			base.Paint += new PaintEventHandler(this.MessageForm_Paint);
		}
	}
}
