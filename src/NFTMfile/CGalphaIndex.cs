/*
 * Builds an in-memory list of every person from a data service, sorted with PersonComparer, and
 * serves it as a cursor-based index. createIndex must run first: it fills m_sortedPeople, sets
 * m_tot and puts the cursor m_cur before the first record, and the navigation methods then read
 * and move that cursor. Each returns a GenapiReturnCode: D4OK on success, or a bof, eof or after
 * code at the ends. getName parses a person XML string with pullName and binary-searches the
 * sorted list for the nearest name. When m_deb is set, steps are traced to it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
	public class CGalphaIndex
	{
		/// <summary>
		/// Index into m_sortedPeople. The -1 set by createIndex means before the first record, so
		/// getNext then returns element 0.
		/// </summary>
		public int m_cur;	///<	current record
		public int m_tot = 0;
		/// <summary>
		/// Stays null until createIndex has run.
		/// </summary>
		private List<IPerson> m_sortedPeople;

		/// <summary>
		/// Optional trace writer. Each trace is flushed at once.
		/// </summary>
		public  StreamWriter m_deb = null;

		/*****	createIndex

				Create an index of all records in dataService, indexed alphabetically.

			Results:	Nil.
		*****/
		public void createIndex(IDataService dataService)
		{
		IList<IPerson> people;

			if(m_deb != null) { m_deb.Write("\tCGalphaIndex/createIndex We're in!\n"); m_deb.Flush();	}
			people = dataService.People.GetAll();
			if(m_deb != null) { m_deb.Write("\tCGalphaIndex/createIndex Did GetAll\n"); m_deb.Flush();	}
			// Copies the service's list so that sorting does not reorder it.
			m_sortedPeople = new List<IPerson>(people);
			if(m_deb != null) { m_deb.Write("\tCGalphaIndex/createIndex Did new List <IPerson>\n"); m_deb.Flush();	}
			m_sortedPeople.Sort(new PersonComparer());
			if(m_deb != null) { m_deb.Write("\tCGalphaIndex/createIndex Did Sort\n"); m_deb.Flush();	}
			m_tot = m_sortedPeople.Count;
			if(m_deb != null)
			{
				m_deb.Write("\tCGalphaIndex/createIndex tot people {0}\n", m_tot);
				m_deb.Flush();
				m_deb.Flush();
			}
			// Resets the cursor, so a fresh index starts before the first record.
			m_cur = -1;
		}


		public GenapiReturnCode getFirst(out IPerson p)
		{
			// An empty index has no first person.
			if (m_tot == 0)
			{
				p = null;
				return GenapiReturnCode.r4eof;
			}
			m_cur = 0;
        	p = m_sortedPeople[m_cur];
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode getNext(out IPerson p)
		{
			// With m_tot = 3 and m_cur = 2, 2 >= 2 gives r4eof and the cursor stays put. On an
			// empty index the -1 cursor also gives r4eof.
			if (m_cur >= m_tot-1)
			{
				p = null;
				if(m_deb != null)
				{
					m_deb.Write("\tCGalphaIndex/getNext eof\n");
					m_deb.Flush();
				}
				return GenapiReturnCode.r4eof;
			}
			// Pre-increment moves the cursor before reading.
			p = m_sortedPeople[++m_cur];
			if(m_deb != null)
			{
				m_deb.Write("\tCGalphaIndex/getNext returning {0} [{1}] {2}\n", m_cur, m_sortedPeople[m_cur].ID, m_sortedPeople[m_cur].Name.ToString());
				m_deb.Flush();
			}
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode getr_pe(int recno, out IPerson p)
		{
			p = null;
			// On out-of-range input the cursor is left unchanged.
			if(recno < 0) return GenapiReturnCode.r4bof;
			if(recno >= m_tot) return GenapiReturnCode.r4after;
			p = m_sortedPeople[recno];
			m_cur = recno;
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode getCurrent(out IPerson p)
		{
			p = null;
			if(m_cur >= 0 && m_cur < m_tot)
        	{
        		p = m_sortedPeople[m_cur];
				return GenapiReturnCode.D4OK;
        	}
        	return GenapiReturnCode.r4after;
		}

		public GenapiReturnCode skip(int much)
		{
			// Negative much moves backwards. With m_cur = 1, m_tot = 5 and much = 4, 5 >= 5 gives
			// r4eof and the cursor stays put.
			if(m_cur + much >= m_tot || m_cur + much < 0) return GenapiReturnCode.r4eof;
			m_cur += much;
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode setPosition(double pos)
		{
			if(pos > 1.0) return GenapiReturnCode.r4eof;
			if(pos < 0.0) return GenapiReturnCode.r4bof;
			// Scales the fraction to a record number, truncating: m_tot = 10 and pos = 0.25 give
			// m_cur = 2.
			m_cur = (int)(m_tot*pos);
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode getPosition(out double pos)
		{
			// Inverse of setPosition: the cursor as a fraction of the record count.
			pos = (double)m_cur/(double)m_tot;
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode setCurRec (int curRec)
		{
			if(curRec > m_tot)
				return GenapiReturnCode.r4eof;

			if(curRec < 0) return GenapiReturnCode.r4bof;
			m_cur = curRec;
			return GenapiReturnCode.D4OK;
		}

		public GenapiReturnCode getPrevious(out IPerson p)
		{
			if (m_cur <= 0)
			{
				p = null;
				return GenapiReturnCode.r4bof;
			}
			p = m_sortedPeople[--m_cur];
			return GenapiReturnCode.D4OK;
		}

	//	Get a person by name (string given in XML)
		public GenapiReturnCode getName(string personXML, out IPerson pRet)
		{
		string given, surname, suffix;

			pRet = null;
			pullName(personXML, out given, out surname, out suffix);
		IPersonName name = new TempPersonName(given, surname, suffix);

		//	Because from here on I work with "IPerson" and there isn't a pull_name that returns an IPerson, I create one.
		IPerson person = new TempPerson();

			person.Name = name;

			// When no equal name exists, BinarySearch returns the bitwise complement of the
			// insertion point. For example, -5 becomes 4, the first person sorting after the
			// sought name.
			m_cur = m_sortedPeople.BinarySearch(person, new PersonComparer());
			if(m_cur < 0) m_cur = ~m_cur;

			// The insertion point equals Count when the name sorts after everyone.
			if(m_cur < m_sortedPeople.Count)
			{
				pRet = m_sortedPeople[m_cur];
				if(m_deb != null)
				{
					m_deb.Write("\tCGalphaIndex/getName [{0}] \"{1}/{2}\" -> ", m_cur, given, surname);
					if(pRet != null) m_deb.Write("{0}\n", pRet.Name);
					m_deb.Flush();
				}
				return GenapiReturnCode.D4OK;
			}
			// Past the end, an empty surname or one starting below 'A' gives r4bof; anything else
			// gives r4eof.
			if(surname.Length == 0 || surname[0] < 'A') return GenapiReturnCode.r4bof;
			return GenapiReturnCode.r4eof;
		}


	//	Pull bits out of the name we got from the XML string

		public void pullName(string bufin, out string given, out string surname, out string suffix)
		{
		XmlDocument	xdoc = new XmlDocument();
		XmlElement  personEl = null;
		XmlNode     xNode;
			
			suffix = surname = given = "";
			// Stops the parser from fetching external DTDs or entities.
			xdoc.XmlResolver = null;
			xdoc.LoadXml(bufin);

		//	Skip the XML declaration, if there is one
			xNode = xdoc.FirstChild;
			// The declaration is skipped only when a sibling node follows it.
			if(xNode.NodeType == XmlNodeType.XmlDeclaration)
				if(xNode.NextSibling != null) xNode = xNode.NextSibling;
		
		// The person element is looked up under a persons child first, then directly under the
		// first node.
		XmlElement	personsEl = xNode["persons"];
			if(personsEl != null)
				personEl = personsEl["person"];
			else
				personEl = xNode["person"];
			if(personEl == null)
			{
				if(m_deb != null)
				{
					m_deb.Write("\t'person' node not found\n");
					m_deb.Flush();
				}
				// A missing person or name element leaves all three outputs empty.
				return;
			}

			XmlElement	nameEl = personEl["name"];
			if(nameEl == null)
			{
				if(m_deb != null)
				{
					m_deb.Write("\t'name' node not found\n");
					m_deb.Flush();
				}
				return;
			}
		
			XmlElement	givenEl = nameEl["given"];
			// Only the first child's value is read. An element with no child leaves the field
			// empty.
			if(givenEl != null && givenEl.FirstChild != null)
				given = givenEl.FirstChild.Value;
			else
			{
				if(m_deb != null)
				{
					m_deb.Write("\t'given' node not found\n");
					m_deb.Flush();
				}
			}

			XmlElement	familyEl = nameEl["family"];
			if(familyEl != null && familyEl.FirstChild != null)
				surname = familyEl.FirstChild.Value;
			else
			{
				if(m_deb != null)
				{
					m_deb.Write("\t'family' node not found\n");
					m_deb.Flush();
				}
			}

			XmlElement	suffixEl = nameEl["suffix"];
			if(suffixEl != null && suffixEl.FirstChild != null)
				suffix = suffixEl.FirstChild.Value;
		}
	}
}
