/*
 * Holds one customer licence's values as a tree: licence data, licence keys, modules (each with
 * data, keys and users), configs and signals. Every leaf is an LV entry with a base value and a
 * change value, and its Modifier picks which one is current. readFrom builds the tree from
 * LicValAggregate rows keyed by grouptype and parttype, and the add methods update it from
 * incoming data. The fill methods flatten it into a list of alternating key and value strings,
 * filtered by mode, and storeTo writes it back to the aggregate. Every lookup creates missing
 * nodes on the way, so lookups never return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using MySql.Data.MySqlClient;

using SelvaLix.Impl;
using SelvaLix;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
namespace SelvaLix.service
{
    /// <summary>
    /// One value, keyed by LVToken inside its parent list, with a base value (LVValue) and a change
    /// value (LVChangeValue); Modifier decides which of the two getValue returns and whether mode 2
    /// exports the entry.
    /// </summary>
    public class LV
    {
        public int LVToken;
        public String LVValue;
        public String LVName;
        /// <summary>
        /// Zero means no change is in effect. Any other value makes getValue return LVChangeValue
        /// and lets the entry pass the mode 2 filter. The add methods reset it to 0 when told to
        /// overwrite server changes.
        /// </summary>
        public Int32 Modifier;
        public String LVChangeValue;
        public Boolean isVisible;
        public Boolean isSystem;
        public Int32 Tag;
        public DateTime LastApplied;
        /// <summary>
        /// The deleteTagAll methods set this on entries, and each add method clears it on the
        /// entries it touches. After marking everything and re-adding, the entries still marked are
        /// the ones that were not supplied again.
        /// </summary>
        public Boolean deleteTag; //LIC-131

        /// <summary>
        /// Mode 1 selects every entry, mode 2 only entries with a nonzero Modifier, and any other
        /// mode none. For example, with Modifier 0, mode 1 gives true and mode 2 false. Every fill
        /// method uses this as its filter.
        /// </summary>
        public Boolean useValue(Int32 mode) //LIC--162
        {
            return (mode == 1 || (mode == 2 && Modifier != 0));
        }

        /// <summary>
        /// Returns LVChangeValue when Modifier is nonzero, otherwise LVValue. An entry created by
        /// getOrAdd and never filled has null strings, so the result can be null.
        /// </summary>
        public String getValue() //LIC-162
        {
            String retVal = "";
            if (Modifier != 0)
            {
                retVal = LVChangeValue;
            }
            else
            {
                retVal = LVValue;
            }
            return retVal;
        }

        /// <summary>
        /// Copies the fields read from a LicVal row and turns null or empty strings into "", so
        /// strings loaded from the database are never null afterwards.
        /// </summary>
        public void takeOver(LicVal licval) //LIC-134 //LIC-189
        {
            LVToken = licval.LVToken;
            LVValue = String.IsNullOrEmpty(licval.LVValue) ? "" : licval.LVValue;
            LVName = String.IsNullOrEmpty(licval.LVName) ? "" : licval.LVName;
            Modifier = licval.Modifier;
            LVChangeValue = String.IsNullOrEmpty(licval.LVChangeValue) ? "" : licval.LVChangeValue;
            isVisible = licval.isVisible;
            isSystem = licval.isSystem;
            Tag = licval.Tag;
            LastApplied = licval.LastApplied;
        }

    }
    /// <summary>
    /// Ordered list of entries under one name. Tokens stay unique within it as long as entries are
    /// only added through getOrAdd.
    /// </summary>
    public class LVItem
    {
        public String itemname;

        public List<LV> coll = new List<LV>();

        /// <summary>
        /// Searches linearly for the first entry with the token. On a miss it appends a new entry
        /// that carries only the token (Modifier 0, strings null). Repeated calls with the same
        /// token therefore return the same object, and callers never get null.
        /// </summary>
        public LV getOrAdd(int token)
        {
            LV lv = null;
            foreach (var item in coll)
            {
                if (item.LVToken == token)
                {
                    lv = item;
                    break;
                }
            }
            // not found -> add new
            if (lv == null)
            {
                lv = new LV();
                lv.LVToken = token;
                coll.Add(lv);
            }

            return lv;
        }

        public void deleteTagAll() //LIC-131
        {
            foreach (var item in coll)
            {
                item.deleteTag = true;
            }
        }
    }
    /// <summary>
    /// Named groups of entry lists, used where each name (key text, user name, config name) owns
    /// its own LVItem.
    /// </summary>
    public class LVColl
    {
        public String collname;

        public List<LVItem> coll = new List<LVItem>();

        /// <summary>
        /// Names match by exact, case-sensitive string equality. A missing name gets a new empty
        /// LVItem appended, so list order is first-insertion order, which the index counters in the
        /// fill methods depend on.
        /// </summary>
        public LVItem getOrAddByName(String name)
        {
            LVItem item = null;
            foreach (var o in coll)
            {
                if (o.itemname == name)
                {
                    item = o;
                    break;
                }
            }
            // not found -> add new
            if (item == null)
            {
                item = new LVItem();
                item.itemname = name;
                coll.Add(item);
            }

            return item;
        }

        /// <summary>
        /// Walks both levels and marks each entry of each group; the group objects themselves have
        /// no flag.
        /// </summary>
        public void deleteTagAll() //LIC-131
        {
            foreach (var item in coll)
            {
                foreach (var LVcontent in item.coll)
                {
                    LVcontent.deleteTag = true;
                }
            }
        }
    }

    /// <summary>
    /// All values for one module ID: plain data by token, plus keys and users as named groups.
    /// </summary>
    public class LVModule
    {
        public LVItem moduleData = new LVItem();
        public LVColl moduleUsers = new LVColl();
        public LVColl moduleKeys = new LVColl();

        public String moduleID;

        /// <summary>
        /// For each entry that passes the mode filter, appends the key
        /// "&lt;moduleID&gt;--&lt;token&gt;" and then the value; for example, module "M1" and token
        /// 7 give "M1--7".
        /// </summary>
        public void fillModuleData(List<String> al, Int32 mode) //LIC--162
        {
            foreach (var LVinfo in moduleData.coll)
            {
                if (LVinfo.useValue(mode)) //LIC-162
                {
                    al.Add(moduleID + "--" + LVinfo.LVToken); //MID--<val1>
                    al.Add(LVinfo.getValue()); //LIC-162
                }
            }
        }

        public void fillModuleKeyData(List<String> al, Int32 mode) //LIC--162
        {
            // The counter is the key group's position in moduleKeys and advances even when none of
            // the group's entries pass the filter. Exported indices can therefore skip numbers: if
            // only the second key passes, it is emitted as K1.
            Int32 cntKeys = -1;
            foreach (var VLitem in moduleKeys.coll)
            {
                cntKeys++;
                foreach (var LVinfo in VLitem.coll)
                {
                    if (LVinfo.useValue(mode)) //LIC-162
                    {
                        // Each passing key yields two pairs: "##1" carries the value and "##2"
                        // carries isVisible as "True" or "False". For example, the first key of
                        // module M1 gives "M1--K0##1" and "M1--K0##2".
                        al.Add(moduleID + "--K" + cntKeys + "##1"); //LIC-150 //LIC-152
                        al.Add(LVinfo.getValue()); //LIC-162

                        al.Add(moduleID + "--K" + cntKeys + "##2"); //LIC-150 //LIC-152
                        al.Add(LVinfo.isVisible.ToString());
                    }
                }
            }
        }

        public void fillModuleUserData(List<String> al, Int32 mode) //LIC--162
        {
            Int32 cntUsers = -1;
            foreach (var VLitem in moduleUsers.coll)
            {
                cntUsers++;
                foreach (var LVinfo in VLitem.coll)
                {
                    if (LVinfo.useValue(mode)) //LIC-162
                    {
                        // The part after "##" is the entry token and the number after "U" is the
                        // user's position in moduleUsers, so token 3 of the first user of M1
                        // becomes "M1--U0##3".
                        al.Add(moduleID + "--U" + cntUsers + "##" + LVinfo.LVToken);
                        al.Add(LVinfo.getValue()); //LIC-162
                    }
                }
            }
        }

        public void deleteTagAll() //LIC-131
        {
            moduleData.deleteTagAll();
            moduleKeys.deleteTagAll();
            moduleUsers.deleteTagAll();
        }
    }

    public class LVModules
    {
        public List<LVModule> coll = new List<LVModule>();

        /// <summary>
        /// Finds a module by exact ID match and appends a new one on a miss; modules keep insertion
        /// order, which fillModules and storeTo follow.
        /// </summary>
        public LVModule getOrAddByID(String moduleID)
        {
            LVModule module = null;
            foreach (var mod in coll)
            {
                if (mod.moduleID == moduleID)
                {
                    module = mod;
                    break;
                }
            }
            // not found -> add new
            if (module == null)
            {
                module = new LVModule();
                module.moduleID = moduleID;
                coll.Add(module);
            }

            return module;
        }

        public void deleteTagAll() //LIC-131
        {
            foreach (var item in coll)
            {
                item.deleteTagAll();
            }
        }
    }

    public class LVSignal
    {
        public LVItem signalData = new LVItem();

        public String signalID;

        /// <summary>
        /// Uses the same pair layout as module data with the signal ID as prefix, e.g. "S1--2"
        /// followed by the value.
        /// </summary>
        public void fillSignalData(List<String> al, Int32 mode) //LIC--162
        {
            foreach (var LVinfo in signalData.coll)
            {
                if (LVinfo.useValue(mode)) //LIC-162
                {
                    al.Add(signalID + "--" + LVinfo.LVToken); //SID--<val1>
                    al.Add(LVinfo.getValue()); //LIC-162
                }
            }
        }

        public void deleteTagAll() //LIC-131
        {
            signalData.deleteTagAll();
        }
    }

    public class LVSignals
    {
        public List<LVSignal> coll = new List<LVSignal>();

        /// <summary>
        /// Finds a signal by exact ID and creates it on a miss, like the other lookups.
        /// </summary>
        public LVSignal getOrAddByID(String signalID)
        {
            LVSignal signal = null;
            foreach (var s in coll)
            {
                if (s.signalID == signalID)
                {
                    signal = s;
                    break;
                }
            }
            // not found -> add new
            if (signal == null)
            {
                signal = new LVSignal();
                signal.signalID = signalID;
                coll.Add(signal);
            }

            return signal;
        }

        public void deleteTagAll() //LIC-131
        {
            foreach (var item in coll)
            {
                item.deleteTagAll();
            }
        }
    }

    /** data from LicVal for a Customer-Licence */

    public class LVLicence
    {
        static private ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        //LIC-134 //LIC-189
        //-----------------------------------------------

        public Boolean addLicenceData(int token, String value, Boolean overwriteServerChanges)
        {
            // The entry is looked up or created before the try, then receives the new base value
            // and has its deleteTag cleared. With overwriteServerChanges, the change value is
            // dropped and Modifier reset, so getValue returns the new value and mode 2 stops
            // exporting it. Without it, a pending change still takes precedence over the new
            // value.
            Boolean retVal = true;
            LV lic = licenceData.getOrAdd(token);
            try
            {
                lic.LVValue = value;
                lic.deleteTag = false;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering licence data", ex);
            }
            return retVal;
        }

        public LV getLVforLicenceData(int token)
        {
            // Creating lookup used by readFrom; it never returns null.
            return licenceData.getOrAdd(token);
        }

        public Boolean addLicenceKey(string key, Boolean isVisible, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // A licence key is a group named by the key text, holding one entry at token 1 whose
            // value is the key itself.
            LV lic = licenceKeys.getOrAddByName(key).getOrAdd(1);
            try
            {
                lic.LVValue = key;
                lic.deleteTag = false;
                lic.isVisible = isVisible;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering licence key", ex);
            }
            return retVal;
        }

        public LV getLVforLicenceKey(string key)
        {
            return licenceKeys.getOrAddByName(key).getOrAdd(1);
        }

        public Boolean addModuleData(string moduleID, int token, String value, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // A new module ID creates the module first, then the token entry inside its data.
            LV lic = modules.getOrAddByID(moduleID).moduleData.getOrAdd(token);
            try
            {
                lic.LVValue = value;
                lic.deleteTag = false;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering module data", ex);
            }
            return retVal;
        }

        public LV getLVforModuleData(string moduleID, int token)
        {
            return modules.getOrAddByID(moduleID).moduleData.getOrAdd(token);
        }

        public Boolean addModuleKey(string moduleID, string key, Boolean isVisible, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // Module keys use the same shape as licence keys, one group per key text with one
            // entry at token 1, but inside the module.
            LV lic = modules.getOrAddByID(moduleID).moduleKeys.getOrAddByName(key).getOrAdd(1);
            try
            {
                lic.LVValue = key;
                lic.deleteTag = false;
                lic.isVisible = isVisible;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering module key", ex);
            }
            return retVal;
        }

        public LV getLVforModuleKey(string moduleID, string key)
        {
            return modules.getOrAddByID(moduleID).moduleKeys.getOrAddByName(key).getOrAdd(1);
        }

        public LV getLVforModuleUser(string moduleID, string user, int token)
        {
            return modules.getOrAddByID(moduleID).moduleUsers.getOrAddByName(user).getOrAdd(token);
        }

        public Boolean addModuleUser(string moduleID, string user, string usertype, Boolean isDeactivated, Boolean useIsDeactivated, string lastValidation, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // One user group per user name. Tokens 1 to 4 hold the name, user type, deactivated
            // flag and last validation.
            LVItem lic = modules.getOrAddByID(moduleID).moduleUsers.getOrAddByName(user);
            LV l = lic.getOrAdd(1);
            try
            {
                //do module user
                l.LVValue = user;
                l.deleteTag = false;
                if (overwriteServerChanges)
                {
                    l.Modifier = 0;
                    l.LVChangeValue = "";
                }

                //do usertype
                if (!usertype.Equals(""))
                {
                    l = lic.getOrAdd(2);
                    l.LVValue = usertype;
                    l.deleteTag = false;
                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }

                //do IsDeactivated
                if (useIsDeactivated)
                {
                    l = lic.getOrAdd(3);
                    // Convert.ToString on a bool gives "True" or "False". useIsDeactivated decides
                    // whether the flag is written at all, because a bool has no empty value to
                    // skip on.
                    l.LVValue = Convert.ToString(isDeactivated);
                    l.deleteTag = false;
                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }

                //do LastValidation
                if (!lastValidation.Equals(""))
                {
                    // Like the user type, an empty lastValidation skips token 4, and a null one
                    // throws into the catch after the earlier tokens are written.
                    l = lic.getOrAdd(4);
                    l.LVValue = lastValidation;
                    l.deleteTag = false;
                    if (overwriteServerChanges)
                    {
                        l.Modifier = 0;
                        l.LVChangeValue = "";
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering module user", ex);
            }

            return retVal;

        }

        public Boolean addModuleUserData(string moduleID, string user, int token, string value, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // Accepts any token, including 1 to 4, so it can replace values that addModuleUser
            // wrote.
            LV lic = modules.getOrAddByID(moduleID).moduleUsers.getOrAddByName(user).getOrAdd(token);
            try
            {
                lic.LVValue = value;
                lic.deleteTag = false;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering data for module user", ex);
            }
            return retVal;
        }

        public LV getLVforConfig(String configname)
        {
            return configs.getOrAddByName(configname).getOrAdd(1);
        }

        public Boolean addConfigData(String configname, String configvalue, Boolean useValue, Boolean isVisible, Boolean useIsVisible, Boolean isSystem, bool useIsSystem, Int32 tag, Boolean useTag, bool overwriteServerChanges)
        {
            Boolean retVal = true;
            // Each config is one group holding a single entry at token 1. LVName is always
            // refreshed, and each use flag decides whether its field is written; for example,
            // useTag false keeps the previous Tag.
            LV lic = configs.getOrAddByName(configname).getOrAdd(1);
            try
            {
                lic.LVName = configname;
                lic.deleteTag = false;
                if (useValue)
                {
                    lic.LVValue = configvalue;
                    // Server changes are only discarded when a new value is written as well.
                    if (overwriteServerChanges)
                    {
                        lic.Modifier = 0;
                        lic.LVChangeValue = "";
                    }
                }
                if (useIsVisible)
                {
                    lic.isVisible = isVisible;
                }
                if (useIsSystem)
                {
                    lic.isSystem = isSystem;
                }
                if (useTag)
                {
                    lic.Tag = tag;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering config data", ex);
            }
            return retVal;
        }


        //LIC-114 //-------------------------
        public Boolean addSignalData(string signalID, int token, String value, Boolean overwriteServerChanges)
        {
            Boolean retVal = true;
            // Signal entries are created by signal ID and then by token, like module data.
            LV lic = signals.getOrAddByID(signalID).signalData.getOrAdd(token);
            try
            {
                lic.LVValue = value;
                lic.deleteTag = false;
                if (overwriteServerChanges)
                {
                    lic.Modifier = 0;
                    lic.LVChangeValue = "";
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error entering signal data", ex);
            }
            return retVal;
        }

        //-----------------------------------------------

        public void fillLicenceData(List<String> al, Int32 mode) //LIC--162
        {
            foreach (var LVinfo in licenceData.coll)
            {
                //transform only if necessary
                if (LVinfo.useValue(mode)) //LIC-162
                {
                    al.Add(LVinfo.LVToken.ToString()); //<val>
                    al.Add(LVinfo.getValue()); //LIC-162
                }
            }
        }

        public void fillLicenceKeyData(List<String> al, Int32 mode) //LIC--162
        {
            // The index counts key groups as in fillModuleKeyData. Keys come out as
            // "KEY--K<index>" with the value and no visibility pair.
            Int32 cntKeys = -1;
            foreach (var VLitem in licenceKeys.coll)
            {
                cntKeys++;
                foreach (var LVinfo in VLitem.coll)
                {
                    if (LVinfo.useValue(mode)) //LIC-162
                    {
                        al.Add("KEY--K" + cntKeys);
                        al.Add(LVinfo.getValue()); //LIC-162
                    }
                }
            }
        }

        public void fillModules(List<String> al, Int32 mode) //LIC--162
        {
            foreach (var item in modules.coll)
            {
                // The "MID" marker and the module ID are written for every module even when none
                // of its values pass the filter. Data, keys and users follow in that order.
                al.Add("MID");
                al.Add(item.moduleID); //<SubModuleID>

                item.fillModuleData(al, mode);
                item.fillModuleKeyData(al, mode);
                item.fillModuleUserData(al, mode);
            }
        }

        public void fillSignals(List<String> al, Int32 mode) //LIC-114 //LIC--162
        {
            foreach (var item in signals.coll)
            {
                // As with modules, "SID" and the signal ID are written for every signal, whatever
                // the filter lets through.
                al.Add("SID");
                al.Add(item.signalID); //<SignalID>

                item.fillSignalData(al, mode);
            }
        }

        public void fillConfigData(List<String> al, Int32 mode) //LIC--162
        {
            Int32 cntConfig = -1;
            foreach (var VLitem in configs.coll)
            {
                cntConfig++;

                //Name, Value, isVisible, isSystem, Tag
                al.Add("CID"); //CID--<GroupName>
                al.Add(VLitem.itemname);
                foreach (var LVinfo in VLitem.coll)
                {
                    if (LVinfo.useValue(mode)) //LIC-162
                    {
                        al.Add(cntConfig + "--C1");
                        al.Add(LVinfo.LVName);
                        al.Add(cntConfig + "--C2");
                        al.Add(LVinfo.getValue());
                        al.Add(cntConfig + "--C3");
                        al.Add(LVinfo.isVisible.ToString());
                        al.Add(cntConfig + "--C4");
                        al.Add(LVinfo.isSystem.ToString());
                        al.Add(cntConfig + "--C5");
                        al.Add(LVinfo.Tag.ToString());
                    }
                }
            }
        }

        public Boolean readFrom(LicValAggregate licvals) //LIC-181
        {
            // Routes each row by its Grouptype and Parttype pair to the matching creating lookup
            // and copies the row in through takeOver, with null or empty IDs and names replaced by
            // "". Unknown pairs are logged and skipped. An exception stops the loop, keeps the
            // rows already applied and returns false.
            Boolean retVal = true;
            try
            {
                foreach (LicVal lv in licvals)
                {
                    Int32 gt = lv.Grouptype;
                    Int32 pt = lv.Parttype;

                    switch (gt)
                    {
                        case 0: //Licence-Values
                            switch (pt)
                            {
                                case 0: //licence-data
                                    this.getLVforLicenceData(lv.LVToken).takeOver(lv);
                                    break;
                                case 3: //license-key
                                    this.getLVforLicenceKey(String.IsNullOrEmpty(lv.Partname) ? "" : lv.Partname).takeOver(lv);
                                    break;
                                default:
                                    log.Error("Ignoring unknown parttype " + pt + " for Licence group from tblLicVal");
                                    break;
                            }
                            break;

                        case 1: //Module-Values
                            switch (pt)
                            {
                                case 1: //module-data
                                    this.getLVforModuleData(String.IsNullOrEmpty(lv.ModuleID) ? "" : lv.ModuleID, lv.LVToken).takeOver(lv);
                                    break;
                                case 4: //module-key
                                    this.getLVforModuleKey(String.IsNullOrEmpty(lv.ModuleID) ? "" : lv.ModuleID, String.IsNullOrEmpty(lv.Partname) ? "" : lv.Partname).takeOver(lv);
                                    break;
                                case 5: //module-user
                                    this.getLVforModuleUser(String.IsNullOrEmpty(lv.ModuleID) ? "" : lv.ModuleID, String.IsNullOrEmpty(lv.Partname) ? "" : lv.Partname, lv.LVToken).takeOver(lv);
                                    break;
                                default:
                                    log.Error("Ignoring unknown parttype " + pt + " for Module group from tblLicVal");
                                    break;
                            }
                            break;

                        case 2: //Config-Values
                            switch (pt)
                            {
                                case 2: //config-data
                                    this.getLVforConfig(String.IsNullOrEmpty(lv.Partname) ? "" : lv.Partname).takeOver(lv);
                                    break;
                                default:
                                    log.Error("Ignoring unknown parttype " + pt + " for Config group from tblLicVal");
                                    break;
                            }
                            break;

                        default:
                            log.Error("Ignoring unknown grouptype " + gt + " from tblLicVal");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error building internal structure from DB-read LicVal", ex);
            }

            return retVal;
        }

        public Boolean storeTo(LicValAggregate licvals) //LIC-183
        {
            Boolean retVal = true;
            try
            {
                // setDelTag is called before, and setDelIfTagged after, all createOrAdaptByLV
                // calls, so every entry is passed to the aggregate between the two. The pairs
                // mirror readFrom: (0,0) licence data, (1,1) module data, (1,4) module keys, (1,5)
                // module users, (0,3) licence keys and (2,2) configs.
                licvals.setDelTag();

                Int32 it = 0;
                Int32 gt = 0;
                Int32 pt = 0;
                String mid = String.Empty;
                String pn = String.Empty;

                gt = 0; pt = 0;
                foreach (var l in licenceData.coll)
                {
                    licvals.createOrAdaptByLV(gt, String.Empty, pt, String.Empty, l);
                }

                gt = 1; pt = 1;
                foreach (var m in modules.coll)
                {
                    // pt has to be reset for each module because the key and user loops leave it
                    // at 5 when the next module starts.
                    pt = 1;
                    mid = m.moduleID;
                    foreach (var l in m.moduleData.coll)
                    {
                        licvals.createOrAdaptByLV(gt, mid, pt, String.Empty, l);
                    }

                    pt = 4;
                    foreach (var k in m.moduleKeys.coll)
                    {
                        // The group name is passed as the part name, which is the Partname
                        // readFrom uses to rebuild the same group.
                        pn = k.itemname;
                        foreach (var l in k.coll)
                        {
                            licvals.createOrAdaptByLV(gt, mid, pt, pn, l);
                        }
                    }

                    pt = 5;
                    foreach (var u in m.moduleUsers.coll)
                    {
                        pn = u.itemname;
                        foreach (var l in u.coll)
                        {
                            licvals.createOrAdaptByLV(gt, mid, pt, pn, l);
                        }
                    }
                }

                gt = 0; pt = 3;
                foreach (var k in licenceKeys.coll)
                {
                    pn = k.itemname;
                    foreach (var l in k.coll)
                    {
                        licvals.createOrAdaptByLV(gt, String.Empty, pt, pn, l);
                    }
                }

                gt = 2; pt = 2;
                foreach (var c in configs.coll)
                {
                    pn = c.itemname;
                    foreach (var l in c.coll)
                    {
                        licvals.createOrAdaptByLV(gt, String.Empty, pt, pn, l);
                    }
                }

                licvals.setDelIfTagged();
            }
            catch (Exception ex)
            {
                retVal = false;
                log.Error("Error putting internal structure to LicVal for DB", ex);
            }

            return retVal;
        }

        #region fields
        public LVItem licenceData = new LVItem();

        public LVColl licenceKeys = new LVColl();

        public LVModules modules = new LVModules();

        //ConfigValues

        public LVColl configs = new LVColl();

        public LVSignals signals = new LVSignals();


        #endregion fields

        /// <summary>
        /// Marks licence data, licence keys, modules and configs; the add methods then clear the
        /// flag on each entry they touch.
        /// </summary>
        public void deleteTagAll() //LIC-131
        {
            licenceData.deleteTagAll();
            licenceKeys.deleteTagAll();
            modules.deleteTagAll();
            configs.deleteTagAll();
        }

    }
}
