using System;
using System.Windows.Forms;
using System.Resources;
using Microsoft.WindowsCE.Forms;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// The version 1 of an interface that the subscription plugin has to implement in order to get into use in the Anti-Virus.
    /// Above class is a prototype class for subscription plugins interface. Each product will get own subscription plugin. Plugin
    /// is a dll that has declared as shown above and must export two functions, GetInterfaceVersion and LoadSubscriptionPlugin (see
    /// SubscriptionPlugin.cs -file). These functions have to apply to the specifications classed above.
    /// </summary>
    /// 
    /// <remarks>
    /// Do not re-use anything from this file because it is a functional specification file that defines the plugin interface.
    /// </remarks>
    public abstract class SubscriptionPluginV1
    {
        /// <summary>
        /// Value that presenting Subscription status
        /// </summary>
        public enum SubscriptionStatus
        {
            /// <summary>
            /// Expired.
            /// </summary>
            Expired,
            /// <summary>
            /// Valid.
            /// </summary>
            Valid,
            /// <summary>
            /// Trial.
            /// </summary>
            Trial,
            /// <summary>
            /// Subscribed.
            /// </summary>
            Subscribed,
            /// <summary>
            /// Resigned.
            /// </summary>
            Resigned,
            /// <summary>
            /// Undefined.
            /// </summary>
            Undefined,
            /// <summary>
            /// Not activated
            /// </summary>
            NotActivated,
            /// <summary>
            /// Unknown.
            /// </summary>
            Unknown
        }

        /// <summary>
        /// Gets version of the interface that this implementation uses
        /// </summary>
        /// <returns>version number 1.</returns> 
        public abstract int GetInterfaceVersion();

        /// <summary>
        /// Gets MSP platform id to which this plugin is loaded
        /// </summary>
        /// <returns>MSP platform id used during update process that updates product using that MSP log on</returns>
        public abstract string GetMspPlatformId();

        /// <summary>
        /// Prepares subscription plugin for subscription management operations such as buy and delete.
        /// </summary>
        public virtual void StartPrepareActivation() { }

        /// <summary>
        /// Method to check if pre-page of subscription plug-in if Subscription info should be updated
        /// </summary>
        /// <returns>true if update NOT successful</returns>
        public abstract bool IsPreparingActivationNeeded();

        /// <summary>
        /// Starts buy procedure
        /// Sub number of EVAL will be null
        /// </summary>
        /// <param name="subscriptionNumber">current subscription number</param>
        /// <param name="status">Current Status for Subscription</param>
        /// <param name="expirationDate">Expiration date of Subscription</param>
        /// <param name="clientVersion">Current version of Client</param>
        public abstract void StartPurchase(String subscriptionNumber, int status, DateTime expirationDate, String clientVersion);
        /// <summary>
        /// starts cancel procedure
        /// </summary>
        /// <param name="subscriptionNumber">current subscription number</param>
        /// <param name="clientVersion">Current version of client name and version</param>
        public virtual void StartCancelSubscription(String subscriptionNumber, String clientVersion) { }
        /// <summary>
        /// Filter messages comming to subscription plugin dialog's event thread.
        /// </summary>
        /// <param name="message">Window message</param>
        /// <returns>True if subscription plugin should filter message </returns>
        public virtual bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message message) { return false; }
        /// <summary>
        /// Method checks if buy procedure is succesfull. 
        /// </summary>
        /// <returns>True if buy was OK</returns>
        public abstract bool WasLastOperationSuccessful();
        /// <summary>
        /// Required override that reports whether the current subscription can be cancelled.
        /// </summary>
        public abstract bool CanCancelSubscription();
        /// <summary>
        /// Required override that returns the current subscription number.
        /// </summary>
        public abstract String GetSubscriptionNumber();
        /// <summary>
        /// Event that is raised if any of asynch operations is comleted.
        /// </summary>
        public abstract event EventHandler OperationCompleted;
        /// <summary>
        /// Method called when operations is completed and it's time to bring UI to front.
        /// </summary>
        public abstract void BringUiToFront();
    }
}
