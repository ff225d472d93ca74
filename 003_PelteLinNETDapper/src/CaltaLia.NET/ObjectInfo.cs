namespace CaltaLia.NET
{
	/// <summary>
	/// Result of the last action of a PelteLinObject (failures are the INFO_*_FAILED codes of PelteLinConstants).
	/// </summary>
	public struct ObjectInfo
	{
		/// <summary>
		/// Success codes only. A failed action stores the matching PelteLinConstants.INFO_*_FAILED
		/// code instead.
		/// </summary>
		public const int LASTINFO_read   = PelteLinConstants.INFO_READ_SUCCEEDED;
		public const int LASTINFO_write  = PelteLinConstants.INFO_INSERT_SUCCEEDED;
		public const int LASTINFO_update = PelteLinConstants.INFO_UPDATE_SUCCEEDED;
		public const int LASTINFO_delete = PelteLinConstants.INFO_DELETE_SUCCEEDED;
	}
}
