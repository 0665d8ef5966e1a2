using System;
using System.IO;
using System.Xml;
using FTM17DLL;
using NFTMfile;
using Xunit;

namespace FTM17DLL.Tests
{
    /// <summary>
    /// Calls GenapixClass as the host program does: the request in a NUL-padded char buffer, the
    /// reply read back up to its first NUL.
    /// </summary>
    public class Host
    {
        public static readonly string Tree = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-tree.xml");

        public IGenapix m_genapix = new GenapixClass();

        public int Call(GenapiFunctionCodes code, string request, out string reply)
        {
            char[] buf = new char[32768];
            request.CopyTo(0, buf, 0, request.Length);
            int rc = m_genapix.genapix((int)code, ref buf, buf.Length);
            reply = new string(buf).Split('\0')[0];
            return rc;
        }

        /// <summary>Calls and checks the return code.</summary>
        public string Expect(GenapiFunctionCodes code, string request, GenapiReturnCode expected = GenapiReturnCode.D4OK)
        {
            string reply;
            Assert.Equal((int)expected, Call(code, request, out reply));
            return reply;
        }

        /// <summary>Calls and checks the return code; gives the reply as a document.</summary>
        public XmlDocument Reply(GenapiFunctionCodes code, string request, GenapiReturnCode expected = GenapiReturnCode.D4OK)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Expect(code, request, expected));
            return doc;
        }

        public static Host Opened()
        {
            Host host = new Host();
            host.Expect(GenapiFunctionCodes.GENIMP_OPEN, Tree);
            return host;
        }

        /// <summary>The id of the person a reply holds.</summary>
        public static string Id(XmlDocument reply)
        {
            return reply.SelectSingleNode("/genapi/persons/person/@id").Value;
        }

        /// <summary>Writes a tree file in the stand-in's format and gives its path.</summary>
        public static string TreeFile(string persons)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<tree>" + persons + "</tree>");
            return path;
        }

        /// <summary>A request for one person, as the readers in CFTMfile parse it.</summary>
        public static string Person(string inner)
        {
            return "<genapi><persons><person" + inner + "</person></persons></genapi>";
        }
    }
}
