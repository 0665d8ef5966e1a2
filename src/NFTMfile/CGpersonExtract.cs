using System;
using System.Collections.Generic;
using System.Collections;

using System.Xml;

using MyFamily.FTM.Data;
using MyFamily.Shared.Interfaces;

namespace NFTMfile
{
    /// <summary>
    /// Splits one person's XML into fields and queues. excerpt must run before the iterators or
    /// ToString are used, since it creates them.
    /// </summary>
    public class CGpersonExtract
    {
        // An XML extracted and formatted person
        public Queue m_events;
        public IEnumerator m_eventIter;

        public Queue m_childs;
        public IEnumerator m_childIter;
        public System.IO.StreamWriter m_deb;
        public string       m_type;

        // Parents and relationships are Queues of XmlElements
        public Queue m_relationships;
        public IEnumerator m_relationIter;

        public Queue m_parents;
        public IEnumerator m_parentIter;

        public XmlElement m_name;
        public string m_gender;

        public string m_note;

        public PersonID m_id;
        
        public CGpersonExtract()
        {
            m_events=null;
            m_childs=null;
            m_relationships=null;
            m_parents=null;
            m_name=null;
            m_gender="";
            m_note="";
            m_id=(PersonID)0;
            m_deb=null;

            m_name=null;
       }

        public void initEv()
        {
            // Each init method rewinds one iterator so its queue can be walked again from the
            // start.
            m_eventIter.Reset();
        }

        public void initCh()
        {
            m_childIter.Reset();
        }

        public void initRel()
        {
            m_relationIter.Reset();
        }

        public void initPar()
        {
            m_parentIter.Reset();
        }

        /// <summary>
        /// Returns false when persons or person is missing. The queues are still reset first, so no
        /// items from a previous person remain.
        /// </summary>
        public bool excerpt(CGxmlDocument Xperson)
        {
            // Make a CGpersonExtract from a standard XML doc

            m_events=new Queue();
            m_childs=new Queue();
            m_relationships=new Queue();
            m_parents=new Queue();
            m_name=null;
            m_gender="";
            m_note="";
            m_id=(PersonID)0;
            // Until the new queues are filled, the iterators walk them empty, not the last person's.
            m_eventIter=m_events.GetEnumerator();
            m_childIter=m_childs.GetEnumerator();
            m_relationIter=m_relationships.GetEnumerator();
            m_parentIter=m_parents.GetEnumerator();

            XmlElement genderElement;
            XmlNode personsNode;
            XmlNode personNode;
            XmlNode idNode;

            int childID;
            string childString;

            // The first child of the document is taken as the root, so a leading declaration or
            // comment node would be used in its place.
            XmlNode root=Xperson.FirstChild;
            
            personsNode=root["persons"];

            if (personsNode==null) return false;

            personNode=personsNode["person"];

            if (personNode==null) return false;

            idNode=personNode.Attributes.GetNamedItem("id");
            if (idNode!=null)
                m_id=(PersonID)Convert.ToInt32(idNode.Value);
            
            if (m_deb!=null)
            {
               m_deb.Write("Excerpting/{1} ID {0}\n", m_id, m_type);
               m_deb.Flush();
            }
            
            genderElement=personNode["gender"];
            if (genderElement!=null)
                m_gender=genderElement.FirstChild.Value;

            // Comments and text under person fall to the default case. Only the last name, note or
            // gender element found is kept; events, parents, children and relationships all
            // accumulate in document order.
            XmlNode child = personNode.FirstChild;
            
            while (child != null)
            {
                switch (child.Name)
                {
                    case "name":
                        m_name=(XmlElement)child;
                        break;

                    case "event":
                        m_events.Enqueue(child);
                        break;

                    case "note":
                        m_note=child.FirstChild.Value;
                        break;

                    // A parent relationship. This can be dealt with generically
                    case "parent":
                        m_parents.Enqueue(child);
                        break;

                    // A child. Able to extract the child number
                    case "child":
                        // GetAttribute returns an empty string, not null, when id is absent; such a
                        // child is skipped.
                        childString=((XmlElement)child).GetAttribute("id");
                        if (childString != null && childString.Length > 0)
                        {
                            childID=Convert.ToInt32(childString);
                            m_childs.Enqueue(childID);
                        }
                        break;

                    // A spousal relationship. Dealt with non-generically because
                    // of the un-ordering of persons and their spouses. We need a
                    // queryable person (i.e. a NFTMdata type) to do this.
                    case "relationship":
                        m_relationships.Enqueue(child);
                        break;

                    default:
                        break;
                }
                
                child = child.NextSibling;
            }
            
            // The enumerators are taken after the queues are filled. Enqueueing later would make
            // them throw on the next MoveNext.
            m_eventIter=m_events.GetEnumerator();
            m_childIter=m_childs.GetEnumerator();
            m_relationIter=m_relationships.GetEnumerator();
            m_parentIter=m_parents.GetEnumerator();

            return true;
        }

