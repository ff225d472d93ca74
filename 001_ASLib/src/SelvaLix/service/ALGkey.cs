/*
 * Holds one activation key read from an XML element: its module ID, module name, key text and
 * numeric key type. readFromNodeList fills all four values, falling back to an empty string or 0
 * for missing parts. logMe writes the values to the debug log and hides the key text.
 */
using System;
using System.Xml;
using System.Reflection;

using log4net;

namespace SelvaLix.service
{
	/// <summary>
	/// Represents a single activation key read from the key file.
	/// </summary>
	public class ALGkey
	{
		// process variables
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// Constructor
		public ALGkey()
		{ }

		#region Attributes
		public string Modulename { get => sModulename;
		    set => sModulename = value;
		}

		public string ModuleID { get => sModuleID;
		    set => sModuleID = value;
		}

		public string TheKey { get => sTheKey;
		    set => sTheKey = value;
		}

		public int KeyType { get => iKeyType;
		    set => iKeyType = value;
		}

		// Variables
		private string sModuleID="";
		private string sModulename="";
		private string sTheKey="";
		private int	   iKeyType;
		
		#endregion

		#region Methods
		/// <summary>
		/// Every field is overwritten, so an instance can be refilled. Returns 0, or 3002 if
		/// reading throws.
		/// </summary>
		public int readFromNodeList(XmlNode item)
		{
			int retVal = 0;
			try {
				XmlNode val;
				val = item.SelectSingleNode("ModuleID");
				if (val != null) 	ModuleID = val.InnerText;
				else				ModuleID = "";

				val = item.SelectSingleNode("Modulename");
				if (val != null)	Modulename	= val.InnerText;
				else				Modulename	= "";

				val = item.SelectSingleNode("TheKey");
				if (val != null)	TheKey	= val.InnerText;
				else				TheKey	= "";

				val = item.SelectSingleNode("KeyType");
				if (val != null) 
				{
					try 
					{
						// Convert.ToInt16 also throws OverflowException for numbers outside the
						// short range, so "70000" ends in the catch below with KeyType 0, the same
						// as non-numeric text.
						KeyType = Convert.ToInt16(val.InnerText);
					} 
					catch 
					{
						KeyType = 0;
						log.Error("Module " + ModuleID + ": KeyType is no number. Setting to KEYTYPE_STANDARD...");
					}
				}
				else
					KeyType = 0;

				// retVal is still 0 at this point, so checkData always runs. As written, it
				// returns 0.
				if (retVal == 0) retVal = checkData();
			} 
			catch (Exception e) 
			{
				log.Error("readFromNodeList in config failed",e);
				retVal = 3002;
			}
			return retVal;
		}

		private int checkData()
		{
			int retVal = 0;
			return retVal;
		}

		public void logMe(int idx)
		{
            log.Debug("algalgalgalg  content of ALGkey " + Convert.ToString(idx) + ":");
			log.Debug("  ModuleID     = " + this.ModuleID			);
			log.Debug("  Modulename   = " + this.Modulename			);
			// Logs only whether a key is present, never the key itself.
			log.Debug("  TheKey       = " + (string.IsNullOrEmpty(this.TheKey) ? "" : "***"));
			log.Debug("  KeyType      = " + Convert.ToString(this.KeyType));
		}
		#endregion
	}
}
