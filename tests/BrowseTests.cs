/*
 * Checks browsing an opened tree through the name index. The moves covered are first, next,
 * previous and current; jumps by record number; skips and fractional positions; choosing the key;
 * finding a name at or after a probe; and the order PersonComparer gives. Recno is a zero-based
 * place in the name order, so the seven people run from 0 to 6. Each request starts from where the
 * last one left the cursor, which is why most tests begin with GETF_PEP.
 */
using System.Xml;
using MyFamily.Shared;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>The name index: Brown Mary, Jones Ann, Smith Alice, John, Robert, William, Taylor Joanne.</summary>
    public class BrowseTests
    {
        /// <summary>
        /// SelectSingleNode returns null when the reply has no person with a recno, so .Value then
        /// throws NullReferenceException rather than failing an assertion.
        /// </summary>
        private static string Recno(XmlDocument reply)
        {
            return reply.SelectSingleNode("/genapi/persons/person/@recno").Value;
        }

        private static string Given(XmlDocument reply)
        {
            return reply.SelectSingleNode("/genapi/persons/person/name/given").InnerText;
        }

        /// <summary>
        /// Reads the cursor's record number from the currentRecord element of a GET_CURR_RECPTR
        /// reply.
        /// </summary>
        private static string CurrentRecord(Host host)
        {
            return host.Reply(GenapiFunctionCodes.GET_CURR_RECPTR, "").SelectSingleNode("/genapi/persons/currentRecord").InnerText;
        }

        /// <summary>
        /// Wraps request elements such as skip, position or key in the same genapi/persons envelope
        /// that replies use.
        /// </summary>
        private static string Persons(string inner)
        {
            return "<genapi><persons>" + inner + "</persons></genapi>";
        }

        [Fact]
        public void BrowseInNameOrder()
        {
            // Walks records 0, 1 and 2, steps back to 1, and re-reads 1 with GETC_PE.
            // GET_FIRST_SURNAME and GETF_PEN both land on record 0, Mary, so the GETP_PE after
            // them has nothing before it and answers r4bof.
            Host host = Host.Opened();
            XmlDocument first = host.Reply(GenapiFunctionCodes.GETF_PEP, "");
            Assert.Equal("0", Recno(first));
            Assert.Equal("Mary", Given(first));
            XmlDocument next = host.Reply(GenapiFunctionCodes.GETN_PE, "");
            Assert.Equal("1", Recno(next));
            Assert.Equal("Ann", Given(next));
            Assert.Equal("Smith", host.Reply(GenapiFunctionCodes.GETN_PE, "").SelectSingleNode("//name/family").InnerText);
            Assert.Equal("Ann", Given(host.Reply(GenapiFunctionCodes.GETP_PE, "")));
            Assert.Equal("1", Recno(host.Reply(GenapiFunctionCodes.GETC_PE, "")));
            Assert.Equal("Mary", Given(host.Reply(GenapiFunctionCodes.GET_FIRST_SURNAME, "")));
            Assert.Equal("Mary", Given(host.Reply(GenapiFunctionCodes.GETF_PEN, "")));
            host.Expect(GenapiFunctionCodes.GETP_PE, "", GenapiReturnCode.r4bof);
            // Jumping to the last record, 6, leaves the cursor there, so the next step runs past
            // the seven entries and answers r4eof.
            Assert.Equal("6", Recno(host.Reply(GenapiFunctionCodes.GETR_PE, Host.Person(" recno=\"6\">"))));
            host.Expect(GenapiFunctionCodes.GETN_PE, "", GenapiReturnCode.r4eof);
        }

        [Fact]
        public void EmptyFileHasNoFirstPerson()
        {
            Host host = new Host();
            host.Expect(GenapiFunctionCodes.GENIMP_OPEN, Host.TreeFile(""));
            // Even with r4eof for a tree without a first person, the reply still carries a person,
            // whose id is 0.
            Assert.Equal("0", Host.Id(host.Reply(GenapiFunctionCodes.GETF_PEP, "", GenapiReturnCode.r4eof)));
        }

        [Fact]
        public void MoveInTheIndex()
        {
            Host host = Host.Opened();
            host.Reply(GenapiFunctionCodes.GETF_PEP, "");
            // Starting from record 0, a skip of 2 lands on record 2, Smith Alice.
            host.Expect(GenapiFunctionCodes.SKIP, Persons("<skip>2</skip>"));
            Assert.Equal("2", CurrentRecord(host));
            // Position 0.5 over seven records is 3.5, and the cursor reports 3, so the result
            // rounds down.
            host.Expect(GenapiFunctionCodes.SET_POSITION, Persons("<position>0.5</position>"));
            Assert.Equal("3", CurrentRecord(host));
            host.Expect(GenapiFunctionCodes.GO_REC, Persons("<currentRecord>6</currentRecord>"));
            Assert.Equal("Joanne", Given(host.Reply(GenapiFunctionCodes.GETC_PE, "")));
            // After GO_REC to 6, the position reported is 6/7, about 0.857143, compared to six
            // decimal places. So position is record number divided by count, not by count minus
            // one.
            Assert.Equal(6.0 / 7, double.Parse(host.Reply(GenapiFunctionCodes.GET_POSITION, "").SelectSingleNode("/genapi/persons/position").InnerText), 6);
        }

        [Fact]
        public void MovesOutOfTheIndexAreRefused()
        {
            Host host = Host.Opened();
            host.Reply(GenapiFunctionCodes.GETF_PEP, "");
            // From record 0, a skip of 7 would pass the last record and a skip of -1 would go
            // before the first. The cursor still reads 0 afterwards, so a skip out of range leaves
            // it in place.
            host.Expect(GenapiFunctionCodes.SKIP, Persons("<skip>7</skip>"));
            host.Expect(GenapiFunctionCodes.SKIP, Persons("<skip>-1</skip>"));
            Assert.Equal("0", CurrentRecord(host));
            // Positions above 1 answer r4eof and positions below 0 answer r4bof, and record 0
            // stays current.
            host.Expect(GenapiFunctionCodes.SET_POSITION, Persons("<position>1.5</position>"), GenapiReturnCode.r4eof);
            host.Expect(GenapiFunctionCodes.SET_POSITION, Persons("<position>-0.5</position>"), GenapiReturnCode.r4bof);
            Assert.Equal("0", CurrentRecord(host));
        }

        [Fact]
        public void ChooseAndReportTheKey()
        {
            Host host = Host.Opened();
            // CURR_KEY echoes whichever key the last SET_KEY chose, 2 and then 1.
            host.Expect(GenapiFunctionCodes.SET_KEY, Persons("<key>2</key>"));
            Assert.Equal("2", host.Reply(GenapiFunctionCodes.CURR_KEY, "").SelectSingleNode("/genapi/persons/key").InnerText);
            host.Expect(GenapiFunctionCodes.SET_KEY, Persons("<key>1</key>"));
            Assert.Equal("1", host.Reply(GenapiFunctionCodes.CURR_KEY, "").SelectSingleNode("/genapi/persons/key").InnerText);
        }

        [Fact]
        public void FindByNameAtOrAfter()
        {
            Host host = Host.Opened();
            // Matching ignores case: "john SMITH" finds Smith John at record 3, whose id is 1. So
            // recno, the place in the index, and id are different numbers.
            XmlDocument exact = host.Reply(GenapiFunctionCodes.GET_PEN, Host.Person("><name><given>john</given><family>SMITH</family></name>"));
            Assert.Equal("3", Recno(exact));
            Assert.Equal("1", Host.Id(exact));
            // No Smith has the given name K, so the lookup lands on the next entry after it, Smith
            // Robert at record 4, and moves the cursor there.
            XmlDocument after = host.Reply(GenapiFunctionCodes.GET_PEN, Host.Person("><name><given>K</given><family>Smith</family></name>"));
            Assert.Equal("Robert", Given(after));
            Assert.Equal("4", CurrentRecord(host));
            // Empty names sort before every entry, which gives record 0. Family Zz sorts after
            // Taylor, so nothing is at or after it and the reply is r4eof.
            Assert.Equal("0", Recno(host.Reply(GenapiFunctionCodes.GET_PEN, Host.Person("><name><given/><family/></name>"))));
            host.Expect(GenapiFunctionCodes.GET_PEN, Host.Person("><name><given/><family>Zz</family></name>"), GenapiReturnCode.r4eof);
        }

        [Fact]
        public void PersonOrder()
        {
            // Order is by family name, then given name, ignoring case: brown comes before SMITH,
            // ann before John, and JOHN smith equals John Smith. A null family name sorts before
            // brown, a person with no name before that, and a null person before anyone.
            PersonComparer comparer = new PersonComparer();
            TempPerson smithJohn = new TempPerson { Name = new TempPersonName("John", "Smith", "") };
            TempPerson smithAnn = new TempPerson { Name = new TempPersonName("ann", "SMITH", "") };
            TempPerson brown = new TempPerson { Name = new TempPersonName("Zoe", "brown", "") };
            TempPerson nameless = new TempPerson();
            TempPerson noFamily = new TempPerson { Name = new TempPersonName("Aaron", null, null) };
            Assert.True(comparer.Compare(brown, smithAnn) < 0);
            Assert.True(comparer.Compare(smithAnn, smithJohn) < 0);
            Assert.Equal(0, comparer.Compare(smithJohn, new TempPerson { Name = new TempPersonName("JOHN", "smith", "") }));
            Assert.True(comparer.Compare(noFamily, brown) < 0);
            Assert.True(comparer.Compare(nameless, noFamily) < 0);
            Assert.True(comparer.Compare(smithJohn, null) > 0);
        }

        [Fact]
        public void RecordByNumberMovesTheCursor()
        {
            Host host = Host.Opened();
            host.Reply(GenapiFunctionCodes.GETF_PEP, "");
            // GETR_PE takes the record number from the request's recno attribute and makes that
            // record current, so the GETN_PE that follows gives record 4.
            XmlDocument record = host.Reply(GenapiFunctionCodes.GETR_PE, Host.Person(" recno=\"3\">"));
            Assert.Equal("3", Recno(record));
            Assert.Equal("John", Given(record));
            XmlDocument next = host.Reply(GenapiFunctionCodes.GETN_PE, "");
            Assert.Equal("4", Recno(next));
            Assert.Equal("Robert", Given(next));
        }
    }
}