        /// <summary>
        /// Walks all events first, then all relationships, wrapping each in its own reply under the
        /// person id. It returns r4after, with a zero reply, once both are used up.
        /// </summary>
        public GenapiReturnCode nextEvent(out CGxmlDocument evXMLdoc)
        {
            evXMLdoc=new CGxmlDocument();

            if (m_eventIter==null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGpersonExtract/nextEvent m_eventIter is null"); m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
            }

            if (m_eventIter.MoveNext())
            {
                XmlElement xperson=evXMLdoc.writeHeader();
                XmlElement pelem=evXMLdoc.CreateElement("person");
                xperson.AppendChild(pelem);
                pelem.SetAttribute("id", m_id.ToString());

                XmlElement el=(XmlElement)m_eventIter.Current;
                if (el!=null)
                {
                    XmlNode impel = evXMLdoc.ImportNode(el, true);
                    pelem.AppendChild(impel);
                }
                
                return GenapiReturnCode.D4OK;
            }
            
            if (m_relationIter.MoveNext())
            {
                XmlElement xperson=evXMLdoc.writeHeader();
                XmlElement pelem=evXMLdoc.CreateElement("person");
                xperson.AppendChild(pelem);
                pelem.SetAttribute("id", m_id.ToString());

                XmlElement rel=(XmlElement)m_relationIter.Current;
                if (rel!=null)
                {
                    XmlNode impel = evXMLdoc.ImportNode(rel, true);
                    pelem.AppendChild(impel);
                }

                return GenapiReturnCode.D4OK;
            }
            
            evXMLdoc.makeZeroReply();
            return GenapiReturnCode.r4after;
        }

       public XmlElement nextParent()
        {
            // Return the next parent element
            if (!m_parentIter.MoveNext())
                return null;

            return (XmlElement)m_parentIter.Current;
        }

        /// <summary>
        /// Returns 0 when no child is left, so a child id of 0 cannot be told apart from the end.
        /// </summary>
        public int nextChild()
        {
            // Return the next child from here
            if (!m_childIter.MoveNext())
                return 0;

            return (int)m_childIter.Current;
        }

        /// <summary>
        /// Uses the name element and the events, so excerpt must have run. For example,
        /// "Ann Lee (12), birth 1900 York \n".
        /// </summary>
        public override string ToString()
        {
            // OK, we need to put together a string from this person's name even
            // when it might not exist!

            string str="";

            XmlElement nameGiven=m_name!=null ? m_name["given"] : null;
            XmlElement nameFamily=m_name!=null ? m_name["family"] : null;

            if (nameGiven!=null && nameGiven.FirstChild!=null)
                str=nameGiven.FirstChild.Value;
            if (nameFamily!=null && nameFamily.FirstChild!=null)
            {
                if (str.Length>0)
                    str=str.Insert(str.Length, " "); 
                str=str.Insert(str.Length, nameFamily.FirstChild.Value);
            }

            str+=string.Format(" ({0})", m_id);

            // Walks the events with its own iterator, so nextEvent goes on where it was.
            IEnumerator evIter=m_events.GetEnumerator();

            // NOTE: this lists and identifies all events in the extract
            for (bool didev=evIter.MoveNext(); didev; didev=evIter.MoveNext())
            {
                XmlElement ev=(XmlElement)evIter.Current;
                str+=", ";
                XmlElement evWhat=ev["type"];
                if (evWhat!=null)
                    str=str+evWhat.FirstChild.Value+" ";
                evWhat=ev["date"];
                if (evWhat!=null)
                    str=str+evWhat.FirstChild.Value+" ";
                evWhat=ev["place"];
                if (evWhat!=null)
                    str=str+evWhat.FirstChild.Value+" ";
            }
            str=str.Insert(str.Length, "\n");
            
            return str;
        }
    }

    public class CNotes
    {
        public  System.IO.StreamWriter m_deb;

        public CNotes()
        {
            m_deb=null;
        }

        /// <summary>
        /// Joins note texts with no separator, so "a" and "b" become "ab". Returns false only when
        /// the container or its list is null; an empty list gives true and "".
        /// </summary>
        public Boolean getNotes(ref INoteContainer notes, out string noteString)
        {
            // Extract the text of the notes from the incoming note container, append then
            // and return the prepared string

            noteString="";

            if (notes==null || notes.Notes==null)
            {
                if (m_deb != null)
                    {
                       m_deb.Write("\tCNotes/getNotes notes or notes.Notes are null\n"); m_deb.Flush();
                    }
                return false;
            }

            IList<INote> noteList=notes.Notes.GetAll();
            
            if (noteList==null)
            {
                if (m_deb != null)
                    {
                       m_deb.Write("\tCNotes/getNotes notes.Notes.GetAll is null\n"); m_deb.Flush();
                    }
                    return false;
            }

            foreach (INote t_nt in noteList)
            {
                if (t_nt != null && t_nt.Text != null)
                {
                    if (m_deb != null)
                    {
                       m_deb.Write("\tCNotes/getNotes Note {0} {1}\n", t_nt.ID, t_nt.Text); m_deb.Flush();
                    }
                    noteString = noteString + t_nt.Text;
                }
            }

            return true;
        }
    }
}
