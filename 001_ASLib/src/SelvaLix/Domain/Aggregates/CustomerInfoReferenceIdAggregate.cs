/*
 * Holds CustomerInfoReferenceId entities and sets each one's NumberOfReferences by counting the
 * MySQL rows that mention its ReferenceId. readDetails runs separate count queries per entity
 * through SWUtilMySql.getLongByQuery, each read from the anz column, and adds the counts; mode
 * chooses the columns and whether the activation count applies. Any exception ends the loop, is
 * logged, and makes the call return false. Entities handled before the exception keep their new
 * counts.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Domain.Aggregates;
using CaltaLia.NET;

using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class CustomerInfoReferenceIdAggregate : Aggregate<CustomerInfoReferenceId>
    {
        public CustomerInfoReferenceIdAggregate() : base()
        {

        }

        public CustomerInfoReferenceIdAggregate(IEnumerable<CustomerInfoReferenceId> collection) : base()
        {
            this.AddRange(collection);
        }

        /// <summary>
        /// Mode 1 counts requests by Customername and tblLicValue rows with token 4. Mode 2 counts
        /// requests by Reseller, rows with token 38, and also activations. Any other mode behaves
        /// like 2 but without the activation count. Example: mode 2 with 3 activations, 5 requests
        /// and 1 tblLicValue row gives NumberOfReferences 9.
        /// </summary>
        public bool readDetails(string connectionString, int mode)
        {
            try
            {
                foreach (var customer in this)
                {
                    long anz;
                    long sumRef = 0;
                    // Concatenating with an empty string turns the value into text, with null
                    // becoming empty. It is then escaped before being embedded in the
                    // single-quoted SQL literals below.
                    string referenceId = MySqlHelper.EscapeString("" + customer.ReferenceId);

                    if (mode == 2)
                    {
                        anz = SWUtilMySql.getLongByQuery(connectionString, "select count(*) as anz from tblWASActivation A left join tblHistory H on H.idxWASActivation = A.idWASActivation left join tblWASRequest R on R.idWASRequest = H.idxWASRequest where (R.idWASRequest is null or R.Reseller <> A.Reseller) and A.Reseller = '" + referenceId + "'", "anz", 0);
                        sumRef += anz;
                    }
                    anz = SWUtilMySql.getLongByQuery(connectionString, "select count(*) as anz from tblWASRequest R where R." + (mode == 1 ? "Customername" : "Reseller") + " = '" + referenceId + "'", "anz", 0);
                    sumRef += anz;

                    anz = SWUtilMySql.getLongByQuery(connectionString, "select count(*) as anz from tblLicValue where LVToken = " + (mode == 1 ? "4" : "38") + " and (LVValue = '" + referenceId + "' or LVChangeValue = '" + referenceId + "')", "anz", 0);
                    sumRef += anz;

                    customer.NumberOfReferences = (int)sumRef;
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("CustomerInfoReferenceIds.ReadDetails caused an exception:", ex);
                return false;
            }
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}

#pragma warning restore 1591
