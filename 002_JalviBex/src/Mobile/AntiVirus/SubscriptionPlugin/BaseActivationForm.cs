/*
 * Provides a base form for entering a subscription number during product activation. The form
 * moves between two stages; each set of Stage stores the stage and calls the subclass's
 * SetActivationStage, while the Paint and Done handlers read the stored value. The number is typed
 * as three groups of four characters, and the Done item is enabled only once the three groups join
 * into a valid 12-character number. When the user confirms, the formatted number and a success
 * flag are written to the plug-in passed to the constructor and the form closes; Cancel writes
 * failure and closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using JalviBex.Common;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Form for activation and purchase
    /// </summary>
    /// 
    public abstract class BaseActivationForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// ChooseType is the first value, so it is also the stage before Stage is ever set.
        /// </summary>
        public enum ActivationStage
        {
            ChooseType,
            EnterSubscriptionNumber
        }



        #region Form variables
        protected System.Windows.Forms.Label instructionsTextLabel;
        protected System.Windows.Forms.TextBox NumberPartOneTextBox;
        protected System.Windows.Forms.TextBox NumberPartTwoTextBox;
        protected System.Windows.Forms.TextBox NumberPartThreeTextBox;
        protected System.Windows.Forms.Label separatorLabel1;
        protected System.Windows.Forms.Label separatorLabel2;

        protected System.Windows.Forms.MainMenu mainMenu1;
        protected System.Windows.Forms.MenuItem doneNextMenuItem;
        protected System.Windows.Forms.MenuItem cancelMenuItem;
        #endregion Form variables

        /// <summary>
        /// Read by DoneNextMenuItem_Click and BaseActivationForm_Paint, and written only through
        /// the Stage setter.
        /// </summary>
        private ActivationStage activationStage;
        /// <summary>
        /// The plug-in that the Done and Cancel handlers report to, set by the constructor.
        /// </summary>
        private SubscriptionPlugin subscriptionPlugin = null;
        private RectangleF subscriptionNumberRectangle;

        protected BaseActivationForm(SubscriptionPlugin plugin)
        {
            subscriptionPlugin = plugin;
            // InitializeComponent creates the controls and wires the events. The frame set next
            // leaves a 5 pixel margin around the boxes: 14 + 148 = 162 against the right edge at
            // 157, and 93 + 34 = 127 against the bottom edge at 122.
            InitializeComponent();
            // The frame around the three number boxes (x 19-157, y 98-122).
            subscriptionNumberRectangle = new RectangleF(14, 93, 148, 34);
        }

        /// <summary>
        /// Returns handle of this window.
        /// </summary>
        public IntPtr Hwnd
        {
            // Taking capture makes this form's window the capture window, so GetCapture returns
            // its handle; capture is then released at once. This must run on the form's UI thread.
            get
            {
                Capture = true;
                IntPtr hwnd = Winuser.GetCapture();
                Capture = false;
                return hwnd;
            }
        }

        public ActivationStage Stage
        {
            set
            {
                // The value is stored before SetActivationStage is called, so the subclass and
                // later Paint and Done events all see the new stage.
                activationStage = value;
                SetActivationStage(activationStage);
            }
        }

        /// <summary>
        /// Returns true if the form has an edit control has focus
        /// </summary>
        /// <remarks>
        /// In this implementation, handles only those controls that require space key
        /// otherwise the key wont get through.
        /// </remarks>
        public bool HasFocusOnEditableControl()
        {
            // Only the three number boxes are checked, because they are the only editable controls
            // this base form creates.
            if (NumberPartOneTextBox.Focused)
                return true;

            if (NumberPartTwoTextBox.Focused)
                return true;

            if (NumberPartThreeTextBox.Focused)
                return true;

            return false;
        }

        /// <summary>
        /// Paints the header on every Paint event: the logo at the origin, a rule at y 34 and the
        /// localized title at (8, 12). The frame around the number boxes is drawn only in the
        /// EnterSubscriptionNumber stage. Translator.ResourceManager must be set before the first
        /// paint.
        /// </summary>
        protected void BaseActivationForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            SolidBrush blackSolidBrush = new SolidBrush(Color.Black);
            e.Graphics.DrawImage(BitmapProvider.Logo, 0, 0);

            using (Pen blackPen = new Pen(Color.Black))
            {
                // The rule spans the full form width at y 34, just above instructionsTextLabel,
                // which starts at y 38.
                e.Graphics.DrawLine(blackPen, 0, 34, Width, 34);

                if (activationStage == BaseActivationForm.ActivationStage.EnterSubscriptionNumber)
                {
                    Rectangle rect = Rectangle.Round(subscriptionNumberRectangle);
                    e.Graphics.DrawRectangle(blackPen, rect);
                }
            }

            using (Font titleFont = new Font("Nina", 11F, FontStyle.Bold))
                e.Graphics.DrawString(Translator.GetString("F.Activation.Title"), titleFont, blackSolidBrush, 8, 12);
        }

        /// <summary>
        /// Handler for menu Done event
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">event args</param>
        protected virtual void DoneNextMenuItem_Click(object sender, System.EventArgs e)
        {
            // In the ChooseType stage, work goes to ProcessActivationTypeSelection, which is empty
            // here and is meant to be overridden. In the subscription number stage, the user is
            // asked to confirm before anything is stored.
            switch (activationStage)
            {
                case BaseActivationForm.ActivationStage.ChooseType:
                    ProcessActivationTypeSelection();
                    break;
                case BaseActivationForm.ActivationStage.EnterSubscriptionNumber:
                    // The block runs exactly once; the break in the No branch leaves it, and the
                    // break after it leaves the switch.
                    do
                    {
                        // hide the textboxes to prevent SIP from showing when user touches textboxes  
                        NumberPartOneTextBox.Visible = false;
                        NumberPartTwoTextBox.Visible = false;
                        NumberPartThreeTextBox.Visible = false;

                        // A Yes/No question with Yes as the default button; both texts come from
                        // the localized resources.
                        DialogResult result = MessageBox.Show(Translator.GetString("M.ConfirmProductActivation"),
                                                Translator.GetString("ApplicationTitle"),
                                                MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Question,
                                                MessageBoxDefaultButton.Button1);

                        // Check accepted or not. 
                        if (result == DialogResult.Yes)
                        {
                            subscriptionPlugin.SubscriptionNumber = SubscriptionNumber.FormatSubscriptionNumber(NumberPartOneTextBox.Text + NumberPartTwoTextBox.Text + NumberPartThreeTextBox.Text);
                            // The number and the flag are left on the plug-in for it to read after
                            // the form closes.
                            subscriptionPlugin.OperationSuccessful = true;
                            Close();
                        }
                        else
                        {
                            // On No, the boxes reappear and the form stays open so the user can
                            // edit the number.
                            NumberPartOneTextBox.Visible = true;
                            NumberPartTwoTextBox.Visible = true;
                            NumberPartThreeTextBox.Visible = true;
                            break;
                        }
                    } while (false);

                    break;
            }
        }

        /// <summary>
        /// Handler for menu Cancel event
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">event args</param>
        protected void CancelMenuItem_Click(object sender, System.EventArgs e)
        {
            // Cancel records failure without touching SubscriptionNumber on the plug-in.
            subscriptionPlugin.OperationSuccessful = false;
            Close();
        }

        protected void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // The check runs only when the box that changed holds 4 characters, its MaxLength. The
            // joined text must be exactly 12 ASCII letters or digits, so "AB12" + "CD34" + "EF5"
            // (11 characters) leaves Done disabled.
            if (sender is System.Windows.Forms.TextBox && ((TextBox)sender).Text.Length > 3)
                doneNextMenuItem.Enabled = SubscriptionNumber.IsSubscriptionNumberValid(NumberPartOneTextBox.Text +
                                                                                        NumberPartTwoTextBox.Text +
                                                                                        NumberPartThreeTextBox.Text);
        }

        /// <summary>
        /// Gives subclasses access to the plug-in that they report to.
        /// </summary>
        protected SubscriptionPlugin SubscriptionPlugin { get { return subscriptionPlugin; } }

        /// <summary>
        /// A no-op in the base form; a subclass overrides it to act on the type the user chose.
        /// </summary>
        protected virtual void ProcessActivationTypeSelection()
        {
        }

        /// <summary>
        /// Called on every set of Stage; the subclass shows, hides and labels controls for the new
        /// stage.
        /// </summary>
        protected abstract void SetActivationStage(BaseActivationForm.ActivationStage stage);


        #region .NET CF designer generated code

        /// <summary>
        /// Lays out three boxes 36 pixels wide, each with MaxLength 4, at x 19, 70 and 121, with
        /// dash labels 13 pixels wide at x 56 and 107 in the gaps. For example, 19 + 36 = 55, so
        /// the dash fills 56 to 69 and the next box starts at 70. mainMenu1 receives only
        /// doneNextMenuItem here; cancelMenuItem gets its Click handler but no parent menu in this
        /// method.
        /// </summary>
        private void InitializeComponent()
        {
            instructionsTextLabel = new System.Windows.Forms.Label();
            instructionsTextLabel.Parent = this;

            NumberPartOneTextBox = new System.Windows.Forms.TextBox();
            NumberPartOneTextBox.Parent = this;
            NumberPartTwoTextBox = new System.Windows.Forms.TextBox();
            NumberPartTwoTextBox.Parent = this;
            NumberPartThreeTextBox = new System.Windows.Forms.TextBox();
            NumberPartThreeTextBox.Parent = this;

            separatorLabel1 = new System.Windows.Forms.Label();
            separatorLabel1.Parent = this;
            separatorLabel2 = new System.Windows.Forms.Label();
            separatorLabel2.Parent = this;

            mainMenu1 = new System.Windows.Forms.MainMenu();
            doneNextMenuItem = new System.Windows.Forms.MenuItem();
            cancelMenuItem = new System.Windows.Forms.MenuItem();
            // 
            // instructionsTextLabel
            // 
            instructionsTextLabel.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
            instructionsTextLabel.Location = new System.Drawing.Point(4, 38);
            instructionsTextLabel.Size = new System.Drawing.Size(168, 34);
            // 
            // NumberPartOneTextBox
            // 
            this.NumberPartOneTextBox.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
            this.NumberPartOneTextBox.Location = new System.Drawing.Point(19, 98);
            this.NumberPartOneTextBox.MaxLength = 4;
            this.NumberPartOneTextBox.Size = new System.Drawing.Size(36, 24);
            this.NumberPartOneTextBox.Text = "";
            this.NumberPartOneTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // NumberPartTwoTextBox
            // 
            this.NumberPartTwoTextBox.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
            this.NumberPartTwoTextBox.Location = new System.Drawing.Point(70, 98);
            this.NumberPartTwoTextBox.MaxLength = 4;
            this.NumberPartTwoTextBox.Size = new System.Drawing.Size(36, 24);
            this.NumberPartTwoTextBox.Text = "";
            this.NumberPartTwoTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // NumberPartThreeTextBox
            // 
            this.NumberPartThreeTextBox.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
            this.NumberPartThreeTextBox.Location = new System.Drawing.Point(121, 98);
            this.NumberPartThreeTextBox.MaxLength = 4;
            this.NumberPartThreeTextBox.Size = new System.Drawing.Size(36, 24);
            this.NumberPartThreeTextBox.Text = "";
            this.NumberPartThreeTextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // separatorLabel1
            // 
            this.separatorLabel1.Font = new System.Drawing.Font("Nina", 9.75F, System.Drawing.FontStyle.Bold);
            this.separatorLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.separatorLabel1.Location = new System.Drawing.Point(56, 104);
            this.separatorLabel1.Size = new System.Drawing.Size(13, 16);
            this.separatorLabel1.Text = "-";
            this.separatorLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // separatorLabel2
            // 
            this.separatorLabel2.Font = new System.Drawing.Font("Nina", 9.75F, System.Drawing.FontStyle.Bold);
            this.separatorLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.separatorLabel2.Location = new System.Drawing.Point(107, 104);
            this.separatorLabel2.Size = new System.Drawing.Size(13, 16);
            this.separatorLabel2.Text = "-";
            this.separatorLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.doneNextMenuItem);
            // 
            // doneNextMenuItem
            // 
            this.doneNextMenuItem.Text = "";
            this.doneNextMenuItem.Click += new System.EventHandler(this.DoneNextMenuItem_Click);
            // 
            // cancelMenuItem
            // 
            this.cancelMenuItem.Text = "";
            this.cancelMenuItem.Click += new System.EventHandler(this.CancelMenuItem_Click);

            this.Menu = this.mainMenu1;

            this.Paint += new PaintEventHandler(BaseActivationForm_Paint);
        }
        #endregion .NET CF designer generated code        
    }
}
