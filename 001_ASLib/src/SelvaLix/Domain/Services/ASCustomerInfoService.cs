/*
 * Manages ASCustomerInfo records. The instance part wraps the generic entity service with a cached
 * full-table aggregate and a connection-aware query loader, and each static helper opens its own
 * MySQL connection. readByName finds one customer by company name or reference id and, when
 * several match, prefers the one with the most rows in tblCustomerInfoWASActivation.
 * deleteCustomer removes a customer and its dependent rows in one transaction and, unlike the
 * other helpers, rethrows on failure.
 */
using System;
using System.Linq;

using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

using CaltaLia.NET;

using System.Reflection;
using log4net;

using System.Data;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace SelvaLix.Domain.Services
{
    public class ASCustomerInfoService : EntityService<ASCustomerInfoRepository, ASCustomerInfo>
    {
        /// <summary>
        /// Filled on first read of MyAggregates and not refreshed afterwards.
        /// </summary>
        private ASCustomerInfoAggregate _myAggregates;

        public ASCustomerInfoService(IDbConnection con) : base(new ASCustomerInfoRepository(con))
        {
            _myAggregates = null;
        }

        public ASCustomerInfoAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASCustomerInfoAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public ASCustomerInfoAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASCustomerInfoAggregate retValue = null;
            bool openConn = false;

            try
            {
                // openConn records whether this call opened the connection, so only such a
                // connection is closed in finally.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new ASCustomerInfoAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // Errors are logged and turn into a null result.
                log.Error("Error loading ASCustomerInfo by query", ex);
            }
            finally
            {
                if (openConn)
                    this.Repository.Connection.Close();
            }

            return retValue;
        }

        public static ASCustomerInfoAggregate getByQuery(string connectionString, string qry)
        {
            ASCustomerInfoAggregate retValue = null;
            try
            {
                // The connection is opened before the service sees it, so LoadByQuery leaves it
                // open and the using block disposes it.
                using (var conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASCustomerInfoService srv = new ASCustomerInfoService(conn);
                    retValue = srv.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CustomerInfos by query"), ex);
            }
            return retValue;
        }

        public static bool save(string connectionString, ASCustomerInfo obj)
        {
            bool retValue = false;

            try
            {
                using (var conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASCustomerInfoService srv = new ASCustomerInfoService(conn);
                    retValue = srv.Save(obj);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside Save, is logged and reported as false.
                log.Error(string.Format("Error saving CustomerInfo"), ex);
            }

            return retValue;
        }

        public static ASCustomerInfo readByName(string connectionString, string name, int addressType)
        {
            ASCustomerInfo retValue = null;

            try
            {
                using (var conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASCustomerInfoService srv = new ASCustomerInfoService(conn);
                    // The address type is matched with NULL counted as 1, and the escaped name is
                    // used as a LIKE pattern against the company name or any reference id. Because
                    // of the left join, a customer matching on several reference ids appears once
                    // per match.
                    var aggregate = srv.LoadByQuery(string.Format(@"
select CI.* 
from tblCustomerInfo CI
left join tblCustomerInfoReferenceId CIR on CIR.idxCustomerInfo = CI.idCustomerInfo
where ifnull(CI.AddressType, 1) = {0}
and (CI.CompanyName like '{1}'
or CIR.ReferenceId like '{1}')", addressType, MySqlHelper.EscapeString(name ?? string.Empty)));
                    // A null aggregate means LoadByQuery failed; the exception thrown below is
                    // caught by the outer handler and logged, and the method returns null. An
                    // empty result also returns null.
                    if (aggregate != null)
                    {
                        if (aggregate.Count > 0)
                        {
                            if (aggregate.Count == 1)
                                retValue = aggregate[0];
                            else
                            {
                                // Mehrere Treffer
                                string inClause = string.Empty;
                                // Builds a comma-separated id list for the IN clause, e.g. hits
                                // 12, 15 and 20 give "12, 15, 20".
                                foreach (ASCustomerInfo objname in aggregate)
                                {
                                    inClause += (string.IsNullOrEmpty(inClause) ? string.Empty : ", ") + objname.idCustomerInfo.ToString();
                                }

                                // Counts link rows per candidate and sorts them descending; the
                                // inner join drops candidates without links. With hits 12 and 15
                                // having 3 and 1 links, the first row names 12.
                                var qry = string.Format(@" 
select CI.idCustomerInfo, count(CIW.idxCustomerInfo) as NumberOfLinks 
from tblCustomerInfo CI
inner join tblCustomerInfoWASActivation CIW on CIW.idxCustomerInfo = CI.idCustomerInfo
where CI.idCustomerInfo in ({0})
group by CI.idCustomerInfo
order by NumberOfLinks desc", inClause);

                                log.Debug(string.Format("There are {0} hits. Search the one with the most links with query: {1}", aggregate.Count, qry));
                                try
                                {
                                    // The id read from the query result selects the candidate; if
                                    // no candidate carries it, or reading throws, the first hit is
                                    // used instead.
                                    int idCustomerInfo = SWUtilMySql.getIntegerByQuery(connectionString, qry, "idCustomerInfo", 0);
                                    foreach (ASCustomerInfo curName in aggregate)
                                    {
                                        if (curName.idCustomerInfo == idCustomerInfo)
                                        {
                                            retValue = curName;
                                        }
                                    }
                                    if (retValue == null)
                                        retValue = aggregate[0];
                                }
                                catch (Exception)
                                {
                                    retValue = aggregate[0];
                                }
                                
                            }
                        }
                    }
                    else
                        throw new Exception("Unable to read customer information.");
                }
            }
            catch (Exception ex)
            {
                // All errors end here: logged, with null returned.
                log.Error("CustomerInfo.ReadByName caused an exception:", ex);
            }
            return retValue;
        }

        public static void deleteCustomer(string connectionString, int idCustomerInfo)
        {
            // All three deletes share one transaction, removing the rows in
            // tblCustomerInfoWASActivation and tblCustomerInfoReferenceId before the customer row
            // itself, so either every row goes or none.
            using (var conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                var trans = conn.BeginTransaction();
                try
                {
                    SWUtilMySql.execQuery(conn, trans, string.Format("delete from tblCustomerInfoWASActivation where idxCustomerInfo = {0}", idCustomerInfo));
                    SWUtilMySql.execQuery(conn, trans, string.Format("delete from tblCustomerInfoReferenceId where idxCustomerInfo = {0}", idCustomerInfo));
                    SWUtilMySql.execQuery(conn, trans, string.Format("delete from tblCustomerInfo where idCustomerInfo = {0}", idCustomerInfo)); 
                    
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error deleting CustomerInfo {0}", idCustomerInfo), ex);
                    // After logging, the transaction is rolled back and the exception rethrown
                    // with its original stack, so callers see the failure.
                    trans.Rollback();
                    throw;
                }
            }
        }

        #region Logging
        private static readonly ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
