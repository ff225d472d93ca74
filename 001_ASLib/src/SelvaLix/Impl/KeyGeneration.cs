/*
 * Builds license keys for a web project and decodes existing ones. Each generator looks up the
 * project's configuration and module and turns string inputs such as day counts, dates, demo flags
 * and activation states into typed values. It then hands them, with the project secure key, to
 * ActivationKeyBuilder. The generators and analyzers catch and log their own exceptions, so
 * failure shows only as an error code, an empty string, an '**ERROR**' entry or an empty
 * dictionary. analyzeKeyForId loads a stored activation from the database and passes its project
 * and key to analyzeKeyForProject, which decodes the key with that project's secure key.
 */
using System;
using System.Collections.Generic;
using SelvaLix.service;
using SelvaLix.Domain.Entities;
using CaltaLia.NET;
using System.Reflection;
using log4net;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using MySql.Data.MySqlClient;

namespace SelvaLix.Impl
{
    public class KeyGeneration
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Appends keys to algkeys: first an unlock key of KeyType 1, then, when the module's key
        /// configuration asks for it, an additional key of KeyType 0 tagged with the module id. A
        /// key already appended stays in the list even if a later step fails. 3998 is returned when
        /// an exception is raised before any code is set, for example inside a lookup or a builder.
        /// </summary>
        public static int createActivationKeys(WebProject project, string module, string instcode, int usedCopyProtection, ALGkeys algkeys)
        {
            int iResult = 3998;
			try
			{
				log.Debug(string.Format("creating Unlock keys for 'product' {0} with instcode {1} of used code {2}...", module, instcode, usedCopyProtection));

				// The configuration entry is chosen by exact ModuleID match. Its idxPLicence
				// selects which ProjectXML, and with it which secure key, the keys are built for.
				PKeyGenConf pkeyconfig = project.ProductList.Find(delegate(PKeyGenConf x) { return x.ModuleID == module; });
				if (pkeyconfig != null)
				{
					ProjectXML px = project.getProjectXML(pkeyconfig.idxPLicence);
					if (px != null)
					{
						LPModule lpm = px.findModule(module);
						// Each failure sets the code first and then throws, so the catch below
						// only logs and the code set here is what the caller receives.
						if (lpm == null)
						{
							iResult = (int)Constants.AS_ErrorCode.AS_PL_HhasNoModules;
							throw new Exception(string.Format("In ProjectXML {0} the module {1} can not be found.", px.ProjectName, module));
						}

						string actkey1 = new ActivationKeyBuilder().BuildCopyProtectionKey(px.ProjectSecureKey, usedCopyProtection, instcode);
						if (!string.IsNullOrEmpty(actkey1))
						{
							ALGkey algk1 = new ALGkey();
							algk1.KeyType = 1; // Unlock
							algk1.TheKey = actkey1;
							algkeys.Add(algk1);
						}
						else
						{
							iResult = (int)Constants.AS_ErrorCode.AS_PL_HhasNoModules;
							throw new Exception(string.Format("Error creating a CP/Unlock-key for module {0} and cptype {1}", module, usedCopyProtection));
						}

						if (pkeyconfig.KeyForModuleID)
						{
							// The logged values repeat the expressions passed to the builder
							// below, so a change to one must be made to the other.
							log.Debug(string.Format("An additional module key is configured and will be prepared with the values: demo {0}, value {1} (abs. {2}), days {3} (abs. {4}), webActivation {5}...",
							pkeyconfig.KeyWithDemo,
							pkeyconfig.KeyWithValue == -999 ? lpm.ValueAsInt : pkeyconfig.KeyWithValue,
							pkeyconfig.KeyWithAbsValue < 0 ? lpm.AbsoluteLics < 0 ? 0 : lpm.AbsoluteLics : pkeyconfig.KeyWithAbsValue,
							pkeyconfig.KeyWithDays < 0 ? (lpm.Days < 0 ? 0 : 0) : pkeyconfig.KeyWithDays,
							pkeyconfig.KeyWithAbsDays < 0 ? (lpm.AbsoluteDays < 0 ? 0 : lpm.AbsoluteDays) : pkeyconfig.KeyWithAbsDays,
							pkeyconfig.KeyWithWebActivation < 0 ? (lpm.WebActivation < 0 ? 3 : lpm.WebActivation) : pkeyconfig.KeyWithWebActivation
							));
							// A KeyWithValue of exactly -999 takes lpm.ValueAsInt; any other value
							// is passed as it is. A negative absolute-licences or absolute-days
							// setting takes the module's figure clamped at 0, and the builder gets
							// true only when the result is exactly 1. For example, KeyWithAbsValue
							// -1 with lpm.AbsoluteLics 1 passes true, and with -5 passes false. A
							// negative web activation setting takes lpm.WebActivation, or 3 if
							// that is negative too.
							string actkey2 = new ActivationKeyBuilder().BuildAdditionalModuleKeyForOnlineActivation(
								px.ProjectSecureKey, module,
								pkeyconfig.KeyWithDemo,
								instcode,
								pkeyconfig.KeyWithValue == -999 ? lpm.ValueAsInt : pkeyconfig.KeyWithValue,
								(pkeyconfig.KeyWithAbsValue < 0 ? lpm.AbsoluteLics < 0 ? 0 : lpm.AbsoluteLics : pkeyconfig.KeyWithAbsValue) == 1,
								pkeyconfig.KeyWithDays < 0 ? (lpm.Days < 0 ? 0 : 0) : pkeyconfig.KeyWithDays,
								(pkeyconfig.KeyWithAbsDays < 0 ? lpm.AbsoluteDays < 0 ? 0 : lpm.AbsoluteDays : pkeyconfig.KeyWithAbsDays) == 1,
								pkeyconfig.KeyWithWebActivation < 0 ? (lpm.WebActivation < 0 ? 3 : lpm.WebActivation) : pkeyconfig.KeyWithWebActivation);
							if (!string.IsNullOrEmpty(actkey2))
							{
								ALGkey algk2 = new ALGkey();
								algk2.KeyType = 0; // additional
								algk2.TheKey = actkey2;
								algk2.ModuleID = module;
								algkeys.Add(algk2);
								iResult = (int)Constants.AS_ErrorCode.AS_NoError;
							}
							else
							{
								iResult = (int)Constants.AS_ErrorCode.AS_PL_HhasNoModules;
								throw new Exception(string.Format("Error creating an additional key for module {0}", module));
							}
						}
						else
						{
							// Without a configured additional module key, the unlock key alone
							// counts as success.
							iResult = (int)Constants.AS_ErrorCode.AS_NoError;
						}
					}
					else
					{
						iResult = (int)Constants.AS_ErrorCode.AS_PL_HhasNoModules;
						throw new Exception(string.Format("For Module {0} there is no ProjectXML", module));
					}
				}
				else
				{
					iResult = (int)Constants.AS_ErrorCode.AS_PL_HhasNoModules;
					throw new Exception(string.Format("Key Generation for Module {0} seems not be configured", module));
				}
			}
			catch(Exception ex)
			{
                log.Error(string.Format("Error creating keys for an Activation"), ex);
            }
			return iResult;
        }
		
