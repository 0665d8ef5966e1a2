/*
 * Checks how genapix handles the caller's buffer for any function code. A reply fills at most
 * buflen characters, and a shorter one is padded with NULs up to buflen. The request is read only
 * up to its first NUL, and an exception comes back as 2 with text naming its type.
 */
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>What genapix does with the host's buffer, whatever the code.</summary>
    public class CallTests
    {
        private static char[] Filled(int length)
        {
            return new string('x', length).ToCharArray();
        }

        [Fact]
        public void LongReplyCutAtBuflen()
        {
            Host host = Host.Opened();
            char[] buf = Filled(20);
            // With buflen 10, only the first ten reply characters, "<genapi><p", are written, and
            // the last ten x's of the 20-character buffer are left as they were.
            Assert.Equal((int)GenapiReturnCode.D4OK, host.m_genapix.genapix((int)GenapiFunctionCodes.TOT_INDIV, ref buf, 10));
            Assert.Equal("<genapi><pxxxxxxxxxx", new string(buf));
        }

        [Fact]
        public void ShortReplyPaddedWithNuls()
        {
            Host host = Host.Opened();
            char[] buf = Filled(20);
            // The DEFINE_CALLBACKS reply is the plain text Done, not XML, and the 16 positions
            // after it up to buflen become NUL.
            Assert.Equal((int)GenapiReturnCode.D4OK, host.m_genapix.genapix((int)GenapiFunctionCodes.DEFINE_CALLBACKS, ref buf, 20));
            Assert.Equal("Done" + new string('\0', 16), new string(buf));
        }

        [Fact]
        public void RequestEndsAtItsFirstNul()
        {
            Host host = Host.Opened();
            Assert.Equal("Done", host.Expect(GenapiFunctionCodes.IS_CURRENT_PE, Host.Person(" id=\"1\">") + "\0</genapi>"));
        }

        [Fact]
        public void ThrownExceptionGivesTwoAndItsDescription()
        {
            Host host = Host.Opened();
            string reply;
            // Person id 0 leads to a NullReferenceException inside GET_EV, which genapix returns
            // as 2.
            Assert.Equal(2, host.Call(GenapiFunctionCodes.GET_EV, Host.Person(" id=\"0\">"), out reply));
            Assert.StartsWith("Type System.NullReferenceException, \"", reply);
        }
    }
}
