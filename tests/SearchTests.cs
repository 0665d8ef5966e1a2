/*
 * Checks that GENIMP_QUERY sets a name query and that GET_MATCH, then GETN_MATCH, return the
 * matching persons one at a time. Matches collects their ids until the code is no longer D4OK and
 * requires that walk to end with r4eof rather than the r4after that ends the other walks.
 */
using System.Collections.Generic;
using System.Xml;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    public class SearchTests
    {
        /// <summary>The ids GET_MATCH and GETN_MATCH answer, up to the r4eof at the end.</summary>
        private static List<string> Matches(Host host, string name)
        {
            host.Expect(GenapiFunctionCodes.GENIMP_QUERY, Host.Person("><name>" + name + "</name>"));
            List<string> ids = new List<string>();
            string reply;
            // Call is used rather than Reply because the last call's code is not D4OK and its
            // reply is not parsed.
            int rc = host.Call(GenapiFunctionCodes.GET_MATCH, "", out reply);
            while (rc == (int)GenapiReturnCode.D4OK)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(reply);
                ids.Add(Host.Id(doc));
                rc = host.Call(GenapiFunctionCodes.GETN_MATCH, "", out reply);
            }
            Assert.Equal((int)GenapiReturnCode.r4eof, rc);
            return ids;
        }

        [Fact]
        public void SearchByGivenAndFamilyName()
        {
            Host host = Host.Opened();
            // Letter case is ignored, and part of a name is enough: "JO" and "smi" find only John
            // Smith.
            Assert.Equal(new[] { "1" }, Matches(host, "<given>JO</given><family>smi</family>"));
            Assert.Equal(new[] { "4", "7" }, Matches(host, "<given>ann</given><family/>"));
            // With both parts empty every person matches, all seven in id order.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Matches(host, "<given/><family/>"));
            // A comment node before the name element does not stop the query from being read, and
            // John is found.
            host.Expect(GenapiFunctionCodes.GENIMP_QUERY, Host.Person("><!-- by name --><name><given>JO</given><family>smi</family></name>"));
            Assert.Equal("1", Host.Id(host.Reply(GenapiFunctionCodes.GET_MATCH, "")));
        }
    }
}
