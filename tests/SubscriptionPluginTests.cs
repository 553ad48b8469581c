/*
 * Checks how the subscription plug-in validates entered numbers and normalises them.
 */
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Xunit;

namespace Tests
{
    public class SubscriptionPluginTests
    {
        [Fact]
        public void SubscriptionNumberMustBeTwelveLettersOrDigits()
        {
            Assert.True(SubscriptionNumber.IsSubscriptionNumberValid("abcd12ioefgh"));
            // Eleven characters fail, and a hyphen fails even at twelve.
            Assert.False(SubscriptionNumber.IsSubscriptionNumberValid("ABCD1234EFG"));
            Assert.False(SubscriptionNumber.IsSubscriptionNumberValid("ABCD-1234EFG"));
        }

        [Fact]
        public void EnteredNumberIsNormalisedToUpperCaseWithLookAlikeLettersAsDigits()
        {
            Assert.Equal("ABCD1210EFGH", SubscriptionNumber.FormatSubscriptionNumber("abcd12ioefgh"));
            Assert.Equal("0000", SubscriptionNumber.FormatSubscriptionNumber("oQq0"));
        }
    }
}
