/*
 * Wraps one activation request together with its installation codes, which are numbered by code
 * type. The codes can be loaded through a given service or by query, parsed from a
 * semicolon-separated string, and turned back into one. SaveWithInstcodes writes the request and
 * all its codes in one transaction. The matches overloads compare two requests either by the
 * aggregate's own multi-type check or by the single code type recorded on the request.
 * buildLPAdvResult copies the request fields and the joined code string into an LPAdvRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using MySql.Data.MySqlClient;
using System.Collections;
using SelvaLix.service;

namespace SelvaLix.Domain.BObjects
{
    public class ASRequestBO
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Public properties

        public ASRequest request { get; set; }
        public ASInstCodeAggregate instcodes { get; set; }
        #endregion


        #region constructors 
        /// <summary>
        /// Both parts start as new, empty objects, so callers can add codes or set fields without
        /// null checks.
        /// </summary>
        public ASRequestBO()
        {
            request = new ASRequest();
            instcodes = new ASInstCodeAggregate();
        } 
        #endregion

        #region public methods

        public string getInstCode(int code)
        { 
            return instcodes.getCode(code);
        }

        public int getMaxInstcodetype()
        {
            return  instcodes.getMaxInstcodetype();
        }

        /// <summary>
        /// Replaces the current codes with every row whose idxWASRequest equals this request's id,
        /// so request.idWASRequest must be set first. It always returns true.
        /// </summary>
        public bool LoadInstcodes(ASInstCodeService icsvc)
        {
            instcodes = icsvc.LoadByQuery(String.Format(@"
select * from tblInstcode 
where idxWASRequest = {0}", request.idWASRequest));
            return true;
        }

        /// <summary>
        /// Opens its own connection and saves the request first, then each code, all on the same
        /// transaction. The result is true only after the commit. Any failed save or exception is
        /// logged and rolled back, and the method returns false instead of throwing.
        /// </summary>
        public bool SaveWithInstcodes(string connstring)
        {
            bool ret = false;
            using (MySqlConnection conn = new MySqlConnection(connstring))
            {
                conn.Open();
                ASRequestService _asrvc = new ASRequestService(conn);
                ASInstCodeService _asiSvc = new ASInstCodeService(conn);

                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    if (_asrvc.Save(request, trans))
                    {
                        // The aggregate is cast to List<ASInstCode>, so it must hold exactly that
                        // list type for the loop to run.
                        foreach(ASInstCode ai in (List<ASInstCode>)instcodes)
                        {
                            // The request id is read only after the request save has succeeded and
                            // is copied into each code as its foreign key.
                            ai.idxWASRequest = request.idWASRequest;
                            if(!_asiSvc.Save(ai, trans))
                            {
                                throw new Exception(String.Format(@"Error saving instcode {0} with {1} for idWASRequest {2}", ai.Code, ai.Instcode ?? "", ai.idxWASRequest));
                            }
                        }
                        trans.Commit();
                        ret = true;
                    }
                    else
                    {
                        throw new Exception( String.Format(@"WASRequest could not be stored."));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(String.Format(@"Error storing WASRequest" ), ex);
                    trans.Rollback();
                }

            }

            return ret;
        }
          

        public bool matches( ASRequestBO req_bo, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)        
        {
            return instcodes.checkSameInstcodes(req_bo.instcodes, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes);
        }

        /// <summary>
        /// Checks only the code type stored in request.UsedInstcodeType. For example, if that type
        /// is 2 and this request's code 2 is "AB12", a req_bo whose code 2 is "ab12" matches,
        /// because the comparison ignores case. If this request has no code of that type, the
        /// result is false.
        /// </summary>
        public bool matches(ASRequestBO req_bo)
        {
            bool ret = false;
            bool isreact = request.IsReactivation;
            int instcodetype = request.UsedInstcodeType;
   
            if (instcodetype != 0)
            {
                string istc = instcodes.getCode(instcodetype);
                if (!String.IsNullOrEmpty(istc))
                {
                    if (req_bo.instcodes.getCode(instcodetype).Equals(istc, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                // When no code type was used, the result is simply this request's IsReactivation
                // flag, and req_bo is not looked at.
                ret = isreact;
            }
            return ret;
        }

        /// <summary>
        /// When no codes are held yet, they are fetched by the request id before the copy, so the
        /// InstCodes string reflects the stored codes. reqType is passed through as Requesttype.
        /// </summary>
        public LPAdvRequest buildLPAdvResult(int reqType, string connectionString)
        {
            if(instcodes.Count == 0)
            {
                instcodes = ASInstCodeService.getByQuery(connectionString, String.Format(@"select * from tblInstcode where idxWASRequest = {0}", request.idWASRequest));
            }
            LPAdvRequest ret = new LPAdvRequest()
            {
                Additional = request.Additional,
                AppVersion = request.AppVersion,
                Code = request.Code,
                Customername = request.Customername,
                Domain = request.Domain,
                DownloadMode = request.Downloadmode,
                EMailAdr = request.eMail,
                EntryKey = request.TheKey,
                Hostname = request.Hostname,
                InstCodes=  getInstCodeString(),
                LVSName = request.LVSName,
                Modulename = request.ModuleID,
                OEMName = request.OEMname,
                OS = request.OS,
                Projectname = request.Projectname,
                Reseller = request.Reseller,
                Requesttype = reqType,
                RunNo = request.RunNo,
                SystemID = request.SystemID,
                Username = request.Username,
            };

            
            return ret;
        }

        /// <summary>
        /// Joins the codes for types 1 to Count with ";". For example, three codes A, B and C give
        /// "A;B;C". This assumes the types are numbered 1 to Count without gaps.
        /// </summary>
        public string getInstCodeString()
        {
            string ret = string.Empty;

            for (int k = 1; k <= instcodes.Count; k++)
            {
                if (k > 1)
                    ret += ";";
                ret += getInstCode(k);
            }

            return ret;
        }


        /// <summary>
        /// Reverses getInstCodeString: "X;Y" adds code 1 = "X" and code 2 = "Y", each linked to the
        /// current request id. An empty string still adds one code with an empty value. The codes
        /// are appended without removing existing ones, and the method always returns true.
        /// </summary>
        public bool insertInstcodes(string codes)
        {
            bool ret = true;

            string[] codeparts = codes.Split(';');

            for (int i = 0; i < codeparts.Length; i++)
            {
                ASInstCode _ic = new ASInstCode();
                instcodes.Add(_ic);
                _ic.idxWASRequest = request.idWASRequest;
                _ic.Code = i + 1;
                _ic.Instcode = codeparts[i];
            }
            return ret;
        }
        #endregion
    }
}
