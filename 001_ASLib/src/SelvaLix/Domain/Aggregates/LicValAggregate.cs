/*
 * Holds LicVal entries and offers lookup, create-or-update and bulk marking over them. getValue
 * and createOrAdaptByLV search linearly for a matching entry, may append a new one when none
 * matches, and call unTagIt on the result. setDelTag calls tagIt on every entry and setDelIfTagged
 * calls deleteIfTagged on every entry; these two bracket the lookups, and unTagIt is applied to
 * each entry a lookup returns. integrateToFamily stamps one idxLicValueSet on the entries present
 * at that moment.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.service;

namespace SelvaLix.Domain.Aggregates
{
    public class LicValAggregate : Aggregate<LicVal>
    {
        public LicValAggregate() : base()
        {

        }

        public LicValAggregate(IEnumerable<LicVal> collection) : base()
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// Returns the first entry with equal grouptype, parttype and token; a null or empty
        /// moduleID or partname matches any value. Example: moduleID "" finds an entry whose
        /// ModuleID is "M1". With no match, provide set to true appends a new entry keyed by the
        /// arguments; otherwise the result is null.
        /// </summary>
        public LicVal getValue(int grouptype, string moduleID, int parttype, string partname, int token, bool provide)
        {
            LicVal result = null;
            foreach (var lv in this)
            {
                if (lv.Grouptype == grouptype && lv.Parttype == parttype)
                {
                    if (String.IsNullOrEmpty(moduleID) || lv.ModuleID == moduleID)
                    {
                        if (String.IsNullOrEmpty(partname) || lv.Partname == partname)
                        {
                            if (lv.LVToken == token)
                            {
                                result = lv;
                                break;
                            }
                        }
                    }
                }
            }

            if (result == null && provide)
            {
                result = new LicVal();
                this.Add(result);
                result.Grouptype = grouptype;
                result.Parttype = parttype;
                result.LVToken = token;
                result.Partname = partname;
                result.ModuleID = moduleID;
            }

            if (result != null)
                result.unTagIt();
            return result;
        }

        /// <summary>
        /// Unlike getValue, all five keys must match exactly, so a null moduleID does not match an
        /// empty one. An lv with deleteTag set is only logged and changes nothing.
        /// </summary>
        public void createOrAdaptByLV(int grouptype, string moduleID, int parttype, string partname, LV lv)
        {
            if (!lv.deleteTag)
            {
                LicVal result = null;
                foreach (var licVal in this)
                {
                    if (licVal.Grouptype == grouptype && licVal.Parttype == parttype && licVal.ModuleID == moduleID &&
                        licVal.Partname == partname && licVal.LVToken == lv.LVToken)
                    {
                        result = licVal;
                        break;
                    }
                }

                if (result == null) // created from LVS
                {
                    result = new LicVal();
                    result.Grouptype = grouptype;
                    result.Parttype = parttype;
                    result.ModuleID = moduleID;
                    result.Partname = partname;
                    result.LVToken = lv.LVToken;
                    this.Add(result);
                }

                result.unTagIt();
                // Null or empty strings from lv are stored as empty strings. Modifier, isVisible,
                // isSystem and Tag are copied as they are, and LastApplied takes the local time.
                result.LVValue = (string.IsNullOrEmpty(lv.LVValue) ? "" : lv.LVValue);
                result.LVName = (string.IsNullOrEmpty(lv.LVName) ? "" : lv.LVName);
                result.Modifier = lv.Modifier;
                result.LVChangeValue = (string.IsNullOrEmpty(lv.LVChangeValue) ? "" : lv.LVChangeValue);
                result.isVisible = lv.isVisible;
                result.isSystem = lv.isSystem;
                result.Tag = lv.Tag;
                result.LastApplied = DateTime.Now;
            }
            else
            {
                log.Warn("Entry " + lv.LVToken + ":'" + lv.LVValue + "' is no longer part of the LVS and will be ignored!");
            }
        }

        public void setDelTag()
        {
            foreach (var licVal in this)
            {
                licVal.tagIt();
            }
        }

        public void setDelIfTagged()
        {
            foreach (var licVal in this)
            {
                licVal.deleteIfTagged();
            }
        }

        /// <summary>
        /// Only entries present now are touched, so entries that a later lookup appends are not
        /// stamped; call this after the lookups.
        /// </summary>
        public void integrateToFamily(int idxLVS)
        {
            foreach (var licVal in this)
            {
                licVal.idxLicValueSet = idxLVS;
            }
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}

#pragma warning restore 1591