		/// <summary>
		/// The action text must match one of four exact, case-sensitive values. additionalDays is
		/// read only by the two reset actions, with 0 for unparsable text. An unknown action or an
		/// empty builder result is logged and returned as an empty string, which is the caller's
		/// only sign of failure.
		/// </summary>
		public static string GenerateTamperDetectionKey(WebProject project, string tamperDetectionType, string instCode, string additionalDays, bool forceOnlineCheck, bool unlimitedInstallations)
		{
			string sResult = string.Empty;
			try
			{
				log.Debug(string.Format("Generating Tamper Detection Key to {0} for instcode {1}, days={2}, forceOnlineCheck={3}, unlimited={4}...", tamperDetectionType, instCode, additionalDays, forceOnlineCheck, unlimitedInstallations));
				if (tamperDetectionType == "off")
				{
					// Every action builds with the main ProjectXML's secure key; if MainProjectXML
					// is null, the resulting exception is caught and an empty string returned.
					sResult = new ActivationKeyBuilder().BuildTamperDetectionSwitchOffKey(project.MainProjectXML.ProjectSecureKey, instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "on")
				{
					sResult = new ActivationKeyBuilder().BuildTamperDetectionSwitchOnKey(project.MainProjectXML.ProjectSecureKey, instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "reset local")
				{
					sResult = new ActivationKeyBuilder().BuildTamperDetectionLocalResetKey(project.MainProjectXML.ProjectSecureKey, SWUtil.strToIntDef(additionalDays,0), instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "reset global")
				{
					sResult = new ActivationKeyBuilder().BuildTamperDetectionGlobalResetKey(project.MainProjectXML.ProjectSecureKey, SWUtil.strToIntDef(additionalDays, 0), instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else 
				{
					throw new Exception(string.Format("'{0}' is no valid Action to generate a Tamper Detection Key.", tamperDetectionType));
				}
				if(string.IsNullOrEmpty(sResult))
				{
					throw new Exception(string.Format("A key can not be generated with this parameters."));
				}

			}
			catch(Exception ex)
			{
				log.Error(string.Format("Error creating tamper detection key"), ex);
			}
			return sResult;
		}

        /// <summary>
        /// Unlike createActivationKeys, the module is looked up in the main ProjectXML rather than
        /// in one chosen per licence configuration.
        /// </summary>
        public static string GenerateSerialNumber(WebProject project, string moduleId, int additionalLicenses, string additionalDays, string validUntilDay, bool unlimitedInstallations)
        {
            string sResult = string.Empty;
            try
            {
				log.Debug(string.Format("Generating SerialNumber for project {5} and module {0}, lics={1}, days={2}, validUntil={3}, unlimited={4}...", moduleId, additionalLicenses, additionalDays, validUntilDay, unlimitedInstallations, project.Projectname));
				ProjectXML px = project.MainProjectXML;
				if (px != null)
				{
					LPModule lpm = px.findModule(moduleId);
					if (lpm != null)
					{
						// A module whose ModuleType is 4 is flagged to the builder with true.
						// additionalDays becomes 0 when unparsable, and validUntilDay goes through
						// getUntilDate, so an unreadable date arrives as DateTime.MinValue.
						string sBuiltKey = new ActivationKeyBuilder().BuildSerialKey(px.ProjectSecureKey, lpm.ModuleType == 4, moduleId, additionalLicenses, SWUtil.strToIntDef(additionalDays,0), getUntilDate(validUntilDay), unlimitedInstallations);												
                        if (!string.IsNullOrEmpty(sBuiltKey))
                        {
                            sResult = sBuiltKey;
                        }
                        else
                        {
                            throw new Exception(string.Format("A key can not be generated with this parameters."));
                        }
					}
					else
					{
						throw new Exception(string.Format("Module {0} does not exist and therefore a key can not be generated.", moduleId));
					}
				}
				else
				{
					throw new Exception(string.Format("For Module {0} there is no ProjectXML and therefore a key can not be generated.", moduleId));
				}
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error creating serial number"), ex);
            }
            return sResult;
        }

		/// <summary>
		/// validUntilDay must be in the form '+days' or a date, e.g. an iso date yyyy-mm-ddT23:59:59
		/// returns the according date
		/// </summary>
		/// <param name="validUntilDay">'+days' or a date</param>
		private static DateTime getUntilDate(string validUntilDay)
		{
			// DateTime.MinValue is returned for null, empty or one-character input, for text that
			// no branch can parse, and after any exception.
			DateTime dtResult = DateTime.MinValue;
			try
			{
				if (!string.IsNullOrEmpty(validUntilDay) && validUntilDay.Trim().Length >= 2)
				{
					if (validUntilDay.StartsWith("+"))
					{
						// The text taken after '+' is parsed with 0 as default, so a non-numeric
						// count gives the current local time rather than MinValue.
						int iAdds = SWUtil.strToIntDef(SWUtil.getStrFrom(validUntilDay, "+", "0"), 0);
						dtResult = DateTime.Now.AddDays(iAdds);
					}
					else if(SWUtil.isISODate(validUntilDay))
					{
						dtResult = SWUtil.getDateTimeFromISOString(validUntilDay);
					}
					else
					{
						DateTime dt;
						// Other formats are parsed with the current culture's rules, so the same
						// text can give different dates on differently configured servers.
						if (DateTime.TryParse(validUntilDay, out dt))
						{
							dtResult = dt;
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error(string.Format("Error converting date"), ex);
			}		
			log.Debug(string.Format("ValidUntilDay {0} could be interpreted as date {1}", validUntilDay, dtResult));
			return dtResult;
		}

        /// <summary>
        /// Returns the built key, or an empty string after any failure, including an unknown module
        /// or a missing main ProjectXML.
        /// </summary>
        public static string GenerateAdditionalKey(WebProject project, 
			string moduleId, 
			int iAmount, 
			string additionalDays,
			string validUntilDay,
			bool onlineValidationRequired, 
			int instCodeType, 
			string instCode, 
			string demoversion, 
			string activationState,
			bool unlimitedInstallations,
			bool additionalLicencesFixed,
			bool additionalDaysFixed, 
			bool isSerialnumber
			)
        {
            string sResult = string.Empty;
            try
            {
				log.Debug(string.Format("Generating Additional Key for project {12}, module {0}, lics={1}/{2}, days={3}/{4}, validUntil={5}, onlineValidation={6}, instcode={7}, demo={8}, activationstate={9}, unlimited={10}, isSerial={11}...", 
					moduleId, 
					iAmount, additionalLicencesFixed ? "abs" : "add", 
					additionalDays, additionalDaysFixed ? "abs" : "add", 
					validUntilDay, onlineValidationRequired, instCode, demoversion, activationState, unlimitedInstallations, isSerialnumber, project.Projectname));
				ProjectXML px = project.MainProjectXML;
				if (px != null)
				{
					LPModule lpm = px.findModule(moduleId);
					if (lpm != null)
					{
						// The demo mode sent to the builder comes from two checks on the same
						// text. A value SWUtil.isStrYes accepts gives 2, one SWUtil.isStrNo
						// accepts gives 1, and anything neither accepts gives 0. bShort wins if
						// both were to match.
						bool bDemo = SWUtil.isStrNo(demoversion);
						bool bShort = SWUtil.isStrYes(demoversion);
						// The two Fixed flags accompany iAmount and the parsed days, as the
						// 'abs'/'add' markers in the log line above show. activationState is
						// mapped to 0 to 3 by getWebActivationStateFromString.
						string sBuiltKey = new ActivationKeyBuilder().BuildStdActivationKey(px.ProjectSecureKey,
                                                                                        moduleId, lpm.ModuleType == 4,
																						iAmount, additionalLicencesFixed,
                                                                                        SWUtil.strToIntDef(additionalDays,0),
																						additionalDaysFixed,
                                                                                        getUntilDate(validUntilDay),
                                                                                        onlineValidationRequired,
                                                                                        instCode, 
																						(!bDemo && !bShort ? 0 : (bShort ? 2 : 1)),
                                                                                        getWebActivationStateFromString(activationState), unlimitedInstallations,
                                                                                        isSerialnumber);												
                        if (!string.IsNullOrEmpty(sBuiltKey))
                        {
                            sResult = sBuiltKey;
                        }
                        else
                        {
                            throw new Exception(string.Format("A key can not be generated with this parameters."));
                        }
					}
					else
					{
						throw new Exception(string.Format("Module {0} does not exist and therefore a key can not be generated.", moduleId));
					}
				}
				else
				{
					throw new Exception(string.Format("For Module {0} there is no ProjectXML and therefore a key can not be generated.", moduleId));
				}
            }
			catch (Exception ex)
			{
                log.Error(string.Format("Error creating an additional key"), ex);
            }
            return sResult;
        }

        /// <summary>
        /// A database or other exception is logged and yields an empty dictionary. Known failures
        /// instead add a single '**ERROR**' entry with text in the requested language.
        /// </summary>
        public static Dictionary<string, string> analyzeKeyForId(int idWASActivation, string language)
        {
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            try
            {
                using (MySqlConnection dbConn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    dbConn.Open();
                    ASActivationService services = new ASActivationService(dbConn);
                    ASActivationAggregate aasa = services.LoadByQuery(string.Format("SELECT * FROM tblWASActivation WHERE idWASActivation = {0}", idWASActivation));
                    bool bContinue = true;
                    if (bContinue && aasa.Count == 0)
                    {
                        bContinue = false;
                        kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_DoesNotExist));
                        log.Error(string.Format("There is no ASActivation with id {0}", idWASActivation));
                    }
                    ASActivation asa = null;
                    if (bContinue)
                    {
                        asa = aasa[0];
                        if (string.IsNullOrEmpty(asa.Entrykey))
                        {
                            bContinue = false;
                            kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_NoValidKey));
                            log.Error(string.Format("Key of ASActivation with id {0} is empty and can not be used.", idWASActivation));
                        }
                    }
                    if (bContinue)
                    {
                        // On success the dictionary is replaced by the one analyzeKeyForProject
                        // returns, which carries that method's own error entry if decoding fails.
                        kvp = analyzeKeyForProject(asa.Projectname, asa.Entrykey, language);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error analyzingKeyForId"), ex);
            }
            return kvp;
        }

        public static Dictionary<string, string> analyzeKeyForProject(string project, string key, string language)
        {
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            try
            {
                // The checks run in order and stop at the first failure, so at most one
                // '**ERROR**' entry is added; a second Add with the same key would throw
                // ArgumentException. The short-circuit on bContinue also keeps wp from being
                // dereferenced when the project lookup failed.
                bool bContinue = true;
                if (bContinue && string.IsNullOrEmpty(key))
                {
                    bContinue = false;
                    kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_NoValidKey));
                    log.Error(string.Format("Key is empty and can not be used."));
                }
                WebProject wp = null;
                if (bContinue)
                {
                    wp = ASConfiguration.AllProjects.findProject(project);
                    if (wp == null)
                    {
                        bContinue = false;
                        kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_PROJECTUNKNOWN, project));
                        log.Error(string.Format("Project {0} can not be found", project));
                    }
                }
                if (bContinue && wp.MainProjectXML == null)
                {
                    bContinue = false;
                    kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_NoConfigForProject, project));
                    log.Error(string.Format("Project Configuration for {0} can not be found", project));
                }
                if (bContinue && string.IsNullOrEmpty(wp.MainProjectXML.ProjectSecureKey))
                {
                    bContinue = false;
                    kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, (int)Constants.AS_ErrorCode.AS_MissingPSK, project));
                    log.Error(string.Format("Can not find a PSK for project {0}.", project));
                }
                if (bContinue)
                {
                    ActivationKey actkey = new ActivationKey();
                    // The key is decoded with the main ProjectXML's secure key. Only an exact
                    // AS_NoError result counts as valid, and the GUI description dictionary then
                    // replaces kvp.
                    if (actkey.ExtractKey(key, wp.MainProjectXML.ProjectSecureKey) == (int)Constants.AS_ErrorCode.AS_NoError)
                    {
                        kvp = actkey.getKeyDescriptionForGUI(wp.MainProjectXML, language);
                    }
                    else
                    {
                        bContinue = false;
                        kvp.Add("**ERROR**", LanguageCollection.getTextForID(language, 4103, project));
                        log.Error(string.Format("Key {0} seems not to be a valid Activation Key for project {1}", key, project));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error analyzingKeyForProject"), ex);
            }
            return kvp;
        }

		/// <summary>
		/// Integer strings are kept only in the range 0 to 3, so '2' gives 2 while '5' or '-1' give
		/// 0. Other text is compared case-insensitively to three words, so 'DONE' gives 2 and
		/// unknown words give 0.
		/// </summary>
		public static int getWebActivationStateFromString(string webactstr)
		{
			int iResult = 0;
			if (SWUtil.isStringAnInteger(webactstr))
			{
				iResult = SWUtil.strToIntDef(webactstr,0);
				if (iResult < 0 || iResult > 3)
				{
					iResult = 0;
				}
			}
			else
			{
				switch (webactstr.ToLower())
				{
					case "required":
						iResult = 1;
						break;
					case "done":
						iResult = 2;
						break;
					case "erroneous":
						iResult = 3;
						break;
					default:
						iResult = 0;
						break;
				}
			}
			return iResult;
		}
    }
}
