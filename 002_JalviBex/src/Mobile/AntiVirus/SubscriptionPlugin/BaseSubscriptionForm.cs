/*
 * Provides a form that shows the current subscription number. The constructor stores the number
 * and localizes the caption and the Done item. Each paint draws the logo, a rule, the title and
 * the number grouped as XXXX-XXXX-XXXX, centred horizontally at subscriptionLabel_YPosition. Done
 * only closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalviBex.Common;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Form containing information about subscription number and license details
    /// </summary>

    public class BaseSubscriptionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Vertical position of the number text; it stays 0 unless a subclass assigns it.
        /// </summary>
        protected int subscriptionLabel_YPosition;

        protected System.Windows.Forms.Label instructionsTextLabel;
        
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem doneMenuItem;
		
        /// <summary>
        /// Read only while painting, where it is split into three dash-separated groups.
        /// </summary>
        private String subNumber;

        /// <summary>
        /// Returns handle of this window.
        /// </summary>
        public IntPtr Hwnd
        {
            // Takes mouse capture so that GetCapture returns this form's window handle, then
            // releases capture before returning it.
            get
            {
                Capture = true;
                IntPtr hwnd = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
                Capture = false;
                return hwnd;
            }
        }
        /// <summary>
        /// Constructor Form with given arguments
        /// </summary>
        /// <param name="subscriptionNumber">Current subscription number</param>
        public BaseSubscriptionForm(string subscriptionNumber)
        {
            InitializeComponent();
            this.subNumber = subscriptionNumber;

            // Localize Application Title and OK button.
            this.Text = Translator.GetString("ApplicationTitle");
            // Localization happens during construction, so Translator.ResourceManager must already
            // be set when the form is created.
            this.doneMenuItem.Text = Translator.GetString("C.Done");
        }
		        
        private void OnSubscriptionFormPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			SolidBrush blackSolidBrush = new SolidBrush(Color.Black);
            // Logo returns a new bitmap on each read, so it is disposed as soon as it has been
            // drawn.
            using (Bitmap logo = BitmapProvider.Logo)
                e.Graphics.DrawImage(logo, 0, 0);
			
            using (Pen blackPen = new Pen(Color.Black))
                e.Graphics.DrawLine(blackPen, 0, 34, Width, 34);

            using (Font titleFont = new Font("Nina", 11F, FontStyle.Bold))
                e.Graphics.DrawString(Translator.GetString("F.Subscription.Title"), titleFont, blackSolidBrush, 8, 12);

            using (Font subscriptionLabelFont = new Font("Nina", 10F, FontStyle.Regular))
            {
            	// A 12-character number such as "AB12CD34EF56" becomes "AB12-CD34-EF56"; any other
            	// length yields null.
            	String localSpacedSubscriptionNumber = SubscriptionNumber.SplitSubscriptionNumberToThreeParts(subNumber);
                int subscriptionLabelWidth = (int)e.Graphics.MeasureString(localSpacedSubscriptionNumber, subscriptionLabelFont).Width;
                // Centres the text: if Width is 176 and the text measures 110 pixels, x is (176 -
                // 110) / 2 = 33.
                int subscriptionNumberLabelXPos = (Width - subscriptionLabelWidth) / 2;

                e.Graphics.DrawString(localSpacedSubscriptionNumber, subscriptionLabelFont, blackSolidBrush, subscriptionNumberLabelXPos, 
                    subscriptionLabel_YPosition);
            }
            blackSolidBrush.Dispose();
		}

        /// <summary>
        /// Handle press of Done button
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Arguments of event</param>
        private void DoneMenuItem_Click(object sender, System.EventArgs e)
        {
            Close();
        }
				
        #region .NET CF designer generated code
        private void InitializeComponent()
        {
            this.instructionsTextLabel = new System.Windows.Forms.Label();
            this.instructionsTextLabel.Parent = this;
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.doneMenuItem = new System.Windows.Forms.MenuItem();
            // 
            // instructionsTextLabel
            // 
            this.instructionsTextLabel.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
            this.instructionsTextLabel.Location = new System.Drawing.Point(4, 38);
            this.instructionsTextLabel.Size = new System.Drawing.Size(168, 34);
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.doneMenuItem);
            // 
            // doneMenuItem
            // 
            this.doneMenuItem.Text = "";
            this.doneMenuItem.Click += new System.EventHandler(this.DoneMenuItem_Click);

            this.Menu = this.mainMenu;

            this.Paint += new PaintEventHandler(this.OnSubscriptionFormPaint);
        }
        #endregion .NET CF designer generated code
    }
}
