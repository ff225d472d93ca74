/*
 * Holds the settings of one licensed module, read from a module node of a project XML. It can
 * write a module element back out and dump its values to the debug log. readFromNodeList fills the
 * fields one child element at a time. Required elements are checked first and throw into a single
 * catch that turns failures into an error number. Optional elements fall back to fixed defaults,
 * often -1 for "not present". addModuleToXML writes the numeric and boolean forms of the values.
 * logMe(String, String) writes them to the log line by line.
 */
using System;
using System.Linq;
using System.Xml;
using log4net;
using CaltaLia.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// A licensed module of a project, as read from the project XML.
	/// </summary>
	public class LPModule
	{
		#region Attributes

		/// <summary>
		/// One logger shared by all instances, named after the declaring type. It receives the
		/// warnings for unparsable numbers, the read failure from readFromNodeList and the debug
		/// dump of logMe.
		/// </summary>
		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// fields from project-file
		private String sProfileName = "";
		private String sModuleID = "";
		private String sModuleName = "";
		private int iModuleType = 1;
		private String sValue = "";
		private int iAbsoluteLics = -1; // if field "AbsoluteLics" is present in XML then 0 or 1
		/// <summary>
		/// Starts at 0, but readFromNodeList sets -1 when the Days element is absent and 0 when it
		/// is present but not a number.
		/// </summary>
		private int iDays = 0;
		private int iAbsoluteDays = -1; // if field "AbsoluteDays" is present in XML then 0 or 1
		private String sValidUntilDay = "";
		private bool bDemoversion = false;
		private String sActivationKey = "";
		private bool bLoadAsDefault = false;
		private bool bAllowDeactivate = true;
		private String sTagValueModule = "";
		/// <summary>
		/// Same tri-state as the fields below it: -1 until read and whenever the XML element is
		/// absent, otherwise a value set by readFromNodeList (0 to 3 here).
		/// </summary>
		private int iWebActivation = -1;
		/// <summary>
		/// ForceOnlineCheck, LocalReuse and IsSerial are -1 when absent, 1 when the element text
		/// passes SWUtil.isStrYes, and 0 for any other text.
		/// </summary>
		private int iForceOnlineCheck = -1;
		private int iLocalReuse = -1;
		private int iIsSerial = -1;
		private int iEasyGoWorkflow = 1;
		private String sCopyProtectionSwitchOnKey = "";
		private String sCopyProtectionSwitchOffKey = "";
		/// <summary>
		/// Stays -1 both when the element is absent and when its text cannot be converted to a
		/// 16-bit number.
		/// </summary>
		private int iActivationStateAfterCPon = -1;
		private ProjectXML collection;
		private int iModuleVerification = 0;
		private String sEndModuleVerificationString = "";
		private int iSubGraceDays = 0;
		private bool bIsConfiguredForALG = false;
		/// <summary>
		/// readFromNodeList puts -2 back when the element is absent; a present but non-numeric
		/// element yields 0, so -2 alone marks "not set".
		/// </summary>
		private int iCheckModuleDays = -2;


		// fields from database
		private int iidPModule = 0;

		#endregion attributes

		#region properties

		/// <summary>
		/// ProfileName of module in xml
		/// </summary>
		public String ProfileName { get { return sProfileName; } set { sProfileName = value; } }

		public String ModuleID { get { return sModuleID; } set { sModuleID = value; } }

		public String ModuleName { get { return sModuleName; } set { sModuleName = value; } }

		public int ModuleType { get { return iModuleType; } set { iModuleType = value; } }

		/// <summary>
		/// ModuleType as char
		/// </summary>
		public String ModuleTypeChar
		{

			// Maps types 1 to 7 to the same letters readFromNodeList accepts, e.g. ModuleType 6
			// gives "r". Type 8 (read from "D" or "Countdown") and any other number give an empty
			// string.
			get
			{
				String t = "";
				switch ( ModuleType )
				{
					case 1:
						t = "u";
						break;
					case 2:
						t = "s";
						break;
					case 3:
						t = "c";
						break;
					case 4:
						t = "y";
						break;
					case 5:
						t = "i";
						break;
					case 6:
						t = "r";
						break;
				  case 7:
						t = "a";
						break;
				  default: break;
				}
				return t;
			}
		}

		public String Value { get { return sValue; } set { sValue = value; } }

		public int AbsoluteLics { get { return iAbsoluteLics; } set { iAbsoluteLics = value; } }

		public int Days { get { return iDays; } set { iDays = value; } }

		public int AbsoluteDays { get { return iAbsoluteDays; } set { iAbsoluteDays = value; } }

		public String ValidUntilDay { get { return sValidUntilDay; } set { sValidUntilDay = value; } }

		/// <summary>
		/// yes/no
		/// </summary>
		public bool Demoversion { get { return bDemoversion; } set { bDemoversion = value; } }

		public String ActivationKey { get { return sActivationKey; } set { sActivationKey = value; } }

		/// <summary>
		/// Checkbox Load as default? - yes/no
		/// </summary>
		public bool LoadAsDefault { get { return bLoadAsDefault; } set { bLoadAsDefault = value; } }

		public bool AllowDeactivate { get { return bAllowDeactivate; } set { bAllowDeactivate = value; } }
		public String TagValueModule { get { return sTagValueModule; } set { sTagValueModule = value; } }
		/// <summary>
		/// NOT_ALLOWED=0;REQUIRED=1;DONE=2;ERRONEOUS=3
		/// </summary>
		public int WebActivation { get { return iWebActivation; } set { iWebActivation = value; } }
		public int ForceOnlineCheck { get { return iForceOnlineCheck; } set { iForceOnlineCheck = value; } }
		public int LocalReuse { get { return iLocalReuse; } set { iLocalReuse = value; } }
		public int IsSerial { get { return iIsSerial; } set { iIsSerial = value; } }
		public int EasyGoWorkflow { get { return iEasyGoWorkflow; } set { iEasyGoWorkflow = value; } }
		public String CopyProtectionSwitchOnKey { get { return sCopyProtectionSwitchOnKey; } set { sCopyProtectionSwitchOnKey = value; } }
		public String CopyProtectionSwitchOffKey { get { return sCopyProtectionSwitchOffKey; } set { sCopyProtectionSwitchOffKey = value; } }
		public int ActivationStateAfterCPon { get { return iActivationStateAfterCPon; } set { iActivationStateAfterCPon = value; } }

		/// <summary>
		/// 0 - no check, 1 - check at module start, 2 - frozen at module start, 3 - deactivated at module start
		/// </summary>
		public int ModuleVerification { get { return iModuleVerification; } set { iModuleVerification = value; } }
		public String EndModuleVerificationString { get { return sEndModuleVerificationString; } set { sEndModuleVerificationString = value; } }
		public int SubGraceDays { get { return iSubGraceDays; } set { iSubGraceDays = value; } }
		public bool IsConfiguredForALG { get { return bIsConfiguredForALG; } set { bIsConfiguredForALG = value; } }

		/// <summary>
		/// -2: no value set
		/// else: kind of timestamp
		/// </summary>
		public int CheckModuleDays { get { return iCheckModuleDays; } set { iCheckModuleDays = value; } }

		/// <summary>
		/// Integer view of Value; an empty or null Value gives 0.
		/// </summary>
		public int ValueAsInt
		{
			get
			{
				int iValueAsInt = 0;
				if ( ! String.IsNullOrEmpty( Value ) )
				{
					int iTrial;
					// -999 is the sentinel for "not a number". A literal "-999" is therefore
					// treated like text and ends up as 1 or 0, never -999.
					iTrial = SWUtil.strToIntDef( Value, -999 );
					if ( iTrial != -999 )
						iValueAsInt = iTrial;
					else
					{
						// Non-numeric text counts as 1 only if SWUtil.isStrYes accepts it, so "5"
						// gives 5, yes-text gives 1 and any other word gives 0.
						if ( SWUtil.isStrYes( Value ) )
							iValueAsInt = 1;
					}
				}
				return iValueAsInt;
			}
		}


		// ********************************* fields from database ************
		/// <summary>
		/// reference to database-table
		/// </summary>
		public int idPModule { get { return iidPModule; } set { iidPModule = value; } }

		#endregion properties

		public LPModule()
		{
		}

		/// <summary>
		/// Keeps the owning ProjectXML; the parameterless constructor leaves it null.
		/// </summary>
		public LPModule( ProjectXML coll )
		{
			collection = coll;
		}

		/// <summary>
		/// Reads the module from its XML node
		/// </summary>
		/// <param name="item"></param>
		/// <param name="projectname"></param>
		/// <returns>0 on success, else an error number</returns>
		public int readFromNodeList( XmlNode item, String projectname )
		{
			// 0 on success, 3068 for a validation failure, 3002 for any other exception.
			int nRetVal = 0;
			String sModuleId = "";

			try
			{
				// "ModuleNumber" wins over "ModuleID" when both exist; one of the two is required.
				XmlNode xnd = item.SelectSingleNode( "ModuleNumber" );
				if ( xnd == null )
					xnd = item.SelectSingleNode( "ModuleID" );

				if ( xnd != null )
				{
					// Upper-cased, so "ab12cd" is stored as "AB12CD" and also used in all later
					// messages.
					ModuleID = xnd.InnerText.ToUpper();
					sModuleId = ModuleID;

					// Rejects empty IDs and IDs longer than 6 characters; shorter non-empty IDs
					// such as "AB1" pass this check.
					if ( ModuleID.Length == 0 || ModuleID.Length > 6 )
					{
						nRetVal = 3068;
						ASConfiguration.addProjectInfoMessage( projectname, 3074, $"Invalid ModuleID {ModuleID}: It should be exactly 6 chartacters", 4513, ModuleID, "", "" );
						// The throw jumps to the catch at the end, which keeps 3068. Fields
						// already assigned, such as ModuleID, stay changed on this object.
						throw new Exception( $"Error reading module of projectXML: ModuleID is not valid!" );
					}
				}
				else
				{
					nRetVal = 3068;
					ASConfiguration.addProjectInfoMessage( projectname, 3074, $"Invalid ModuleID {String.Empty}: It should be exactly 6 chartacters", 4513, String.Empty, "", "" );
					throw new Exception( $"Error reading module of projectXML: no ModuleID" );
				}

				// ModuleName is the second required element; an empty element is accepted, only a
				// missing one fails.
				xnd = item.SelectSingleNode( "ModuleName" );
				if ( xnd != null )
				{
					ModuleName = xnd.InnerText;
				}
				else
				{
					nRetVal = 3068;
					ASConfiguration.addProjectInfoMessage( projectname, 3068, $"In Module {ModuleID} the field ModuleName is not set", 4518, ModuleID, "ModuleName", "" );
					throw new Exception( $"Error reading module of projectXML: no ModuleName" );
				}


				xnd = item.SelectSingleNode( "ModuleType" );
				if ( xnd != null )
				{
					// Numeric text is taken as is, with 8 as the fallback when conversion fails.
					// Names are compared case-insensitively, then the single letters U, S, C, Y,
					// I, R, D, A. Unrecognised text and a missing element give 1.
					if ( SWUtil.isStringAnInteger( xnd.InnerText ) )
						ModuleType = SWUtil.strToIntDef( xnd.InnerText, 8 );
					else if ( xnd.InnerText.ToLower() == "User".ToLower() )
						ModuleType = 1;
					else if ( xnd.InnerText.ToLower() == "Computer".ToLower() )
						ModuleType = 2;
					else if ( xnd.InnerText.ToLower() == "Counter".ToLower() )
						ModuleType = 3;
					else if ( xnd.InnerText.ToLower() == "YesNo".ToLower() )
						ModuleType = 4;
					else if ( xnd.InnerText.ToLower() == "Item".ToLower() )
						ModuleType = 5;
					else if ( xnd.InnerText.ToLower() == "Concurrent".ToLower() )
						ModuleType = 6;
					else if ( xnd.InnerText.ToLower() == "Countdown".ToLower() )
						ModuleType = 8;
					else if ( xnd.InnerText.ToLower() == "Usage".ToLower() )
						ModuleType = 7;
					else if ( xnd.InnerText.ToUpper() == "U" )
						ModuleType = 1;
					else if ( xnd.InnerText.ToUpper() == "S" )
						ModuleType = 2;
					else if ( xnd.InnerText.ToUpper() == "C" )
						ModuleType = 3;
					else if ( xnd.InnerText.ToUpper() == "Y" )
						ModuleType = 4;
					else if ( xnd.InnerText.ToUpper() == "I" )
						ModuleType = 5;
					else if ( xnd.InnerText.ToUpper() == "R" )
						ModuleType = 6;
					else if ( xnd.InnerText.ToUpper() == "D" )
						ModuleType = 8;
					else if ( xnd.InnerText.ToUpper() == "A" )
						ModuleType = 7;
					else
						ModuleType = 1;
				}
				else
					ModuleType = 1;

				// Only numeric text can land outside 1 to 8, e.g. "0" or "9", which fails the read
				// with 3068.
				if ( ModuleType < 1 || ModuleType > 8 )
				{
					nRetVal = 3068;
					ASConfiguration.addProjectInfoMessage( projectname, 3068, $"In Module {ModuleID} the ModuleType is out of range", 4519, ModuleID, "", "" );
					throw new Exception( $"Error reading module of projectXML: ModuleType out of range" );
				}

				// deactivation is allowed as default
				xnd = item.SelectSingleNode( "AllowDeactivate" );
				// Deactivation stays allowed unless the text is recognised as a "no" by
				// SWUtil.isStrNo.
				if ( xnd != null )
					AllowDeactivate = !SWUtil.isStrNo( xnd.InnerText );
				else
					AllowDeactivate = true;

				xnd = item.SelectSingleNode( "WebActivation" );
				if ( xnd != null )
				{
					// NOT_ALLOWED=0;REQUIRED=1;DONE=2;ERRONEOUS=3
					String t = xnd.InnerText;
					// Numbers outside 0 to 3 become 0, e.g. "7" gives 0. Words are matched
					// case-insensitively, and any unknown word also gives 0, while a missing
					// element gives -1.
					if ( SWUtil.isStringAnInteger( t ) )
					{
						WebActivation = SWUtil.strToIntDef( t, 0 );
						if ( WebActivation < 0 || WebActivation > 3 )
							WebActivation = 0;
					}
					else
					{
						switch ( t.ToLower() )
						{
							case "required":
								WebActivation = 1;
								break;
							case "done":
								WebActivation = 2;
								break;
							case "erroneous":
								WebActivation = 3;
								break;
							default:
								WebActivation = 0;
								break;
						}
					}
				}
				else
					WebActivation = -1;

				xnd = item.SelectSingleNode( "TagValueModule" );
				if ( xnd != null )
				{
					TagValueModule = xnd.InnerText;
				}
				else
				{
					TagValueModule = "";
				}

				if ( nRetVal == 0 )
				{
					// Value is read after ModuleType because its default depends on it.
					xnd = item.SelectSingleNode( "Value" );
					if ( xnd != null )
					{
						Value = xnd.InnerText;
					}
					else
					{
						// Type 4 (YesNo) gets "no", all others "0", so ValueAsInt gives 0 either
						// way.
						if ( ModuleType == 4 )
							Value = "no";
						else
							Value = "0";
					}

					// Present means 1 or 0, absent means -1, matching the field comment.
					xnd = item.SelectSingleNode( "AbsoluteLics" );
					if ( xnd != null )
					{
						if ( SWUtil.isStrYes( xnd.InnerText ) )
							AbsoluteLics = 1;
						else
							AbsoluteLics = 0;
					}
					else
					{
						AbsoluteLics = -1;
					}

					xnd = item.SelectSingleNode( "Days" );
					if ( xnd != null )
					{
						try
						{
							// Convert.ToInt16 throws for non-numeric or empty text and for values
							// beyond the Int16 range, e.g. "40000". All of these are logged and
							// fall back to 0.
							Days = Convert.ToInt16( xnd.InnerText );
						}
						catch
						{
							Days = 0;
							log.Warn( "Project " + projectname + " - Module " + sModuleId + ": Days '" + xnd.InnerText + "' is no number. Using 0..." );
						}
					}
					else
					{
						// -1 here is distinct from the parse-failure value 0.
						Days = -1;
					}

					xnd = item.SelectSingleNode( "AbsoluteDays" );
					if ( xnd != null )
					{
						if ( SWUtil.isStrYes( xnd.InnerText ) )
							AbsoluteDays = 1;
						else
							AbsoluteDays = 0;
					}
					else
					{
						AbsoluteDays = -1;
					}

					xnd = item.SelectSingleNode( "ValidUntilDay" );
					if ( xnd != null )
					{
						ValidUntilDay = xnd.InnerText;
					}
					else
					{
						ValidUntilDay = "";
					}

					// Both spellings are accepted, and "Demoversion" is checked first.
					xnd = item.SelectSingleNode( "Demoversion" );
					if ( xnd == null )
						xnd = item.SelectSingleNode( "DemoVersion" );
					if ( xnd != null )
					{
						Demoversion = SWUtil.isStrYes( xnd.InnerText );
					}
					else
						Demoversion = false;

					xnd = item.SelectSingleNode( "LoadAsDefault" );
					if ( xnd != null )
					{
						LoadAsDefault = SWUtil.isStrYes( xnd.InnerText );
					}
					else
						LoadAsDefault = false;

					xnd = item.SelectSingleNode( "ForceOnlineCheck" );
					if ( xnd != null )
					{
						if ( SWUtil.isStrYes( xnd.InnerText ) )
							ForceOnlineCheck = 1;
						else
							ForceOnlineCheck = 0;
					}
					else
					{
						ForceOnlineCheck = -1;
					}

					xnd = item.SelectSingleNode( "LocalReuse" );
					if ( xnd != null )
					{
						if ( SWUtil.isStrYes( xnd.InnerText ) )
							LocalReuse = 1;
						else
							LocalReuse = 0;
					}
					else
					{
						LocalReuse = -1;
					}

					xnd = item.SelectSingleNode( "IsSerial" );
					if ( xnd != null )
					{
						if ( SWUtil.isStrYes( xnd.InnerText ) )
							IsSerial = 1;
						else
							IsSerial = 0;
					}
					else
					{
						IsSerial = -1;
					}

					xnd = item.SelectSingleNode( "EasyGoWorkflow" );
					if ( xnd != null )
					{
						try
						{
							// Defaults to 1 both when missing and when the text is not a 16-bit
							// number.
							EasyGoWorkflow = Convert.ToInt16( xnd.InnerText );
						}
						catch ( Exception )
						{
							EasyGoWorkflow = 1;
							log.Warn( "Project " + projectname + " - Module " + sModuleId + ": EasyGoWorkflow '" + xnd.InnerText + "' is no number. Using 1..." );
						}
					}
					else
						EasyGoWorkflow = 1;

					xnd = item.SelectSingleNode( "CopyProtectionSwitchOnKey" );
					if ( xnd != null )
					{
						CopyProtectionSwitchOnKey = xnd.InnerText;
					}
					else
					{
						CopyProtectionSwitchOnKey = "";
					}

					xnd = item.SelectSingleNode( "CopyProtectionSwitchOffKey" );
					if ( xnd != null )
					{
						CopyProtectionSwitchOffKey = xnd.InnerText;
					}
					else
					{
						CopyProtectionSwitchOffKey = "";
					}

					xnd = item.SelectSingleNode( "ActivationStateAfterCPon" );
					if ( xnd != null )
					{
						try
						{
							// Any conversion failure leaves the "not set" value -1 and logs a
							// warning.
							ActivationStateAfterCPon = Convert.ToInt16( xnd.InnerText );
						}
						catch ( Exception )
						{
							ActivationStateAfterCPon = -1;
							log.Warn( "Project " + projectname + " - Module " + sModuleId + ": ActivationStateAfterCPon '" + xnd.InnerText + "' is no number. Using " + -1 + "..." );
						}
					}
					else
					{
						ActivationStateAfterCPon = -1;
					}

					xnd = item.SelectSingleNode( "ModuleVerification" );
					if ( xnd != null )
					{
						try
						{
							// Numbers outside 0 to 3 are clamped to 0, e.g. "5" gives 0.
							ModuleVerification = Convert.ToInt16( xnd.InnerText );
							if ( ModuleVerification < 0 || ModuleVerification > 3 )
								ModuleVerification = 0;
						}
						catch ( Exception )
						{
							ModuleVerification = 0;
							// Reached only when the text is not a number. The trimmed words "on",
							// "frozen" and "deactivated" are matched case-insensitively and give
							// 1, 2 and 3; anything else stays 0.
							if ( xnd.InnerText.Trim().ToLower() == "on" )
								ModuleVerification = 1;
							if ( xnd.InnerText.Trim().ToLower() == "frozen" )
								ModuleVerification = 2;
							if ( xnd.InnerText.Trim().ToLower() == "deactivated" )
								ModuleVerification = 3;
						}
					}
					else
					{
						ModuleVerification = 0;
					}

					xnd = item.SelectSingleNode( "EndModuleVerification" );
					if ( xnd != null )
					{
						EndModuleVerificationString = xnd.InnerText;
					}
					else
					{
						EndModuleVerificationString = "";
					}

					xnd = item.SelectSingleNode( "CheckModuleDays" );
					// Non-numeric text gives 0, and a missing element gives -2.
					if ( xnd != null )
						CheckModuleDays = SWUtil.strToIntDef( xnd.InnerText, 0 );
					else
						CheckModuleDays = -2;

					xnd = item.SelectSingleNode( "SubGraceDays" );
					// Both missing and non-numeric values give 0.
					if ( xnd != null )
						SubGraceDays = SWUtil.strToIntDef( xnd.InnerText, 0 );
					else
						SubGraceDays = 0;
				}
			}
			catch ( Exception ex )
			{
				log.Error( "Project " + projectname + ": Reading module " + sModuleId + " failed", ex );
				// Validation errors keep their 3068; any other exception, such as a null item, is
				// reported as 3002.
				if ( nRetVal == 0 )
					nRetVal = 3002;
			}
			return nRetVal;
		}

		/// <summary>
		/// Appends the module as XML element to the given node
		/// </summary>
		/// <param name="modulesnode"></param>
		/// <param name="xmldoc"></param>
		public void addModuleToXML( XmlNode modulesnode, XmlDocument xmldoc )
		{
			try
			{
				// Created in xmldoc but attached only at the end, so an exception partway leaves
				// modulesnode without a half-built Module element; the error is logged and not
				// rethrown.
				XmlElement moduleitem = xmldoc.CreateElement( "Module" );

				LPUtils.addSimpleXMLElement( "ModuleID", ModuleID, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "ModuleName", ModuleName, moduleitem, xmldoc );

				// Written as a number, which readFromNodeList takes through its integer branch on
				// reload.
				LPUtils.addSimpleXMLElement( "ModuleType", Convert.ToString( ModuleType ), moduleitem, xmldoc );
				// Convert.ToString on a bool yields "True" or "False".
				LPUtils.addSimpleXMLElement( "AllowDeactivate", Convert.ToString( AllowDeactivate ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "WebActivation", Convert.ToString( WebActivation ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "TagValueModule", TagValueModule, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "Value", Value, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "AbsoluteLics", Convert.ToString( AbsoluteLics ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "Days", Convert.ToString( Days ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "AbsoluteDays", Convert.ToString( AbsoluteDays ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "ValidUntilDay", ValidUntilDay, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "Demoversion", Convert.ToString( Demoversion ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "LoadAsDefault", Convert.ToString( LoadAsDefault ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "ForceOnlineCheck", Convert.ToString( ForceOnlineCheck ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "LocalReuse", Convert.ToString( LocalReuse ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "IsSerial", Convert.ToString( IsSerial ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "EasyGoWorkflow", Convert.ToString( EasyGoWorkflow ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "CopyProtectionSwitchOnKey", CopyProtectionSwitchOnKey, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "CopyProtectionSwitchOffKey", CopyProtectionSwitchOffKey, moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "ActivationStateAfterCPon", Convert.ToString( ActivationStateAfterCPon ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "ModuleVerification", Convert.ToString( ModuleVerification ), moduleitem, xmldoc );
				LPUtils.addSimpleXMLElement( "EndModuleVerification", EndModuleVerificationString, moduleitem, xmldoc );

				modulesnode.AppendChild( moduleitem );
			}
			catch ( Exception ex )
			{
				log.Error( "Error building module as XML!", ex );
			}
		}

		/// <summary>
		/// method to check data
		/// </summary>
		/// <returns>int "is data correct?"</returns>
		private int checkData()
		{
			return 0;
		}

		public void logMe( int idx )
		{
		}

		/// <summary>
		/// Debug dump of all read fields, headed by the module ID, the project XML name and the
		/// project name.
		/// </summary>
		public void logMe( String projectXML, String projectname )
		{
			log.Debug( String.Format( "****** ModuleID {0} in {1} of Project {2}:", ModuleID, projectXML, projectname ) );
			log.Debug( String.Format( "ModuleName                  = {0}", ModuleName ) );
			log.Debug( String.Format( "ModuleType                  = {0}", ModuleType ) );
			log.Debug( String.Format( "Value                       = {0}", Value ) );
			log.Debug( String.Format( "Days                        = {0}", Days ) );
			log.Debug( String.Format( "ValidUntilDay               = {0}", ValidUntilDay ) );
			log.Debug( String.Format( "LoadAsDefault               = {0}", LoadAsDefault ) );
			log.Debug( String.Format( "WebActivation               = {0}", WebActivation ) );
			log.Debug( String.Format( "TagValueModule              = {0}", TagValueModule ) );
			log.Debug( String.Format( "IsSerial                    = {0}", IsSerial ) );
			log.Debug( String.Format( "ActivationStateAfterCPon    = {0}", ActivationStateAfterCPon ) );
			log.Debug( String.Format( "EasyGoWorkflow              = {0}", EasyGoWorkflow ) );
			log.Debug( String.Format( "AllowDeactivate             = {0}", AllowDeactivate ) );
			log.Debug( String.Format( "AbsoluteLics                = {0}", AbsoluteLics ) );
			log.Debug( String.Format( "AbsoluteDays                = {0}", AbsoluteDays ) );
			log.Debug( String.Format( "Demoversion                 = {0}", Demoversion ) );
			log.Debug( String.Format( "ForceOnlineCheck            = {0}", ForceOnlineCheck ) );
			log.Debug( String.Format( "ModuleVerification          = {0}", ModuleVerification ) );
			log.Debug( String.Format( "EndModuleVerificationString = {0}", EndModuleVerificationString ) );
			log.Debug( String.Format( "SubGraceDays                = {0}", SubGraceDays ) );
			log.Debug( String.Format( "LocalReuse                  = {0}", LocalReuse ) );
			log.Debug( String.Format( "CopyProtectionSwitchOnKey   = {0}", CopyProtectionSwitchOnKey ) );
			log.Debug( String.Format( "CopyProtectionSwitchOffKey  = {0}", CopyProtectionSwitchOffKey ) );
		}
	}
}
