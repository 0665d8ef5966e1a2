using System.Xml;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>The name index: Brown Mary, Jones Ann, Smith Alice, John, Robert, William, Taylor Joanne.</summary>
    public class BrowseTests
    {
        private static string Recno(XmlDocument reply)
        {
            return reply.SelectSingleNode("/genapi/persons/person/@recno").Value;
        }

        private static string Given(XmlDocument reply)
        {
            return reply.SelectSingleNode("/genapi/persons/person/name/given").InnerText;
        }

        [Fact]
        public void RecordByNumberMovesTheCursor()
        {
            Host host = Host.Opened();
            host.Reply(GenapiFunctionCodes.GETF_PEP, "");
            XmlDocument record = host.Reply(GenapiFunctionCodes.GETR_PE, Host.Person(" recno=\"3\">"));
            Assert.Equal("3", Recno(record));
            Assert.Equal("John", Given(record));
            XmlDocument next = host.Reply(GenapiFunctionCodes.GETN_PE, "");
            Assert.Equal("4", Recno(next));
            Assert.Equal("Robert", Given(next));
        }
    }
}
