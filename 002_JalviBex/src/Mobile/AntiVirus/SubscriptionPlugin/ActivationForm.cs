/*
 * Runs a two-step activation dialog on top of the base activation form. The inherited Stage
 * property is set to pick a step, and SetActivationStage lays out the controls for it: first an
 * activation-type combo box, then three subscription-number text boxes.
 * ProcessActivationTypeSelection either moves to number entry or marks the plugin's operation
 * successful and closes the form. The Back menu item returns to the type choice.
 */
using System;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// An activationForm for the S&EP webservice subscription plugin.
    /// </summary>
    public class ActivationForm : BaseActivationForm
    {
        /// <summary>
        /// Items are added in a fixed order in InitializeComponent: index 0 is subscription number
        /// and index 1 is free evaluation. ProcessActivationTypeSelection relies on that order.
        /// </summary>
        private System.Windows.Forms.ComboBox activationTypeCombobox;
        private MenuItem menuFileMenuItem;
        private MenuItem backMenuItem;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="plugin"></param>
        public ActivationForm(SubscriptionPlugin plugin)
            : base(plugin)
        {
            // Must run before Stage is set, because the stage layout uses the combo box and menu
            // items created here.
            InitializeComponent();

            Stage = ActivationStage.ChooseType;
        }

        /// <summary>
        /// Click event handler for the menuItem.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The data that concerns for the event.</param>
        protected void BackMenuItem_Click(Object sender, EventArgs e)
        {
            // Returning to the first step also clears the three number text boxes, so any partly
            // typed number is discarded.
            Stage = ActivationStage.ChooseType;
        }

        /// <summary>
        /// This method is used to set the different stages of the activation form.
        /// </summary>
        /// <param name="stage">The stage to go to.</param>
        protected override void SetActivationStage(ActivationStage stage)
        {
            switch (stage)
            {
                case (ActivationStage.ChooseType):
                    {
                        // The label is made taller because it holds both the instructions and the
                        // type question, separated by a blank line.
                        instructionsTextLabel.Height = 112;
                        instructionsTextLabel.Text = Common.Translator.GetString("F.Activation.Instructions") + "\n\n" + Common.Translator.GetString("F.Activation.SelectActivationTypeQuestion");
                        activationTypeCombobox.Visible = true;

                        //Set the default option.
                        activationTypeCombobox.SelectedItem = activationTypeCombobox.Items[0];

                        activationTypeCombobox.Focus();

                        NumberPartOneTextBox.Visible = false;
                        NumberPartTwoTextBox.Visible = false;
                        NumberPartThreeTextBox.Visible = false;
                        // Clearing here means a later visit to number entry starts with empty
                        // boxes.
                        NumberPartThreeTextBox.Text = NumberPartOneTextBox.Text = NumberPartTwoTextBox.Text = String.Empty;

                        separatorLabel1.Visible = false;
                        separatorLabel2.Visible = false;


                        doneNextMenuItem.Text = Common.Translator.GetString("C.Next");

                        menuFileMenuItem.Text = Common.Translator.GetString("C.Menu");
                        cancelMenuItem.Text = Common.Translator.GetString("C.Cancel");

                        backMenuItem.Text = Common.Translator.GetString("C.Back");

                        // Back is disabled because this is the first step and there is nothing to
                        // go back to.
                        backMenuItem.Enabled = false;
                        doneNextMenuItem.Enabled = true;

                        break;
                    }
                case (ActivationStage.EnterSubscriptionNumber):
                    {
                        // The label is shrunk to a single short instruction so the number boxes
                        // below it have room.
                        instructionsTextLabel.Height = 40;
                        instructionsTextLabel.Text = Common.Translator.GetString("F.Activation.EnterSubscriptionNumber");
 
                        NumberPartOneTextBox.Visible = true;
                        NumberPartOneTextBox.Focus();
                        NumberPartTwoTextBox.Visible = true;
                        NumberPartThreeTextBox.Visible = true;

                        separatorLabel1.Visible = true;
                        separatorLabel2.Visible = true;

                        activationTypeCombobox.Visible = false;

                        cancelMenuItem.Text = Common.Translator.GetString("C.Cancel");
                        doneNextMenuItem.Text = Common.Translator.GetString("C.Next");

                        // Next starts disabled on entering this step, and Back is enabled so the
                        // user can return to the type choice.
                        doneNextMenuItem.Enabled = false;
                        backMenuItem.Enabled = true;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// This process the user choice in type selection.
        /// </summary>
        protected override void ProcessActivationTypeSelection()
        {
            // Any index other than 0 takes the else branch. That includes 1 (free evaluation) and
            // -1 (nothing selected).
            if (activationTypeCombobox.SelectedIndex == 0) //Selected value of subscriptionNumber.
            {
                Stage = ActivationStage.EnterSubscriptionNumber;
            }
            else
            {
                activationTypeCombobox.Visible = false;
                // The flag is set before Close, so the plugin's Closed handler, which raises
                // OperationCompleted, already sees a successful result.
                SubscriptionPlugin.OperationSuccessful = true;
                Close();
            }
        }

        /// <summary>
        /// A method generated by the Designer to create the needed form components.
        /// </summary>
        private void InitializeComponent()
        {
            System.Drawing.Size size = new System.Drawing.Size(168, 24);
            System.Drawing.Point loc = new System.Drawing.Point(4, 128 + 24);

            this.activationTypeCombobox = new System.Windows.Forms.ComboBox();
            this.activationTypeCombobox.Parent = this;
            this.activationTypeCombobox.Font = new System.Drawing.Font("Nina", 9.75F, System.Drawing.FontStyle.Regular);
            this.activationTypeCombobox.Items.Add(Common.Translator.GetString("F.Activation.ActivationTypeSubscriptionNUmber"));
            this.activationTypeCombobox.Items.Add(Common.Translator.GetString("F.Activation.ActivationTypeFreeEvaluation"));
            this.activationTypeCombobox.Bounds = new System.Drawing.Rectangle(loc, size);
          
            this.menuFileMenuItem = new MenuItem();
            this.backMenuItem = new MenuItem();
            this.backMenuItem.Click += new System.EventHandler(BackMenuItem_Click);

            this.menuFileMenuItem.MenuItems.Add(backMenuItem);
            this.menuFileMenuItem.MenuItems.Add(cancelMenuItem);
            this.menuFileMenuItem.Text = Common.Translator.GetString("C.Menu");

            this.mainMenu1.MenuItems.Add(menuFileMenuItem);
        }
    }
}
