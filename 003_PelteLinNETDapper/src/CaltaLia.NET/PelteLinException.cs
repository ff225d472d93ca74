using System;

namespace CaltaLia.NET
{
	/// <summary>
	/// Exception of the CaltaLia row objects (PelteLinObject(s), SWDataField) and
	/// the codes of their field definitions (SWDataFieldDef).
	/// </summary>
	public class PelteLinException : Exception
	{
		/*data types of a field (SWDataFieldDef.Datatype), the ODBC codes of PelteLinConstants where there is one*/
		public const int SWB_DT_SHORTINT    = PelteLinConstants.SMALLINT;
		public const int SWB_DT_INTEGER     = PelteLinConstants.INTEGER;
		public const int SWB_DT_FLOAT       = PelteLinConstants.FLOAT;
		public const int SWB_DT_DOUBLE      = PelteLinConstants.DOUBLE;
		public const int SWB_DT_BOOLEAN     = PelteLinConstants.BOOLEAN;
		public const int SWB_DT_DECIMAL     = PelteLinConstants.DECIMAL;
		/// <summary>
		/// Several names map to a differently named ODBC code (WORD to TINYINT, STRING to CHAR,
		/// BLOB to LONGVARCHAR), so compare these by value, not by name.
		/// </summary>
		public const int SWB_DT_WORD        = PelteLinConstants.TINYINT;
		public const int SWB_DT_BIGINT      = PelteLinConstants.BIGINT;
		public const int SWB_DT_STRING      = PelteLinConstants.CHAR;
		public const int SWB_DT_DATE        = PelteLinConstants.DATE;
		public const int SWB_DT_TIME        = PelteLinConstants.TIME;
		public const int SWB_DT_TIMESTAMP   = PelteLinConstants.TIMESTAMP;
		public const int SWB_DT_BLOB        = PelteLinConstants.LONGVARCHAR;
		/// <summary>
		/// 1001 and 1002 have no ODBC counterpart and are codes of this library only.
		/// </summary>
		public const int SWB_DT_CODED       = 1001;     /*string stored scrambled*/
		public const int SWB_DT_AUTOCOUNTER = 1002;     /*integer counted by the database*/

		/*field types (SWDataFieldDef.Fieldtype)*/
		public const int SWB_DIRECT_FIELD        = 1;   /*column of the table*/
		public const int SWB_DIRECT_CHANGE_FIELD = 2;   /*column of the table*/
		public const int SWB_EXTERN_FIELD        = 3;   /*read only if the result has it (e.g. joined), never written*/
		public const int SWB_IO_FIELD            = 4;   /*the ID (primary key): set by the database on insert, the WHERE of update and delete*/

		/*how a read value is merged into the field (SWDataFieldDef.FktType), the FKT* codes of PelteLinConstants*/
		public const int SW_REPLACE_FUNCTION  = PelteLinConstants.FKTOVERWRITE;
		/// <summary>
		/// FKTIGNORE: per its name, the read value is not merged into the field.
		/// </summary>
		public const int SW_OP_NONE           = PelteLinConstants.FKTIGNORE;
		public const int SW_ADD_FUNCTION      = PelteLinConstants.FKTSUM;
		public const int SW_SUBTRACT_FUNCTION = PelteLinConstants.FKTSUB;
		public const int SW_MULTIP_FUNCTION   = PelteLinConstants.FKTMULT;
		public const int SW_DIVIDE_FUNCTION   = PelteLinConstants.FKTDIV;

		/// <summary>
		/// Carries only a message, with no inner exception and no code.
		/// </summary>
		public PelteLinException(string message) : base(message)
		{
		}
	}
}
