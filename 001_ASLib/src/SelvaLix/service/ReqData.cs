/*
 * Derives transaction counts and the current usage window for a hosting contract from a range
 * string such as "3M" and an end date. It also collects one metric head and its rows for a call
 * and saves them in a single database transaction. Separately, it logs the call as a request
 * record with linked install codes. LPMData callers add rows with getNewMData, fill them, then
 * call saveAll and protocolCall, which each open their own connection.
 */
using System;
using System.Text;
using System.Reflection;
using System.Net;
using StringBuilder = System.Text.StringBuilder;
using Thread = System.Threading.Thread;
using log4net;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.BObjects;
using SelvaLix.Impl;
namespace SelvaLix.service
{
    public class HostingData
    {
        /// <summary>
        /// ActiveUntil starts at DateTime.MinValue and TimeRange as empty, so TimeRange must be set
        /// before any range or transaction getter is read.
        /// </summary>
        public HostingData()
        {
            ActiveUntil = DateTime.MinValue;
            HostingType = String.Empty;
            NoOfTransPerRange = 0;
            LockHosting = false;
            TimeRange = String.Empty;
        }

        public DateTime ActiveFrom { get; set; }
        public DateTime ActiveUntil { get; set; }
        public String HostingType { get; set; }
        public String HostingId { get; set; }
        public String TimeRange { get; set; }
        public Int32 NoOfTransPerRange { get; set; }
        public Int32 TimeRange_Number
        {
            // TimeRange is a number followed by a one-letter unit: "3M" gives 3 here and "M" from
            // TimeRange_Type. At least one digit must precede the unit for the conversion to work.
            get { return Convert.ToInt32(TimeRange.Substring(0, TimeRange.Length - 1), 10); }
        }
        public String TimeRange_Type
        {
            get { return TimeRange.Substring(TimeRange.Length - 1); }
        }
        public Int32 NoOfTrans
        {
            // Scales the per-range count by the range number and rounds to tens. For example, 1234
            // per range with "3M" gives 3702, which becomes 370.2, rounds to 370 and ends as 3700.
            // Math.Round rounds halves to even by default, so 25 gives 2.5, which rounds to 2 and
            // ends as 20.
            get { return Convert.ToInt32(Math.Round((NoOfTransPerRange * TimeRange_Number) / 10.0, 0) * 10); }
        }
        public Boolean LockHosting { get; set; }
        public String HostingPackage { get; set; }
        public String Customername { get; set; }
        public DateTime TransactionUsageRangeStart
        {
            get
            {
                // DateTime.MinValue serves as "not yet computed", so the window is calculated once
                // on first read and is not refreshed when ActiveUntil, TimeRange or the current
                // date change later.
                if (_start == DateTime.MinValue)
                {
                    CalcRange();
                }
                return _start;
            }
        }
        public DateTime TransactionUsageRangeEnd
        {
            get
            {
                if (_end == DateTime.MinValue)
                {
                    CalcRange();
                }
                return _end;
            }
        }
        protected void CalcRange()
        {
            // Finds the range-sized window, aligned to ActiveUntil, that contains today. If
            // ActiveUntil is ahead, it steps back one range at a time until the start falls before
            // today; for example, ActiveUntil 10 days ahead with "1M" stops at once with the
            // window from one month before ActiveUntil up to ActiveUntil. If ActiveUntil has
            // passed, it steps forward until the end lies after today. TimeRange_Number must be
            // positive or neither loop ends.
            Int32 multi = 1;
            DateTime dt;
            if (ActiveUntil.Date >= DateTime.Now.Date)
            {
                do
                {
                    _start = SubstractTimeRange(ActiveUntil.Date, multi);
                    _end = SubstractTimeRange(ActiveUntil.Date, multi - 1);
                    multi++;
                    dt = _start;
                } while (dt >= DateTime.Now.Date);
            }
            else
            {
                do
                {
                    _start = AddTimeRange(ActiveUntil.Date, multi - 1);
                    _end = AddTimeRange(ActiveUntil.Date, multi);
                    multi++;
                    dt = _end;
                } while (dt <= DateTime.Now.Date);
            }
        }
        protected DateTime AddTimeRange(DateTime val, Int32 multi)
        {
            // Only "Y" and "D" are recognized; "M" and any other letter fall back to months.
            switch (TimeRange_Type)
            {
                case "Y":
                    return val.AddYears(TimeRange_Number * multi);
                case "D":
                    return val.AddDays(TimeRange_Number * multi);
                case "M":
                default:
                    return val.AddMonths(TimeRange_Number * multi);
            }
        }
        protected DateTime SubstractTimeRange(DateTime val, Int32 multi)
        {
            // Mirrors AddTimeRange with negated steps, so units other than "Y" and "D" also count
            // as months here.
            switch (TimeRange_Type)
            {
                case "Y":
                    return val.AddYears(TimeRange_Number * -1 * multi);
                case "D":
                    return val.AddDays(TimeRange_Number * -1 * multi);
                case "M":
                default:
                    return val.AddMonths(TimeRange_Number * -1 * multi);
            }
        }
        private DateTime _start = DateTime.MinValue, _end = DateTime.MinValue;
        public String GetInfoString(String language)
        {
            // Joins three localized texts, looked up by ID, with the package name and the
            // per-range count; a count of 0 is replaced by another localized text instead of "0".
            return LanguageCollection.getTextForID(language, 416) + " '" + HostingPackage + "' (" +
                (NoOfTransPerRange == 0 ? LanguageCollection.getTextForID(language, 2042) : NoOfTransPerRange.ToString()) + " " + LanguageCollection.getTextForID(language, 679) + ")";
        }
    }
    public class LPMData
    {
        /// <summary>
        /// Collects one head and its metric rows for a single call, plus the request details in the
        /// protocol_ fields that protocolCall logs.
        /// </summary>
        MDataHead _mdataHead = new MDataHead();
        public MDataHead mdataHead
        {
            get { return _mdataHead; }
        }

