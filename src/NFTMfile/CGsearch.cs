/*
 * Finds the people whose given and family names contain the search terms, ignoring case, and hands
 * them out one at a time. performSearch reads the terms from the name element of a person-shaped
 * search document through CGpersonExtract. It then filters the data service's people with
 * CompareCriteria and keeps an iterator over the result. getFirstMatch and getNextMatch walk that
 * iterator, so performSearch must run before them.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using MyFamily.FTM.Data;
using MyFamily.Shared.Interfaces;
using System.Xml;


namespace NFTMfile
{
    class CGsearch

    {
        // Searching
        private CGpersonExtract m_searchEx;
        public IEnumerator m_searchIter;

        private string m_given;
        private string m_surname;
        private string str;

        public System.IO.StreamWriter m_deb;
        
        public CGsearch()
        {
            m_given=m_surname=null;
        }

        /// <summary>
        /// Substring test on lowercased names; a null or empty term lets everyone pass. Example:
        /// the term "ann" accepts given name "Joanne", since "joanne" contains "ann".
        /// </summary>
        private bool CompareCriteria(IPerson p)
        {

            if  (m_given!=null && m_given.Length>0)
            {
                str=p.Name.GivenName.ToLower();
                if (str != null && !str.Contains(m_given)) {
                    return false;
                }
            }
            
            if (m_surname!=null && m_surname.Length>0)
                {
                str=p.Name.FamilyName.ToLower();
                if (str != null && !str.Contains(m_surname)) {
                    return false;
                }
            }
            return true;
        }

        public GenapiReturnCode performSearch(ref IDataService dataService, string searchXML)
        {
            // Pull the search criteria from search XML
            CGxmlDocument xmlSearch = new CGxmlDocument();
            xmlSearch.LoadXml(searchXML);
            
            m_searchEx = new CGpersonExtract();
            // Cleared so that terms from an earlier search don't linger when this XML lacks one.
            m_given = m_surname = null;
            m_searchEx.excerpt(xmlSearch);

            // Needs a name element in the search person, because excerpt leaves m_name null
            // without one.
            XmlNode node = m_searchEx.m_name["given"];
            if (node != null)
            {
                XmlNode textNode = node.FirstChild;
                if (textNode != null)
                    m_given = textNode.Value.ToLower();
            }

            node = m_searchEx.m_name["family"];
            if (node != null)
            {
                XmlNode textNode = node.FirstChild;
                if (textNode != null)
                    m_surname = textNode.Value.ToLower();
            }

            if (m_deb != null)
            {
                m_deb.Write("\tCGsearch/performSearch looking for \"{0}\" \"{1}\"", m_given, m_surname); m_deb.Flush();
            }

            IList<IPerson> people=dataService.People.FindAll(new Predicate<IPerson>(CompareCriteria));
            
            // The iterator starts before the first match; nothing is returned until getFirstMatch
            // or getNextMatch.
            m_searchIter=people.GetEnumerator();                   // Start the iterator

            return GenapiReturnCode.D4OK;
        }

        public GenapiReturnCode getFirstMatch(out IPerson sp)
        {
            // Rewinds so the first person is returned again even after earlier getNextMatch calls.
            m_searchIter.Reset();
            return getNextMatch(out sp);
        }

        public GenapiReturnCode getNextMatch(out IPerson sp)
        {
            // Return the next person in the list
            if (!m_searchIter.MoveNext())
            {
                sp=null;
                // At the end of the list sp is null and the code is r4eof.
                return GenapiReturnCode.r4eof;
            }
            sp=(IPerson)(m_searchIter.Current);
            return GenapiReturnCode.D4OK;
       }


    }

}
