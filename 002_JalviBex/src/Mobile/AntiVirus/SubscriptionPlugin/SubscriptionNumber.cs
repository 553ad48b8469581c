/*
 * Validates, normalizes and displays 12-character subscription numbers.
 */
using System;
using System.Text.RegularExpressions;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    public class SubscriptionNumber
    {
        public static bool IsSubscriptionNumberValid(string subscriptionNumber)
        {
            // The number must be exactly 12 characters long; any other length fails before the
            // character check runs.
            if (subscriptionNumber.Length != 12)
                return false;

            // This pattern matches any character outside ASCII letters and digits, so the number
            // is valid only when no match is found. For example, "AB12CD34EF5-" fails because of
            // the dash.
            Regex re = new Regex("[^a-zA-Z0-9]");

            return !re.IsMatch(subscriptionNumber);
        }

        public static string FormatSubscriptionNumber(string subscriptionNumber)
        {
            string returnString = subscriptionNumber;
            returnString = returnString.ToUpper();
            // These replacements run after uppercasing, so lowercase o, q and i are mapped to
            // digits too.
            returnString = returnString.Replace('O', '0');
            returnString = returnString.Replace('Q', '0');
            returnString = returnString.Replace('I', '1');

            return returnString;
        }

		public static string SplitSubscriptionNumberToThreeParts(string subscriptionNumber)
		{
			string returnString = null;
			// Numbers that are not exactly 12 characters are left unsplit, and the method returns
			// null for them.
			if (subscriptionNumber.Length == 12)
			{
				returnString = subscriptionNumber.Substring(0,4) + "-" + subscriptionNumber.Substring(4,4) + "-" + subscriptionNumber.Substring(8,4);
			}

			return returnString;
		}

        private SubscriptionNumber() { }
    }
}
