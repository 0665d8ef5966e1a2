/*
 * Builds an XML document that describes one person from an IPerson profile. getPerson adds a
 * header and a person element carrying id, pid and recno, then the name and gender, then optional
 * fact events, any father and mother, optional children and optional relationships, each
 * relationship with its own fact events. The getPersonType flags decide which optional sections
 * appear. genEvent and genParent create single elements, and the caller appends them. The public
 * m_deb writer is shared by all methods: when it is set, every step writes a trace line and the
 * finished document is saved to a file. PersonComparer orders persons by lower-cased family name,
 * then by given name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    /// <summary>
    /// Query an MyFamily profile.
    /// </summary>
    public class CGperson
    {
        #region Init
        
        /// <summary>
        /// Starting with no debug writer turns off every trace line and the final save to a file,
        /// so nothing goes to disk until a caller assigns m_deb. m_recno is copied unchanged into
        /// the person element's recno attribute.
        /// </summary>
        public CGperson()
        {
            m_deb = null;
            m_recno = 0; // should be overridden after instantiation
        }
        #endregion Init
        #region Accessors and Mutators
        #endregion Accessors and Mutators
        #region Implementation
        /// <summary>
        /// Builds the event for one of the person's own facts: spouseID 0 adds no spouse element,
        /// and a null rel means citations are counted from the fact itself.
        /// </summary>
        private XmlElement genEvent(ref CGxmlDocument xd, IFact fact, bool bPreferred)
        {
            return
                genEvent(ref xd, fact, 0, bPreferred, null);
        }
        /// <summary>
        /// Creates an event element from xd but does not attach it; the caller decides whether to
        /// append it. Returns null for the special cases below and for empty late-type facts.
        /// bReturn records whether any content child (date, place, spouse, text or relationship)
        /// was added. fact may be null for a relationship with no usable facts, and the element
        /// then has only a type and the optional spouse and relationship children.
        /// </summary>
        private XmlElement genEvent(ref CGxmlDocument xd, IFact fact, int spouseID, bool bPreferred, IRelationship rel)
        {
            XmlElement xel = xd.CreateElement("event");
            bool bReturn = false;
            if (m_deb != null)
            {
                m_deb.Write("CGperson/genEvent:");
                if (fact != null)
                    m_deb.Write( " fact.ID = {0}", fact.ID);
                if (rel != null )
                    m_deb.Write(" rel.ID = {0}", rel.ID);
                m_deb.Write("\n");
                m_deb.Flush();
            }
            int nCitations = 0;
            // When a relationship is given, its citation count is used even if a fact is also
            // given, so every event built from one relationship's facts reports the same citation
            // count.
            if (rel != null)
            {
                nCitations = rel.Citations.Count;
            }
            else
            if ( fact != null )
            {
                nCitations = fact.Citations.Count;
            }
            if (m_deb != null)
            {
                m_deb.Write("CGperson/genEvent: citaCount = {0}\n", nCitations);
                m_deb.Flush();
            }
            // special cases
            if (fact != null)
            {
                // Christening and baptism facts without citations produce no event. A TAG-type
                // fact whose type text is "_TAG" or "_UID" is dropped whatever it holds.
                switch (fact.Type.ID)
                {
                    case FactTypeID.CHI:
                    case FactTypeID.BAP:
                        if (nCitations == 0)
                            return null;
                        break;
                    case FactTypeID.TAG:
                        if (fact.Type.ToString() == "_TAG" || fact.Type.ToString() == "_UID")
                            return null;
                        break;
                }
            }
            // Relationship-only events (fact null) get no id attribute, and the citations
            // attribute appears only for a positive count.
            if (fact != null)
                xel.SetAttribute("id", fact.ID.ToString());
            if (nCitations > 0)
                xel.SetAttribute("citations", nCitations.ToString());
            // The preferred attribute is written only when true, so its value is always bool's
            // string form "True"; a missing attribute means not preferred.
            if (bPreferred)
                xel.SetAttribute("preferred", bPreferred.ToString());
            XmlElement xml_type;
            XmlText textype;
            // For a real fact, val holds the string form of the type ID and the element text holds
            // the type's own string. With no fact, the type text is the literal "Marriage" and no
            // val attribute is set.
            if (fact != null)
            {
                xml_type = xd.CreateElement("type");
                xml_type.SetAttribute("val", fact.Type.ID.ToString());
                textype = xd.CreateTextNode(fact.Type.ToString());
                xml_type.AppendChild(textype);
                xel.AppendChild(xml_type);
            }
            else
            {
                xml_type = xd.CreateElement("type");
                textype = xd.CreateTextNode("Marriage");
                xml_type.AppendChild(textype);
                xel.AppendChild(xml_type);
            }
            // Date
            if (fact != null && fact.Date != null)
            {
                // The date is split into day, month and year child elements, each holding the
                // string form of that part of fact.Date as given.
                XmlElement xel_date = xd.CreateElement("date");
                XmlElement xel_day = xd.CreateElement("day");
                XmlText txtday = xd.CreateTextNode(fact.Date.Day.ToString());
                xel_day.AppendChild(txtday);
                xel_date.AppendChild(xel_day);
                XmlElement xel_month = xd.CreateElement("month");
                XmlText txtmonth = xd.CreateTextNode(fact.Date.Month.ToString());
                xel_month.AppendChild(txtmonth);
                xel_date.AppendChild(xel_month);
                XmlElement xel_year = xd.CreateElement("year");
                XmlText txtyear = xd.CreateTextNode(fact.Date.Year.ToString());
                xel_year.AppendChild(txtyear);
                xel_date.AppendChild(xel_year);
                xel.AppendChild(xel_date);
                bReturn = true;
            }
            // Place
            if (fact != null && fact.Place != null)
            {
                // The place element carries the place name as text and the place ID as an id
                // attribute.
                XmlElement xel_place = xd.CreateElement("place");
                XmlText txtplace = xd.CreateTextNode(fact.Place.Name.ToString());
                xel_place.AppendChild(txtplace);
                xel_place.SetAttribute("id", fact.Place.ID.ToString());
                xel.AppendChild(xel_place);
                bReturn = true;
            }
            // Spouse
            if (spouseID != 0)
            {
                XmlElement xel_spouse = xd.CreateElement("spouse");
                xel_spouse.SetAttribute("id", spouseID.ToString());
                xel.AppendChild(xel_spouse);
                bReturn = true;
            }
            // Text
            if (fact != null && fact.Text != null && fact.Text.Length > 0)
            {
                XmlElement xel_text = xd.CreateElement("text");
                XmlText textext = xd.CreateTextNode(fact.Text);
                xel_text.AppendChild(textext);
                xel.AppendChild(xel_text);
                bReturn = true;
            }

            // Relationship
            if (rel != null && rel.ID > 0)
            {
                XmlElement xel_relationship = xd.CreateElement("relationship");
                xel_relationship.SetAttribute("id", rel.ID.ToString());
                xel.AppendChild(xel_relationship);
                bReturn = true;
            }

            // skip?
            if (fact != null && fact.Type.ID > FactTypeID.TAG && !bReturn)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/genEvent skipped type {0} \"{1}\"\n", fact.ID, fact.ToString());
                    m_deb.Flush();
                }
                return null;
            }
            return xel;
        }

        /// <summary>
        /// Builds a parent element with the parent's id, pid and gender. The parent is dereferenced
        /// directly, so callers must pass a non-null person.
        /// </summary>
        private XmlElement genParent(ref CGxmlDocument xd, IPerson parent)
        {
            XmlElement xel = xd.CreateElement("parent");
            xel.SetAttribute("id", parent.ID.ToString());
            xel.SetAttribute("pid", parent.PID.ToString());
            XmlElement xel_gender = xd.CreateElement("gender");
            XmlText text = xd.CreateTextNode(parent.Sex.ToString());
            xel_gender.AppendChild(text);
            xel.AppendChild(xel_gender);
            return xel;
        }

        // used to do a GetPerson and build XML

        /// <summary>
        /// This is the Service function, where the XML is built.
        /// Everything else is a helper function
        /// </summary>
        public GenapiReturnCode getPerson(
                                        IPerson p,           // INPUT
                                        out CGxmlDocument personXMLdoc)          // OUTPUT
        {
            // Uses getPersonType.BASIC as the section flags.
            return getPerson(p, out personXMLdoc, getPersonType.BASIC);
        }

        /// <summary>
        /// personXMLdoc is set to null first, so on a null person the caller gets no document and
        /// GenapiReturnCode.r4after. Otherwise a new document is always returned with D4OK. type is
        /// a set of flags, tested with bitwise AND for each optional section.
        /// </summary>
        public GenapiReturnCode getPerson(
                                        IPerson p,           // INPUT
                                        out CGxmlDocument personXMLdoc,          // OUTPUT
                                        getPersonType type)                 // INPUT
        {

            // Caps each preferred-ID list at 40 entries. Preferred items beyond the fortieth are
            // not stored and so are written without the preferred attribute.
            const int NF = 40; // Number of Facts
            personXMLdoc = null;

            if (p == null)
            {
                return GenapiReturnCode.r4after;
            }

            personXMLdoc = new CGxmlDocument();

            // The person element hangs under whatever element writeHeader returns, and every later
            // section is appended to the person element.
            XmlElement personNode = personXMLdoc.writeHeader();
            XmlElement xel = personXMLdoc.CreateElement("person");
            personNode.AppendChild(xel);

            xel.SetAttribute("id", p.ID.ToString());
            xel.SetAttribute("pid", p.PID.ToString());
            xel.SetAttribute("recno", m_recno.ToString());
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson type {3} doing ID={0}, recno={2} {1}\n", p.ID, p.Name, m_recno, type);
                m_deb.Flush();
            }

            // name processing
            XmlElement xel_name = personXMLdoc.CreateElement("name");
            // The name element is always appended. It is empty when Name is null or when every
            // part is null or has zero length, and each part that has text adds one child in the
            // order given, family, suffix.
            if (p.Name != null)
            {
                if (p.Name.GivenName != null && p.Name.GivenName.Length > 0)
                {
                    XmlElement xel_given = personXMLdoc.CreateElement("given");
                    XmlText txtgiven = personXMLdoc.CreateTextNode(p.Name.GivenName);
                    xel_given.AppendChild(txtgiven);
                    xel_name.AppendChild(xel_given);
                }
                if (p.Name.FamilyName != null && p.Name.FamilyName.Length > 0)
                {
                    XmlElement xel_family = personXMLdoc.CreateElement("family");
                    XmlText txtfamily = personXMLdoc.CreateTextNode(p.Name.FamilyName);
                    xel_family.AppendChild(txtfamily);
                    xel_name.AppendChild(xel_family);
                }
                if (p.Name.NameSuffix != null && p.Name.NameSuffix.Length > 0)
                {
                    XmlElement xel_suffix = personXMLdoc.CreateElement("suffix");
                    XmlText txtsuffix = personXMLdoc.CreateTextNode(p.Name.NameSuffix);
                    xel_suffix.AppendChild(txtsuffix);
                    xel_name.AppendChild(xel_suffix);
                }
            }
            xel.AppendChild(xel_name);

            // gender processing
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson gender {0}\n", p.Sex);
                m_deb.Flush();
            }
            XmlElement xel_gender = personXMLdoc.CreateElement("gender");
            XmlText txtgender = personXMLdoc.CreateTextNode(p.Sex.ToString());
            xel_gender.AppendChild(txtgender);
            xel.AppendChild(xel_gender);
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson done gender\n");
                m_deb.Flush();
            }

            // facts processing
            if ((type & getPersonType.EVENTS) != 0)
            {
                /// processing Facts
                FactID[] preferredFacts = new FactID[NF];
                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson did 'new FactID'\n");
                    m_deb.Flush();
                }
                int npref = 0;
                if (p.Facts != null)
                {
                    // preferred first
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGperson/getPerson before 'p.Facts.GetPreferred'\n");
                        m_deb.Flush();
                    }
                    // An exception while reading preferred facts is caught and only traced. IDs
                    // collected before the throw stay in the list, and all facts are still written
                    // below, just without preferred marks for the rest.
                    try
                    {
                        foreach (IFact pfd in p.Facts.GetPreferred())
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\tCGperson/getPerson in 'p.Facts.GetPreferred' loop\n");
                                m_deb.Flush();
                            }
                            if (npref < NF)
                                preferredFacts[npref++] = pfd.ID;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("Exception caught at p.Facts.GetPreferred is {0}\n", ex.Message);
                            m_deb.Flush();
                        }
                    }
                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGperson/getPerson before 'p.Facts.GetAll'\n");
                        m_deb.Flush();
                    }
                    // Each fact is looked up in the preferred list by a linear search. For
                    // example, with preferred IDs {5, 9}, fact 9 is written with preferred="True"
                    // and fact 7 without it. Null entries are skipped, and null results from
                    // genEvent are not appended.
                    foreach (IFact fd in p.Facts.GetAll())
                    {
                        bool bPreferred = false;
                        if (fd == null)
                            continue;
                        // preferred?
                        for (int i = 0; i < npref && i < NF; i++)
                        {
                            if (preferredFacts[i] == fd.ID)
                            {
                                bPreferred = true;
                                break;
                            }
                        }
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCGperson/getPerson got fact {0} {1} {2}\n", fd.ID, fd.Type.ToString(), fd.ToString());
                            m_deb.Flush();
                        }
                        XmlElement xmlEvent = genEvent(ref personXMLdoc, fd, bPreferred);
                        if (xmlEvent != null)
                            xel.AppendChild(xmlEvent);
                        if (m_deb != null)
                        {
                            m_deb.Write("CGperson/getPerson: returned from genEvent\n");
                            m_deb.Flush();
                        }
                    } // foreach fact
                    if (m_deb != null)
                    {
                        m_deb.Write("CGperson/getPerson: after \"foreach (fact)\"\n");
                        m_deb.Flush();
                    }
                }
            } // facts requested
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson after 'if (p.Facts != null)'\n");
                m_deb.Flush();
            }

            // parents
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson before parents\n");
                m_deb.Flush();
            }
            // Parents are added whenever present, whatever the flags, father before mother, after
            // any person fact events.
            if (p.Father != null)
                xel.AppendChild(genParent(ref personXMLdoc, p.Father));

            if (p.Mother != null)
                xel.AppendChild(genParent(ref personXMLdoc, p.Mother));
            if (m_deb != null)
            {
                m_deb.Write("\tCGperson/getPerson after parents\n");
                m_deb.Flush();
            }

            // children
            if ((type & getPersonType.CHILDREN) != 0)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson children\n");
                    m_deb.Flush();
                }
                // Each child adds one child element holding only that child's id and pid, with no
                // name or events.
                foreach (IChild child in p.GetChildren())
                {
                    XmlElement xel_child = personXMLdoc.CreateElement("child");
                    xel_child.SetAttribute("id", child.Person.ID.ToString());
                    xel_child.SetAttribute("pid", child.Person.PID.ToString());
                    xel.AppendChild(xel_child);
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson child {0}\n",
                        child.Person.ID);
                        m_deb.Flush();
                    }
                } // children
            }

            // spouses
            if ((type & getPersonType.RELATIONSHIPS) != 0)
            {
                // Only the single preferred relationship is looked up, so at most one ID is ever
                // stored in this array.
                RelationshipID[] preferredRelationships = new RelationshipID[NF];
                int npref = 0;

                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson GetPreferredRelationship\n");
                    m_deb.Flush();
                }
                IRelationship pref = p.GetPreferredRelationship();
                if (pref != null)
                {
                    if (npref < NF)
                        preferredRelationships[npref++] = pref.ID;
                }
                if (m_deb != null)
                {
                    m_deb.Write("\tCGperson/getPerson relationships\n");
                    m_deb.Flush();
                }
                foreach (IRelationship relationship in p.GetRelationships())
                {
                    int spouseOrder = ((MyFamily.FTM.Data.FtmRelationship)relationship).SpouseOrderForSecondary;
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson We're in 'foreach'\n");
                        m_deb.Flush();
                    }

                    int nCitations = 0;
                    if (relationship.Citations != null)
                        nCitations = relationship.Citations.Count;
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'citaCount'\n");
                        m_deb.Flush();
                    }

                    XmlElement xel_relationship = personXMLdoc.CreateElement("relationship");
                    xel_relationship.SetAttribute("id", relationship.ID.ToString());
                    // The nature element's tag name is the string form of relationship.Nature, so
                    // its name varies with the nature value rather than being fixed.
                    XmlElement xel_nature = personXMLdoc.CreateElement(relationship.Nature.ToString());
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'relationship.Nature = {0}'\n",
                                        relationship.Nature.ToString());
                        m_deb.Flush();
                    }
                    IPerson other; // the spouse
                    // Picks the spouse as the side that is not the person. If the person is
                    // Primary, other is Secondary; in every other case other is Primary, which may
                    // be null.
                    if (relationship.Primary != null && relationship.Primary.ID == p.ID)
                        other = relationship.Secondary;
                    else
                        other = relationship.Primary;
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson after 'relationship.Secondary'\n");
                        m_deb.Flush();
                    }
                    if (m_deb != null)
                    {
                        m_deb.Write("\t\tCGperson/getPerson relationship ID {0}", relationship.ID);
                        if (other != null)
                            m_deb.Write(" other ID {0}\n", other.ID);
                        m_deb.Write("\n");
                        m_deb.Flush();
                    }
                    // The relationship element, with its nature child holding the spouse's id and
                    // pid, is appended only when a spouse is known. Events built below are
                    // appended either way.
                    if (other != null)
                    {
                        xel_nature.SetAttribute("id", other.ID.ToString());
                        xel_nature.SetAttribute("pid", other.PID.ToString());
                        xel_relationship.AppendChild(xel_nature);
                        xel.AppendChild(xel_relationship);
                    }

                    // processing Facts
                    if (relationship.Facts != null && relationship.Facts.Count > 0)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("\t\t\tCGperson/getPerson relationship.Facts != null\n");
                            m_deb.Flush();
                        }
                        FactID[] preferredFacts = new FactID[NF];
                        int nPreferredFacts = 0;
                        foreach (IFact eDatum in relationship.Facts.GetPreferred())
                        {
                            if (nPreferredFacts < NF)
                                preferredFacts[nPreferredFacts++] = eDatum.ID;
                        }
                        IList<IFact> facts = relationship.Facts.GetAll();
                        if (facts != null && facts.Count > 0)
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\t\t\tCGperson/getPerson facts.Count {0}\n", facts.Count);
                                m_deb.Flush();
                            }
                            foreach (IFact fd in facts)
                            {
                                if (m_deb != null)
                                {
                                    m_deb.Write("\t\t\t\tCGperson/getPerson got relationship {0} fact {1} {2} {3}\n", (int)relationship.ID,
                                    fd.ID, fd.Type.ToString(), fd.ToString());
                                    m_deb.Flush();
                                }
                                // When there is no spouse, a default PersonID is cast to int and
                                // passed as the spouse ID.
                                PersonID pid = new PersonID();
                                if (other != null)
                                    pid = other.ID;
                                bool bPreferred = false;
                                for (int i = 0; i < nPreferredFacts; i++)
                                {
                                    if (preferredFacts[i] == fd.ID)
                                    {
                                        bPreferred = true;
                                        break;
                                    }
                                }
                                // Passing the relationship makes genEvent take citations from the
                                // relationship and add a relationship element when its ID is
                                // positive.
                                XmlElement xmlEvent = genEvent(ref personXMLdoc, fd, (int)pid, bPreferred, relationship);
                                if (xmlEvent != null)
                                    xel.AppendChild(xmlEvent);
                            }
                        } // facts != null
                        else
                        {
                            if (m_deb != null)
                            {
                                m_deb.Write("\t\t\tCGperson/getPerson 'facts = null' or facts.Count = {2}  other.ID {0} relationship.ID {1}\n",
                                                other != null ? (int)other.ID : 0, relationship.ID, facts != null ? facts.Count : 0);
                                m_deb.Flush();
                            }
                            // Reached when Facts reports a count but GetAll yields null or an
                            // empty list. A single fact-less event is emitted, typed "Marriage",
                            // with the spouse and the relationship.
                            XmlElement xmlEvent = genEvent(ref personXMLdoc, null, other != null ? (int)other.ID : 0, false, relationship);
                            if (xmlEvent != null)
                                xel.AppendChild(xmlEvent);
                        }
                    } // relationship facts != null
                    else
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("\t\t\tCGperson/getPerson relationship.Facts = null or .Count = 0\n");
                            m_deb.Flush();
                        }
                    }
                } //spouses
            }

            // With debugging on, the finished document is also saved to a file named after the
            // person's ID. This save happens after all sections are built and before the return.
            if (m_deb != null)
            {
                string file = "C:\\temp\\FTM-" + p.ID.ToString() + ".XML";
                personXMLdoc.Save(file);
            }

            return GenapiReturnCode.D4OK;
        }
        #endregion Implementation		

        #region Data
        /// <summary>
        /// debug diskout file
        /// </summary>
        public StreamWriter m_deb;
        /// <summary>
        /// Written as the person element's recno attribute on every getPerson call, so callers set
        /// it per record before calling.
        /// </summary>
        public int m_recno;
        #endregion Data
    }

    /// <summary>
    /// Dedicated class for the sake of sorting by last name/first name of a person
    /// </summary>
    public class PersonComparer : IComparer<IPerson>
    {
        /// <summary>
        /// Null-aware string order: two nulls are equal, a null sorts before any non-null string,
        /// and two non-null strings use string.CompareTo.
        /// </summary>
        public int compareNulls(ref string astr, ref string bstr)
        {
            if (astr == null)
            {
                if (bstr == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (bstr == null)
                    return 1;
                else
                    return astr.CompareTo(bstr);
            }
        }

        #region IComparer<IPerson> Members

        /// <summary>
        /// Compares lower-cased family names first and falls back to lower-cased given names only
        /// on a tie. A null person, a null Name or a null part counts as a null string and sorts
        /// first. For example, "Smith, ann" against "smith, Bob" ties on "smith", then "ann" before
        /// "bob" gives a negative result.
        /// </summary>
        public int Compare(IPerson a, IPerson b)
        {
            string afamily, bfamily;
            if (a != null && a.Name != null && a.Name.FamilyName != null)
                afamily = a.Name.FamilyName.ToLower();
            else
                afamily = null;
            if (b != null && b.Name != null && b.Name.FamilyName != null)
                bfamily = b.Name.FamilyName.ToLower();
            else
                bfamily = null;
            int k = compareNulls(ref afamily, ref bfamily);
            if (k != 0)
                return k;
            else
            {
                string agiven, bgiven;
                if (a != null && a.Name != null && a.Name.GivenName != null)
                    agiven = a.Name.GivenName.ToLower();
                else
                    agiven = null;
                if (b != null && b.Name != null && b.Name.GivenName != null)
                    bgiven = b.Name.GivenName.ToLower();
                else
                    bgiven = null;
                return compareNulls(ref agiven, ref bgiven);
            }
        }

        #endregion
    }
} // NFTMfile
