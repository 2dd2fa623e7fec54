/*
 * Checks the text form of SignedData: AC writes "~" and the absolute value, DC keeps the sign,
 * values show three decimals, and NaN or a default instance prints "NaN".
 */
using System.Globalization;
using System.Threading;
using TerminalFramework4.Views;
using Xunit;

namespace TerminalFramework4.Tests
{
    public class SignedDataTests
    {
        [Fact]
        public void ToStringWritesTheRecordValueOfEachSign()
        {
            // The invariant culture fixes "." as the decimal separator on any machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("~1.234", new SignedData(SignedData.Sign_t.AC, 1.234).ToString());
            // Under AC, -0.25 prints as "~0.250", so the minus sign is dropped.
            Assert.Equal("~0.250", new SignedData(SignedData.Sign_t.AC, -0.25).ToString());
            Assert.Equal("-1.500", new SignedData(SignedData.Sign_t.DC, -1.5).ToString());
            Assert.Equal("NaN", new SignedData(SignedData.Sign_t.DC, double.NaN).ToString());
            Assert.Equal("NaN", new SignedData().ToString());
        }
    }
}
