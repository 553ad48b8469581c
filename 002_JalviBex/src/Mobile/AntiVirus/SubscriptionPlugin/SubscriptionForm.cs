/*
 * Shows the subscription screen: the number goes to the base form, then this sets the subscription
 * label's vertical position and a taller, translated instructions label.
 */
using System;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// A subscriptionForm for the S&EP webservice subscription plugin.
    /// </summary>
    public class SubscriptionForm : BaseSubscriptionForm 
    {
      
        public SubscriptionForm(String subscriptionNumber)
            : base(subscriptionNumber)
        {
            subscriptionLabel_YPosition = 164;

            instructionsTextLabel.Height = 130;
            instructionsTextLabel.Text = Common.Translator.GetString("F.Subscription.Instructions");
        }
    }
    
}
