/*
 * Serves a numbered-function interface over a family tree data file: genapiX takes a function code
 * and an XML input string, pulls ids or parameters out of that string with the pull helpers, calls
 * the matching query method, and returns a status code plus an XML reply string. openFile loads
 * the data service and builds an alphabetical index, and until it succeeds only five setup codes
 * get past the open check. State is shared between calls: m_person holds the last person fetched,
 * three CGpersonExtract cursors walk one person's events, parents and children, the alpha index
 * keeps a browse position, and m_fileMode picks whether "next person" walks children or the index.
 * Each get_/getn_ pair needs its first call before the second, since the second only continues the
 * cursor the first one set.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using MyFamily.Shared.Interfaces;
using MyFamily.FTM.Plugins.External;

namespace NFTMfile
{
	// ---------------------------------------------------------------------------
    // class CFTMfile //---------------------------------------------------------
	// ---------------------------------------------------------------------------
    public class CFTMfile
    {
 		/// <summary>
 		/// NORMAL and CHILD share the value 0, so they are one mode and any test for NORMAL also
 		/// matches CHILD; getn_pe walks the child cursor in that mode and steps through the
 		/// alphabetical index in ALPHA.
 		/// </summary>
 		public enum GenapiFileMode
		{
		   NORMAL	= 0,
		   CHILD    = 0,
		   ALPHA 	= 1
        }
        //
		public  string 					m_fileName;
		/// <summary>
		/// Set by openFile and disposed and cleared by GENIMP_CLOSE; the query methods use it
		/// without a null check and rely on genapiX refusing their codes while no file is open.
		/// </summary>
		public  IDataService			m_dataService;
		/// <summary>
		/// openFile sets this to -1 to mean "not yet found"; defaultIndiv fills it with the first
		/// person it meets and reuses it on later calls.
		/// </summary>
		public  PersonID				m_HomePerson; 
		/// <summary>
		/// Each cursor's m_id is the person whose XML it last excerpted; get_ev, get_parents and
		/// get_pef reload only when asked for a different id, and openFile zeroes all three so the
		/// first request after an open always reloads.
		/// </summary>
		public  CGpersonExtract 		m_extract_ev; 	// for ev
		public  CGpersonExtract 		m_extract_par;	// for Parents
		public  CGpersonExtract 		m_extract_chi;	// for Children
		private bool 					m_bOpen;
	 	private CGsearch				m_search;
		private CGalphaIndex			m_alphaIndex;
		private GenapiFileMode		 	m_fileMode; // indicates whether we're using the alpha index or the PIN
		private	CGsourceCitations		m_cita;		// for citation formatting
		/// <summary>
		/// Optional trace writer; every trace write is guarded by a null check and flushed at once,
		/// and GENIMP_OPEN and openFile hand the same writer on to the helpers.
		/// </summary>
		public  StreamWriter			m_deb = null;
        // private data ===============================
		private IPerson					m_person;
		/// <summary>
		/// Snapshot of PersonCount taken at open; TOT_INDIV and LAST_PIN read the live count from
		/// the data service instead.
		/// </summary>
		private int 	 				m_totPersons;
		/// <summary>
		/// Compared as an int: 3 or below makes get_fo and the citation codes answer with a zero
		/// reply.
		/// </summary>
		public	FTM_VER_ENUM			m_FTM_ver;
		// ---------------------------------------------------------------------------
        public CFTMfile()
        {
			// m_alphaIndex and m_dataService stay null until openFile runs, and m_fileMode is not
			// set here, so it starts at the enum's 0 value, which is NORMAL.
			m_extract_ev   	= new CGpersonExtract();
			m_extract_ev.m_type = "ev";
			//
			m_extract_par  	= new CGpersonExtract();
			m_extract_par.m_type = "par";
			//
			m_extract_chi	= new CGpersonExtract();
			m_extract_chi.m_type = "chi";
			//
			m_bOpen			= false;
			// The search and citation helpers exist from construction; GENIMP_OPEN gives them the
			// trace writer before the file is opened.
			m_search		= new CGsearch();
			//
			m_cita			= new CGsourceCitations();
			//
			m_HomePerson	= new PersonID();
			m_deb		    = null;
			m_fileName		= null;
			m_totPersons	= 0;
		}
		// ---------------------------------------------------------------------------
		public	GenapiReturnCode	genapiX(int func,			// function code
									   string bufin,			// point to the input string
									   out string bufout)		// output string
		{
			// Any case that doesn't write bufout leaves it as "Done", and any case that doesn't
			// set ret_code returns D4OK.
			GenapiReturnCode	ret_code = GenapiReturnCode.D4OK;
			PersonID			personID;
			CGxmlDocument		xd;
			string				msg;
			CGperson			p;
			RelationshipID		relID;
			FACT_REL_ENUM       factRel = FACT_REL_ENUM.UNDEFINED;
			bufout = "Done";
			// Before a file is open, only GENIMP_OPEN, DEFINE_CALLBACKS, GENIMP_START_TRACE,
			// PROGRESS_CALLBACK and IS_OPEN get through; any other code returns r4after with
			// bufout "Done" and touches no state.
			if ((func != (int)GenapiFunctionCodes.GENIMP_OPEN)
				&& (func != (int)GenapiFunctionCodes.DEFINE_CALLBACKS)
				&& (func != (int)GenapiFunctionCodes.GENIMP_START_TRACE)
				&& (func != (int)GenapiFunctionCodes.PROGRESS_CALLBACK)
				&& (func != (int)GenapiFunctionCodes.IS_OPEN) &&
				!m_bOpen
				) return GenapiReturnCode.r4after;
			switch ((GenapiFunctionCodes)func )
			{
			case GenapiFunctionCodes.GENIMP_OPEN:
				if (m_deb != null)
				{
					m_deb.Write("GENIMP_OPEN " + bufin + "\n");
					m_deb.Flush();
                }

				// The trace writer is handed to the extractors, citations and search before
				// opening, so their traces from the load onward go to the same stream.
				m_extract_ev.m_deb = m_extract_par.m_deb = m_extract_chi.m_deb = m_deb;
				m_cita.m_deb = m_search.m_deb = m_deb;
				//
				if (openFile(bufin, out bufout) )
				     ret_code = GenapiReturnCode.D4OK;
				else ret_code = GenapiReturnCode.ERR_not_opened;
				break;
			case GenapiFunctionCodes.GENIMP_CLOSE:
				if (m_deb != null)
				{
					m_deb.Write("GENIMP_CLOSE {0} File {1}\n", bufin, m_dataService.FileName);
					m_deb.Flush();
				}
				// Closing when nothing is open reports success and changes nothing; otherwise the
				// service is disposed and the name cleared, so a later GENIMP_OPEN with the same
				// name loads again.
				if (!m_bOpen)
				     ret_code = GenapiReturnCode.D4OK;
				else
				{
					((IDisposable) m_dataService).Dispose();
					m_dataService = null;
					m_fileName = null;
					GC.Collect();
					m_bOpen = false;
					ret_code = GenapiReturnCode.D4OK;
				}
				break;
			//
			case GenapiFunctionCodes.IS_OPEN:
				 if (m_bOpen)     ret_code = GenapiReturnCode.D4OK;
				 else             ret_code = GenapiReturnCode.ERR_not_opened;
				 break;
			//
			case GenapiFunctionCodes.GET_PEP:
				// pull reads the "id" attribute of the first person element. After the lookup the
				// mode goes to NORMAL, so a GETN_PE that follows walks the child cursor rather
				// than the alphabetical index.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("GET_PEP id = {0}  Setting file mode to NORMAL\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_pep(personID, out xd);
				m_fileMode = GenapiFileMode.NORMAL;
				// get_pep hands back a null document for id 0, and then bufout keeps "Done".
				if (xd != null ) bufout = xd.InnerXml;
				break;
			case GenapiFunctionCodes.GETR_PE:
				int recNo;
				// The record number arrives as a "recno" attribute on the person element and is
				// read through pull; the index fetches that record and moves its current pointer,
				// which p.m_recno copies into the reply.
				recNo = (int) pull(bufin, "recno"); 
				if (m_deb != null)
				{
					m_deb.Write("GETR_PE recno = {0}\n", recNo);
					m_deb.Flush();
				}
				ret_code = m_alphaIndex.getr_pe(recNo, out m_person);
				if (ret_code == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					p.m_recno = m_alphaIndex.m_cur;
					ret_code = p.getPerson(m_person, out xd);
				}
				else
				{
					// A failed index read answers with a zero reply, so the caller always gets XML
					// back.
					xd = new CGxmlDocument();
					xd.makeZeroReply();
				}
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.GET_PEM:
				// pullParentID picks the parent element whose gender text is "female"; get_pef
				// then loads that parent into the child cursor and returns the first person
				// getn_pe yields.
				personID = pullParentID(bufin, "female");
				if (m_deb != null)
				{
					m_deb.Write("GET_PEM id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) 
				{
					ret_code = GenapiReturnCode.r4after;
					xd = new CGxmlDocument();
					xd.makeZeroReply();
				}
				else ret_code = get_pef(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.GET_PEF:
				// Same path as GET_PEM, differing only in which parent pullParentID picks
				// ("male").
				personID = pullParentID(bufin, "male");
				if (m_deb != null)
				{
					m_deb.Write("GET_PEF id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) 
				{
					ret_code = GenapiReturnCode.r4after;
					xd = new CGxmlDocument();
					xd.makeZeroReply();
				}
				else ret_code = get_pef(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.GETN_PE:
				if (m_deb != null)
				{
					m_deb.Write("GETN_PE\n"); 
					m_deb.Flush();
				}
				// What comes back depends on m_fileMode: the next child of the person last loaded
				// by get_pef in NORMAL mode, or the next index entry in ALPHA mode.
				ret_code = getn_pe(out xd);
				if (m_deb != null)
				{
					m_deb.Write("\tret = {0}\n", ret_code);
					m_deb.Flush();
				}
				bufout = xd.InnerXml;
				break;
			//
			//
			case GenapiFunctionCodes.GET_EV:
				// get_ev reloads or rewinds the event cursor and returns its first item; GETN_EV
				// continues from there.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("GET_EV id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_ev(personID, out xd);
				bufout = xd.InnerXml;
				break;
			case GenapiFunctionCodes.GETN_EV:
				// The id is read and traced, but getn_ev ignores it and continues whichever person
				// GET_EV last loaded.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("GETN_EV id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = getn_ev(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.GET_PARENTS:
				// get_parents reloads or rewinds the parent cursor and returns the first parent's
				// full record.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("GET_PARENTS id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_parents(personID, out xd);
				bufout = xd.InnerXml;
				break;
			case GenapiFunctionCodes.GETN_PARENTS:
				// As with GETN_EV, the id is only traced; getn_parents moves the cursor
				// GET_PARENTS last set.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("GETN_PARENTS id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = getn_parents(personID, out xd);
				bufout = xd.InnerXml;
				break;
			case GenapiFunctionCodes.DEFAULT_INDIV:
				if (m_deb != null)
				{
					m_deb.Write("DEFAULT_INDIV\n"); 
					m_deb.Flush();
				}
				ret_code = defaultIndiv(out xd);
				bufout = xd.InnerXml;
				break;
			//
			//
			case GenapiFunctionCodes.PHOTO_NAME:
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("PHOTO_NAME id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_photo(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			//
			case GenapiFunctionCodes.MEMO_IN_EV: case GenapiFunctionCodes.MEMO_LEN_EV:
				if (m_deb != null)
				{
					m_deb.Write("MEMO_IN_EV We're in!\n"); 
					m_deb.Flush();
				}
				personID = pull(bufin, "id"); 
				// Gives the event id, the id of a nested relationship element and the text of the
				// event's type element.
				FactID factID = pullFactRelID(bufin, out relID, out msg); //for pin person type
				// Only the exact type text "relationship" selects a relationship search; any other
				// text, including the empty default, searches facts first.
				if (msg == "relationship") factRel = FACT_REL_ENUM.RELATIONSHIP;
				else                       factRel = FACT_REL_ENUM.FACT;
				if (m_deb != null)
				{
					m_deb.Write("MEMO_IN_EV id = {0}, factID = {1} relID = {2} eventType = {3}\n", personID, factID, relID, msg);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				// A fact id of 0 means the input had no event or no event id, so the person's own
				// notes are returned instead.
				if (factID == 0) ret_code = get_memo(personID, out xd);
				else             ret_code = get_memo_ev(personID, factID, out xd, factRel);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.MEMO_IN:
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("MEMO_IN id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_memo(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.MEMO_LEN:
				// Answers exactly as MEMO_IN does; the caller gets the length from the "length"
				// attribute on the notes element.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("MEMO_LEN id = {0}\n", personID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_memo(personID, out xd);
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.TOT_INDIV: case GenapiFunctionCodes.LAST_PIN: 
				if (m_deb != null)
				{
					m_deb.Write("LAST_PIN/TOT_INDIV\n"); 
					m_deb.Flush();
				}
				// TOT_INDIV and LAST_PIN give the same reply, the live person count in a "total"
				// element under the header envelope.
				xd = new CGxmlDocument();
				XmlElement env     = xd.writeHeader();
				XmlElement valueEl = xd.CreateElement("total");
				XmlText    valueTx = xd.CreateTextNode(m_dataService.PersonCount.ToString());
				valueEl.AppendChild(valueTx);
				env.AppendChild(valueEl);
				if (xd.InnerXml != null) bufout = xd.InnerXml;
				else                     bufout = "";		
				break;
			//
			//
			case GenapiFunctionCodes.GENIMP_QUERY:
				if (m_deb != null)
				{
					m_deb.Write("GENIMP_QUERY " + bufin + "\n"); 
					m_deb.Flush();
				}
				// The search result stays in m_search for GET_MATCH and GETN_MATCH; the data
				// service field is passed by ref, so performSearch may assign to it.
				ret_code = m_search.performSearch(ref m_dataService, bufin);
				break;
			//
			case GenapiFunctionCodes.GET_MATCH:
				if (m_deb != null)
				{
					m_deb.Write("GET_MATCH\n"); 
					m_deb.Flush();
				}
				// On a miss bufout keeps "Done", and the trace shows the return code with that
				// text.
				ret_code = m_search.getFirstMatch(out m_person);
				if (ret_code == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					ret_code = p.getPerson(m_person, out xd);
					bufout = xd.InnerXml;
				}
				if (m_deb != null)
				{
					m_deb.Write("\tOut: " + ret_code.ToString() + " " + bufout + "\n");
					m_deb.Flush();
				}
				break;
			//
			case GenapiFunctionCodes.GETN_MATCH:
				if (m_deb != null)
				{
					m_deb.Write("GETN_MATCH\n"); 
					m_deb.Flush();
				}
				// Continues from the match GET_MATCH or an earlier GETN_MATCH left in m_search.
				ret_code = m_search.getNextMatch(out m_person);
				if (ret_code == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					ret_code = p.getPerson(m_person, out xd);
					bufout = xd.InnerXml;
				}
				if (m_deb != null)
				{
					m_deb.Write("\tOut: " + ret_code.ToString() + " " + bufout + "\n");
					m_deb.Flush();
				}
				break;
			//
			case GenapiFunctionCodes.GETC_PE:
				if (m_deb != null)
				{
					m_deb.Write("GETC_PE m_alphaIndex.m_cur = {0}\n", m_alphaIndex.m_cur); 
					m_deb.Flush();
				}
				// Re-reads the index entry at its current pointer without moving it.
				ret_code = m_alphaIndex.getCurrent(out m_person);
				if (ret_code == GenapiReturnCode.D4OK)
				{
					p = new CGperson();
					p.m_recno = m_alphaIndex.m_cur;
					ret_code = p.getPerson(m_person, out xd);
				}
				else
				{
					xd = new CGxmlDocument();
					xd.makeZeroReply();
				}
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.IS_CURRENT_PE:
				// Reports success for any id; the id is only traced and nothing is compared.
				personID = pull(bufin, "id"); 
				if (m_deb != null)
				{
					m_deb.Write("IS_CURRENT_PE id = {0}\n", personID);
					m_deb.Flush();
				}
				ret_code = GenapiReturnCode.D4OK;
				break;
			//
			case GenapiFunctionCodes.GET_FIRST_SURNAME: case GenapiFunctionCodes.GETF_PEP: case GenapiFunctionCodes.GETF_PEN:
				if (m_deb != null)
				{
					switch( (GenapiFunctionCodes) func )
					{
						case GenapiFunctionCodes.GET_FIRST_SURNAME:
						{
							m_deb.Write("GET_FIRST_SURNAME\n");
							break;
						}
						case GenapiFunctionCodes.GETF_PEN:
						{
							m_deb.Write("GETF_PEN\n");
							break;
						}
						case GenapiFunctionCodes.GETF_PEP:
						{
							m_deb.Write("GETF_PEP\n");
							break;
						}
					}
					m_deb.Write("\tCFTMfile/genapiX Setting m_fileMode to ALPHA\n");
					m_deb.Flush();
				}
				p = new CGperson();
				ret_code = m_alphaIndex.getFirst(out m_person);
				// The mode changes to ALPHA even when getFirst fails.
				m_fileMode = GenapiFileMode.ALPHA;
				p.m_recno = m_alphaIndex.m_cur;
				// ret_code keeps the index result here; the code from getPerson is not stored.
				if (ret_code == GenapiReturnCode.D4OK)
				    p.getPerson(m_person, out xd);
				else
				{
					xd = new CGxmlDocument();
					xd.makeZeroReply();
				}
				bufout = xd.InnerXml;
				break;
			//
			case GenapiFunctionCodes.SKIP:
				int skip;
				// The count comes from the text of a "skip" element under "persons"; a missing
				// element gives 0, and then the index is left alone and D4OK returned.
				skip = pullSkip(bufin); 
				if (m_deb != null)
				{
					m_deb.Write("SKIP {0}\n", skip);
					m_deb.Flush();
				}
				if (skip != 0)
					m_alphaIndex.skip(skip);
				break;
			//
			case GenapiFunctionCodes.GET_POSITION:
				if (m_deb != null)
				{
					m_deb.Write("GET_POSITION\n");
					m_deb.Flush();
				}
				xd = new CGxmlDocument();
				env     = xd.writeHeader();
				valueEl = xd.CreateElement("position");
				double pos;
				ret_code = m_alphaIndex.getPosition(out pos);
				valueTx = xd.CreateTextNode(pos.ToString());
				valueEl.AppendChild(valueTx);
				env.AppendChild(valueEl);
				bufout = xd.InnerXml;		
				break;
			//
			case GenapiFunctionCodes.SET_POSITION:
				double position;
				// A missing "position" element gives 0.0, which is still passed to setPosition.
				position = pullPos(bufin); 
				if (m_deb != null)
				{
					m_deb.Write("SET_POSITION {0}\n", position);
					m_deb.Flush();
				}
				ret_code = m_alphaIndex.setPosition(position);
				break;
			//
			case GenapiFunctionCodes.GET_PEN:
				if (m_deb != null)
				{
					m_deb.Write("GET_PEN\n");
					m_deb.Flush();
				}
				// The whole input string goes to the index's name lookup; on a miss bufout keeps
				// "Done".
				if ((ret_code = m_alphaIndex.getName(bufin, out m_person) ) == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					p.m_recno = m_alphaIndex.m_cur;
					ret_code = p.getPerson(m_person, out xd);
					bufout = xd.InnerXml;
				}
				break;
			//
			case GenapiFunctionCodes.GET_FO:
				// get_fo loads the citations of one fact or relationship into m_cita and returns
				// the first; GETN_FO continues that list.
				personID = pull(bufin, "id"); 
				factID   = pullFactRelID(bufin, out relID, out msg); //for pin person type
				if (m_deb != null)
				{
					m_deb.Write("GET_FO id = {0}  factID = {1}\n", personID, factID);
					m_deb.Flush();
				}
				if (personID == 0) ret_code = GenapiReturnCode.r4after;
				ret_code = get_fo(personID, factID, relID, out bufout);
				break;
			//
			case GenapiFunctionCodes.GETN_FO:
				if (m_deb != null)
				{
					m_deb.Write("GETN_FO\n");
					m_deb.Flush();
				}
				ret_code = getn_fo(out bufout);
				break;
			//
			case GenapiFunctionCodes.BUILD_CIT: case GenapiFunctionCodes.FORMAT_CIT:
				personID = pull(bufin, "id");
				SourceID citID  = pullCitationID(bufin);
				if (m_deb != null)
				{
					m_deb.Write("BUILD_CIT/FORMAT_CIT person id = {0}  cit ID = {1}\n", personID, citID);
					m_deb.Flush();
				}
				// Zero ids, or a version of 3 or below, get a zero reply and r4after without
				// touching the citation helper.
				if (personID == 0 || citID == 0 || (int) m_FTM_ver <= 3)
				{
				   	xd = new CGxmlDocument();
			   		xd.makeZeroReply();
			   	   	bufout = xd.InnerXml;
			   	   	ret_code = GenapiReturnCode.r4after;
					if (m_deb != null)
					{
						m_deb.Write("BUILD_CIT/FORMAT_CIT zero person id or cit ID\n", personID, citID);
						m_deb.Flush();
					}
			   	}
			   	else
			   	{
					// The fact and relationship ids are only read on this branch, because
					// format_cit needs them to find the citation.
					factID = pullFactRelID(bufin, out relID, out msg); //for pin person type
					ret_code = format_cit(personID, factID, relID, citID, out bufout);
			   	} 
				break;
			//
			case GenapiFunctionCodes.GET_CURR_RECPTR:
				if (m_deb != null)
				{
					m_deb.Write("GET_CURR_RECPTR {0}\n", m_alphaIndex.m_cur); 
					m_deb.Flush();
				}
				// The index's current record number is written in a "currentRecord" element, the
				// same element name GO_REC reads back through pullRecPtr.
				xd = new CGxmlDocument();
				env     = xd.writeHeader();
				valueEl = xd.CreateElement("currentRecord");
				valueTx = xd.CreateTextNode(m_alphaIndex.m_cur.ToString());
				valueEl.AppendChild(valueTx);
				env.AppendChild(valueEl);
				bufout = xd.InnerXml;		
				break;
			//
			case GenapiFunctionCodes.GO_REC:
				int recPtr;
				// A missing "currentRecord" element gives 0, which is still passed to setCurRec.
				recPtr = pullRecPtr(bufin); 
				if (m_deb != null)
				{
					m_deb.Write("GO_REC {0}\n", recPtr);
					m_deb.Flush();
				}
				ret_code = m_alphaIndex.setCurRec(recPtr);
				break;
			//
			case GenapiFunctionCodes.GETP_PE:
				if (m_deb != null)
				{
					m_deb.Write("GETP_PE\n");
					m_deb.Flush();
				}
				// Moves the index one entry back; on failure bufout keeps "Done".
				if ((ret_code = m_alphaIndex.getPrevious(out m_person) ) == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					p.m_recno = m_alphaIndex.m_cur;
					if (m_deb != null)
					{
						m_deb.Write("\tp is [{0}] {1}\n", m_person.ID, m_person.Name.ToString());
						m_deb.Flush();
					}
					ret_code = p.getPerson(m_person, out xd);
					if (ret_code == GenapiReturnCode.D4OK) 
						bufout = xd.InnerXml;
				}
				break;
			//
			case GenapiFunctionCodes.SET_KEY:
				GenapiKeyType keyType;
				// pullKey casts the number to the key enum; setCurrKey turns KEY_NAME into ALPHA
				// and every other value into NORMAL.
				keyType = pullKey(bufin);
				if (m_deb != null)
				{
					m_deb.Write("SET_KEY keyType = {0}\n", (int)keyType);
					m_deb.Flush();
				}
				ret_code = setCurrKey(keyType);
				break;
			//
			case GenapiFunctionCodes.CURR_KEY:
				if (m_deb != null)
				{
					m_deb.Write("CURR_KEY m_fileMode = {0}\n", m_fileMode);
					m_deb.Flush();
				}
				// Reports KEY_NAME for ALPHA and KEY_PIN for anything else, as the key's integer
				// in a "key" element.
				ret_code = getCurrKey(out bufout);
				break;
			//
			case GenapiFunctionCodes.ALPHA_INDEX_FIRST: case GenapiFunctionCodes.ALPHA_INDEX_NEXT: 
			case GenapiFunctionCodes.GET_EV_USER_COUNT: case GenapiFunctionCodes.GET_EV_USER_DESC:
			case GenapiFunctionCodes.GET_EV_MUSER_COUNT: case GenapiFunctionCodes.GET_EV_MUSER_DESC:
				// These codes answer like unknown codes: D4OK, bufout "Done" and a trace line.
				msg = String.Format("GENIMP code {0} not implemented", func);
				if (m_deb != null)
				{
					m_deb.Write(msg);
					m_deb.Flush();
				}
				break;
			//
			default:
				msg = String.Format("GENIMP code {0} not implemented", func);
				if (m_deb != null)
				{
					m_deb.Write(msg);
					m_deb.Flush();
				}
				break;
			}
	 		return ret_code;
		}
		// ---------------------------------------------------------------------------
		public bool	openFile(string  fileName, out string bufout)
		{
			// When asked for the file already loaded, the load is skipped but the rest still runs,
			// so the index is rebuilt and the caches are dropped without reloading the service.
			bufout = "";
			if (m_fileName   == null || 
				m_fileName   != fileName )
			{
				m_fileName   = fileName;
				// The file open before is let go first, so a failed load leaves no service behind.
				if (m_dataService != null) ((IDisposable) m_dataService).Dispose();
				m_dataService = null;
				// open the interface
				try
				{
					// open the datafile
                    m_dataService = ExternalAccess.GetDataService(m_fileName);
				}
				catch(Exception e)
				{
					// The error text has the form: Type System.IO.IOException, "msg" (inner
					// exception text), and "'GetDataService' failed" is appended directly after it
					// below.
					bufout = "Type ";
					bufout = bufout + e.GetType().ToString();
					bufout = bufout + ", \"" + e.Message + "\"";
					if (e.InnerException != null)
					     bufout = bufout + " (" + e.InnerException.ToString() + ")";
					if (m_deb != null)
					{
						m_deb.Write("openFile Exception {0}\n", bufout);
						m_deb.Flush();
					}
				}
			}
			if (m_dataService == null )
			{
				// Clearing the name makes the next open with the same name attempt a load instead
				// of taking the skip path.
				m_fileName = null;
				m_bOpen = false;
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/openFile {0} 'GetDataService' failed\n", fileName);
					if (m_dataService != null && 
						m_dataService.FileName != null )
						m_deb.Write("\t\tm_dataService.FileName = {1}", m_dataService.FileName);
					m_deb.Flush();
				}
				bufout = bufout + "'GetDataService' failed";
				return false;
			}
			// -1 tells defaultIndiv that the home person must be looked up again for this file.
			m_HomePerson   = -1;
			m_totPersons   = m_dataService.PersonCount;
			m_bOpen        = true;

			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/openFile Setting m_fileMode to ALPHA\n");
				m_deb.Flush();
			}
			m_fileMode     = GenapiFileMode.NORMAL; //good thing the NORMAL mode is the default
			//
			m_alphaIndex   = new CGalphaIndex();
			m_alphaIndex.m_deb = m_deb;
			m_alphaIndex.createIndex(m_dataService);
			//
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/openFile completed OK\n");
				m_deb.Flush();
			}
			//
			// People, facts and citations cached from the file open before are dropped.
			m_extract_ev.m_id = m_extract_par.m_id = m_extract_chi.m_id = 0;
			m_person = null;
			m_cita = new CGsourceCitations();
			m_cita.m_deb = m_deb;
			bufout = "OK";
			return true;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_pep(PersonID id, out CGxmlDocument personXMLdoc)
		{
			// ALL asks getPerson for the full person record.
			return get_pep(id, out personXMLdoc, getPersonType.ALL);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_pep(PersonID id, out CGxmlDocument personXMLdoc, getPersonType type)
		{
			CGperson p = new CGperson();
			p.m_deb = m_deb;
			personXMLdoc = null;
			// Id 0 returns a null document, while an id the file doesn't hold returns a zero
			// reply; both report r4after.
			if (id == 0) return GenapiReturnCode.r4after;
			//
			m_person = m_dataService.People.Get(id);
			if (m_person == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("get_pep id={0}, m_person == null\n", id);
					m_deb.Flush();
				}
				personXMLdoc = new CGxmlDocument();
				personXMLdoc.makeZeroReply();
				return GenapiReturnCode.r4after;
			}
			if (m_deb != null)
			{
				m_deb.Write("\tget_pep id={0}, type = {2}, name = {1}\n", id, m_person.Name, type);
				m_deb.Flush();
			}
			return p.getPerson(m_person, out personXMLdoc, type);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_ev(PersonID id, out CGxmlDocument evXMLdoc)
		{
			// Keyed on the cursor's m_id: a new id fetches the full person XML and excerpts it,
			// while the same id only rewinds the event and relationship positions without a read.
			// For example, GET_EV for id 12 twice in a row fetches once, and both calls return the
			// first event.
			if (id != m_extract_ev.m_id) //new person, need to massage data
			{
				get_pep(id, out evXMLdoc);
				//
				// prepare file mode
				//
				m_extract_ev.excerpt(evXMLdoc);
			}
			else
			{
				m_extract_ev.initEv();
				m_extract_ev.initRel();
			}
			//
			return getn_ev(id, out evXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode getn_ev(PersonID id, out CGxmlDocument evXMLdoc)
		{
			// The cursor gets the trace writer on each call, so it follows whatever m_deb is at
			// that moment.
			m_extract_ev.m_deb = m_deb;
			return m_extract_ev.nextEvent(out evXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_parents(PersonID id, out CGxmlDocument parXMLdoc)
		{
			// Same caching as get_ev: a new id excerpts the person's XML, the same id only rewinds
			// the parent position with initPar.
			if (id != m_extract_par.m_id) //new person, need to massage data
			{
				get_pep(id, out parXMLdoc);
				//
				// prepare file mode
				//
				m_extract_par.excerpt(parXMLdoc);
			}
			else m_extract_par.initPar();
			//
			return getn_parents(id, out parXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode getn_parents(PersonID id, out CGxmlDocument parXMLdoc)
		{
			// Takes the next parent element from the cursor; running out gives a zero reply with
			// r4after.
			XmlElement parentEl = m_extract_par.nextParent();
			string     pid;
			PersonID   p;
			if (parentEl == null) pid = null;
			else                  pid = parentEl.GetAttribute("id");
			if (pid == null) 
			{
				parXMLdoc = new CGxmlDocument();
				parXMLdoc.makeZeroReply();
				return GenapiReturnCode.r4after;
			}
			// The parent's id attribute is parsed and that parent's full record is returned
			// through get_pep, which also replaces m_person.
			p = Convert.ToInt32(pid);
			//
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/getn_parents Setting m_fileMode to NORMAL\n");
				m_deb.Flush();
			}
			m_fileMode = GenapiFileMode.NORMAL; // we set this because alpha mode must be called with getN_pe before getN_parents
			return get_pep(p, out parXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_pem(PersonID id, out CGxmlDocument childXMLdoc)
		{
			// Both entry points share one child cursor, so whichever ran last sets what getn_pe
			// continues.
			return get_pef(id, out childXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_pef(PersonID id, out CGxmlDocument childXMLdoc)
		{
			// Same caching as get_ev on the child cursor, with initCh as the rewind; the final
			// getn_pe in NORMAL mode then returns the first child.
			if (id != m_extract_chi.m_id) //new person, need to massage data
			{
				get_pep(id, out childXMLdoc);
				//
				// prepare file mode
				//
				m_extract_chi.excerpt(childXMLdoc);
			}
			else m_extract_chi.initCh();
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/get_pef id = {0} Setting m_fileMode to CHILD\n", id);
				m_deb.Flush();
			}
			m_fileMode = GenapiFileMode.NORMAL; // we set this because alpha mode must be called with getN_pe before getN_pef			
			return getn_pe(out childXMLdoc);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode getn_pe(out CGxmlDocument peXMLdoc)
		{
			PersonID personID;
			GenapiReturnCode		ret; 
			CGperson p;
			if (m_fileMode == GenapiFileMode.NORMAL) // NORMAL is also CHILD
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/getn_pe CHILD\n");
					m_deb.Flush();
				}
				// nextChild returns 0 once the children are used up, which becomes a zero reply
				// with r4after.
				personID = m_extract_chi.nextChild();
				if (personID == 0) 
				{
					peXMLdoc = new CGxmlDocument();
					peXMLdoc.makeZeroReply();
					return GenapiReturnCode.r4after;
				}
				return get_pep(personID, out peXMLdoc);
			}
			else if (m_fileMode == GenapiFileMode.ALPHA)
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/getn_pe ALPHA\n");
					m_deb.Flush();
				}
				ret = m_alphaIndex.getNext(out m_person);
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/getn_pe/m_alphaIndex.getNext returns {0}\n", ret);
					m_deb.Flush();
				}
				if (ret == GenapiReturnCode.D4OK) 
				{
					p = new CGperson();
					// The index's current pointer goes into the reply as the record number, so a
					// caller can later return here with GO_REC.
					p.m_recno = m_alphaIndex.m_cur;

					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/getn_pe/p is [{0}] {1}\n", m_person.ID, m_person.Name.ToString());
						m_deb.Flush();
					}
					return p.getPerson(m_person, out peXMLdoc);
				}
				else
				{
					peXMLdoc = new CGxmlDocument();
					peXMLdoc.makeZeroReply();
					return ret;
				}
			}
			else
			{
				if (m_deb != null)
				{
					m_deb.Write("\tgetn_pe UNKNOWN\n");
					m_deb.Flush();
				}
				peXMLdoc = null;
				return GenapiReturnCode.r4after;
			}
		}
		// ---------------------------------------------------------------------------
		public PersonID	pull(string bufin, string attrib)
		{
			XmlDocument          xmlin = new XmlDocument();
			// With no resolver, DTDs and external entities named in the input are not fetched
			// while parsing.
			xmlin.XmlResolver = null;
			XmlElement           person = null;
			// An empty input gives 0 without parsing.
			if (bufin.Length == 0) return 0;
			xmlin.LoadXml(bufin);
			// The first node is skipped when it is the XML declaration; the element after it is
			// taken as the root.
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// The person may sit under the root's "persons" child or directly under the root; only
			// the first "person" element counts. For example, <root><persons><person
			// id="42"/></persons></root> gives 42, and text that is not a whole number makes
			// Convert.ToInt32 throw a FormatException.
			XmlElement persons = xnode["persons"];
			if (persons != null) person = persons["person"];
			else person = xnode["person"];
			if (person == null) 
			{
				return 0;
			}
			string attr = person.GetAttribute(attrib);
			// GetAttribute gives "" for a missing attribute, which reads as 0.
			if (attr != null && attr.Length > 0) return Convert.ToInt32(attr);
			else
			{
				return 0;
			}
		}
		// ---------------------------------------------------------------------------
		public PersonID	pullParentID(string bufin, string gender)
		{
			XmlDocument          xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			XmlElement           person = null;
			XmlElement           parent = null;
			XmlElement           genderEl = null;
			XmlText				 genTx  = null;
			if (bufin.Length == 0) return 0;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			XmlElement persons = xnode["persons"];
			if (persons != null) person = persons["person"];
			else person = xnode["person"];
			if (person == null) return 0;
			// Parents are child elements of the first person element; the loop below walks them
			// through their following siblings.
			parent = person["parent"];
			if (parent == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("pullParentID: node parent not found\n");
					m_deb.Flush();
				}
			}
			while (parent != null) //for each parent
			{
				genderEl = parent["gender"];
				if (genderEl != null) 
				{
					genTx = (XmlText) genderEl.FirstChild;
					if (genTx != null) 
					{
						if (m_deb != null)
						{
							m_deb.Write("pullParentID: comparing {0} to {1}\n", genTx.Value, gender);
							m_deb.Flush();
						}
						// The gender text must match exactly and case counts. For example, parents
						// id 7 "male" and id 9 "female" searched with "female" skip 7 and return
						// 9.
						if (genTx.Value == gender) 
						{
							 string parid = parent.GetAttribute("id");
							 if (parid != null)
							 {
								if (m_deb != null)
								{
									m_deb.Write("pullParentID: parent ID = {0}\n", parid);
									m_deb.Flush();
								}
						   	    return Convert.ToInt32(parid);
							 }
							 return 0;
						}
						else parent = (XmlElement) parent.NextSibling;
					}
					else
					{
						if (m_deb != null)
						{
							m_deb.Write("pullParentID: node genderText not found\n");
							m_deb.Flush();
						}
						parent = (XmlElement) parent.NextSibling;
					}
				}
				else
				{
					if (m_deb != null)
					{
						m_deb.Write("pullParentID: node gender not found\n");
						m_deb.Flush();
					}
					parent = (XmlElement) parent.NextSibling;
				}
			} 
			// Reached when no parent matches or there are none, and 0 tells the caller to answer
			// with a zero reply.
			return 0;
		}
		// ---------------------------------------------------------------------------
		public double	pullPos(string bufin)
		{
			XmlDocument          xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			XmlElement           posEl  = null;
			if (bufin.Length == 0) return 0.0;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// Unlike pull, only a "position" element under "persons" is read; a position placed
			// directly under the root gives 0.0.
			XmlElement persons = xnode["persons"];
			if (persons != null) posEl = persons["position"];
			if (posEl == null) return 0.0;
			string attr = posEl.FirstChild.Value;
			return Convert.ToDouble(attr);
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode defaultIndiv(out CGxmlDocument peXMLdoc)
		{
			IPerson p;
			// A home person found earlier for this file is reused without scanning again.
			if ((int) m_HomePerson >= 0) return get_pep(m_HomePerson, out peXMLdoc);
			//
			// still need to look
			//
			using (IEnumerator<IPerson> all = m_dataService.People.GetAll().GetEnumerator())
			{
				// Only the first person the data service enumerates is taken, and the loop stops
				// at once.
				while (all.MoveNext())
				{
					p = all.Current;
					m_HomePerson = p.ID;
					if (m_deb != null)
					{
						m_deb.Write("CFTMfile/defaultIndiv: p.ID = {0}\n", p.ID);
						m_deb.Flush();
					}
					break;
				}
			}
			// With no people in the file the field stays -1 and an empty document, not a zero
			// reply, comes back with r4after.
			if ((int) m_HomePerson >= 0) return get_pep(m_HomePerson, out peXMLdoc);
			else 
			{
				peXMLdoc = new CGxmlDocument();
				return GenapiReturnCode.r4after;
			}
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_photo(PersonID id, out CGxmlDocument xd)
		{
			// m_person is replaced by this lookup, so a later get_fo for another id fetches again.
			xd = new CGxmlDocument();
			//
			m_person = m_dataService.People.Get(id);
			XmlElement env, person, photoEl;
			IMedia photo;
			IMediaContainer m;
			XmlText photoTx;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/get_photo id = {0}", id);
				m_deb.Flush();
		    	if (m_person != null)
		   	 	{
					m_deb.Write("  CFTMfile/get_photo m_person = {0}", m_person.ToString());
					m_deb.Flush();
		    		if (m_person.Photo != null)
		    	    {
						m_deb.Write("  CFTMfile/get_photo m_person.Photo = {0}", m_person.Photo.ToString());
						m_deb.Flush();
		    			if (m_person.Photo.Filename != null)
		    	   	    {
						    m_deb.Write("  CFTMfile/get_photo photo.Filename = {0}", m_person.Photo.Filename);
						    m_deb.Flush();
		   	    	    }
		    	    }
	   	        }
				m_deb.Write("\n");
				m_deb.Flush();
			}
			if (m_person == null) 
			{
				xd.makeZeroReply();
				return GenapiReturnCode.r4after;
			}
			photo = m_person.Photo;
			// Without a primary photo, the first media item attached to the person is used
			// instead.
			if (photo == null) //look for the first one
			{
				m = m_person as IMediaContainer;
				using (IEnumerator<IMedia> all = m.Media.GetAll().GetEnumerator())
				{
					while (all.MoveNext())
					{
						photo = all.Current;
						break;
					}
				}
			}
			// A media item with no file name counts as no photo and gets a zero reply.
			if (photo == null || photo.Filename == null)  
			{
				xd.makeZeroReply();
				return GenapiReturnCode.r4after;
			}
			// Reply shape: header envelope, then person with its id, then a photo element holding
			// the file name.
			env     = xd.writeHeader();
			person  = xd.CreateElement("person");
			env.AppendChild(person);
			person.SetAttribute("id", id.ToString());
			photoEl = xd.CreateElement("photo");
			photoTx = xd.CreateTextNode(photo.Filename);
			photoEl.AppendChild(photoTx);
			person.AppendChild(photoEl);
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/get_photo Got photo OK");
				m_deb.Flush();
			}
			return GenapiReturnCode.D4OK;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_fo(PersonID id, FactID factID, RelationshipID relID, out string bufout)
		{
			CGxmlDocument xd = new CGxmlDocument();
			// Versions of 3 or below get a zero reply without touching the citation helper.
			if ((int) m_FTM_ver <= 3)
			{
				xd.makeZeroReply();
				bufout = xd.InnerXml;
				return GenapiReturnCode.r4after;
			}
			GenapiReturnCode ret;
			// The cached person is reused only when its id matches; otherwise the person is
			// fetched and becomes the new cache.
			if (m_person == null || m_person.ID != id)
				m_person = m_dataService.People.Get(id);
			// getCitations leaves its citation list in m_cita, which getn_fo walks next.
			ret = m_cita.getCitations(m_person, factID, relID, out xd);
			if (xd != null) bufout = xd.InnerXml;
			else            bufout = "";
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/get_fo\n");
				m_deb.Flush();
			}
			return ret;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode getn_fo(out string bufout)
		{
			CGxmlDocument xd;
			// The next citation follows the cursor set by the last get_fo.
			GenapiReturnCode ret = m_cita.getNextCitation(out xd);
			bufout = xd.InnerXml;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/getn_fo {0}\n", bufout);
				m_deb.Flush();
			}
			return ret;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode format_cit(PersonID id, FactID factID, RelationshipID relID, SourceID citID, out string bufout)
		{
			CGxmlDocument xd;
			// The person is fetched fresh on every call and replaces m_person.
			m_person = m_dataService.People.Get(id);
			if (m_person == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/format_cit People.Get({0}) failed\n", id);
					m_deb.Flush();
				}
				bufout = "";
				return GenapiReturnCode.r4after;
			}
			// m_cita is created in the constructor and renewed by openFile, never cleared, so this
			// branch runs only if another path clears it.
			if (m_cita == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/format_cit m_cita is null\n");
					m_deb.Flush();
				}
				bufout = "";
				return GenapiReturnCode.r4after;
			}
			GenapiReturnCode ret = m_cita.formatCitation(m_person, factID, relID, citID, out xd);
			if (ret == GenapiReturnCode.D4OK) bufout = xd.InnerXml;
			else                              bufout = "";
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/format_cit {0}\n", bufout);
				m_deb.Flush();
			}
			return ret;
		}
		// ---------------------------------------------------------------------------
		public FactID	pullFactRelID(string bufin, out RelationshipID relID, out string type)
		{
			XmlDocument          	xd = new XmlDocument();
			xd.XmlResolver = null;
			XmlElement            person = null;
			// type and relID are set before any early return, so a caller always gets "" and 0
			// when the event isn't found.
			type = "";
			int                 factID;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID We're in!\n");
				m_deb.Flush();
			}
			relID = 0;
			if (bufin.Length == 0) return 0;
			xd.LoadXml(bufin);
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID after 'xd.LoadXml(bufin)'\n");
				m_deb.Flush();
			}
			XmlNode xnode = xd.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// Same root lookup as pull. For example, <person><event id="5"><relationship
			// id="3"/><type>relationship</type></event></person> under the root gives fact 5,
			// relID 3 and type "relationship".
			XmlElement persons = xnode["persons"];
			if (persons != null) person = persons["person"];
			else person = xnode["person"];
			if (person == null) return 0;
			XmlElement eventEl = person["event"];
			if (eventEl == null) return 0;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID before 'eventEl.GetAttribute(\"id\")'\n");
				m_deb.Flush();
			}
			string attr = eventEl.GetAttribute("id");
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID after 'eventEl.GetAttribute(\"id\")' attr = {0}\n", attr);
				m_deb.Flush();
			}
			// A missing or empty id gives 0, which MEMO_IN_EV reads as "no event".
			if (attr != null && attr.Length > 0) factID = Convert.ToInt32(attr);
			else                                 factID = 0;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID before 'eventEl[\"relationship\"]'\n");
				m_deb.Flush();
			}
			XmlElement relatEl = eventEl["relationship"];
			if (relatEl != null)
			{
				attr = relatEl.GetAttribute("id");
				if (attr != null && attr.Length > 0) relID = Convert.ToInt32(attr);
			}
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/pullFactRelID after 'relatEl.GetAttribute(\"id\")' relID = {0}\n", relID);
				m_deb.Flush();
			}
			// Only the text of the type element is used; an empty element leaves type as "".
			XmlElement typeEl = eventEl["type"];
			if (typeEl != null )
			{
				if (typeEl.FirstChild != null &&
					typeEl.FirstChild.Value != null)
				{
					type = typeEl.FirstChild.Value;
					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/pullFactRelID/typeEl type = {0}\n", type);
						m_deb.Flush();
					}
				}
			}
			else
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/pullFactRelID/typeEl null \n");
					m_deb.Flush();
				}
			}
 			return factID;
		}
		// ---------------------------------------------------------------------------
		public int	pullSkip(string bufin)
		{
			XmlDocument          xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			XmlElement           skipEl = null;
			if (bufin.Length == 0) return 0;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// Reads the text of a "skip" element under "persons"; a missing element gives 0.
			XmlElement persons = xnode["persons"];
			if (persons != null) skipEl = persons["skip"];
			if (skipEl == null) return 0;
			string attr = skipEl.FirstChild.Value;
			return Convert.ToInt32(attr);
		}
		// ---------------------------------------------------------------------------
		public int	pullRecPtr(string bufin)
		{
			XmlDocument          xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			XmlElement           recEl  = null;
			if (bufin.Length == 0) return 0;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// Reads the text of a "currentRecord" element under "persons", the same name
			// GET_CURR_RECPTR writes; a missing element gives 0.
			XmlElement persons = xnode["persons"];
			if (persons != null) recEl = persons["currentRecord"];
			if (recEl == null) return 0;
			string attr = recEl.FirstChild.Value;
			return Convert.ToInt32(attr);
		}
		// ---------------------------------------------------------------------------
		public GenapiKeyType pullKey(string bufin)
		{
			XmlDocument          xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			XmlElement           keyEl  = null;
			// Empty input or a missing "key" element gives KEY_UNDEFINED, which setCurrKey treats
			// as NORMAL.
			if (bufin.Length == 0) return GenapiKeyType.KEY_UNDEFINED;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			XmlElement persons = xnode["persons"];
			if (persons != null) keyEl = persons["key"];
			if (keyEl == null) return GenapiKeyType.KEY_UNDEFINED;
			string attr = keyEl.FirstChild.Value;
			if (m_deb != null)
			{
				m_deb.Write("pullKey = {0}\n", attr);
				m_deb.Flush();
			}
			// The number is cast to the enum without checking it against the named values; an
			// unlisted number also ends up as NORMAL.
			return (GenapiKeyType)Convert.ToInt32(attr);
		}
		// ---------------------------------------------------------------------------
		public SourceID pullCitationID(string bufin)
		{
			XmlDocument xmlin  = new XmlDocument();
			xmlin.XmlResolver = null;
			if (bufin.Length == 0) return 0;
			xmlin.LoadXml(bufin);
			XmlNode xnode = xmlin.FirstChild;
			if (xnode.NodeType == XmlNodeType.XmlDeclaration) //skip the first line
				if (xnode.NextSibling != null)
					xnode = xnode.NextSibling;
			// Unlike pull, no "persons" level is looked in; the id must sit at root, person,
			// event, citation, and anything missing on that path gives 0.
			XmlElement person   = xnode["person"];
			if (person == null) return 0;
			XmlElement evEl     = person["event"];
			if (evEl == null) return 0;
			XmlElement citEl    = evEl["citation"];
			if (citEl == null) return 0;
			string attr         = citEl.GetAttribute("id");
			if (attr != null && attr.Length > 0) return Convert.ToInt32(attr);
			return 0;
		}
		// ---------------------------------------------------------------------------
		private GenapiReturnCode getCurrKey(out string bufout)
		{
			GenapiKeyType key;
			// NORMAL and CHILD are the same value, so both report KEY_PIN.
			switch(m_fileMode)
			{
				case GenapiFileMode.ALPHA: key = GenapiKeyType.KEY_NAME; break;
				case GenapiFileMode.NORMAL: key = GenapiKeyType.KEY_PIN; break; // same as CHILD
				default: key = GenapiKeyType.KEY_PIN; break;
			}
			XmlElement env, keyEl;
			XmlText keyTx;
			CGxmlDocument xd = new CGxmlDocument();
			env     = xd.writeHeader();
			keyEl  = xd.CreateElement("key");
			// The key goes out as its integer value, the form pullKey reads back for SET_KEY.
			keyTx  = xd.CreateTextNode(Convert.ToInt32(key).ToString());
			keyEl.AppendChild(keyTx);
			env.AppendChild(keyEl);
			bufout = xd.InnerXml;
			return GenapiReturnCode.D4OK;
		}
		// ---------------------------------------------------------------------------
		private GenapiReturnCode setCurrKey(GenapiKeyType keyType)
		{
			// Every key type is accepted and D4OK is always returned; only KEY_NAME selects ALPHA.
			switch(keyType)
			{
				case GenapiKeyType.KEY_NAME: 
				{
					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to ALPHA\n");
						m_deb.Flush();
					}
					m_fileMode = GenapiFileMode.ALPHA; 
					break;
				}
				case GenapiKeyType.KEY_PIN: 
				{
					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to NORMAL\n");
						m_deb.Flush();
					}
					m_fileMode = GenapiFileMode.NORMAL; 
					break;
				}
				default: 
				{
					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/setCurrKey Setting m_fileMode to NORMAL\n");
						m_deb.Flush();
					}
					m_fileMode = GenapiFileMode.NORMAL; 
					break;
				}
			}
			return GenapiReturnCode.D4OK;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode	get_memo_text(PersonID id, out string memoText)
		{
			memoText = "";
			//
			m_person = m_dataService.People.Get(id);
			if (m_person == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/get_memo_text p == null\n");
					m_deb.Flush();
				}
				return GenapiReturnCode.r4after;
			}
			//
			// look for memos attached to this person
			//
			INoteContainer m = (INoteContainer) m_person;
			CNotes notes = new CNotes();
			if (notes.getNotes(ref m, out memoText))
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/get_memo_text found notes {0}\n", m.ToString());
					m_deb.Flush();
				}
				return GenapiReturnCode.D4OK;
			}
			else
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/get_memo_text did not find notes\n");
					m_deb.Flush();
				}
				return GenapiReturnCode.r4after;
			}
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_memo(PersonID id, out CGxmlDocument xd)
		{
			GenapiReturnCode ret;
			string memoText = "";
			// On failure the zero reply goes out with the failure code from get_memo_text.
			xd = new CGxmlDocument();
			if ( (ret = get_memo_text(id, out memoText)) != GenapiReturnCode.D4OK)
			{
				if (m_deb != null)
				{
					m_deb.Write("\tget_memo_text failed\n");
					m_deb.Flush();
				}
				xd.makeZeroReply();
				return ret;
			}
			//
			//
			//
			XmlElement env     = xd.writeHeader();
			XmlElement person  = xd.CreateElement("person");
			env.AppendChild(person);
			person.SetAttribute("id", id.ToString());
			XmlElement notes = xd.CreateElement("notes");
			// The length is the character count of the text, so "Born at sea" gives length="11".
			notes.SetAttribute("length", memoText.Length.ToString());
			XmlText memoTx  = xd.CreateTextNode(memoText);
			notes.AppendChild(memoTx);
			person.AppendChild(notes);
			return GenapiReturnCode.D4OK;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_memo_ev_text(PersonID id, FactID factID, out string memoText, FACT_REL_ENUM factRel)
		{
			// memoText starts as "" so every early return hands back an empty text.
			memoText = "";
			INoteContainer m;
			CNotes notes;
			if (m_deb != null)
			{
				m_deb.Write("\tCFTMfile/get_memo_ev_text id = {0}  factID = {1}  factRel = {2}\n", id, factID, factRel);
				m_deb.Flush();
			}
			//
			m_person = m_dataService.People.Get(id);
			if (m_person == null) 
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/get_memo_ev_text p == null\n");
					m_deb.Flush();
				}
				return GenapiReturnCode.r4after;
			}
			//
			// look for the fact
			//
			if (factRel != FACT_REL_ENUM.RELATIONSHIP)
			{
				using (IEnumerator<IFact> facts = m_person.Facts.GetAll().GetEnumerator())
				{
					while (facts.MoveNext())
					{
						IFact f = facts.Current;
						if (m_deb != null)
						{
							m_deb.Write("\tCFTMfile/get_memo_ev_text/fact comparing fact.ID {0} to factID {1}\n", f.ID, factID);
							m_deb.Flush();
						}
						if (f.ID == factID)
						{
							m = (INoteContainer) f;
							notes = new CNotes();
							if (notes.getNotes(ref m, out memoText))
							{
								if (m_deb != null)
								{
									m_deb.Write("\tCFTMfile/get_memo_ev_text/fact {0}\n", memoText);
									m_deb.Flush();
								}
								return GenapiReturnCode.D4OK;
							}
							else return GenapiReturnCode.r4after;
						}
					}
				}
			}
			//
			// look for the relationship
			//
			using (IEnumerator<IRelationship> rels = m_person.GetRelationships().GetEnumerator())
			{
				while (rels.MoveNext())
				{
					IRelationship r = rels.Current;
					if (m_deb != null)
					{
						m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship looking at relationship.ID {0}\n", r.ID);
						m_deb.Flush();
					}
					// Each relationship's notes are read into memoText as the loop passes, so the
					// text returned belongs to the relationship or fact where the search stops.
					m = (INoteContainer) r;
					notes = new CNotes();
					if (notes.getNotes(ref m, out memoText))
					{
						if (m_deb != null)
						{
							m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/notes {0}\n", memoText);
							m_deb.Flush();
						}
					}
					// For a relationship request the event id from the input is compared with the
					// relationship's id, so the text returned is what getNotes gave for that
					// relationship.
					if (factRel == FACT_REL_ENUM.RELATIONSHIP && (int) r.ID == (int) factID) return GenapiReturnCode.D4OK;
					// A relationship with no fact collection is skipped once its own notes have
					// been read.
					if (r.Facts == null) continue;
					IList<IFact> relFacts = r.Facts.GetAll();
					using (IEnumerator<IFact> facts = relFacts.GetEnumerator())
					{
						while (facts.MoveNext())
						{
							IFact f = facts.Current;
							if (m_deb != null)
							{
								m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/fact comparing at relationship.Fact.ID {0} to factID {1}\n", f.ID, factID);
								m_deb.Flush();
							}
							if (f.ID == factID)
							{
								m = (INoteContainer) f;
								notes = new CNotes();
								if (notes.getNotes(ref m, out memoText))
								{
									if (m_deb != null)
									{
										m_deb.Write("\tCFTMfile/get_memo_ev_text/relationship/fact {0}\n", memoText);
										m_deb.Flush();
									}
									return GenapiReturnCode.D4OK;
								}
								else return GenapiReturnCode.r4after;
							}
						}
					}
				}
			}
			// No person fact, relationship or relationship fact matched the id.
			return GenapiReturnCode.r4after;
		}
		// ---------------------------------------------------------------------------
		public GenapiReturnCode get_memo_ev(PersonID id, FactID factID, out CGxmlDocument xd, FACT_REL_ENUM factRel)
		{
			GenapiReturnCode ret;
			string memoText = "";
			// On failure the zero reply goes out with the code from get_memo_ev_text.
			xd = new CGxmlDocument();
			if ( (ret = get_memo_ev_text(id, factID, out memoText, factRel)) != GenapiReturnCode.D4OK)
			{
				if (m_deb != null)
				{
					m_deb.Write("\tCFTMfile/get_memo_ev failed\n");
					m_deb.Flush();
				}
				xd.makeZeroReply();
				return ret;
			}
			//
			//
			//
			XmlElement env     = xd.writeHeader();
			XmlElement person  = xd.CreateElement("person");
			env.AppendChild(person);
			person.SetAttribute("id", id.ToString());
			// Reply shape: header envelope, then person with its id, then event with the fact id,
			// then notes with a length attribute and the text.
			XmlElement evEl = xd.CreateElement("event");
			person.AppendChild(evEl);
			evEl.SetAttribute("id", factID.ToString());
			XmlElement notes = xd.CreateElement("notes");
			notes.SetAttribute("length", memoText.Length.ToString());
			XmlText memoTx  = xd.CreateTextNode(memoText);
			notes.AppendChild(memoTx);
			evEl.AppendChild(notes);
			return GenapiReturnCode.D4OK;
		}
	}
}
