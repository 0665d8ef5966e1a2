/*
 * Checks the person function codes against the family described in the class summary: full person
 * replies, walks over events, parents and children, photo and note lookups, counts, and the text
 * summary built by CGpersonExtract. A walk starts with a GET_ code and continues with GETN_ codes
 * on the same Host, so the order of calls within a test matters. Each walk ends with r4after and a
 * reply whose person id is 0.
 */
using System.Linq;
using System.Xml;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>John Smith (1) is the son of William (3) and Ann (4), married to Mary (2), father of Robert (5) and Alice (6).</summary>
    public class PersonTests
    {
        /// <summary>
        /// The fragment closes the opening tag, so Host.Person yields an empty person element with
        /// id 1.
        /// </summary>
        private static readonly string John = Host.Person(" id=\"1\">");

        private static string[] Values(XmlDocument reply, string xpath)
        {
            return reply.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value ?? n.InnerText).ToArray();
        }

        [Fact]
        public void PersonById()
        {
            Host host = Host.Opened();
            XmlDocument john = host.Reply(GenapiFunctionCodes.GET_PEP, John);
            XmlNode person = john.SelectSingleNode("/genapi/persons/person");
            // The pid attribute is separate from id: person 1 carries pid 101.
            Assert.Equal("101", person.Attributes["pid"].Value);
            Assert.Equal("John", person.SelectSingleNode("name/given").InnerText);
            Assert.Equal("Smith", person.SelectSingleNode("name/family").InnerText);
            Assert.Equal("male", person.SelectSingleNode("gender").InnerText);
            // His own facts 11 and 12 come first, then the marriage fact 41 that belongs to
            // relationship 21.
            Assert.Equal(new[] { "11", "12", "41" }, Values(john, "//person/event/@id"));
            Assert.Equal("True", person.SelectSingleNode("event[@id='11']/@preferred").Value);
            Assert.Equal("2", person.SelectSingleNode("event[@id='11']/@citations").Value);
            // A union XPath returns its nodes in document order, so the date's parts come before
            // the place: 4, 3, 1900, then York.
            Assert.Equal(new[] { "4", "3", "1900", "York" }, Values(john, "//event[@id='11']/date/*|//event[@id='11']/place"));
            Assert.Equal(new[] { "3", "4" }, Values(john, "//person/parent/@id"));
            Assert.Equal(new[] { "5", "6" }, Values(john, "//person/child/@id"));
            // The relationship spells Spouse with a capital S while the event's spouse is lower
            // case; both point at Mary (2).
            Assert.Equal("2", person.SelectSingleNode("relationship[@id='21']/Spouse/@id").Value);
            Assert.Equal("2", person.SelectSingleNode("event[@id='41']/spouse/@id").Value);
            // A person without an id finds no one, and the reply is the bare text "Done" rather
            // than XML, so Expect is used instead of Reply.
            Assert.Equal("Done", host.Expect(GenapiFunctionCodes.GET_PEP, Host.Person(">"), GenapiReturnCode.r4after));
        }

        [Fact]
        public void PersonTextWithAMissingNameKeepsTheEventsToWalk()
        {
            // CGxmlDocument and CGpersonExtract are called directly here, without Host or the
            // genapix entry point.
            CGxmlDocument person = new CGxmlDocument();
            person.LoadXml(Host.Person(" id=\"9\"><name><family>Kay</family></name><event id=\"1\"><type>Birth</type></event>"));
            CGpersonExtract extract = new CGpersonExtract();
            extract.excerpt(person);
            // With only a family name the text begins with "Kay", then the id in parentheses, then
            // the event type, and ends with a line break.
            Assert.Equal("Kay (9), Birth \n", extract.ToString());
            CGxmlDocument ev;
            // nextEvent still walks the events after excerpt, so the missing given name does not
            // stop the event walk.
            Assert.Equal(GenapiReturnCode.D4OK, extract.nextEvent(out ev));
            Assert.Equal("1", ev.SelectSingleNode("//event/@id").Value);
            // Reloading the document and calling excerpt again replaces the earlier text; with no
            // name and no events only the id and the line break are left.
            person.LoadXml(Host.Person(" id=\"8\">"));
            extract.excerpt(person);
            Assert.Equal(" (8)\n", extract.ToString());
        }

        [Fact]
        public void EventsThenRelationshipsOneACall()
        {
            Host host = Host.Opened();
            // GET_EV gives the first event, and each GETN_EV moves one step on.
            Assert.Equal("11", host.Reply(GenapiFunctionCodes.GET_EV, John).SelectSingleNode("//event/@id").Value);
            Assert.Equal("12", host.Reply(GenapiFunctionCodes.GETN_EV, John).SelectSingleNode("//event/@id").Value);
            // After his two own events comes the fact tied to relationship 21, and then the
            // relationship itself with Mary as Spouse.
            Assert.Equal("21", host.Reply(GenapiFunctionCodes.GETN_EV, John).SelectSingleNode("//event/relationship/@id").Value);
            XmlDocument relationship = host.Reply(GenapiFunctionCodes.GETN_EV, John);
            Assert.Equal("1", Host.Id(relationship));
            Assert.Equal("2", relationship.SelectSingleNode("//relationship/Spouse/@id").Value);
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.GETN_EV, John, GenapiReturnCode.r4after)));
            // Asking again for the same person starts the list again.
            Assert.Equal("11", host.Reply(GenapiFunctionCodes.GET_EV, John).SelectSingleNode("//event/@id").Value);
        }

        [Fact]
        public void ParentsOneACall()
        {
            Host host = Host.Opened();
            // GET_PARENTS gives the father William (3), GETN_PARENTS the mother Ann (4), and a
            // third call ends the walk.
            XmlDocument father = host.Reply(GenapiFunctionCodes.GET_PARENTS, John);
            Assert.Equal("3", Host.Id(father));
            Assert.Equal("William", father.SelectSingleNode("//name/given").InnerText);
            Assert.Equal("4", Host.Id(host.Reply(GenapiFunctionCodes.GETN_PARENTS, John)));
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.GETN_PARENTS, John, GenapiReturnCode.r4after)));
        }

        [Fact]
        public void ChildrenOfFatherAndMother()
        {
            Host host = Host.Opened();
            // Robert's whole GET_PEP reply becomes the request, so GET_PEF reads his father from
            // it and lists that father's children, Robert (5) and Alice (6).
            string robert = host.Reply(GenapiFunctionCodes.GET_PEP, Host.Person(" id=\"5\">")).InnerXml;
            Assert.Equal("5", Host.Id(host.Reply(GenapiFunctionCodes.GET_PEF, robert)));
            Assert.Equal("6", Host.Id(host.Reply(GenapiFunctionCodes.GETN_PE, "")));
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.GETN_PE, "", GenapiReturnCode.r4after)));
            // GET_PEM restarts the list from the mother's side; Mary has the same two children, so
            // 5 then 6 come back again.
            Assert.Equal("5", Host.Id(host.Reply(GenapiFunctionCodes.GET_PEM, robert)));
            Assert.Equal("6", Host.Id(host.Reply(GenapiFunctionCodes.GETN_PE, "")));
        }

        [Fact]
        public void FirstParentOfTheAskedGender()
        {
            // William (3) is the first male parent, so his only child, John, comes back.
            string parents = Host.Person("><parent id=\"4\"><gender>female</gender></parent><parent id=\"2\"/>"
                + "<parent id=\"3\"><gender>male</gender></parent><parent id=\"1\"><gender>male</gender></parent>");
            Host host = Host.Opened();
            Assert.Equal("1", Host.Id(host.Reply(GenapiFunctionCodes.GET_PEF, parents)));
            // The only parent given is male, so GET_PEM finds no mother and returns r4after with
            // id 0.
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.GET_PEM, Host.Person("><parent id=\"3\"><gender>male</gender></parent>"), GenapiReturnCode.r4after)));
        }

        [Fact]
        public void ChristeningWithoutCitationAndTagFactsLeftOut()
        {
            Host host = Host.Opened();
            // Alice's reply lists only fact 61, while Robert's keeps his christening 52 next to
            // fact 51.
            XmlDocument alice = host.Reply(GenapiFunctionCodes.GET_PEP, Host.Person(" id=\"6\">"));
            Assert.Equal(new[] { "61" }, Values(alice, "//person/event/@id"));
            XmlDocument robert = host.Reply(GenapiFunctionCodes.GET_PEP, Host.Person(" id=\"5\">"));
            Assert.Equal(new[] { "51", "52" }, Values(robert, "//person/event/@id"));
            Assert.Equal("Christening", robert.SelectSingleNode("//event[@id='52']/type").InnerText);
        }

        [Fact]
        public void DefaultPersonIsTheFirstInTheFile()
        {
            // DEFAULT_INDIV ignores its empty request and returns John, person 1, with his name.
            XmlDocument reply = Host.Opened().Reply(GenapiFunctionCodes.DEFAULT_INDIV, "");
            Assert.Equal("1", Host.Id(reply));
            Assert.Equal("John", reply.SelectSingleNode("//name/given").InnerText);
        }

        [Fact]
        public void PersonCount()
        {
            Host host = Host.Opened();
            // TOT_INDIV and LAST_PIN both give 7 in the persons/total element.
            Assert.Equal("7", host.Reply(GenapiFunctionCodes.TOT_INDIV, "").SelectSingleNode("/genapi/persons/total").InnerText);
            Assert.Equal("7", host.Reply(GenapiFunctionCodes.LAST_PIN, "").SelectSingleNode("/genapi/persons/total").InnerText);
        }

        [Fact]
        public void PhotoThenFirstMediaItem()
        {
            Host host = Host.Opened();
            // PHOTO_NAME puts the file name in person/photo; William (3) has none, so his call
            // returns r4after and id 0.
            Assert.Equal("john.jpg", host.Reply(GenapiFunctionCodes.PHOTO_NAME, John).SelectSingleNode("//person/photo").InnerText);
            Assert.Equal("mary.jpg", host.Reply(GenapiFunctionCodes.PHOTO_NAME, Host.Person(" id=\"2\">")).SelectSingleNode("//person/photo").InnerText);
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.PHOTO_NAME, Host.Person(" id=\"3\">"), GenapiReturnCode.r4after)));
        }

        [Fact]
        public void NotesOfAPersonJoined()
        {
            Host host = Host.Opened();
            // The length attribute counts characters: "Farmer. Kept bees." is 18.
            XmlNode notes = host.Reply(GenapiFunctionCodes.MEMO_IN, John).SelectSingleNode("//person/notes");
            Assert.Equal("Farmer. Kept bees.", notes.InnerText);
            Assert.Equal("18", notes.Attributes["length"].Value);
            // MEMO_LEN reports the same length that MEMO_IN attached to the text.
            Assert.Equal("18", host.Reply(GenapiFunctionCodes.MEMO_LEN, John).SelectSingleNode("//notes/@length").Value);
            // A person without notes still gets D4OK, with length 0.
            Assert.Equal("0", host.Reply(GenapiFunctionCodes.MEMO_IN, Host.Person(" id=\"3\">")).SelectSingleNode("//notes/@length").Value);
        }

        [Fact]
        public void NotesOfAFactAndOfARelationship()
        {
            Host host = Host.Opened();
            // The fact is picked by the event id in the request; the reply keeps that id and adds
            // the fact's notes.
            XmlDocument fact = host.Reply(GenapiFunctionCodes.MEMO_IN_EV, Host.Person(" id=\"1\"><event id=\"11\"><type>Birth</type></event>"));
            Assert.Equal("11", fact.SelectSingleNode("//person/event/@id").Value);
            Assert.Equal("Born at home.", fact.SelectSingleNode("//event/notes").InnerText);
            // A relationship's notes are requested by sending its id 21 as an event of type
            // "relationship". MEMO_LEN_EV still returns the text along with its length, 19.
            XmlDocument relationship = host.Reply(GenapiFunctionCodes.MEMO_LEN_EV, Host.Person(" id=\"1\"><event id=\"21\"><type>relationship</type></event>"));
            Assert.Equal("21", relationship.SelectSingleNode("//person/event/@id").Value);
            Assert.Equal("Lived at Mill Farm.", relationship.SelectSingleNode("//event/notes").InnerText);
            Assert.Equal("19", relationship.SelectSingleNode("//event/notes/@length").Value);
        }
    }
}
