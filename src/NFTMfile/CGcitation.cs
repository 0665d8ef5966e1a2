/*
 * Gathers the source citations attached to one fact, either a fact of a person or a fact of one of
 * that person's relationships, and answers them one at a time as XML documents. getCitations fills
 * a queue of CGcitation records and opens an iterator on it. getNextCitation advances that
 * iterator. The citation-ID overload of formatCitation moves the iterator onto a given citation,
 * and it queues again first when asked about a different person or fact. Both paths end in the
 * CGcitation overload of formatCitation, which builds the event, citation, source and repository
 * elements. The stored person and fact IDs and the iterator are state shared by all these methods,
 * and getNextCitation relies on getCitations having filled the queue first.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using System.Xml;
using MyFamily.FTM.Data;
using MyFamily.Shared.Interfaces;

namespace NFTMfile 
{
    /// <summary>
    /// One citation kept together with the fact it hangs off, so the fact can be written out beside
    /// the citation without looking the fact up again.
    /// </summary>
    class CGcitation
    {
        /// <summary>
        /// The fact type rendered as text by queueCit; it becomes the text of the type element in
        /// the reply.
        /// </summary>
        public string           m_factDesc;
        public FactID           m_factID;
        public ICitation        m_cit;

        /// <summary>
        /// Written as the val attribute of the type element.
        /// </summary>
        public FactTypeID       m_factType;

	    /// <summary>
	    /// 0 when the fact is one of the person's own, otherwise the relationship the fact belongs
	    /// to.
	    /// </summary>
	    public RelationshipID   m_relID;
    }

    class CGsourceCitations
    {
        // Location of source citations
        public Queue        m_citations;
        /// <summary>
        /// Cursor over m_citations; it stays null until getCitations has run, and its position is
        /// what getNextCitation and formatCitation move.
        /// </summary>
        public IEnumerator  m_citaIter;

        /// <summary>
        /// Together with m_factID, records which person and fact the queue holds; formatCitation
        /// compares against both to decide whether to queue again, and the reply uses m_personID as
        /// the person id.
        /// </summary>
        private PersonID    m_personID;
        private FactID      m_factID;

        public RelationshipID m_relID;

        /// <summary>
        /// Optional debug log; every write to it is guarded by a null check and flushed at once.
        /// </summary>
        public System.IO.StreamWriter m_deb;
        
        /// <summary>
        /// The iterator is left null here, and formatCitation checks for that case.
        /// </summary>
        public CGsourceCitations()
        {
            m_citations=null;
            m_personID=(PersonID)0;
            m_factID=(FactID)0;
            m_deb=null;
   
    	    m_relID=(RelationshipID)0;
        }

        /// <summary>
        /// Puts the cursor before the first citation, so the next MoveNext lands on it.
        /// </summary>
        private void initCit()
        {
            m_citaIter.Reset();
        }

        /// <summary>
        /// The ref parameter shadows the field of the same name; getCitations passes the field, so
        /// citations are appended to its fresh queue, one CGcitation per citation in GetAll order.
        /// </summary>
        public void queueCit(IFact fact, RelationshipID relID, ref Queue m_citations)
        {
            // Get the citations of the fact to a queue
            IList<ICitation> citeList=fact.Citations.GetAll();
            foreach (ICitation t_cit in citeList)
            {
                CGcitation cit=new CGcitation();
                cit.m_cit       = t_cit;
                cit.m_factID    = fact.ID;
                cit.m_factDesc  = fact.Type.ToString();
                cit.m_factType  = fact.Type.ID;
                cit.m_relID     = relID;
                
                m_citations.Enqueue(cit);
            }
        }

        /// <summary>
        /// Queues the citations of the fact factID: one of p's own facts when relID is 0, else a
        /// fact of p's relationship relID. Answers the first of them, as getNextCitation does.
        /// </summary>
        public GenapiReturnCode getCitations(IPerson p, FactID factID, RelationshipID relID, out CGxmlDocument citXMLdoc)
        {
            // Stored before any queuing so that later formatCitation calls can tell whether the
            // same fact is being asked about again.
            m_personID=p.ID;
            m_factID=factID;
            m_relID=relID;
            // A fresh queue on each call, so citations of a previously requested fact never mix
            // in.
            m_citations=new Queue();

            // relID 0 selects the person's own facts; any other value searches only the
            // relationship with that ID.
            if (relID==0)
            {
                foreach (IFact fact in p.Facts.GetAll())
                    if (fact.ID==factID)
                        queueCit(fact, relID, ref m_citations);
            }
            else
            {
                foreach (IRelationship rel in p.GetRelationships())
                    if (rel.ID==relID)
                        foreach (IFact fact in rel.Facts.GetAll())
                            if (fact.ID==factID)
                                queueCit(fact, relID, ref m_citations);
            }

            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/getCitations {0} citations for factID {1} relID {2}\n", m_citations.Count, factID, relID); m_deb.Flush();
            }

            // The enumerator is taken only after the queue is filled, because a Queue enumerator
            // becomes invalid once the queue changes. It starts before the first element.
            m_citaIter=m_citations.GetEnumerator();
            // Moves onto the first citation, so the caller receives it from this same call; with
            // none queued the caller gets the zero reply and r4after.
            return getNextCitation(out citXMLdoc);
        }

        /// <summary>
        /// Each call advances the shared cursor by one and formats the citation it lands on.
        /// </summary>
        public GenapiReturnCode getNextCitation(out CGxmlDocument citXMLdoc)
        {
            // Are we done, or is this the first call to this function
            if (m_citations.Count==0 || !m_citaIter.MoveNext())
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/getNextCitation No more citations\n"); m_deb.Flush();
                }
                // Even at the end the caller gets a document, the zero reply, alongside r4after.
                citXMLdoc=new CGxmlDocument();
                citXMLdoc.makeZeroReply();
                return GenapiReturnCode.r4after;
            }

            CGcitation cit=(CGcitation)m_citaIter.Current;
            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/getNextCitation got citation ID {0} for factID {1}\n", cit.m_cit.ID, cit.m_factID); m_deb.Flush();
            }
            return formatCitation(ref cit, out citXMLdoc);
        }

        /// <summary>
        /// Answers citation citID of the given fact and leaves the shared cursor on it, so a later
        /// getNextCitation continues with the citation after it.
        /// </summary>
        public GenapiReturnCode formatCitation(IPerson p, FactID factID, RelationshipID relID, SourceID citID, out CGxmlDocument citXMLdoc)
        {
			bool found=false;

            CGcitation cit=null;

			// Another fact or person than getCitations last queued: queue that fact's citations.
			if (factID!=m_factID || p.ID!=m_personID)
			{
               // Queuing again leaves the cursor on the first citation; the document this call
               // produces is replaced below.
               getCitations(p, factID, relID, out citXMLdoc);
			}

            // Reached only when getCitations has never run, that is when the first request names
            // the same person and fact IDs the constructor set, both 0.
            if (m_citaIter==null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation m_citaIter is null\n"); m_deb.Flush();
                }
                citXMLdoc=null;
                return GenapiReturnCode.r4after;   // must have had citations before
            }

            try
            {
                // Current throws InvalidOperationException when the cursor sits before the first
                // citation or after the last.
                cit=(CGcitation)m_citaIter.Current;
            }
                // Don't feel so good about this ...
            catch (System.InvalidOperationException)
            {
                // The caught case falls through to the full rescan below with cit null.
                m_citaIter.Reset();
                cit=null;
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation caught\n"); m_deb.Flush();
                }
            }

			// Went past the end, or removed from event and is an undesired citation
			if (cit==null || cit.m_cit.ID!=citID)
			{
				// Rescan from the start. Example: the queue holds citations 5, 7 and 9, the cursor
				// is on 5 and citID is 9; the loop visits 5 and 7, stops on 9 with found set, and
				// the cursor stays on 9.
				m_citaIter.Reset();
				for (; m_citaIter.MoveNext();)
				{
					cit=(CGcitation)m_citaIter.Current;
				
                    if (cit==null)
                    {
                        if (m_deb != null)
                        {
                            m_deb.Write("\tCGsourceCitations/formatCitation cit is null\n"); m_deb.Flush();
                        }
                        citXMLdoc=null;
                        return GenapiReturnCode.r4after;   // must have had citations before
                    }

                    if (m_deb != null)
                    {
                        m_deb.Write("\tCGsourceCitations/formatCitation comparing cit.m_cit.ID {0} to citID {1}\n", 
                            cit.m_cit.ID, citID); m_deb.Flush();
						
                    }
                    
                    if (cit.m_cit.ID==citID)
					{
						found=true;
						break;
					}
				}
			}
			else 
			{
				// The cursor is already on the requested citation, so no scan is needed.
				if (cit.m_cit.ID==citID)
					found=true;
			}

			// found is set only when an id matches, so not finding citID gives a null document
			// and r4after.
			if (!found)
			{
				// After a failed scan the cursor is past the end, so a following getNextCitation
				// also returns r4after.
				citXMLdoc=null;
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation no match found\n"); m_deb.Flush();
                }
                return GenapiReturnCode.r4after;
			}

            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/formatCitation got citation ID {0} factID {1}\n", cit.m_cit.ID, cit.m_factID); m_deb.Flush();
            }

            return formatCitation(ref cit, out citXMLdoc);
        }

        /// <summary>
        /// Builds the reply for one citation, nesting the event, citation and source under the
        /// person element. Optional children are written only for non-null values. A null cit gives
        /// r4after and a null document.
        /// </summary>
        public GenapiReturnCode formatCitation(ref CGcitation cit, out CGxmlDocument citXMLdoc)
        {
            if (m_deb != null)
            {
                m_deb.Write("\tCGsourceCitations/formatCitation[2]\n"); m_deb.Flush();
            }
            if (cit==null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("\tCGsourceCitations/formatCitation[2] cit is null\n"); m_deb.Flush();
                }
                citXMLdoc=null;
                return GenapiReturnCode.r4after;
            }
            citXMLdoc = new CGxmlDocument();
            // The person id is the one getCitations stored.
            XmlElement xperson = citXMLdoc.makeIDreply((int)m_personID);
            XmlElement eventList = citXMLdoc.CreateElement("event");
            eventList.SetAttribute("id", cit.m_factID.ToString());
            xperson.AppendChild(eventList);

            // The type element is written only when queueCit stored a description.
            if (cit.m_factDesc != null)
            {
                XmlElement evType = citXMLdoc.CreateElement("type");
                evType.SetAttribute("val", cit.m_factType.ToString());

                XmlText typeStr = citXMLdoc.CreateTextNode(cit.m_factDesc);
                evType.AppendChild(typeStr);
                eventList.AppendChild(evType);
            }

            // Let's hang the citation off the event
            XmlElement citationElement = citXMLdoc.CreateElement("citation");
            citationElement.SetAttribute("id", cit.m_cit.ID.ToString());
            eventList.AppendChild(citationElement);

            // Citation
            XmlElement formatted = citXMLdoc.CreateElement("formatted");
            XmlText formattedText;
            // The formatted element carries the citation's own ToString rendering and is always
            // present.
            formattedText = citXMLdoc.CreateTextNode(cit.m_cit.ToString());
            formatted.AppendChild(formattedText);
            citationElement.AppendChild(formatted);

            if (cit.m_cit.CitationText != null)
            {
                XmlElement citText = citXMLdoc.CreateElement("text");
                XmlText citTextText = citXMLdoc.CreateTextNode(cit.m_cit.CitationText);
                citText.AppendChild(citTextText);
                citationElement.AppendChild(citText);
            }

            if (cit.m_cit.Location != null)
            {
                // The citation's Location goes into the detail element.
                XmlElement detail = citXMLdoc.CreateElement("detail");
                XmlText detailText = citXMLdoc.CreateTextNode(cit.m_cit.Location);
                detail.AppendChild(detailText);
                citationElement.AppendChild(detail);
            }

            XmlElement source = citXMLdoc.CreateElement("source");
            // The source record's id is always written; its fields are written only when non-null.
            source.SetAttribute("id", cit.m_cit.Master.ID.ToString());
            citationElement.AppendChild(source);

            if (cit.m_cit.Master.Author != null)
            {
                XmlElement author = citXMLdoc.CreateElement("author");
                XmlText authorText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Author);
                author.AppendChild(authorText);
                source.AppendChild(author);
            }

            if (cit.m_cit.Master.Title != null)
            {
                XmlElement title = citXMLdoc.CreateElement("title");
                XmlText titleText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Title);
                title.AppendChild(titleText);
                source.AppendChild(title);
            }

            if (cit.m_cit.Master.Comment != null)
            {
                XmlElement comment = citXMLdoc.CreateElement("comment");
                XmlText commentText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Comment);
                comment.AppendChild(commentText);
                source.AppendChild(comment);
            }

            if (cit.m_cit.Master.CallNumber != null)
            {
                XmlElement call_no = citXMLdoc.CreateElement("call_no");
                XmlText call_noText = citXMLdoc.CreateTextNode(cit.m_cit.Master.CallNumber);
                call_no.AppendChild(call_noText);
                source.AppendChild(call_no);
            }

            // publish is appended even when none of publisher, date or location is set, so it can
            // be empty.
            XmlElement publish = citXMLdoc.CreateElement("publish");

            source.AppendChild(publish);

            if (cit.m_cit.Master.PublisherName != null)
            {
                XmlElement publisher = citXMLdoc.CreateElement("publisher");
                XmlText publisherText = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublisherName);
                publisher.AppendChild(publisherText);
                publish.AppendChild(publisher);
            }

            if (cit.m_cit.Master.PublishDate != null)
            {
                XmlElement date = citXMLdoc.CreateElement("date");
                XmlText dateText = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublishDate);
                date.AppendChild(dateText);
                publish.AppendChild(date);
            }

            if (cit.m_cit.Master.PublisherLocation != null)
            {
                XmlElement location = citXMLdoc.CreateElement("location");
                XmlText locationText = citXMLdoc.CreateTextNode(cit.m_cit.Master.PublisherLocation);
                location.AppendChild(locationText);
                publish.AppendChild(location);
            }

            // The repository element and its id appear only when the source names a repository.
            if (cit.m_cit.Master.Repository != null)
            {
                XmlElement repository = citXMLdoc.CreateElement("repository");
                repository.SetAttribute("id", cit.m_cit.Master.Repository.ID.ToString());
                source.AppendChild(repository);

                if (cit.m_cit.Master.Repository.Address != null)
                {
                    XmlElement address = citXMLdoc.CreateElement("address");
                    XmlText addressText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Address);
                    address.AppendChild(addressText);
                    repository.AppendChild(address);
                }

                if (cit.m_cit.Master.Repository.Email != null)
                {
                    XmlElement email = citXMLdoc.CreateElement("email");
                    XmlText emailText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Email);
                    email.AppendChild(emailText);
                    repository.AppendChild(email);
                }

                if (cit.m_cit.Master.Repository.Name != null)
                {
                    XmlElement name = citXMLdoc.CreateElement("name");
                    XmlText nameText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Name);
                    name.AppendChild(nameText);
                    repository.AppendChild(name);
                }

                if (cit.m_cit.Master.Repository.Phone != null)
                {
                    XmlElement phone = citXMLdoc.CreateElement("phone");
                    XmlText phoneText = citXMLdoc.CreateTextNode(cit.m_cit.Master.Repository.Phone);
                    phone.AppendChild(phoneText);
                    repository.AppendChild(phone);
                }
            }              

            return GenapiReturnCode.D4OK;
        }
    }

    class CGenapiX {
    }
}
