/*
 * Checks that GET_FO and GETN_FO walk the citations of one fact one reply at a time, that
 * FORMAT_CIT formats a single named citation, and that a fact tied to a relationship is handled
 * the same way. Each test opens the sample tree through Host.Opened and sends XML requests with
 * Host.Reply, which also asserts the return code. GETN_FO sends an empty request and depends on
 * the position the same GenapixClass instance kept from the earlier GET_FO, so it must follow
 * GET_FO on the same Host.
 */
using System.Xml;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    public class CitationTests
    {
        [Fact]
        public void CitationsOfAFactOneACall()
        {
            Host host = Host.Opened();
            // The fragment closes the person's opening tag itself, so the request names person 1
            // with event 11 as the fact whose citations are wanted.
            string request = Host.Person(" id=\"1\"><event id=\"11\"/>");

            // The first reply holds the fact, its first citation (7) with text, detail and
            // formatted form, and the cited source down to publisher and repository.
            XmlDocument first = host.Reply(GenapiFunctionCodes.GET_FO, request);
            Assert.Equal("1", Host.Id(first));
            Assert.Equal("11", first.SelectSingleNode("//event/@id").Value);
            Assert.Equal("Birth", first.SelectSingleNode("//event/type").InnerText);
            Assert.Equal("7", first.SelectSingleNode("//citation/@id").Value);
            Assert.Equal("entry 12", first.SelectSingleNode("//citation/text").InnerText);
            Assert.Equal("p. 4", first.SelectSingleNode("//citation/detail").InnerText);
            Assert.Contains("Baptisms and Births 1860-1930", first.SelectSingleNode("//citation/formatted").InnerText);
            Assert.Equal("1", first.SelectSingleNode("//source/@id").Value);
            Assert.Equal("Parish of York", first.SelectSingleNode("//source/author").InnerText);
            Assert.Equal("York Record Society", first.SelectSingleNode("//source/publish/publisher").InnerText);
            Assert.Equal("York Archives", first.SelectSingleNode("//source/repository/name").InnerText);

            // The empty request works because the position comes from the GET_FO call above.
            // Citation 8's source has no repository, and that element is left out of the reply
            // rather than sent empty.
            XmlDocument second = host.Reply(GenapiFunctionCodes.GETN_FO, "");
            Assert.Equal("8", second.SelectSingleNode("//citation/@id").Value);
            Assert.Equal("General Register Office", second.SelectSingleNode("//source/author").InnerText);
            Assert.Null(second.SelectSingleNode("//source/repository"));

            // Event 11 has two citations, so the third call finds none: it returns r4after and a
            // reply whose person id is 0.
            XmlDocument end = host.Reply(GenapiFunctionCodes.GETN_FO, "", GenapiReturnCode.r4after);
            Assert.Equal("0", Host.Id(end));
        }

        [Fact]
        public void FormatOneCitation()
        {
            Host host = Host.Opened();
            // FORMAT_CIT names the citation by id, so no GET_FO walk is needed first, and the
            // reply's person id echoes the request.
            XmlDocument reply = host.Reply(GenapiFunctionCodes.FORMAT_CIT,
                "<genapi><person id=\"1\"><event id=\"11\"><citation id=\"8\"/></event></person></genapi>");
            Assert.Equal("1", Host.Id(reply));
            Assert.Equal("8", reply.SelectSingleNode("//citation/@id").Value);
            Assert.Equal("vol. 9", reply.SelectSingleNode("//citation/detail").InnerText);
        }

        [Fact]
        public void CitationOfARelationshipFact()
        {
            Host host = Host.Opened();
            // The relationship element inside event 41 marks the marriage fact as one belonging to
            // relationship 21.
            XmlDocument reply = host.Reply(GenapiFunctionCodes.GET_FO,
                Host.Person(" id=\"1\"><event id=\"41\"><relationship id=\"21\"/></event>"));
            Assert.Equal("41", reply.SelectSingleNode("//event/@id").Value);
            Assert.Equal("Marriage", reply.SelectSingleNode("//event/type").InnerText);
            Assert.Equal("9", reply.SelectSingleNode("//citation/@id").Value);
            Assert.Equal("1924 Q2", reply.SelectSingleNode("//citation/detail").InnerText);
            // The same fact, formatted for the other spouse, comes back under her id.
            Assert.Equal("2", Host.Id(host.Reply(GenapiFunctionCodes.FORMAT_CIT,
                "<genapi><person id=\"2\"><event id=\"41\"><relationship id=\"21\"/><citation id=\"9\"/></event></person></genapi>")));
        }
    }
}
