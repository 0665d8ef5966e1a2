/*
 * Holds the numbers exchanged with the host as plain ints. Function codes choose which request
 * genapix carries out, and return codes report its outcome. The key, fact-or-relationship,
 * person-section and version enums give meaning to numbers inside requests and replies.
 * Renumbering a member therefore changes what a number already sent by the host selects.
 */
using System;

namespace NFTMfile
{
	// ---------------------------------------------------------------------------
	// Function codes the host passes to genapix
	// ---------------------------------------------------------------------------
	public enum GenapiFunctionCodes
	{
		/// <summary>
		/// The codes run 1 to 50 with no gaps, and the host sends them as the func argument.
		/// </summary>
		GENIMP_OPEN			= 1,
		GENIMP_CLOSE		= 2,
		IS_OPEN				= 3,
		DEFINE_CALLBACKS	= 4,
		GENIMP_START_TRACE	= 5,
		PROGRESS_CALLBACK	= 6,
		GET_PEP				= 7,
		GETR_PE				= 8,
		GET_PEM				= 9,
		GET_PEF				= 10,
		GETN_PE				= 11,
		GETP_PE				= 12,
		GETC_PE				= 13,
		GET_EV				= 14,
		GETN_EV				= 15,
		GET_PARENTS			= 16,
		GETN_PARENTS		= 17,
		DEFAULT_INDIV		= 18,
		PHOTO_NAME			= 19,
		MEMO_IN				= 20,
		MEMO_LEN			= 21,
		MEMO_IN_EV			= 22,
		MEMO_LEN_EV			= 23,
		TOT_INDIV			= 24,
		LAST_PIN			= 25,
		GENIMP_QUERY		= 26,
		GET_MATCH			= 27,
		GETN_MATCH			= 28,
		IS_CURRENT_PE		= 29,
		GET_FIRST_SURNAME	= 30,
		GETF_PEP			= 31,
		GETF_PEN			= 32,
		GET_PEN				= 33,
		SKIP				= 34,
		GET_POSITION		= 35,
		SET_POSITION		= 36,
		GET_CURR_RECPTR		= 37,
		GO_REC				= 38,
		SET_KEY				= 39,
		CURR_KEY			= 40,
		GET_FO				= 41,
		GETN_FO				= 42,
		BUILD_CIT			= 43,
		FORMAT_CIT			= 44,
		ALPHA_INDEX_FIRST	= 45,
		ALPHA_INDEX_NEXT	= 46,
		GET_EV_USER_COUNT	= 47,
		GET_EV_USER_DESC	= 48,
		GET_EV_MUSER_COUNT	= 49,
		GET_EV_MUSER_DESC	= 50
	}
	// ---------------------------------------------------------------------------
	// Return codes of genapiX; genapix itself answers 2 when a call throws
	// ---------------------------------------------------------------------------
	public enum GenapiReturnCode
	{
		/// <summary>
		/// Values 1 and 2 have no member, so a 2 returned by genapix, when it catches an exception,
		/// prints as the bare number "2" when cast to this enum.
		/// </summary>
		D4OK			= 0,
		r4eof			= 3,
		r4bof			= 4,
		r4after			= 5,
		ERR_not_opened	= 6
	}
	// ---------------------------------------------------------------------------
	public enum GenapiKeyType
	{
		/// <summary>
		/// SET_KEY takes these numbers: a &lt;key&gt;2&lt;/key&gt; request selects KEY_NAME, and
		/// CURR_KEY then reports 2.
		/// </summary>
		KEY_UNDEFINED	= 0,
		KEY_PIN			= 1,
		KEY_NAME		= 2
	}
	// ---------------------------------------------------------------------------
	public enum FACT_REL_ENUM
	{
		/// <summary>
		/// No explicit values are given, so UNDEFINED, FACT and RELATIONSHIP are 0, 1 and 2.
		/// </summary>
		UNDEFINED,
		FACT,
		RELATIONSHIP
	}
	// ---------------------------------------------------------------------------
	// Optional sections of a person document
	// ---------------------------------------------------------------------------
	[Flags]
	public enum getPersonType
	{
		/// <summary>
		/// The flags combine with |: EVENTS | RELATIONSHIPS is 5, and ALL is 7. BASIC is 0, so
		/// testing it with &amp; is always false; it means no optional section.
		/// </summary>
		BASIC			= 0,
		EVENTS			= 1,
		CHILDREN		= 2,
		RELATIONSHIPS	= 4,
		ALL				= EVENTS | CHILDREN | RELATIONSHIPS
	}
	// ---------------------------------------------------------------------------
	// Versions of the tree data files; versions at or below 3 have no citations
	// ---------------------------------------------------------------------------
	public enum FTM_VER_ENUM
	{
		FTM2010_VER		= 4
	}
}