        MDataAggregate _mdataAggregate = new MDataAggregate();
        public MDataAggregate mdataAggregate
        {
            get { return _mdataAggregate; }
        }

        public String protocol_Projectname;
        public Int32 protocol_LicFileVersion;
        public String protocol_LPVersion;
        public String protocol_Callertype;
        public String protocol_Customername;
        public Int32 protocol_RunNo;
        public String protocol_OEMName;
        public String protocol_Hostname;
        public Int32 protocol_Hosttype;
        public String protocol_Domain;
        public String protocol_Username;
        public String protocol_OS;
        public String protocol_Reseller;
        public String protocol_AppVersion;
        public String protocol_Additional;
        public String protocol_SystemID;
        public String protocol_InstCodes;

        public LPMData()
        {
        }

        public MData getNewMData()
        {
            // Adds an empty MData to the aggregate and returns the same object for the caller to
            // fill before saveAll; returns null if creation fails.
            try
            {
                MData data = new MData();
                _mdataAggregate.Add(data);

                return data;
            }
            catch (Exception ex)
            {
                log.Error("Error creating new MData", ex);
                return null;
            }
        }

        public Int32 saveAll(String connectionstring, Int32 idxActivation)
        {
            // Writes the head and all metric rows in one transaction. The result is 0 after a
            // commit and 3008 after a rollback or any failure that reaches the outer catch.
            Int32 retval = 3998;
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionstring))
                {
                    connection.Open();

                    // Begin transaction.
                    MySqlTransaction transaction = connection.BeginTransaction();

                    // save MDataHead

                    MDataHeadService _serviceHead = new MDataHeadService(connection);
                    Boolean ok = true;

                    if (ok)
                    {
                        try
                        {
                            // A positive activation index is stored; zero or a negative value
                            // stores null instead.
                            if (idxActivation > 0)
                            {
                                _mdataHead.idxWASActivation = (Nullable<Int32>)idxActivation;
                            }
                            else
                            {
                                _mdataHead.idxWASActivation = (Nullable<Int32>)null;
                            }
                            // The head is saved before any row because each MData below copies
                            // mdataHead.idMDataHead after this call.
                            if (!_serviceHead.Save(_mdataHead, transaction))
                            {
                                ok = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error saving MDataHead", ex);
                            ok = false;
                        }
                    }

                    // save MData set

                    if (ok)
                    {
                        try
                        {
                            MDataSectionService _serviceSect = new MDataSectionService(connection);
                            MDataService _serviceMData = new MDataService(connection);

                            foreach (MData data in _mdataAggregate)
                            {
                                // Each row's section is looked up or added from its six descriptor
                                // fields. A negative index aborts the loop by throwing, and the
                                // catch below turns that into a rollback.
                                Int32 idxSection = _serviceSect.getOrAddSection(data.SECT_Projectname, data.SECT_ModuleID, data.SECT_MDType,
                                    data.SECT_MDSection, data.SECT_MDEntry, data.SECT_DType, transaction);
                                if (idxSection < 0)
                                {
                                    ok = false;
                                    throw new Exception("MDataSection can not be read or added");
                                }

                                data.idxMDataHead = mdataHead.idMDataHead;
                                data.idxMDataSection = idxSection;

                                if (!_serviceMData.Save(data, transaction))
                                {
                                    ok = false;
                                    throw new Exception("MData can not be saved");
                                }
                            } // foreach metric
                        }
                        catch (Exception ex)
                        {
                            log.Error("Processing store of MData failed", ex);
                            ok = false;
                        }
                    }

                    // Any failed step leaves ok false, so either the head and every row are
                    // committed together or nothing is.
                    if (ok)
                    {
                        transaction.Commit();
                        retval = 0;
                    }
                    else
                    {
                        transaction.Rollback();
                        retval = 3008;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error saving Metrics", ex);
                retval = 3008;
            }

            return retval;
        }

        public Boolean protocolCall(String connstring, String ip)
        {
            // Records this call as a request row built from the protocol_ fields plus the head's
            // Serial and ModuleId, then stores each install code linked to it. Returns true only
            // if the request and every install code were saved.
            Boolean bRet = false;

            log.Debug("protocolling SendMDataCall...");
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connstring))
                {
                    connection.Open();

                    ASRequestService _request = new ASRequestService(connection);
                    ASInstCodeService _instcodes = new ASInstCodeService(connection);
                    ASRequestBO reqData = new ASRequestBO();

                    reqData.request.Projectname = protocol_Projectname;
                    reqData.request.LicenceID = "";
                    reqData.request.eMail = "";
                    reqData.request.TheKey = mdataHead.Serial;
                    reqData.request.FileVersion = protocol_LicFileVersion;
                    reqData.request.LPVersion = protocol_LPVersion;
                    reqData.request.CallerType = protocol_Callertype;
                    reqData.request.Customername = protocol_Customername;
                    reqData.request.RunNo = protocol_RunNo;
                    reqData.request.ModuleID = mdataHead.ModuleId;
                    reqData.request.IPAddress = ip;
                    reqData.request.RequestTime = DateTime.Now;
                    reqData.request.Requesttype = 61;
                    reqData.request.Result = 0;
                    reqData.request.OEMname = protocol_OEMName;
                    reqData.request.Hostname = protocol_Hostname;
                    reqData.request.Hosttype = protocol_Hosttype;
                    reqData.request.Domain = protocol_Domain;
                    reqData.request.Username = protocol_Username;
                    reqData.request.OS = protocol_OS;
                    reqData.request.LVSName = "";
                    reqData.request.Code = "";
                    reqData.request.Reseller = protocol_Reseller;
                    reqData.request.AppVersion = protocol_AppVersion;
                    reqData.request.Additional = protocol_Additional;
                    reqData.request.SystemID = protocol_SystemID;
                    reqData.request.Downloaded = false;
                    reqData.request.Uploaded = false;

                    // Install codes are parsed only when the string is non-empty.
                    if (!String.IsNullOrEmpty(protocol_InstCodes))
                    {
                        reqData.insertInstcodes(protocol_InstCodes);
                    }

                    // These saves pass no transaction and use their own connection, so they stand
                    // apart from the transaction in saveAll.
                    if (!_request.Save(reqData.request, null))
                    {
                        log.Warn("WASRequest could not be stored.");
                        bRet = false;
                    }
                    else
                    {
                        bRet = true;
                        foreach (ASInstCode ic in reqData.instcodes)
                        {
                            // Each code is linked by the request's id, read after the request's
                            // Save call. A failing code save is logged, the remaining codes are
                            // still tried, and the result becomes false.
                            ic.idxWASRequest = reqData.request.idWASRequest;
                            if (!_instcodes.Save(ic, null))
                            {
                                log.Warn("InstCode for WASRequest could not be stored.");
                                bRet = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("protocolling SendMData Call failed", ex);
                bRet = false;
            }

            return bRet;
        }
        static private ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
