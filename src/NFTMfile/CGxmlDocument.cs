/*
 * Builds the XML documents exchanged with the host, shaped <genapi><persons>…</persons></genapi>.
 * writeHeader appends both wrapper elements and returns persons for the caller to fill.
 * makeIDreply and makeZeroReply add a single person element carrying an id beneath it.
 */
using System;
using System.Xml;

namespace NFTMfile
{
	// ---------------------------------------------------------------------------
	// class CGxmlDocument: a request or reply, <genapi><persons>...</persons></genapi>
	// ---------------------------------------------------------------------------
	public class CGxmlDocument : XmlDocument
	{
		// ---------------------------------------------------------------------------
		public XmlElement writeHeader()
		{
			XmlElement genapi  = CreateElement("genapi");
			AppendChild(genapi);
			XmlElement persons = CreateElement("persons");
			genapi.AppendChild(persons);
			return persons;
		}
		// ---------------------------------------------------------------------------
		public XmlElement makeIDreply(int id)
		{
			XmlElement person  = CreateElement("person");
			person.SetAttribute("id", id.ToString());
			// writeHeader appends a root element, so makeIDreply needs an empty document: a second
			// root makes XmlDocument throw.
			writeHeader().AppendChild(person);
			return person;
		}
		// ---------------------------------------------------------------------------
		public void makeZeroReply()
		{
			// Gives <genapi><persons><person id="0"/></persons></genapi>.
			makeIDreply(0);
		}
	}
}
