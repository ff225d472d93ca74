/*
 * Loads a licence value set with its activation link and LicVal rows from MySQL, turns it into a
 * transport string for download or takes uploaded transport data back, and persists or deletes the
 * stored rows. readLVSbyQuery and readLVS load the set, accept it only while its LVState is 0, and
 * feed the LicVals into the LVLicence model held in lvlic. getTransportData flattens that model
 * into marker-delimited lines, and applyTransportData parses uploaded lines back into it through
 * the private add helpers. storeUploadedLic saves the set with LVState 1 and its activation,
 * prepareToSave moves lvlic into the LicVal aggregate, and SaveLicValsAsync writes those rows on
 * another thread that finally sets LVState to 0 or -1. The static DeleteKey and DeleteLVS remove
 * an activation or a set, with its dependent rows, inside one transaction.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using log4net;
using MySql.Data.MySqlClient;
using CaltaLia.NET;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// An instance carries one licence value set through a request. The load methods fill
    /// _LicValueSets, _LVSActivation, _LicVals and lvlic, and storeUploadedLic, prepareToSave and
    /// SaveLicValsAsync read that state afterwards, so they depend on a load having run first. The
    /// static members work only from their arguments and a connection string.
    /// </summary>
    public class LVSBO
    {
        /// <summary>
        /// Holds whatever the last set query returned; only its first element is reached, through
        /// myLicValueSet.
        /// </summary>
        private LicValueSetAggregate _LicValueSets;
        private LicValAggregate _LicVals;
        private LVSActivation _LVSActivation;
        /// <summary>
        /// The licence model that readFrom fills from LicVals, that the add helpers fill from
        /// uploaded transport data, that the fill methods turn into transport lines, and that
        /// storeTo writes back into a LicVal aggregate. It is created once in the constructor and
        /// reused by every later call on this instance.
        /// </summary>
        private LVLicence lvlic;
        /// <summary>
        /// DUMMY, TAGDUMMY and VALUEDUMMY are never assigned in this class, so they keep their
        /// initial values. The addConfigData helpers pass them only into slots whose following flag
        /// argument is false.
        /// </summary>
        private bool DUMMY;
        private int TAGDUMMY;
        /// <summary>
        /// Used by the instance loads, and by storeUploadedLic when it opens its own connection;
        /// the async and static methods take their connection string as a parameter instead.
        /// </summary>
        private string _cs = string.Empty;
        /// <summary>
        /// One logger shared by all instances and by the static methods, including the save thread.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string VALUEDUMMY = "";

        /// <summary>
        /// Only records the connection string and creates an empty licence model; nothing is read
        /// from the database until readLVSbyQuery or readLVS is called.
        /// </summary>
        public LVSBO(string connString)
        {
            this._cs = connString;
            this.lvlic = new LVLicence();
        }

        /// <summary>
        /// Creates an empty aggregate on first access so the Count check cannot hit a null field,
        /// then returns the first loaded set, or null when none was loaded. After readLVSbyQuery
        /// finds no match, it returns the empty set that method adds.
        /// </summary>
        public LicValueSet myLicValueSet
        {
            get
            {
                if (this._LicValueSets == null)
                {
                    this._LicValueSets = new LicValueSetAggregate();
                }
                if (this._LicValueSets.Count > 0)
                {
                    return this._LicValueSets[0];
                }
                return null;
            }
        }

        public LicValAggregate myLicVals
        {
            get
            {
                return this._LicVals;
            }
            set
            {
                this._LicVals = value;
            }
        }

        public LVSActivation myLVSActivation
        {
            get
            {
                return this._LVSActivation;
            }
            set
            {
                this._LVSActivation = value;
            }
        }

        /// <summary>
        /// Loads the set, its activation and its LicVals for an upload. basesql is the shared FROM
        /// and WHERE tail of two queries: prefixed by "select v.* " it yields the sets, and by
        /// "select a.* " the activations, so it must expose those rows under the aliases v and a.
        /// Returns 0 on success (also when no set matched), 3009 when a load or processing step
        /// fails, 3041 when the set's LVState is not 0, and 3999 on any exception.
        /// </summary>
        public int readLVSbyQuery(string basesql)
        {
            int getLicRetVal = 0;
            try
            {
                // Each service gets its own connection, which is closed right after its single
                // load; the checks below work on the loaded objects only.
                using (MySqlConnection mycon = new MySqlConnection(_cs))
                {
                    mycon.Open();

                    LicValueSetService lvsvc = new LicValueSetService(mycon);
                    _LicValueSets = lvsvc.LoadByQuery("select v.* " + basesql, null);
                }

                // A null aggregate is treated as a failed load, unlike an empty one, which leads
                // to the new-set branch below.
                if (_LicValueSets != null)
                {
                    LVSActivationAggregate lvacts = null;
                    if (myLicValueSet != null)
                    {
                        // Only LVState 0 allows reuse. storeUploadedLic writes 1 before the
                        // LicVals are saved, and SavingLicVals later writes 0 on success or -1 on
                        // failure, so any other value means the rows are incomplete or failed.
                        if (myLicValueSet.LVState == 0)
                        {
                            using (MySqlConnection mycon = new MySqlConnection(_cs))
                            {
                                mycon.Open();

                                LVSActivationService lvasvc = new LVSActivationService(mycon);
                                lvacts = lvasvc.LoadByQuery("select a.* " + basesql, null);
                            }

                            if (lvacts != null)
                            {
                                // The set exists but no activation row is reached by basesql; this
                                // is reported as 3009 rather than treated as a new set.
                                if (lvacts.Count == 0)
                                {
                                    getLicRetVal = 3009;
                                    log.Error("Internal Error: LVSActivation not found");
                                }
                                else
                                {
                                    // Only the first activation is kept; storeUploadedLic later
                                    // updates and saves this object.
                                    myLVSActivation = lvacts[0];

                                    using (MySqlConnection mycon = new MySqlConnection(_cs))
                                    {
                                        mycon.Open();

                                        LicValService lvasvc = new LicValService(mycon);
                                        // The LicVals are selected by the set's id alone, not
                                        // through basesql.
                                        myLicVals = lvasvc.LoadByQuery(string.Format("SELECT * FROM tblLicVal where idxLicValueSet = {0}",myLicValueSet.idLicValueSet),null);
                                    }

                                    if (myLicVals != null)
                                    {
                                        // Feeds the loaded rows into lvlic, so the later add
                                        // helpers and storeTo work on a model that already holds
                                        // the stored values.
                                        if (!processLicVals(myLicVals))
                                        {
                                            log.Error("Can not process LicVals");
                                            getLicRetVal = 3009;
                                        }
                                    }
                                    else
                                    {
                                        log.Error("Can not load LicVals");
                                        getLicRetVal = 3009;
                                    }
                                }
                            }
                            else
                            {
                                log.Error("Can not read LVSActivation");
                                getLicRetVal = 3009;
                            }
                        }
                        else
                        {
                            log.Error("LicValueSet LVState is not 0. Either its LicVals are erroneous or they are still uploading");
                            getLicRetVal = 3041;
                        }
                    }
                    else
                    {
                        // No set matched. An empty set, activation and LicVal aggregate are
                        // created so that storeUploadedLic and prepareToSave find non-null objects
                        // to fill and save; the return value stays 0 on this path.
                        LicValueSet l = new LicValueSet();
                        _LicValueSets.Add(l);

                        myLVSActivation = new LVSActivation();
                        myLicVals = new LicValAggregate();
                    }
                    
                    
                }
                else
                {
                    log.Error("Can not read LicValueSet");
                    getLicRetVal = 3009;
                }
            }
            catch (Exception exPR)
            {
                log.Error(string.Format("reading LVS by query failed"), exPR);
                // Any exception, including a failed connection open, ends here with 3999 and
                // leaves in place the fields set by steps that did finish.
                getLicRetVal = 3999;
            }

            return getLicRetVal;
        }

        /// <summary>
        /// Persists the uploaded set in three steps. First the set is saved with LVState 1. Then
        /// the activation link is saved, pointing at the set and at either a newly saved
        /// ASActivation or the given idWASActivation. Finally prepareToSave writes lvlic into
        /// myLicVals. The LicVal rows themselves are not written here; SaveLicValsAsync does that
        /// later and resets LVState. Needs myLicValueSet and myLVSActivation from readLVSbyQuery.
        /// Returns 0, 3008 when a save reports false, or 3999 on any exception.
        /// </summary>
        public int storeUploadedLic(MySqlConnection conOfTrans, MySqlTransaction trans, bool storeTheNewActivation, ASActivation wasact, int idWASActivation)
        {
            int getLicRetVal = 0;
            
            try
            {
                // A null conOfTrans makes the method open its own connection from _cs; otherwise
                // all saves use the caller's connection and trans, which may also be null.
                bool ownConnection = conOfTrans == null;
                MySqlConnection conToUse;
                if (ownConnection)
                {
                    conToUse = new MySqlConnection(_cs);
                    conToUse.Open();
                }
                else
                {
                    conToUse = conOfTrans;
                }
                
                LicValueSetService lvsvc = new LicValueSetService(conToUse);
                // LVState 1 marks the set as not usable, so readLVS and readLVSbyQuery refuse it
                // with 3041 until SavingLicVals stores 0.
                myLicValueSet.LVState = 1;
                if (lvsvc.Save(myLicValueSet, trans))
                {
                    
                    // With storeTheNewActivation set, the link takes wasact.idWASActivation as
                    // read after its Save; otherwise the idWASActivation argument is used and
                    // wasact is not saved.
                    if (storeTheNewActivation)
                    {
                        ASActivationService wasactsvc = new ASActivationService(conToUse);
                        if (!wasactsvc.Save(wasact, trans))
                        {
                            // Caught below, so a failed activation save is reported as 3999 rather
                            // than 3008.
                            throw new Exception("Can not store a new activation");
                        }
                        myLVSActivation.idxWASActivation = wasact.idWASActivation;
                    }
                    else
                    {
                        myLVSActivation.idxWASActivation = idWASActivation;
                    }

                    // The set's id is read after its Save, so for a newly created set it must be
                    // set by then.
                    myLVSActivation.idxLicValueSet = myLicValueSet.idLicValueSet;
                    LVSActivationService lvactsvc = new LVSActivationService(conToUse);
                    if (lvactsvc.Save(myLVSActivation, trans))
                    {
                        getLicRetVal = 0;
                    }
                    else
                    {
                        log.Error("Saving of LVSActivations failed.");
                        getLicRetVal = 3008;
                    }

                    // prepareToSave needs the set id too, and runs only when both saves succeeded.
                    if (getLicRetVal == 0)
                    {
                        prepareToSave(myLicVals);
                    }
                }
                else
                {
                    log.Error("Saving of LicValueSet failed.");
                    getLicRetVal = 3008;
                }
            }
            catch (Exception exSL)
            {
                log.Error("Error storing uploaded Lic", exSL);
                getLicRetVal = 3999;
            }
            return getLicRetVal;
        }

        /// <summary>
        /// Starts the background save only when myLicVals holds at least one row; with none,
        /// nothing is written and this method does not touch LVState. connString and idLVS are
        /// passed in rather than taken from the instance.
        /// </summary>
        public void SaveLicValsAsync(string connString, int idLVS)
        {
            if (myLicVals != null)
            {
                if (myLicVals.Count > 0)
                {
                    log.Debug(string.Format("Starting thread to save {0} LV", myLicVals.Count));
                    StartThreadSavingLicVals(connString, myLicVals, idLVS);
                }
                else
                {
                    log.Debug(string.Format("No LV to save"));
                }
            }
            else
            {
                log.Debug(string.Format("No LV object to save"));
            }
        }

        /// <summary>
        /// Runs SavingLicVals on a new thread and returns at once; the returned thread lets a
        /// caller wait with Join. A thread created this way is a foreground thread, so the process
        /// does not end before it finishes.
        /// </summary>
        public Thread StartThreadSavingLicVals(string connString, LicValAggregate licvalAgg, int idLVS)
        {
            Thread t = new Thread(() => LVSBO.SavingLicVals(connString, licvalAgg, idLVS));
            t.Start();
            return t;
        }

        /// <summary>
        /// Static, so it uses only its arguments. The LicVals are stored without a transaction. A
        /// second step then writes the outcome into the set's LVState: 0 on success, -1 on failure
        /// or exception. Because that update has its own try block, a failed save still records its
        /// -1.
        /// </summary>
        private static void SavingLicVals(string connString, LicValAggregate licvalAgg, int idLVS)
        {
            bool Succ;

            try
            {
                using (MySqlConnection mycon = new MySqlConnection(connString))
                {
                    mycon.Open();

                    LicValService lvasvc = new LicValService(mycon);
                    if (!lvasvc.storeLicVals(mycon, null, licvalAgg))
                    {
                        log.Error("Saving LicVals failed.");
                        Succ = false;
                    }
                    else
                    {
                        log.Debug("Successfully saved LicVals.");
                        Succ = true;
                    }
                }
            }
            catch (Exception exsl)
            {
                log.Error(string.Format("Error saving LicVals asynchonously"), exsl);
                Succ = false;
            }

            try
            {
                // Note the argument order: {0} is the set id and {1} the state. For idLVS 42 after
                // a successful save this gives "UPDATE tblLicValueSet SET LVState = 0 WHERE
                // idLicValueSet = 42".
                int i = CaltaLia.NET.SWUtilMySql.execQuery(connString, string.Format("UPDATE tblLicValueSet SET LVState = {1} WHERE idLicValueSet = {0}", idLVS, Succ ? 0 : -1));
                // Only a result of 1 is treated as success. Any other result, or an exception
                // below, leaves the set at the LVState 1 written by storeUploadedLic.
                if (i == 1)
                {
                    // all fine.
                    log.Debug(string.Format("Feedback to LicValueSet {0} set to {1}({2})", idLVS, Succ ? "OK" : "FAILED", Succ ? 0 : -1));
                }
                else
                {
                    log.Error(string.Format("Can not set Feedback to LicValueSet {0}. Value stays in state INVALID(1)", idLVS));
                }
            }
            catch (Exception exl)
            {
                log.Error(string.Format("Error setting Feedback to LicValueSet {0}. Value stays in state INVALID(1)", idLVS), exl);
            }
        }

        /// <summary>
        /// Builds the encoded licence string for download. sql must select whole set rows. The
        /// first set must pass LicUploader.checkForDownload against the given code and have LVState
        /// 0; its LicVals are then loaded into lvlic and turned into transport data. lic is only
        /// assigned on the path that loads LicVals successfully. Returns 0, 3040 when no set is
        /// found, 3014 when the code check fails, 3041 for a non-zero LVState, 3009 when LicVals
        /// can't be read, and 3999 on any exception. idWASActivation is only used in the log.
        /// </summary>
        public int readLVS(string sql, string code, int mode, bool useUnicode, int idWASActivation, ref string lic)
        {
            int getLicRetVal = 0;

            try
            {
                using (MySqlConnection mycon = new MySqlConnection(_cs))
                {
                    mycon.Open();

                    // Unlike readLVSbyQuery, both loads share this one connection.
                    LicValueSetService lvalsetsvc = new LicValueSetService(mycon);
                    _LicValueSets = lvalsetsvc.LoadByQuery(sql, null);

                    if (myLicValueSet != null)
                    {
                        if (LicUploader.checkForDownload(code, myLicValueSet.code))
                        {
                            if (myLicValueSet.LVState == 0)
                            {
                                LicValService lvsvc = new LicValService(mycon);
                                myLicVals = lvsvc.LoadByQuery(string.Format("select * from tblLicVal where idxLicValueSet = {0}", myLicValueSet.idLicValueSet), null);

                                if (myLicVals != null)
                                {
                                    // lvlic must be filled before getTransportData, which reads
                                    // only lvlic.
                                    lvlic.readFrom(myLicVals);

                                    log.Debug("getTransportData(NEW) started");
                                    lic = getTransportData(mode, useUnicode);
                                    log.Debug("getTransportData(NEW) done");

                                    // The string passes through removeUnicodeChars, encode64 and
                                    // encryptBase64 in this order, so a reader must apply the
                                    // inverse steps in reverse order before splitting the lines.
                                    lic = SWUtil.removeUnicodeChars(lic);
                                    lic = PelteLin64.encode64(lic);
                                    lic = PelteLin64.encryptBase64(lic, "ENCRYPTION_KEY_PLACEHOLDER");

                                    getLicRetVal = 0;
                                }
                                else
                                {
                                    getLicRetVal = 3009;
                                    log.Error(string.Format("Error reading data for LicValueSet {0}", myLicValueSet.idLicValueSet));
                                }
                            }
                            else
                            {
                                getLicRetVal = 3041;
                                log.Error(string.Format("LicValueSet {0} is marked to have erroneous LicVals or they are still uploading", myLicValueSet.idLicValueSet));
                            }
                        }
                        else
                        {
                            getLicRetVal = 3014;
                            log.Error(string.Format("Security code for LVS {0} does not match", myLicValueSet.idLicValueSet));
                        }
                    }
                    else
                    {
                        getLicRetVal = 3040;
                        log.Debug(string.Format("No LicValueSets for Activation {0} found", idWASActivation));    
                    }
                }

            }
            catch (Exception e)
            {
                log.Error("Error reading LVS", e);
                getLicRetVal = 3999;
            }

            return getLicRetVal;
        }

        /// <summary>
        /// Builds the transport list as five sections. Each is opened by a marker line and followed
        /// by the lines the lvlic fill method adds for mode, and the list is closed by the end
        /// marker. applyTransportData compares against the same literal markers, so a marker
        /// changed here must change there too.
        /// </summary>
        private List<string> getTransportDataList(int mode, bool useUnicode)
        {
            List<string> al = new List<string>();

            al.Add("$$$PL#$$$");
            lvlic.fillLicenceData(al, mode);

            al.Add("$$$PM#$$$");
            lvlic.fillModules(al, mode);

            // This marker carries one more trailing '$' than the others; applyTransportData tests
            // the same literal.
            al.Add("$$$LK#$$$$");
            lvlic.fillLicenceKeyData(al, mode);

            al.Add("$$$PC#$$$");
            lvlic.fillConfigData(al, mode);

            al.Add("$$$SI#$$$");
            lvlic.fillSignals(al, mode);
           
            al.Add("$$$X#$$$");

            // Logged before any hex conversion, so the log shows readable lines.
            logTransportArrayList(al, "Transport Data NEW");

            // With useUnicode, each line, markers included, is replaced by its StringToHex4String
            // form and a header line is put in front. The header is inserted after the loop, so it
            // stays unconverted.
            if (useUnicode)
            {
                for (int iI = 0; iI < al.Count; iI++)
                {
                    al[iI] = SWUtil.StringToHex4String(al[iI].ToString());
                }
                al.Insert(0, "$##$ID4##$$#$");
            }

            return al;
        }

        /// <summary>
        /// Writes each entry with its index at debug level between separator lines; used for both
        /// outgoing and uploaded lists.
        /// </summary>
        private void logTransportArrayList(List<string> al, string comment)
        {
            log.Debug("----------------------------");
            log.Debug("Arraylog - " + comment);
            for (int iI = 0; iI < al.Count; iI++)
            {
                log.Debug(iI + " -> " + al[iI]);
            }
            log.Debug("----------------------------");
        }

        /// <summary>
        /// Only modes 1 and 2 produce data; any other mode builds nothing and returns an empty
        /// string. The lines are joined with Chr(0) between them, so the list "A", "B", "C" gives
        /// "A" + Chr(0) + "B" + Chr(0) + "C".
        /// </summary>
        public string getTransportData(int mode, bool useUnicode)
        {
            string res = "";
            if (mode == 1 || mode == 2)
            {
               List<string> al = getTransportDataList(mode, useUnicode);

                logTransportArrayList(al, "Transport data to download");

                int ix = 0;
                try
                {
                    for (int i = 0; i < al.Count; i++)
                    {
                        string iString = al[i].ToString();

                        // Skips the separator while res is still empty. Since the list always
                        // starts with a non-empty marker or header, this happens only for the
                        // first entry.
                        if (!res.Equals(""))
                        {
                            res = res + CaltaLia.NET.clsVB.Chr(0);
                        }

                        res = res + iString;

                        // ix counts the entries appended so far, so the error log names the entry
                        // that failed.
                        ix++;
                    }
                }
                catch (Exception excp)
                {
                    log.Error("Error getting transport data at run " + ix);
                    // When called from readLVS, the rethrown exception ends there as 3999.
                    throw excp;
                }
            }
            else
            {
                log.Debug("getTransportData with mode NODATA");
            }

            return res;
        }

        /// <summary>
        /// Loads the given LicVals into lvlic; an exception from readFrom is logged and not passed
        /// on.
        /// </summary>
        public bool processLicVals(LicValAggregate licvals)
        {
            bool blReturn = true;
            try
            {
                this.lvlic.readFrom(licvals);
                return blReturn;
            }
            catch (Exception exception)
            {
                LVSBO.log.Error("LicValueSet.processLicVals() failed.", exception);
                return blReturn;
            }
        }

        /// <summary>
        /// Forwards to lvlic.deleteTagAll and does not touch the database.
        /// </summary>
        public void tagAllLicValues()
        {
            this.lvlic.deleteTagAll();
        }

        /// <summary>
        /// The private add helpers below each forward one parsed value to lvlic, passing
        /// overwriteServerChanges through unchanged; applyTransportData is their only caller in
        /// this class.
        /// </summary>
        private bool addLicenceData(int token, string value, bool overwriteServerChanges)
        {
            return this.lvlic.addLicenceData(token, value, overwriteServerChanges);
        }

        private bool addLicenceKey(string key, bool isVisible, bool overwriteServerChanges)
        {
            return this.lvlic.addLicenceKey(key, isVisible, overwriteServerChanges);
        }

        private bool addModuleData(string moduleID, int token, string value, bool overwriteServerChanges)
        {
            return this.lvlic.addModuleData(moduleID, token, value, overwriteServerChanges);
        }

        private bool addModuleKey(string moduleID, string key, bool isVisible, bool overwriteServerChanges)
        {
            return this.lvlic.addModuleKey(moduleID, key, isVisible, overwriteServerChanges);
        }

        /// <summary>
        /// The three addModuleUser overloads differ by parameter types: one takes usertype and
        /// isDeactivated, one takes isDeactivated only, and one takes lastValidation. The first two
        /// pass true as the fifth argument to lvlic.addModuleUser and an empty lastValidation; the
        /// third passes false there, isDeactivated false and an empty usertype.
        /// </summary>
        private bool addModuleUser(string moduleID, string user, string usertype, bool isDeactivated, bool overwriteServerChanges)
        {
            return this.lvlic.addModuleUser(moduleID, user, usertype, isDeactivated, true, string.Empty, overwriteServerChanges);
        }

        private bool addModuleUser(string moduleID, string user, bool isDeactivated, bool overwriteServerChanges)
        {
            return this.lvlic.addModuleUser(moduleID, user, string.Empty, isDeactivated, true, string.Empty, overwriteServerChanges);
        }

        private bool addModuleUser(string moduleID, string user, string lastValidation, bool overwriteServerChanges)
        {
            return this.lvlic.addModuleUser(moduleID, user, string.Empty, false, false, lastValidation, overwriteServerChanges);
        }

        /// <summary>
        /// Each addConfigData variant supplies one real input and sets only the boolean that
        /// follows it to true: the value here, then visibility, system and tag in the helpers
        /// below.
        /// </summary>
        private bool addConfigData(string configname, string configvalue, bool overwriteServerChanges)
        {
            return this.lvlic.addConfigData(configname, configvalue, true, this.DUMMY, false, this.DUMMY, false, this.TAGDUMMY, false, overwriteServerChanges);
        }

        private bool addConfigDataVisibility(string configname, bool isVisible, bool overwriteServerChanges)
        {
            return this.lvlic.addConfigData(configname, this.VALUEDUMMY, false, isVisible, true, this.DUMMY, false, this.TAGDUMMY, false, overwriteServerChanges);
        }

        private bool addConfigDataSystem(string configname, bool isSystem, bool overwriteServerChanges)
        {
            return this.lvlic.addConfigData(configname, this.VALUEDUMMY, false, this.DUMMY, false, isSystem, true, this.TAGDUMMY, false, overwriteServerChanges);
        }

        /// <summary>
        /// Differs from the string overload only by the int tag. The applyTransportData call that
        /// passes strToIntDef's result resolves here, while calls with a string value resolve to
        /// the first overload.
        /// </summary>
        private bool addConfigData(string configname, int tag, bool overwriteServerChanges)
        {
            return this.lvlic.addConfigData(configname, this.VALUEDUMMY, false, this.DUMMY, false, this.DUMMY, false, tag, true, overwriteServerChanges);
        }

        private bool addSignalData(string signalID, int token, string value, bool overwriteServerChanges)
        {
            return this.lvlic.addSignalData(signalID, token, value, overwriteServerChanges);
        }

        /// <summary>
        /// Parses a module token of the form moduleID--Xn##t, where X selects the type: K gives 1,
        /// U gives 2, anything else gives 0. "M1--K3##2" sets moduleID "M1", type 1, item 3 and
        /// token 2. "M1--7", without "##", sets type 0, item 0 and token 7. Without "--", only the
        /// module id is cleared and the other refs keep the caller's values.
        /// </summary>
        private void splitIntoModuleData(string sToken, ref string sXModuleID, ref int iXType, ref int iXItem, ref int iXToken)
        {
            int i = sToken.IndexOf("--");
            if (i >= 0)
            {
                string str = sToken;
                sXModuleID = str.Substring(0, i);
                str = str.Substring((sXModuleID.Length + 2));
                int num2 = str.IndexOf("##");
                if (num2 >= 0)
                {
                    string str2 = str.Substring(0, num2);
                    str = str.Substring((str2.Length + 2));
                    // An empty part before "##", as in "M1--##2", makes Substring(0, 1) throw;
                    // applyTransportData then stops with 3998.
                    if (str2.Substring(0, 1).Equals("K"))
                    {
                        iXType = 1;
                    }
                    else if (str2.Substring(0, 1).Equals("U"))
                    {
                        iXType = 2;
                    }
                    else
                    {
                        iXType = 0;
                    }
                    str2 = str2.Substring(1);
                    // strToIntDef is given 0 as its default for both the item and the token text.
                    iXItem = SWUtil.strToIntDef(str2, 0);
                    iXToken = SWUtil.strToIntDef(str, 0);
                }
                else
                {
                    iXType = 0;
                    iXItem = 0;
                    iXToken = SWUtil.strToIntDef(str, 0);
                }
            }
            else
            {
                sXModuleID = "";
            }
        }

        /// <summary>
        /// Parses a config token of the form item--Cn: "3--C2" gives item 3 and token 2. A second
        /// part not starting with C gives token -1, which applyTransportData logs as invalid.
        /// Without "--", item becomes -1 and the token keeps the caller's value, which is also -1
        /// there. An empty second part, as in "3--", makes Substring(0, 1) throw.
        /// </summary>
        private void splitIntoConfigData(string sToken, ref int iXItem, ref int iXToken)
        {
            int num = sToken.IndexOf("--");
            if (num >= 0)
            {
                string str = sToken.Substring(0, num);
                string str2 = sToken.Substring((num + 2));
                iXItem = SWUtil.strToIntDef(str, -1);
                if (str2.Substring(0, 1).Equals("C"))
                {
                    str2 = str2.Substring(1);
                    iXToken = SWUtil.strToIntDef(str2, -1);
                }
                else
                {
                    iXToken = -1;
                }
            }
            else
            {
                iXItem = -1;
            }
        }

        /// <summary>
        /// Parses signalID--t: "S1--4" gives signal id "S1", item 0 and token 4. Without "--", the
        /// id becomes empty and item and token keep the caller's values.
        /// </summary>
        private void splitIntoSignalData(string sToken, ref string sXSignalID, ref int iXItem, ref int iXToken)
        {
            int i = sToken.IndexOf("--");
            if (i >= 0)
            {
                string str = sToken;
                sXSignalID = str.Substring(0, i);
                str = str.Substring((sXSignalID.Length + 2));
                iXItem = 0;
                iXToken = SWUtil.strToIntDef(str, 0);
            }
            else
            {
                sXSignalID = "";
            }
        }

        /// <summary>
        /// Parses an uploaded transport list back into lvlic. Marker lines switch the section (1
        /// PL, 2 PM, 3 LK, 4 PC, 5 SI), and every other line is a token whose value is the next
        /// line. Returns 0 only when the end marker is reached; a list that ends without it, a
        /// token without a value line, or any exception gives 3998. Pairs before the first marker
        /// have mode 0 and are skipped.
        /// </summary>
        public int applyTransportData(List<string> al, bool overwriteServerChanges)
        {
            logTransportArrayList(al, "Uploaded transport data to apply");

            int getLicRetVal = 3998;
            int index;

            int mode = 0;
            // These carry state between pairs: the current module and signal from MID and SID, the
            // last module key, user and user type, and the last config name. Within a section,
            // each dependent pair must therefore follow the pair that set the value it uses, for
            // example a config value after its name.
            string moduleID = "", signalID = "", keytmp2 = "", usertmp = "", usertypetmp = "", configtmp = "";

            try
            {
                for (index = 0; index < al.Count; index++)
                {
                    if (al[index].Equals("$$$PL#$$$"))
                    {
                        mode = 1;
                    }
                    else if (al[index].Equals("$$$PM#$$$"))
                    {
                        mode = 2;
                    }
                    else if (al[index].Equals("$$$LK#$$$$"))
                    {
                        mode = 3;
                    }
                    else if (al[index].Equals("$$$PC#$$$"))
                    {
                        mode = 4;
                    }
                    else if (al[index].Equals("$$$SI#$$$"))
                    {
                        mode = 5;
                    }
                    else if (al[index].Equals("$$$X#$$$"))
                    {
                        mode = -1;
                        getLicRetVal = 0;
                        break; // that's the end...
                    }
                    else
                    {
                        string token = al[index];
                        string value = "";
                        // Advancing index here and again in the for header consumes the token and
                        // its value together.
                        index++;
                        if (index < al.Count)
                        {
                            value = al[index];
                        }
                        else
                        {
                            log.Warn("No value field for token " + token + " found.");
                            // Leaving here keeps the 3998 set above, since the end marker was not
                            // reached.
                            break;
                        }

                        switch (mode)
                        {
                            case 1: // PL
                                // Token "12" forwards as licence token 12. A non-numeric token
                                // such as "abc" maps to the default -1 and is skipped with a
                                // warning, as is the literal "-1".
                                int iLT = SWUtil.strToIntDef(token, -1);
                                if (iLT != -1)
                                {
                                    addLicenceData(iLT, value, overwriteServerChanges); // just forward now
                                }
                                else
                                {
                                    log.Warn("Invalid Licence Token " + token + ". Ignoring value...");
                                }
                                break;

                            case 2: // PM
                                // A MID pair sets the module for the following type 0 and key
                                // entries; user entries use the module id parsed from their own
                                // token instead.
                                if (token.Equals("MID"))
                                {
                                    moduleID = value;
                                }
                                else
                                {
                                    string moduleIDx = "";
                                    int iX_TYPE = -1, iX_ITEM = -1, iX_TOKEN = -1;
                                    splitIntoModuleData(token, ref moduleIDx, ref iX_TYPE, ref iX_ITEM, ref iX_TOKEN);

                                    switch (iX_TYPE)
                                    {
                                        case 0:
                                            addModuleData(moduleID, iX_TOKEN, value, overwriteServerChanges);
                                            break;

                                        case 1:
                                            // Key pairs come in order. Token 1 adds the key as
                                            // visible and remembers it; token 2 adds the
                                            // remembered key again, visible only when the value is
                                            // "a". For "M1--K0##1" = "ABC" followed by "M1--K0##2"
                                            // = "b", key ABC is first added visible, then again as
                                            // not visible.
                                            switch (iX_TOKEN)
                                            {
                                                case 1:
                                                    keytmp2 = value;
                                                    addModuleKey(moduleID, value, true, overwriteServerChanges);
                                                    break;
                                                case 2:
                                                    addModuleKey(moduleID, keytmp2, value.Equals("a"), overwriteServerChanges);
                                                    break;
                                                default:
                                                    log.Warn("Invalid token " + iX_TOKEN + " in transport data for Module key");
                                                    break;
                                            }
                                            break;
                                        case 2:
                                            // User pairs: token 1 only stores the user. Token 2
                                            // stores the user type and passes the value and the
                                            // stored user to the five-argument overload with
                                            // isDeactivated false. Token 3 resolves to the
                                            // overload taking a bool and token 4 to the one taking
                                            // lastValidation, both with the stored user type.
                                            switch (iX_TOKEN)
                                            {
                                                case 1:
                                                    usertmp = value;
                                                    break;
                                                case 2:
                                                    usertypetmp = value;
                                                    addModuleUser(moduleIDx, value, usertmp, false, overwriteServerChanges);
                                                    break;
                                                case 3:
                                                    addModuleUser(moduleIDx, usertypetmp, SWUtil.isStrYes(value), overwriteServerChanges);
                                                    break;
                                                case 4:
                                                    addModuleUser(moduleIDx, usertypetmp, value, overwriteServerChanges);
                                                    break;
                                                default:
                                                    log.Warn("Invalid token " + iX_TOKEN + " in transport data for Module User");
                                                    break;
                                            }
                                            break;
                                        default:
                                            log.Warn("Invalid type " + iX_TYPE + " in transport data for Module");
                                            break;

                                    }
                                }
                                break;

                            case 3: // key
                                // A licence key is accepted only when its token starts with
                                // "KEY--K", and it is added with isVisible false.
                                if (token.IndexOf("KEY--K") == 0)
                                {
                                    addLicenceKey(value, false, overwriteServerChanges);
                                }
                                else
                                {
                                    log.Warn("Expected Flag for Licence Key but received " + token);
                                }
                                break;

                            case 4: // PC
                                if (token.Equals("CID"))
                                {
                                    int cid = SWUtil.strToIntDef(value, -1);

                                }
                                else
                                {
                                    int iX_ITEM = -1, iX_TOKEN = -1;
                                    splitIntoConfigData(token, ref iX_ITEM, ref iX_TOKEN);

                                    // Config pairs: token 1 names the entry, adds it with
                                    // string.Empty as value and remembers the name. Tokens 2 to 5
                                    // set value, visibility, system flag and tag on that
                                    // remembered name. For "0--C1" = "Timeout" followed by "0--C2"
                                    // = "30", entry Timeout is added and then given the value 30.
                                    switch (iX_TOKEN)
                                    {
                                        case 1:
                                            configtmp = value;
                                            addConfigData(value, string.Empty, overwriteServerChanges);
                                            break;
                                        case 2: // value
                                            addConfigData(configtmp, value, overwriteServerChanges);
                                            break;
                                        case 3: // visibility
                                            addConfigDataVisibility(configtmp, SWUtil.isStrYes(value), overwriteServerChanges);
                                            break;
                                        case 4: // isSystem
                                            addConfigDataSystem(configtmp, SWUtil.isStrYes(value), overwriteServerChanges);
                                            break;
                                        case 5: // tag
                                            // A tag given as non-numeric text is passed as the
                                            // strToIntDef default 0.
                                            addConfigData(configtmp, SWUtil.strToIntDef(value,0), overwriteServerChanges);
                                            break;
                                        default:
                                            log.Warn("Invalid token " + iX_TOKEN+ " in transport data for Config");
                                            break;
                                    }
                                }
                                break;

                            case 5: // SI
                                if (token.Equals("SID"))
                                {
                                    signalID = value;
                                }
                                else
                                {
                                    string signalIDx = "";
                                    int iX_ITEM = -1, iX_TOKEN = -1;
                                    splitIntoSignalData(token, ref signalIDx, ref iX_ITEM, ref iX_TOKEN);

                                    // addSignalData receives the id from the last SID pair
                                    // together with the token parsed here.
                                    addSignalData(signalID, iX_TOKEN, value, overwriteServerChanges);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception exAT)
            {
                log.Error("Error applying transport data", exAT);
                // Any exception leaves 3998, the same code as an incomplete list; pairs applied
                // before it stay in lvlic.
                getLicRetVal = 3998;
            }

            return getLicRetVal;
        }

        /// <summary>
        /// Writes lvlic into the aggregate with storeTo, then calls integrateToFamily with the
        /// current set's id. It therefore relies on myLicValueSet, and storeUploadedLic calls it
        /// only after that set's Save succeeded.
        /// </summary>
        public bool prepareToSave(LicValAggregate licvalAgg)
        {
            bool blReturn = true;

            lvlic.storeTo(licvalAgg);
            licvalAgg.integrateToFamily(myLicValueSet.idLicValueSet);
            return blReturn;
        }

        /// <summary>
        /// Removes one activation and the rows that refer to it, in a single transaction. The set
        /// structure goes first, then the linked sets, then the requests found through history and
        /// request links, and the activation row last. Rows from related tables are deleted before
        /// the rows they refer to. Returns false for a non-numeric id, or when any statement
        /// throws, in which case everything is rolled back.
        /// </summary>
        public static bool DeleteKey(string sIdWASActivation, string connString)
        {
            bool blRet = true;
            int idWASActivation;
            if (!int.TryParse(sIdWASActivation, out idWASActivation))
            {
                log.Error("ManageActivations.DeleteKey called with an invalid activation id");
                return false;
            }

            using (MySqlConnection mycon = new MySqlConnection(connString))
            {
                mycon.Open();
                // Every command below is bound to this transaction, so a failure at any point
                // undoes all earlier deletes.
                MySqlTransaction transaction = mycon.BeginTransaction(); 

                try
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        cmd.Connection = mycon;
                        cmd.Transaction = transaction;

                        cmd.CommandText = string.Format("delete from tblNotice where idxWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblCustomerInfoWASActivation where idxWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblWASRequestActivationLink where idxWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblWASActivationSlot where idxWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        // tblMData rows go first because they are found through tblMDataHead,
                        // which is cleared next.
                        cmd.CommandText = string.Format("delete from tblMData where idxMDataHead in (select idMDataHead from tblMDataHead where idxWASActivation = {0})", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblMDataHead where idxWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        // This and the next four deletes find their rows through tblLVSActivation,
                        // so they must run before those link rows are removed further down.
                        cmd.CommandText = string.Format(
@"
DELETE FROM tblLicValue 
WHERE idxLicValuePart IN
    (   SELECT * FROM 
        (   SELECT P.idLicValuePart 
            FROM tblLicValuePart P
            INNER JOIN tblLicValueGroup G ON P.idxLicValueGroup = G.idLicValueGroup
            INNER JOIN tblLVSActivation A ON G.idxLicValueSet = A.idxLicValueSet
            WHERE A.idxWASActivation = {0}
        ) as x 
    )", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblLicValuePart 
where idxLicValueGroup in 
    (   select * from 
        (   select G.idLicValueGroup 
            from tblLicValueGroup G 
            inner join tblLVSActivation A on G.idxLicValueSet = A.idxLicValueSet 
            where A.idxWASActivation = {0}
        ) as x 
    )", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblLicValueGroup 
where idxLicValueSet in 
(   select * from 
    (   select idxLicValueSet 
        from tblLVSActivation 
        where idxWASActivation = {0}
    ) as x 
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblLicVal 
where idxLicValueSet in 
(   select * from 
    (   select idxLicValueSet 
        from tblLVSActivation 
        where idxWASActivation = {0}
    ) as x 
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblLVSActivationSlot 
where idxLicValueSet in 
(   select * from 
    (   select idxLicValueSet 
        from tblLVSActivation 
        where idxWASActivation = {0}
    ) as x
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        // The set ids are read on a second connection, outside the transaction,
                        // before the link rows are deleted; the sets are found through those
                        // links.
                        LicValueSetAggregate ag = null;
                        using (MySqlConnection mycon2 = new MySqlConnection(connString))
                        {
                            mycon2.Open();

                            LicValueSetService svc = new LicValueSetService(mycon2);
                            ag = svc.LoadByQuery(string.Format(
@"
select * from tblLicValueSet 
where idLicValueSet in 
(   select idxLicValueSet 
    from tblLVSActivation 
    where idxWASActivation = {0}
)", idWASActivation), null);
                        }

                        // A null result aborts the whole deletion through the throw below and the
                        // rollback.
                        if (ag != null)
                        {
                            cmd.CommandText = string.Format("delete from tblLVSActivation where idxWASActivation = {0}", idWASActivation);
                            cmd.ExecuteNonQuery();

                            // Each linked set is deleted by its own id, since the links that found
                            // them are already gone at this point.
                            foreach (LicValueSet lvs in ag)
                            {
                                cmd.CommandText = string.Format("delete from tblLicValueSet where idLicValueSet = {0}", lvs.idLicValueSet);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            throw new Exception("Unable to read LicValueSets!");
                        }

                        // These three deletes find requests through tblHistory, so they must run
                        // before the history delete below.
                        cmd.CommandText = string.Format(
@"
delete from tblToAcknowledge 
where idxWASRequest in 
(   select * from 
    (   select R.idWasRequest 
        from tblWASRequest R 
        inner join tblHistory H on H.idxWasRequest = R.idWasRequest 
        inner join tblWASActivation A on A.idWasActivation = H.idxWasActivation 
        where A.idWasActivation = {0}
    ) as x 
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblAnswer 
where idxWASRequest in 
(   select * from 
    (   select R.idWasRequest 
        from tblWASRequest R 
        inner join tblHistory H on H.idxWasRequest = R.idWasRequest 
        inner join tblWASActivation A on A.idWasActivation = H.idxWasActivation 
        where A.idWasActivation = {0}
    ) as x 
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format(
@"
delete from tblInstcode 
where idxWASRequest in 
(   select * from 
    (   select R.idWasRequest 
        from tblWASRequest R 
        inner join tblHistory H on H.idxWasRequest = R.idWasRequest 
        inner join tblWASActivation A on A.idWasActivation = H.idxWasActivation 
        where A.idWasActivation = {0}
    ) as x 
)", idWASActivation);
                        cmd.ExecuteNonQuery();

                        // Request ids are taken from both history and request links, read on a
                        // third connection outside the transaction before tblHistory is cleared.
                        List<int> idxRequests = new List<int>();
                        using (MySqlConnection mycon3 = new MySqlConnection(connString))
                        {
                            using (MySqlCommand cmd3 = new MySqlCommand(string.Format("SELECT idxWASRequest FROM tblHistory WHERE idxWasActivation = {0} UNION SELECT idxWASRequest FROM tblWASRequestActivationLink WHERE idxWASActivation = {0}", idWASActivation), mycon3))
                            {
                                mycon3.Open();
                                using (MySqlDataReader sdr3 = cmd3.ExecuteReader())
                                {
                                    while (sdr3.Read())
                                    {
                                        // The cast unboxes the column value as int; any other
                                        // column type throws and rolls everything back.
                                        idxRequests.Add((int)sdr3["idxWASRequest"]);
                                    }
                                }
                            }
                        }

                        cmd.CommandText = string.Format("delete from tblHistory where idxWasActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();

                        foreach (int idx in idxRequests)
                        {
                            // The three statements run as one command text separated by
                            // semicolons, before the request row they point to is deleted.
                            cmd.CommandText = string.Format("delete from tblToAcknowledge where idxWASRequest = {0}; delete from tblAnswer where idxWASRequest = {0}; delete from tblInstcode where idxWASRequest = {0}", idx);
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = string.Format("delete from tblWASRequest where idWASRequest = {0}", idx);
                            cmd.ExecuteNonQuery();
                        }

                        cmd.CommandText = string.Format("delete from tblWASActivation where idWASActivation = {0}", idWASActivation);
                        cmd.ExecuteNonQuery();
                        

                        // Commit happens only after every delete has run; until then no change is
                        // committed.
                        transaction.Commit();
                    }
                }
                catch (Exception ex1)
                {
                    // Attempt to roll back transaction
                    transaction.Rollback();
                    blRet = false;
                    log.Error("ManageActivations.DeleteKey causes an esception: ", ex1);
                }
            }

            return blRet;
        }

        /// <summary>
        /// Removes one set and its rows in one transaction, children first: values, parts, groups,
        /// slots, LicVals, the activation links and finally the set itself. The activation the
        /// links pointed to is kept. A non-numeric id gives false without touching the database;
        /// any failing statement rolls everything back and gives false.
        /// </summary>
        public static bool DeleteLVS(string sIdLicValueSet, string connString)
        {
            bool blRet = true;
            int idLicValueSet;
            if (!int.TryParse(sIdLicValueSet, out idLicValueSet))
            {
                log.Error("ManageActivations.DeleteLVS called with an invalid LicValueSet id");
                return false;
            }

            using (MySqlConnection mycon = new MySqlConnection(connString))
            {
                mycon.Open();
                MySqlTransaction transaction = mycon.BeginTransaction();

                try
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        cmd.Connection = mycon;
                        cmd.Transaction = transaction;

                        // Values are found through parts and groups, so they must be deleted
                        // before those rows.
                        cmd.CommandText = string.Format("delete from tblLicValue where idxLicValuePart in (select P.idLicValuePart from tblLicValuePart P inner join tblLicValueGroup G on P.idxLicValueGroup = G.idLicValueGroup where G.idxLicValueSet = {0})", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLicValuePart where idxLicValueGroup in (select idLicValueGroup from tblLicValueGroup where idxLicValueSet = {0})", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLicValueGroup where idxLicValueSet = {0}", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLVSActivationSlot where idxLicValueSet = {0}", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLicVal where idxLicValueSet = {0}", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLVSActivation where idxLicValueSet = {0}", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = string.Format("delete from tblLicValueSet where idLicValueSet = {0}", idLicValueSet);
                        cmd.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }
                catch (Exception ex1)
                {
                    // Attempt to roll back transaction
                    transaction.Rollback();
                    blRet = false;
                    log.Error("ManageActivations.DeleteKey causes an esception: ", ex1);
                }
            }

            return blRet;
        }

        /// <summary>
        /// Loads the sets matched by qry and saves the single result back without changing any
        /// field in this method. Exactly one row is required: zero or several rows, a null load or
        /// a failed save all throw. Nothing here catches these exceptions, so they reach the
        /// caller.
        /// </summary>
        public static void setLVSchanged(string qry, string connString)
        {
            using (MySqlConnection mycon = new MySqlConnection(connString))
            {
                mycon.Open();

                LicValueSetService lvsvc = new LicValueSetService(mycon);
                LicValueSetAggregate lvsag = lvsvc.LoadByQuery(qry,null);

                if (lvsag != null)
                {
                    if (lvsag.Count == 1)
                    {
                        LicValueSet l = lvsag[0];

                        bool blRes = lvsvc.Save(l, null);

                        if (!blRes)
                        {
                            throw new Exception("Unable to store LicValueSet!");
                        }
                    }
                    else
                    {
                        throw new Exception("Read not just one LicValueSet!");
                    }
                }
                else
                {
                    throw new Exception("Unable to read LicValueSet!");
                }
            }
        }

    }
}
