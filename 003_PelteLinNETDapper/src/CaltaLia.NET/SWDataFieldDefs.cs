using System.Collections.Generic;

namespace CaltaLia.NET
{
	/// <summary>
	/// Definition of one field of a row object (codes in PelteLinException: SWB_DT_*, SWB_*_FIELD, SW_*).
	/// </summary>
	public class SWDataFieldDef
	{
		/// <summary>column name</summary>
		public string Fieldname;
		/// <summary>SWB_DIRECT_FIELD, SWB_DIRECT_CHANGE_FIELD, SWB_EXTERN_FIELD or SWB_IO_FIELD (4, the ID)</summary>
		public int Fieldtype;
		/// <summary>SWB_DT_*</summary>
		public int Datatype;
		/// <summary>
		/// createAll builds field i from definition i by list position, so this value does not
		/// decide the order of the fields in SWDataFields or of the columns in the generated
		/// statements.
		/// </summary>
		public int Order;
		/// <summary>not read from the database</summary>
		public bool ReadLocked;
		/// <summary>not written to the database</summary>
		public bool WriteLocked;
		/// <summary>an empty value is written as NULL</summary>
		public bool AllowedNULL;
		/// <summary>stored scrambled</summary>
		public bool Coded;
		/// <summary>SW_*: how a read value is merged into the field</summary>
		public int FktType;
		/// <summary>strings are cut to this length when written (0: no limit)</summary>
		public int Fieldsize;
	}

	/// <summary>
	/// The field definitions of the rows of one table.
	/// </summary>
	public class SWDataFieldDefs : List<SWDataFieldDef>
	{
		/// <summary>table the rows are read from and stored in</summary>
		public string Tablename;
	}
}
