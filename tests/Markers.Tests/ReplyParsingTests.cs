/*
 * Checks that TickerListResponse turns raw semicolon-separated ticker-list lines into tickers,
 * using a share line and a menu line.
 */
using System;
using System.Linq;
using Markers.Communication.Infrastructure.Messages;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// Reply rules of the communication layer, read with the wire values of LegacyConstants.resx.
    /// </summary>
    public class ReplyParsingTests
    {
        [Fact]
        public void TickerListLineGivesPermissionsExpiryAndBlanksGroupNames()
        {
            var reply = TickerListResponse.Deserialize(new[]
            {
                "12;3;1;OTP;OTP Bank Nyrt.;HUF;share;01100000000;2;2030-06-30",
                "3;0;1;Részvények;Részvények;HUF;menu;0;0;NULL"
            });

            var share = reply.Tickers[0];
            // Field 7's characters become flags, '1' true and '0' false. Field 8 gives Decimals
            // and field 9 the expiry date.
            Assert.Equal(new[] { false, true, true, false }, share.Flags.Take(4));
            Assert.Equal(new DateTime(2030, 6, 30), share.ExpirationDate);
            Assert.Equal(2, share.Decimals);
            // A menu row keeps no name, and NULL in the expiry field gives no date.
            Assert.Equal("", reply.Tickers[1].TickerName);
            Assert.Null(reply.Tickers[1].ExpirationDate);
        }
    }
}
