namespace CaltaLia.NET
{
	/// <summary>
	/// States of a PelteLinObject (the same values as PelteLinObject.I/G/D/U).
	/// </summary>
	public struct ObjectStates
	{
		/// <summary>
		/// OS_LOADED is OS_NORM. A successful insert or update also returns an object to this
		/// state.
		/// </summary>
		public const int OS_NEW     = PelteLinConstants.OS_NEW;       /*new object*/
		public const int OS_LOADED  = PelteLinConstants.OS_NORM;      /*loaded or stored*/
		public const int OS_DELETE  = PelteLinConstants.OS_DELETE;    /*to be deleted*/
		public const int OS_DELETED = PelteLinConstants.OS_DELETED;   /*deleted*/
	}
}
