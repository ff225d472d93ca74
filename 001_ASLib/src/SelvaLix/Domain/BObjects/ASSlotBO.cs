/*
 * Ties one activation slot to the request whose installation codes it holds and to those codes.
 * LoadRequestAndInstcodes looks up that request through slot.idxRequestForInstcodes and then loads
 * its codes. The codes can then be compared with another request's codes. matchesRequestWithType
 * returns a numeric kind of match: it tries hostname matching first when that is enabled and
 * otherwise uses the code aggregate's typed check.
 */
using System;
using System.Linq;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using System.Collections;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.BObjects
{
    public class ASSlotBO
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// There is no constructor, so slot, request and instcodes stay null until assigned or
        /// loaded. slot must be set before LoadRequestAndInstcodes, and instcodes must be set
        /// before insertInstcodes or matches.
        /// </summary>
        public ASActivationSlot slot { get; set; }
        public ASRequest request { get; set; }
        public ASInstCodeAggregate instcodes  { get; set; }

        public string getInstCode(int code)
        {
            return instcodes.getCode(code);
        }

        public int getMaxInstcodetype()
        {
            return instcodes.getMaxInstcodetype();
        }

        /// <summary>
        /// Replaces the codes with those linked to request.idWASRequest and always returns true.
        /// </summary>
        bool LoadInstcodes(ASInstCodeService icsvc)
        {
                instcodes = icsvc.LoadByQuery(String.Format(@"
select * from tblInstcode 
where idxWASRequest = {0}", request.idWASRequest));
                return true;
        }

        /// <summary>
        /// A null slot.idxRequestForInstcodes is looked up as id 0. Only the first row found is
        /// used. When no row comes back, the error is logged, request and instcodes stay unchanged,
        /// and false is returned.
        /// </summary>
        public bool LoadRequestAndInstcodes(ASRequestService reqsvc, ASInstCodeService icsvc)
        {
            bool ret = false;
            ASInstCodeAggregate ics = new ASInstCodeAggregate();
            ASRequestAggregate reqs = reqsvc.LoadByQuery(String.Format(@"
select * from tblWASRequest 
where idWASRequest = {0}", slot.idxRequestForInstcodes??0));
            if(reqs.Count > 0)
            {
                request = (ASRequest)reqs[0];
                ret = LoadInstcodes(icsvc);
            }
            else
            {
                log.Error(String.Format("Can not load request {0} from ActivationSLot", slot.idxRequestForInstcodes ?? 0));
            }

            return ret;
        }

    public bool matches( ASInstCodeAggregate instcodesToCheck, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes)
        {
            return instcodes.checkSameInstcodes(instcodesToCheck, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes);
        }

        /// <summary>
        /// Compares only the code of request.UsedInstcodeType, ignoring case. For example, type 1
        /// with "X9" matches "x9". A missing own code gives false, and type 0 returns the request's
        /// IsReactivation flag.
        /// </summary>
        public bool matches( ASInstCodeAggregate instcodesToCheck)
        {
            bool ret = false;
            bool isreact = request.IsReactivation;
            int instcodetype = request.UsedInstcodeType;
   
            if (instcodetype != 0)
            {
                string istc = instcodes.getCode(instcodetype);
                if (!String.IsNullOrEmpty(istc))
                {
                    if (instcodesToCheck.getCode(instcodetype).Equals(istc, StringComparison.InvariantCultureIgnoreCase))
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
                ret = isreact;
            }
            return ret;
        }
        /// <summary>
        /// Splits on ";" and numbers the parts from 1, so "A;B" adds code 1 = "A" and code 2 = "B"
        /// to the existing codes. It always returns true.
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

        public int matchesRequestWithType( ASRequestBO req_bo, ArrayList alCheckInstCodeTypes, int iMinIdenticalInstcodes, bool ignoreLocalInstCodes, bool useHostnameMatching)
        {
            int ret = 0;

            if (ret == 0)
            {
                // A hostname match needs the names to be equal ignoring case and the Hosttype
                // values to be equal. It yields 11 and skips the code comparison.
                if (useHostnameMatching)
                {
                    if (request.Hostname.ToLower() == req_bo.request.Hostname.ToLower() && request.Hosttype == req_bo.request.Hosttype)
                    {
                        ret = 11;
                    }
                }
            }
            if(ret == 0)
            {
                // Reached when hostname matching is off or did not match. The result then comes
                // entirely from the aggregate's typed comparison.
                ret = instcodes.matchesWithType(req_bo.instcodes, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes);
            }

            return ret;
        }
    }
}
