using System;
using System.Windows.Forms;
using System.Resources;
using Microsoft.WindowsCE.Forms;
using JalviBex.Common;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// An S&EP webservice subscription plugin.
    /// </summary>
    public class SubscriptionPlugin : SubscriptionPluginV1
    {
        enum CommandMenuIdentifier
        {
            /// <summary>
            /// These values are compared with a menu message's WParam in FilterMessage, so they
            /// must match the command ids that the menus produce.
            /// </summary>
            ActivationBack = 0,
            ActivationCancel = 1,
            ActivationMenu = 2,
            SubscriptionMenu = 3,
            SubscriptionBack = 4,
            SubscriptionCancel = 5
        }

        /// <summary>
        /// Zero means no plugin dialog has been shown yet, and BringUiToFront does nothing.
        /// </summary>
        private IntPtr mCurrentUiHwnd = IntPtr.Zero;

        /// <summary>
        /// Event that implements the event defined in the SubscriptionPluginInterface this plugin depends on.
        /// </summary>
        public override event EventHandler OperationCompleted;
      
        /// <summary>
        /// Subscription number. Value is passed, when activation starts.
        /// </summary>
        private String mSubscriptionNumber = String.Empty;


        private ActivationForm mActivationForm = null;
        private SubscriptionForm mSubscriptionForm = null;
        private bool mOperationSuccessful = false;
    
        /// <summary>
        /// Constructor.
        /// </summary>
        public SubscriptionPlugin()
        {
            ResourceManager manager;

            // If the "Trial" resources fail to load, an error is shown, and manager, whatever the
            // out parameter holds, is still assigned to the Translator.
            if (!ResourceHelper.GetResourceManager(out manager, "Trial"))
            {
                MessageBox.Show(Common.Translator.GetString("M.Error.LanguageFileCannotBeLoaded"),
                                Common.Translator.GetString("ApplicationTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
            }

            Common.Translator.ResourceManager = manager;
        }


        /// <summary>
        /// Return the interface version implemented by this plugin
        /// </summary>
        public override int GetInterfaceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Returns true if the plugin supports cancelling the subscription.
        /// </summary>
        public override bool CanCancelSubscription()
        {
            return false;
        }

        /// <summary>
        /// Tell if the message should be passed to the plugin.
        /// </summary>
        /// <param name="message">The message.</param>
        public override bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message message)
        {

            // Only the ActivationMenu command is filtered. It is passed to the plugin when a
            // subscription form exists, or when the activation form exists and does not have focus
            // on an editable control.
            if (message.WParam.ToInt32() == (int)CommandMenuIdentifier.ActivationMenu)
            {
               if ( (mActivationForm != null && !mActivationForm.HasFocusOnEditableControl()) ||
                               mSubscriptionForm != null )
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// This is called by starter before calling StartPrepareActivation().
        /// <returns>boolean for needing preparing or not.</returns>
        /// </summary>
        public override bool IsPreparingActivationNeeded()
        {
            return true;
        }

        /// <summary>
        /// This method is called by the G2 javascript when the activation stage
        /// is over its normal process. This is usually implemented so that it creates
        /// and shows a dialog to the user.
        /// </summary>
        public override void StartPrepareActivation()
        {
            // Both values are reset for each run, so a result from an earlier run can never leak
            // into this one. The number stays null unless it is set through SubscriptionNumber.
            mOperationSuccessful = false;
            mSubscriptionNumber = null;


            mActivationForm = new ActivationForm(this);
            mActivationForm.Closed += new EventHandler(this.OnActivationFormClosed);
            mActivationForm.Show();
            // The handle is read after Show here; in StartPurchase it is read before Show.
            mCurrentUiHwnd = mActivationForm.Hwnd;
            BringUiToFront();
        }

        /// <summary>
        /// This method is called by the G2 javascript when the subscription stage
        /// is over its normal process. This is usually implemented so that it creates
        /// and shows a dialog to the user.
        /// </summary>
        public override void StartPurchase(String subscriptionNumber, int status, DateTime expirationDate, string clientVersion)
        {
            // The flag only becomes true when the subscription form closes, so purchase counts as
            // successful however the dialog is dismissed.
            mOperationSuccessful = false;
            mSubscriptionNumber = subscriptionNumber;

            mSubscriptionForm = new SubscriptionForm(subscriptionNumber);
            mSubscriptionForm.Closed += new EventHandler(this.OnSubscriptionFormClosed);
            mCurrentUiHwnd = mSubscriptionForm.Hwnd;
            mSubscriptionForm.Show();
            BringUiToFront();
        }

        /// <summary>
        /// This method is called by the G2 javascript to retrieve the result of the plugin run.
        /// </summary>
        /// <returns>True if the plugin operation was successful</returns>
        public override bool WasLastOperationSuccessful()
        {
            return mOperationSuccessful;
        }

        /// <summary>
        /// This method returns the subscription number.
        /// </summary>
        /// <returns>The subscription number</returns>
        public override String GetSubscriptionNumber()
        {
            return mSubscriptionNumber;
        }

        /// <summary>
        /// This method returns the S&amp;EP platform ID for this client.
        /// </summary>
        /// <returns>The MSP platform ID</returns>
        public override String GetMspPlatformId()
        {
            return "SmartPhone";
        }

        /// <summary>
        /// Tries to raise the plugin UI to top-most. Used when notifications are received.
        /// </summary>
        public override void BringUiToFront()
        {
            if (mCurrentUiHwnd != IntPtr.Zero)
            {
                // The handle is ORed with 1 before it is passed to SetForegroundWindow. For
                // example, a handle of 0x1230 is passed as 0x1231.
                Common.PInvokeLibrary.Winuser.SetForegroundWindow((IntPtr)(mCurrentUiHwnd.ToInt32() | 1));
            }
        }

        /// <summary>
        /// Handler for the Closed event of the activation form.
        /// </summary>
        private void OnActivationFormClosed(object sender, EventArgs eventArgs)
        {
            // This handler does not change the flag, so success depends on the form having set
            // OperationSuccessful before it closed. A cancel leaves the false from
            // StartPrepareActivation.
            RaiseOperationCompletedEvent();
        }

        /// <summary>
        /// Handler for the Closed event of the subscription form.
        /// </summary>
        private void OnSubscriptionFormClosed(object sender, EventArgs eventArgs)
        {
            mOperationSuccessful = true;
            RaiseOperationCompletedEvent();
        }

        /// <summary>
        /// Raises an OperationCompleted event.
        /// </summary>
        private void RaiseOperationCompletedEvent()
        {
            // The null check skips raising the event when the host has not subscribed.
            if (OperationCompleted != null)
            {
                OperationCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has value of true after a successful operation and false otherwise.
        /// </summary>
        public bool OperationSuccessful
        {
            // The property is write-only so that forms can report success; the host reads the flag
            // through WasLastOperationSuccessful.
            set { mOperationSuccessful = value; }
        }

        /// <summary>
        /// Accesses the private subscriptionNumber field.
        /// </summary>
        public String SubscriptionNumber
        {
            get { return mSubscriptionNumber; }
            set { mSubscriptionNumber = value; }
        }
    }
}
