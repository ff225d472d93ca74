/*
 * Moves web project configurations between the in-memory import model (WebProject, ProjectXML,
 * LPModule, LPConfig) and the MySQL tables for projects, licences, modules, configs and key
 * generator settings. An import goes through storeWebProjectAfterImport: it looks up the project
 * row by name, putWebProjectIntoObjects copies the model into database entities, and
 * overwriteObjectsOfWebProject deletes the old child rows and writes everything in one
 * transaction. saveWebProject takes the same route for a project that must already exist, but it
 * carries the database ids across and uses saveObjectsOfWebProject, which deletes nothing first.
 * takeOverLicence works in the other direction and fills a ProjectXML from loaded rows. The public
 * methods catch their exceptions and return 0 on success or a numeric error code.
 */
namespace SelvaLix.Impl
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using SelvaLix.Domain.BObjects;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Services;
    using SelvaLix.service;
    using SelvaLix.Domain.Aggregates;

    public class LPXMLImport
    {
        /// <summary>
        /// Shared by all the static methods. The logger is named after the declaring class, which
        /// is found through reflection, so output is filed under LPXMLImport.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int importAllFileConfigs(string mainfolder)
        {
            return 0;
        }

        /// <summary>
        /// Stores each project in turn through storeWebProjectAfterImport. A failure on one project
        /// does not stop the loop; it only drops that project's config file from the collection's
        /// list. The result is 0 even when some projects failed. It is 3998 only when an exception
        /// escapes the loop, and then the projects after the failing one are not stored.
        /// </summary>
        public static int storeWebProjectsAfterImport(string connstring, SelvaLix.service.WebProjects projects)
        {
            int error = 0;

            try
            {
                foreach (WebProject project in projects)
                {
                    // A project stays active only if it was already active and has at least one
                    // ProjectXML. Active true with NoOfProjectXML 0 becomes false, and an inactive
                    // project is never switched on here.
                    project.Active = project.Active ? project.NoOfProjectXML > 0 : false;
                    if (0 != storeWebProjectAfterImport(connstring, project))
                    {
                        //if it could not be stored for any error we remove the file. the next time it will be treaded as "new",
                        //because it is no longer in the list
                        projects.removeFileToRemove(project.projectConfigFile);
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error storing projects in database"), e);
                // Any exception from the loop ends up here, including one raised while dropping a
                // config file from the list.
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Copies a WebProject into asproject and appends one ASPLicenceBO per ProjectXML to
        /// plicencesbo. The caller supplies that list and later hands it to a save method. With
        /// doUpdate true, the database ids held by the model are copied too, so the later save
        /// refers to the existing rows. With false, those id fields keep whatever the entities
        /// already had. Returns 0, or 3998 if a copy throws; asproject and plicencesbo may then be
        /// partly filled.
        /// </summary>
        private static int putWebProjectIntoObjects(WebProject project, ASProject asproject, List<ASPLicenceBO> plicencesbo, bool doUpdate = false)
        {
            int error = 0;

            try
            {
                log.Debug(string.Format("Preparing Project {0} to be saved...", project.Projectname));
                if (doUpdate)
                {
                    // Only the update path copies the project id. On import, an existing project
                    // keeps the id it was loaded with, and a new ASProject keeps its default.
                    asproject.idProject = project.idProject;
                }

                asproject.Projectname = project.Projectname;
                asproject.Projectdesc = project.ProjectDescription;
                asproject.CheckActivationKeys = project.CheckActivationKeys;
                asproject.NoOfAllowedKeyOccur = project.NoOfAllowedKeyOccur;
                asproject.CheckEntries = project.CheckEntries;
                asproject.CheckInits = project.CheckInits;
                asproject.EntryRequired = project.EntryRequired;
                asproject.InitSystemIDRequired = project.InitSystemIDRequired;
                asproject.ActivationKeyRequired = project.ActivationKeyRequired;
                asproject.AllowReactivation = project.AllowReactivation;
                asproject.IgnoreLocalInstCodes = project.IgnoreLocalInstCodes;
                asproject.MinIdenticalInstcodes = project.MinIdenticalInstcodes;
                asproject.NoOfAllowedEntryOccur = project.NoOfAllowedEntryOccur;
                asproject.NoOfAllowedInitOccur = project.NoOfAllowedInitOccur;
                asproject.CheckLicenceDays = project.CheckLicenceDays;
                asproject.ModsThatAreSerials = project.IsSerial;
                asproject.StoreKey = project.StoreKey;
                asproject.NumberOfKeysToDisplay = project.NumberOfKeysToDisplay;
                asproject.TicketValidMinutes = project.TicketValidMinutes;
                asproject.NewWebActivationForModule = project.NewWebActivationForModule;
                asproject.MultipleLVS = project.MultipleLVS;
                asproject.LvsDefaultName = project.LvsDefaultName;
                asproject.LvsOverwriteServerChanges = project.LvsOverwriteServerChanges;
                asproject.AcceptCallWithoutValidTicket = project.AcceptCallWithoutValidTicket;
                asproject.ALGCallAllowedFrom = project.ALGCallAllowedFrom;
                asproject.ProjectPassword = project.ProjectPassword;
                asproject.CustomerInfoMapping = project.CustomerInfoMapping;
                asproject.NoOfErrsToActivateAbuse = project.NoOfErrsToActivateAbuse;
                asproject.SerialType = project.SerialType;
                asproject.SerialLength = project.SerialLength;
                asproject.SerialDelimChar = project.SerialDelimChar;
                asproject.SerialDelimEvery = project.SerialDelimEvery;
                asproject.DefaultLicenceInfo = project.DefaultLicenceInfo;
                asproject.ExpiresAfterDay = project.ExpiresAfterDay;
                asproject.DefaultMaxVersion = project.DefaultMaxVersion;
                asproject.WindowsProject = project.WindowsProject;
                asproject.MACProject = project.MACProject;
                asproject.SimpleDeactivateMatching = project.SimpleDeactivateMatching;
                asproject.UseHostnameMatching = project.UseHostnameMatching;
                asproject.Active = project.Active;

                // Joins the type numbers with semicolons and no trailing separator. Types 1, 3 and
                // 7 give "1;3;7", and an empty list gives an empty string.
                string strTmp = "";
                foreach (int ICT in project.InstCodeTypes)
                {
                    // A separator is added only once something is already in the string, so the
                    // first number has none before it.
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        strTmp += ";";
                    }
                    strTmp += ICT.ToString();
                }
                asproject.InstCodeTypes = strTmp;

                // The checked install code types are encoded the same way, into their own string.
                strTmp = "";
                foreach (int ICT in project.CheckInstCodeTypes)
                {
                    if (!string.IsNullOrEmpty(strTmp))
                    {
                        strTmp += ";";
                    }
                    strTmp += ICT.ToString();
                }
                asproject.CheckInstCodeTypes = strTmp;

                if (project.NoOfProjectXML > 0)
                {
                    // The first ProjectXML in AllProjectXML order is marked as the main licence
                    // and every later one is not. With three ProjectXMLs the flags come out true,
                    // false, false.
                    bool mainProjectExists = false;
                    ASPLicenceBO plicencebo;
                    foreach (ProjectXML projectxml in project.ProjectXMLs.AllProjectXML)
                    {
                        plicencebo = new ASPLicenceBO();
                        // The licence is added to the caller's list before its fields are filled,
                        // so an exception part way through leaves a partly filled licence in that
                        // list.
                        plicencesbo.Add(plicencebo);

                        if (doUpdate)
                        {
                            // With doUpdate, the licence keeps its loaded id, and the save step
                            // then links modules and configs to that id.
                            plicencebo.plicence.idPLicence = projectxml.idPLicence;
                        }

                        plicencebo.plicence.SourceFile = projectxml.SourceFile;
                        plicencebo.plicence.CopyProtection = projectxml.CopyProtection;
                        plicencebo.plicence.ProjectName = projectxml.ProjectName;
                        plicencebo.plicence.SecurityLevel = projectxml.SecurityLevel;
                        plicencebo.plicence.NameLicenceFile = projectxml.NameLicenceFile;
                        plicencebo.plicence.NextLicFileKey = projectxml.NextLicFileKey;
                        plicencebo.plicence.CustomerName = projectxml.CustomerName;
                        plicencebo.plicence.TagValue = projectxml.TagValue;
                        plicencebo.plicence.WebServiceURL = projectxml.WebServiceURL;
                        plicencebo.plicence.AppVersion = projectxml.AppVersion;
                        plicencebo.plicence.MainModuleID = projectxml.MainModuleID;
                        plicencebo.plicence.ShowWAStartPage = projectxml.ShowWAStartPage;
                        plicencebo.plicence.ShowWAProgressPage = projectxml.ShowWAProgressPage;
                        plicencebo.plicence.ShowWAResultPage = projectxml.ShowWAResultPage;
                        plicencebo.plicence.AllowChangeWASURL = projectxml.AllowChangeWASURL;
                        plicencebo.plicence.AllowSetVal = projectxml.AllowSetVal;
                        plicencebo.plicence.DefaultDiffPct = projectxml.DefaultDiffPct;
                        plicencebo.plicence.Manufacturers = projectxml.Manufacturers;
                        plicencebo.plicence.ProjectSecureKey = projectxml.ProjectSecureKey;
                        plicencebo.plicence.ReadKey = projectxml.ReadKey;
                        plicencebo.plicence.WriteKey = projectxml.WriteKey;
                        plicencebo.plicence.TamperDetection = projectxml.TamperDetection;
                        plicencebo.plicence.TamperDetectionMode = projectxml.TamperDetectionMode;
                        plicencebo.plicence.TamperDetectionDays = projectxml.TamperDetectionDays;
                        plicencebo.plicence.TamperDetectionGraceTimes = projectxml.TamperDetectionGraceTimes;
                        plicencebo.plicence.LicenceVerification = projectxml.LicenceVerification;
                        plicencebo.plicence.EndVerification = projectxml.EndVerification;
                        plicencebo.plicence.ConcurrentUserLevel = projectxml.ConcurrentUserLevel;
                        plicencebo.plicence.CheckInterval = projectxml.CheckInterval;
                        plicencebo.plicence.DiffPct = projectxml.DiffPct;
                        plicencebo.plicence.Reseller = projectxml.Reseller;
                        plicencebo.plicence.AllowApplySerialKey = projectxml.AllowApplySerialKey;
                        plicencebo.plicence.UseAlwaysAllModulesForCPSwOn = projectxml.UseAlwaysAllModulesForCPSwOn;
                        plicencebo.plicence.WebRequestTimeoutInSec = projectxml.WebRequestTimeoutInSec;
                        plicencebo.plicence.AnonymizedMetrics = projectxml.AnonymizedMetrics;
                        plicencebo.plicence.SignalState = projectxml.SignalState;
                        plicencebo.plicence.SystemSignals = projectxml.SystemSignals;
                        plicencebo.plicence.BackupInterval = projectxml.BackupInterval;
                        if (!mainProjectExists)
                        {
                            plicencebo.plicence.IsMain = true;
                            mainProjectExists = true;
                        }
                        else
                        {
                            plicencebo.plicence.IsMain = false;
                        }

                        PModule newPModule;
                        // The ProjectXML itself enumerates its modules. Each module becomes a
                        // PModule in this licence's pmodules list; idxPLicence is left for the
                        // save step, which sets it once the licence has been saved.
                        foreach (LPModule module in projectxml)
                        {
                            newPModule = new PModule();
                            if (doUpdate)
                            {
                                newPModule.idPModule = module.idPModule;
                            }

                            newPModule.ModuleID = module.ModuleID;
                            newPModule.ModuleName = module.ModuleName;
                            newPModule.ModuleType = module.ModuleType;
                            newPModule.Value = module.Value;
                            newPModule.Days = module.Days;
                            newPModule.ValidUntilDay = module.ValidUntilDay;
                            newPModule.LoadAsDefault = module.LoadAsDefault;
                            newPModule.WebActivation = module.WebActivation;
                            newPModule.TagValueModule = module.TagValueModule;
                            newPModule.IsSerial = module.IsSerial;
                            newPModule.ActivationStateAfterCPon = module.ActivationStateAfterCPon;
                            newPModule.EasyGoWorkflow = module.EasyGoWorkflow;
                            newPModule.AllowDeactivate = module.AllowDeactivate;
                            newPModule.AbsoluteLics = module.AbsoluteLics;
                            newPModule.AbsoluteDays = module.AbsoluteDays;
                            newPModule.Demoversion = module.Demoversion;
                            newPModule.ForceOnlineCheck = module.ForceOnlineCheck;
                            newPModule.ModuleVerification = module.ModuleVerification;
                            newPModule.EndModuleVerification = module.EndModuleVerificationString;
                            newPModule.SubGraceDays = module.SubGraceDays;
                            newPModule.LocalReuse = module.LocalReuse;
                            newPModule.CopyProtectionSwitchOnKey = module.CopyProtectionSwitchOnKey;
                            newPModule.CopyProtectionSwitchOffKey = module.CopyProtectionSwitchOffKey;
                            plicencebo.pmodules.Add(newPModule);
                        }

                        PConfig newPConfig;
                        // Configs sit in a separate collection on the ProjectXML and are mapped
                        // the same way into pconfigs.
                        foreach (LPConfig config in projectxml.Configs)
                        {
                            newPConfig = new PConfig();
                            if (doUpdate)
                            {
                                newPConfig.idPConfig = config.idPConfig;
                            }

                            newPConfig.Configname = config.Configname;
                            newPConfig.Configvalue = config.Configvalue;
                            newPConfig.IsSystem = config.IsSystem;
                            newPConfig.IsVisible = config.isVisible;
                            newPConfig.ConfigTag = config.Tag;
                            plicencebo.pconfigs.Add(newPConfig);
                        }
                    }
                }
                else if(project.Active)
                {
                    // Reached only for an active project without any ProjectXML, and both the
                    // model and the entity are switched off. An inactive project with no
                    // ProjectXML passes through unchanged and adds no licences to the list.
                    log.Warn(string.Format("Project {0} is deactivated for there can not be found a ProjectXML configuration", project.Projectname));
                    project.Active = false;
                    asproject.Active = false;
                }
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error putting project into objects"), e);
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Writes a project and all its children inside one MySQL transaction, on a connection of
        /// its own. When doOverwrite is true, the existing child rows of the project are deleted
        /// first, so the stored configuration is replaced rather than merged. A failed step throws
        /// inside the transaction block, which rolls back and returns 3008. Errors while opening
        /// the connection or starting the transaction go to the outer handler and return 3998.
        /// </summary>
        private static int overwriteObjectsOfWebProject(string connstring, ASProject asproject, PKeyGenConfAggregate productlist, List<ASPLicenceBO> plicencesbo, bool doOverwrite)
        {
            int error = 0;
            try
            {
                log.Debug(string.Format("overwriting Project {0}...", asproject.Projectname));
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstring))
                {
                    connection.Open();
                    ASProjectService asprojectservice = new ASProjectService(connection);
                    // The deletes and every Save call below are passed this transaction, so a
                    // rollback undoes the deletes as well as the new writes.
                    MySql.Data.MySqlClient.MySqlTransaction trans = connection.BeginTransaction();
                    try
                    {
                        if (doOverwrite)
                        {
                            //remove former configuration first
                            log.Debug(string.Format("Removing old configuration for project {0} ...", asproject.idProject));
                            // The order of the deletes matters. Configs and modules are found
                            // through their licence rows, so they must go before tblPLicence;
                            // otherwise the subquery would match no licences and those rows would
                            // remain. Key generator rows are also removed before the licences. A
                            // negative result from execQuery counts as failure and leads to the
                            // rollback.
                            if (CaltaLia.NET.SWUtilMySql.execQuery(connection, trans, string.Format("DELETE FROM tblPConfig WHERE idxPLicence in (SELECT idPLicence FROM tblPLicence WHERE idxProject = {0});", asproject.idProject)) < 0)
                            {
                                throw new System.Exception("Error deleting PConfigs");
                            }
                            if (CaltaLia.NET.SWUtilMySql.execQuery(connection, trans, string.Format("DELETE FROM tblPModule WHERE idxPLicence in (SELECT idPLicence FROM tblPLicence WHERE idxProject = {0});", asproject.idProject)) < 0)
                            {
                                throw new System.Exception("Error deleting PModule");
                            }
                            if (CaltaLia.NET.SWUtilMySql.execQuery(connection, trans, string.Format("DELETE FROM tblPKeyGenConf WHERE idxProject = {0};", asproject.idProject)) < 0)
                            {
                                throw new System.Exception("Error deleting PKeyGenConf");
                            }
                            if (CaltaLia.NET.SWUtilMySql.execQuery(connection, trans, string.Format("DELETE FROM tblPLicence WHERE idxProject = {0};", asproject.idProject)) < 0)
                            {
                                throw new System.Exception("Error deleting PLicence");
                            }
                        }

                        // The project is saved before any child, because each licence and key
                        // generator entry takes its idxProject from asproject.idProject after this
                        // call.
                        if (!asprojectservice.Save(asproject, trans))
                        {
                            throw new System.Exception("Error saving Project");
                        }

                        PLicenceService plicenceservice;
                        PModuleService pmoduleservice;
                        PConfigService pconfigservice;
                        foreach (ASPLicenceBO plbo in plicencesbo)
                        {
                            log.Debug(string.Format("Storing ProjectXML {0}...", plbo.plicence.ProjectName));

                            plbo.plicence.idxProject = asproject.idProject;
                            plicenceservice = new PLicenceService(connection);
                            // A licence must be saved before its modules and configs, since they
                            // take idxPLicence from it.
                            if (!plicenceservice.Save(plbo.plicence, trans))
                            {
                                throw new System.Exception(string.Format("Error saving PLicence {0}", plbo.plicence.ProjectName));
                            }
                            else
                            {
                                // Storing the ProjectXML file content does not abort anything. A
                                // missing file or a failed store is only logged, and the
                                // transaction still commits. An empty SourceFile skips this step
                                // without a log entry.
                                if (!string.IsNullOrEmpty(plbo.plicence.SourceFile))
                                {
                                    if (System.IO.File.Exists(plbo.plicence.SourceFile))
                                    {
                                        if (PLicenceService.storeFileContentInDB(connection, trans, plbo.plicence.SourceFile, plbo.plicence))
                                        {
                                            log.Debug(string.Format("Project-XML-File {0} successfully stored in database", plbo.plicence.SourceFile));
                                        }
                                        else
                                        {
                                            log.Error(string.Format("Error storing Project-XML-File {0} in database", plbo.plicence.SourceFile));
                                        }
                                    }
                                    else
                                    {
                                        log.Error(string.Format("Expected Project-XML-File {0} could not be found to be stored in the database", plbo.plicence.SourceFile));
                                    }
                                }
                            }

                            pmoduleservice = new PModuleService(connection);
                            foreach (PModule pmodule in plbo.pmodules)
                            {
                                // The module's foreign key comes from the licence just saved,
                                // whatever the module held before.
                                pmodule.idxPLicence = plbo.plicence.idPLicence;
                                if (!pmoduleservice.Save(pmodule, trans))
                                {
                                    throw new System.Exception(string.Format("Error saving PModule {0} from {1}", pmodule.ModuleID, plbo.plicence.ProjectName));
                                }
                            }

                            pconfigservice = new PConfigService(connection);
                            foreach (PConfig pconfig in plbo.pconfigs)
                            {
                                pconfig.idxPLicence = plbo.plicence.idPLicence;
                                if (!pconfigservice.Save(pconfig, trans))
                                {
                                    throw new System.Exception(string.Format("Error saving PConfig {0} in {1}", pconfig.Configname, plbo.plicence.ProjectName));
                                }
                            }
                        }

                        PKeyGenConfService pkeygenconfservice = new PKeyGenConfService(connection);
                        foreach (PKeyGenConf pkeygenconf in productlist)
                        {
                            // Each key generator entry is linked to the licence whose SourceFile
                            // exactly equals its ProjectXMLFilename. If several licences match,
                            // the first one in plicencesbo is used. If none matches, the code
                            // throws and the whole project is rolled back.
                            ASPLicenceBO plbo = plicencesbo.Find(delegate (ASPLicenceBO x) { return x.plicence.SourceFile == pkeygenconf.ProjectXMLFilename; });

                            if (plbo != null)
                            {
                                pkeygenconf.idxPLicence = plbo.plicence.idPLicence;
                            }
                            else
                            {
                                throw new System.Exception(string.Format("No connected PLicence for the product (PKeyGenConf) {0}", pkeygenconf.ModuleID));
                            }

                            // idxProject is overwritten from the saved project, whatever the entry
                            // held before.
                            pkeygenconf.idxProject = asproject.idProject;
                            if (!pkeygenconfservice.Save(pkeygenconf, trans))
                            {
                                throw new System.Exception(string.Format("Error saving PKeyGenConf {0}", pkeygenconf.ModuleID));
                            }
                            else
                            {
                                // As with the licence files, a missing or unstored generator file
                                // is only logged and does not stop the commit.
                                if (!string.IsNullOrEmpty(pkeygenconf.SourceFile))
                                {
                                    if (System.IO.File.Exists(pkeygenconf.SourceFile))
                                    {
                                        if (pkeygenconfservice.storeFileContentInDB(connection, pkeygenconf.SourceFile, pkeygenconf))
                                        {
                                            log.Debug(string.Format(" config-autogenerator-file {0} successfully stored in database", pkeygenconf.SourceFile));
                                        }
                                        else
                                        {
                                            log.Error(string.Format("Error storing config-autogenerator-file {0} in database", pkeygenconf.SourceFile));
                                        }
                                    }
                                    else
                                    {
                                        log.Error(string.Format("Expected config-autogenerator-file {0} could not be found to be stored in the database", pkeygenconf.SourceFile));
                                    }
                                }
                            }
                        }

                        // Reached only if no step threw. The commit makes the deletes and the new
                        // data visible together.
                        trans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // Undoes every change made through trans, including the deletes of the
                        // overwrite step.
                        trans.Rollback();
                        log.Error(string.Format("Error overwriting Project configuration"), ex);
                        error = 3008;
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error overwriting project in database"), e);
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Imports one project. Whether a row with the same name already exists decides between a
        /// new project and an overwrite. The lookup connection is closed before the mapping, and
        /// the write opens its own connection. Returns the result of overwriteObjectsOfWebProject,
        /// or 3998 if the lookup or the mapping throws.
        /// </summary>
        public static int storeWebProjectAfterImport(string connstring, WebProject project)
        {
            int error = 0;

            try
            {
                log.Debug(string.Format("Storing Project {0} after Import...", project.Projectname));
                ASProject asproject;
                List<ASPLicenceBO> plicencesbo = new List<ASPLicenceBO>();
                bool isNewProject = true;
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstring))
                {
                    connection.Open();
                    ASProjectService asprojectservice = new ASProjectService(connection);
                    // The name is escaped with MySqlHelper.EscapeString, and a null name is
                    // searched as an empty string. If several rows share the name, the first one
                    // returned is used.
                    ASProjectAggregate asprojects = asprojectservice.LoadByQuery(string.Format("SELECT * FROM tblProject WHERE Projectname = '{0}'", MySql.Data.MySqlClient.MySqlHelper.EscapeString(project.Projectname ?? string.Empty)), null);

                    // An existing project keeps its loaded entity, including idProject, so the
                    // child rows are linked to that id and its old children are deleted through
                    // doOverwrite.
                    isNewProject = asprojects.Count == 0;
                    if (isNewProject)
                    {
                        asproject = new ASProject();
                    }
                    else
                    {
                        asproject = asprojects[0];
                    }
                }
                // doUpdate is false, so no ids are carried over from the model. For an existing
                // project the old child rows are deleted first, and this new set takes their
                // place.
                putWebProjectIntoObjects(project, asproject, plicencesbo, false);
                
                error = overwriteObjectsOfWebProject(connstring, asproject, project.ProductList, plicencesbo, !isNewProject);
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error storing Project after Import into database"), e);
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Writes the project and its children in one transaction. It deletes nothing first, stores
        /// no file contents and does not link key generator entries to licences; only idxProject is
        /// set on those entries. Return codes match overwriteObjectsOfWebProject: 3008 after a
        /// rollback, 3998 for errors outside the transaction block.
        /// </summary>
        private static int saveObjectsOfWebProject(string connstring, ASProject asproject, PKeyGenConfAggregate productlist, List<ASPLicenceBO> plicencesbo)
        {
            int error = 0;
            try
            {
                log.Debug(string.Format("saving Project {0} (idProject is {1})...", asproject.Projectname, asproject.idProject));
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstring))
                {
                    connection.Open();
                    ASProjectService asprojectservice = new ASProjectService(connection);
                    MySql.Data.MySqlClient.MySqlTransaction trans = connection.BeginTransaction();
                    try
                    {
                        if (!asprojectservice.Save(asproject, trans))
                        {
                            throw new System.Exception("Error saving Project");
                        }

                        PLicenceService plicenceservice;
                        PModuleService pmoduleservice;
                        PConfigService pconfigservice;
                        foreach (ASPLicenceBO plbo in plicencesbo)
                        {
                            log.Debug(string.Format("Storing ProjectXML {0}...", plbo.plicence.ProjectName));

                            plbo.plicence.idxProject = asproject.idProject;
                            plicenceservice = new PLicenceService(connection);
                            // Modules and configs are written only after their licence is saved,
                            // so they get the idPLicence that Save left on the licence.
                            if (plicenceservice.Save(plbo.plicence, trans))
                            {
                                pmoduleservice = new PModuleService(connection);
                                foreach (PModule pmodule in plbo.pmodules)
                                {
                                    pmodule.idxPLicence = plbo.plicence.idPLicence;
                                    if (!pmoduleservice.Save(pmodule, trans))
                                    {
                                        throw new System.Exception(string.Format("Error saving PModule {0} from {1}", pmodule.ModuleID, plbo.plicence.ProjectName));
                                    }
                                }

                                pconfigservice = new PConfigService(connection);
                                foreach (PConfig pconfig in plbo.pconfigs)
                                {
                                    pconfig.idxPLicence = plbo.plicence.idPLicence;
                                    if (!pconfigservice.Save(pconfig, trans))
                                    {
                                        throw new System.Exception(string.Format("Error saving PConfig {0} in {1}", pconfig.Configname, plbo.plicence.ProjectName));
                                    }
                                }
                            }
                            else
                            {
                                throw new System.Exception(string.Format("Error saving PLicence {0}", plbo.plicence.ProjectName));
                            }
                        }

                        PKeyGenConfService pkeygenconfservice = new PKeyGenConfService(connection);
                        foreach (PKeyGenConf pkeygenconf in productlist)
                        {
                            // Key generator entries keep whatever idxPLicence they already carry;
                            // only the project link is set here.
                            pkeygenconf.idxProject = asproject.idProject;
                            if (!pkeygenconfservice.Save(pkeygenconf, trans))
                            {
                                throw new System.Exception(string.Format("Error saving PKeyGenConf {0}", pkeygenconf.ModuleID));
                            }
                        }
                        trans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // Undoes the project and every child written so far in this transaction.
                        trans.Rollback();
                        log.Error(string.Format("Error saving Project configuration"), ex);
                        error = 3008;
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error saving project in database"), e);
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Writes edited data back for a project that must already exist under the same name. A
        /// missing project throws inside the try and returns 3998. doUpdate true copies the model's
        /// database ids into the entities, and the result comes from saveObjectsOfWebProject.
        /// </summary>
        public static int saveWebProject(string connstring, WebProject project)
        {
            int error = 0;

            try
            {
                log.Debug(string.Format("Saving Project {0}...", project.Projectname));
                ASProject asproject;
                List<ASPLicenceBO> plicencesbo = new List<ASPLicenceBO>();
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstring))
                {
                    connection.Open();
                    ASProjectService asprojectservice = new ASProjectService(connection);
                    ASProjectAggregate asprojects = asprojectservice.LoadByQuery(string.Format("SELECT * FROM tblProject WHERE Projectname = '{0}'", MySql.Data.MySqlClient.MySqlHelper.EscapeString(project.Projectname ?? string.Empty)), null);

                    if (asprojects.Count == 0)
                    {
                        throw new System.Exception(string.Format("Project {0} can not be found in database and therefore can not be saved for it has to exist!", project.Projectname));
                    }
                    else
                    {
                        asproject = asprojects[0];
                    }
                }
                putWebProjectIntoObjects(project, asproject, plicencesbo, true);

                error = saveObjectsOfWebProject(connstring, asproject, project.ProductList, plicencesbo);
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error saving Project back into database"), e);
                error = 3998;
            }

            return error;
        }

        /// <summary>
        /// Fills a ProjectXML from one stored licence with its modules and configs, the reverse of
        /// the mapping in putWebProjectIntoObjects. error starts at 3998 and is set to 0 only after
        /// every copy has succeeded, so an exception part way through returns 3998 with pxml partly
        /// filled.
        /// </summary>
        public static int takeOverLicence(ProjectXML pxml, PLicence plicence, PModuleAggregate modules, PConfigAggregate configs)
        {
            int error = 3998;
            
            try
            {
                pxml.CopyProtection = plicence.CopyProtection;
                // Null strings from the database become empty strings, so these model fields are
                // not set to null.
                pxml.ProjectName = plicence.ProjectName ?? string.Empty;
                pxml.SecurityLevel = plicence.SecurityLevel;
                pxml.NameLicenceFile = plicence.NameLicenceFile ?? string.Empty;
                pxml.NextLicFileKey = plicence.NextLicFileKey;
                pxml.CustomerName = plicence.CustomerName ?? string.Empty;
                pxml.TagValue = plicence.TagValue ?? string.Empty;
                pxml.WebServiceURL = plicence.WebServiceURL ?? string.Empty;
                pxml.AppVersion = plicence.AppVersion ?? string.Empty;
                pxml.MainModuleID = plicence.MainModuleID ?? string.Empty;
                pxml.ShowWAStartPage = plicence.ShowWAStartPage;
                pxml.ShowWAProgressPage = plicence.ShowWAProgressPage;
                pxml.ShowWAResultPage = plicence.ShowWAResultPage;
                pxml.AllowChangeWASURL = plicence.AllowChangeWASURL;
                pxml.AllowSetVal = plicence.AllowSetVal;
                pxml.DefaultDiffPct = plicence.DefaultDiffPct;
                pxml.Manufacturers = plicence.Manufacturers ?? string.Empty;
                pxml.ProjectSecureKey = plicence.ProjectSecureKey ?? string.Empty;
                pxml.ReadKey = plicence.ReadKey ?? string.Empty;
                pxml.WriteKey = plicence.WriteKey ?? string.Empty;
                pxml.TamperDetection = plicence.TamperDetection;
                pxml.TamperDetectionMode = plicence.TamperDetectionMode;
                pxml.TamperDetectionDays = plicence.TamperDetectionDays;
                pxml.TamperDetectionGraceTimes = plicence.TamperDetectionGraceTimes;
                pxml.LicenceVerification = plicence.LicenceVerification;
                pxml.EndVerification = plicence.EndVerification ?? string.Empty;
                pxml.ConcurrentUserLevel = plicence.ConcurrentUserLevel;
                pxml.CheckInterval = plicence.CheckInterval;
                pxml.DiffPct = plicence.DiffPct;
                pxml.Reseller = plicence.Reseller ?? string.Empty;
                pxml.AllowApplySerialKey = plicence.AllowApplySerialKey;
                pxml.UseAlwaysAllModulesForCPSwOn = plicence.UseAlwaysAllModulesForCPSwOn;
                pxml.WebRequestTimeoutInSec = plicence.WebRequestTimeoutInSec;
                pxml.AnonymizedMetrics = plicence.AnonymizedMetrics;
                pxml.SignalState = plicence.SignalState;
                pxml.SystemSignals = plicence.SystemSignals ?? string.Empty;
                pxml.BackupInterval = plicence.BackupInterval;
                pxml.isMain = plicence.IsMain;
                // The database ids are carried into the model so that putWebProjectIntoObjects
                // with doUpdate true can copy them back when the project is saved.
                pxml.idPLicence = plicence.idPLicence;
                
                LPModule lpmodule;
                foreach (PModule pmodule in modules)
                {
                    lpmodule = new LPModule();
                    lpmodule.ModuleID = pmodule.ModuleID ?? string.Empty;
                    lpmodule.ModuleName = pmodule.ModuleName ?? string.Empty;
                    lpmodule.ModuleType = pmodule.ModuleType;
                    lpmodule.Value = pmodule.Value ?? string.Empty;
                    lpmodule.Days = pmodule.Days;
                    lpmodule.ValidUntilDay = pmodule.ValidUntilDay ?? string.Empty;
                    lpmodule.LoadAsDefault = pmodule.LoadAsDefault;
                    lpmodule.WebActivation = pmodule.WebActivation;
                    lpmodule.TagValueModule = pmodule.TagValueModule ?? string.Empty;
                    lpmodule.IsSerial = pmodule.IsSerial;
                    lpmodule.ActivationStateAfterCPon = pmodule.ActivationStateAfterCPon;
                    lpmodule.EasyGoWorkflow = pmodule.EasyGoWorkflow;
                    lpmodule.AllowDeactivate = pmodule.AllowDeactivate;
                    lpmodule.AbsoluteLics = pmodule.AbsoluteLics;
                    lpmodule.AbsoluteDays = pmodule.AbsoluteDays;
                    lpmodule.Demoversion = pmodule.Demoversion;
                    lpmodule.ForceOnlineCheck = pmodule.ForceOnlineCheck;
                    lpmodule.ModuleVerification = pmodule.ModuleVerification;
                    lpmodule.EndModuleVerificationString = pmodule.EndModuleVerification ?? string.Empty;
                    lpmodule.SubGraceDays = pmodule.SubGraceDays;
                    lpmodule.LocalReuse = pmodule.LocalReuse;
                    lpmodule.CopyProtectionSwitchOnKey = pmodule.CopyProtectionSwitchOnKey ?? string.Empty;
                    lpmodule.CopyProtectionSwitchOffKey = pmodule.CopyProtectionSwitchOffKey ?? string.Empty;
                    lpmodule.idPModule = pmodule.idPModule;
                    // Appended to pxml; nothing in this method clears the modules or configs that
                    // pxml already holds.
                    pxml.Add(lpmodule);
                }

                LPConfig lpconfig;
                // Configs are mapped back in the same way, with their ids, into the separate
                // Configs collection.
                foreach (PConfig pconfig in configs)
                {
                    lpconfig = new LPConfig();
                    lpconfig.Configname = pconfig.Configname ?? string.Empty;
                    lpconfig.Configvalue = pconfig.Configvalue ?? string.Empty;
                    lpconfig.IsSystem = pconfig.IsSystem;
                    lpconfig.isVisible = pconfig.IsVisible;
                    lpconfig.Tag = pconfig.ConfigTag;
                    lpconfig.idPConfig = pconfig.idPConfig;
                    pxml.Configs.Add(lpconfig);
                }

                error = 0;
            }
            catch (System.Exception e)
            {
                log.Error(string.Format("Error taking over Licence from database"), e);
            }

            return error;
        }
    }
}
