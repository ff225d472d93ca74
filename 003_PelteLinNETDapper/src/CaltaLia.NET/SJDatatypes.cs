namespace CaltaLia.NET
{
	/// <summary>
	/// Data type codes as PelteLinObject.CompareTo sorts by them (the ODBC codes of PelteLinConstants,
	/// the same domain as PelteLinException.SWB_DT_*).
	/// </summary>
	public struct SJDatatypes
	{
		/// <summary>
		/// Most codes are taken from PelteLinConstants, so changing a value there changes the sort
		/// order in PelteLinObject.CompareTo.
		/// </summary>
		public const int DT_CHAR     = PelteLinConstants.CHAR;
		/// <summary>
		/// DT_UC_CHAR and DT_money are literals, so they do not follow any change in
		/// PelteLinConstants.
		/// </summary>
		public const int DT_UC_CHAR  = 130;
		public const int DT_FLOAT    = PelteLinConstants.FLOAT;
		public const int DT_DOUBLE   = PelteLinConstants.DOUBLE;
		public const int DT_money    = 6;
		public const int DT_DECIMAL  = PelteLinConstants.DECIMAL;
		public const int DT_DATE     = PelteLinConstants.DATE;
		public const int DT_TIME     = PelteLinConstants.TIME;
		public const int DT_DATETIME = PelteLinConstants.TIMESTAMP;
		public const int DT_text     = PelteLinConstants.LONGVARCHAR;
	}
}
