using System;

namespace CaltaLia.NET
{
    /// <summary>
    /// Holds constants only. Every member is const, so no instance is ever needed.
    /// </summary>
    public struct PelteLinConstants
    {
        /*Query mode for use with SQL*/
        public  const int QRY_NEW  = 0;
        public const int QRY_INIT  = 1;
        public const int QRY_FREE  = 2;
        public const int QRY_USED  = 4;

        /*Object Status*/
        public const int OS_NEW       = 1;      /*new object*/
        public const int OS_NORM      = 0;      /*not changed*/
        public const int OS_DELETE    = 2;      /*to be deleted*/
        public const int OS_DELETED   = 4;      /*deleted*/

        /*Return value of Insert/Save/Read/Update*/
	
	/*method failed, no update done, read: object not filled, DBKeyGroup not changed*/
	public	const int INFO_EFGD_FAILED		    	= -107;
	
	/*method failed, after some updates are done, eg. Save DBKeyGroup problem*/
	public	const int INFO_EFOD_FAILED		    	= -106;

	/*method failed, Read*/
	public	const int INFO_READ_FAILED			= -105;
	/*method failed, Erorr in Insert*/
	public	const int INFO_INSERT_FAILED		    = -104;
	/*method failed, Erorr in Update*/
	public	const int INFO_UPDATE_FAILED		    = -103;
	/*method failed, Erorr in Delete*/
	public	const int INFO_DELETE_FAILED		    = -102;
	/*method failed, internal error e.g. memory een...*/
	public	const int INFO_INTERNAL_ERROR		    = -101;
	
	/*Return value of field update concurrency check*/

	/*no update done, object not filled, DBKeyGroup not filled*/
	public	const int INFO_NOINFO		    		     = 0;
	/*Update ok no conflict because other user has not touched this record*/
	public	const int INFO_NOCONFLICT		    	   = 100;
	/*Update ok no conflict because other user deleted record*/
	public	const int INFO_RECORD_WAS_DELETED		   = 101;
	/*Update ok other user did it too - loosing his data because time stamp is lower*/
	public	const int INFO_OTHERUSER_HAS_DATALOSS_DUE_TS	   = 102;
	/*Update ok no other user has changed it too, I'm too late, my data is lost*/
	public	const int INFO_DATALOSS_DUE_TS		    	   = 103;
	/*Update ok other user did it too - loosing his data since my userpriority is higher */
	public	const int INFO_OTHERUSER_HAS_DATALOSS_DUE_USER_PRIORITY = 104;
	/*Update ok - I'm a lower user his data is lost */
	public	const int INFO_DATALOSS_DUE_USER_PRIORITY 	   = 105;
	/*Update ok other user did it too - loosing his data since my lostupdatePolicy is not disabled */
	public	const int INFO_OTHERUSER_HAS_DATALOSS_DUE_LOSTUPDATE_POLICY = 106;
	/*Update ok no, other user has data loss due my lostpolicy */
	public	const int INFO_DATALOSS_DUE_LOSTUPDATE_POLICY 	   = 107;
	/*Read ok has been done, object and DBKeyGroup filled*/
	public	const int INFO_READ_SUCCEEDED			   = 108;
	/*Insert Delete Persist and Save ok has been done*/
	public	const int INFO_INSERT_SUCCEEDED			   = 109;
	/// <summary>
	/// Failures run from -107 to -101, results from 100 to 111, and 0 means nothing was done, so
	/// the sign alone tells failure from the rest.
	/// </summary>
	public	const int INFO_UPDATE_SUCCEEDED			   = 110;
	public	const int INFO_DELETE_SUCCEEDED			   = 111;

	
	/*find operation for DBKey*/
	public	const int FT_UNKNOWN  = 0x00;	/*no find operation known, no value bound*/
	/// <summary>
	/// FT values from FT_DATABASE up are separate bits that can be or-ed together. FT_UNKNOWN is 0,
	/// so it only means that no bit is set.
	/// </summary>
	public	const int FT_DATABASE = 0x01;	/*database has this DBKEY Value, no value bound*/
	public	const int FT_DBKEY    = 0x02;	/*value of DBKey bound*/
	public	const int FT_DBKEYID  = 0x04;	/*value of DBKeyID bound*/
	public	const int FT_ADD	  = 0x08;	/*key added by SetXxx or Find*/
	public	const int FT_DYNAMIC  = 0x10;	/*key added for DB but this key will vanish after each operation */
	public  const int FT_DBIFEXISTS = 0x20;  /* works like FT_DATABASE, but don't raise an error if the entry is not found */

	/*ODBC data types*/

        public	const int BIGINT	     = 20;
        /// <summary>
        /// These codes are not ordered by size (TINYINT is 16, INTEGER is 3), so compare them for
        /// equality only.
        /// </summary>
        public	const int INTEGER            = 3;
        public	const int SMALLINT           = 2;
        public	const int TINYINT            = 16;
        public const int CHAR                = 129;
        public const int VARCHAR             = 200;
        public	const int LONGVARCHAR        = 201;
        public	const int BOOLEAN            = 11;
        public	const int FLOAT              = 4;
        public	const int DOUBLE             = 5;
        public	const int DECIMAL            = 14;
        public	const int NUMERIC            = 131;
        public	const int DATE               = 133;
        public	const int TIME               = 134;
        public	const int TIMESTAMP          = 135;
        public const int OTHER               = 13;
	
	/*Foreignkey type*/

	public	const int FKTOVERWRITE =    0;
	/// <summary>
	/// FKT values run from 0 to 5 and exclude each other, unlike the FT bits. FKTOVERWRITE, being
	/// 0, is what an unset int holds.
	/// </summary>
	public	const int FKTIGNORE    =    1;
	public	const int FKTSUM	   =    2;
	public	const int FKTSUB	   =    3;
	public	const int FKTMULT	   =    4;
	public	const int FKTDIV   	   =    5;

	/* delimeter for substructures */
	public	const string SWDELIMETER = "@@";

	/// <summary>
	/// NOTNULL is false and NULLOK is true, so the flag answers the question "is null allowed?".
	/// </summary>
	public	const bool NOTNULL  =	false;
	public	const bool NULLOK   =	true;

	/* smart pointer */
	public	const int MINSJQUERIES  = 20;
	/// <summary>
	/// MINSJQUERIES is meant to stay at or below MAXSJQUERIES.
	/// </summary>
	public	const int MAXSJQUERIES  = 100;

	/*mode */
	public	const int MODE_MSSQL      = 1;
	/// <summary>
	/// Modes start at 1, so 0 matches neither mode.
	/// </summary>
	public	const int MODE_OLEDB      = 2;
	
    }
}
