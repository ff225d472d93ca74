/*
 * Merges several customer records into one newly saved record. joinCustomers saves the single
 * supplied customer to get its id. Then, inside one MySQL transaction, it moves each listed
 * customer's reference ids and web activations onto that id and deletes the old customer rows. On
 * a database error it rolls back and deletes the new record again. testJoinCustomers builds a
 * sample customer from a comma-separated id list and returns the merge's result code as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaLix.Impl;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using MySql.Data.MySqlClient;
using MySql.Data;
using CaltaLia.NET;
using log4net;
using System.Reflection;

namespace SelvaLix.Impl
{
    public class CustomerHandling
    {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Returns a code cast from Constants.AS_ErrorCode. 3999 remains when an exception other
		/// than MySqlException escapes, because no branch sets a code on that path. An id listed
		/// twice finds nothing left on its second pass and only logs a warning at the final delete.
		/// </summary>
		public static int joinCustomers(ASCustomerInfoAggregate cis, List<int> idCI_list_to_join)
		{
			int iResult = 3999;
			try
			{
				if (cis.Count == 1)
				{
					ASCustomerInfo newCI = cis[0];
					// Stays 0 after a thrown Save and becomes -1 after a failed one; either way
					// the join below is skipped because it needs a positive id.
					int newIdCI = 0;
					try
					{
						using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
						{
							conn.Open();
							ASCustomerInfoService services = new ASCustomerInfoService(conn);
							if (services.Save(newCI))
							{
								newIdCI = newCI.idCustomerInfo;
								log.Debug(string.Format("Successfully created new CustomerInfo record with id {0}", newIdCI));
							}
							else
							{
								iResult = (int)Constants.AS_ErrorCode.AS_Database_Error;
								log.Error(string.Format("Error creating new CustomerInfo record"));
								newIdCI = -1;
							}
						}
					}
					catch (Exception ex)
					{
						log.Error(string.Format("Error creating new CustomerInfo record"), ex);
						iResult = (int)Constants.AS_ErrorCode.AS_Database_Error;
					}
					if (newIdCI > 0)
					{
						// now join the ids
						using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString))
						{
							conn.Open();
							// All moves and deletes for every listed id share this transaction, so
							// a MySqlException on any id undoes the whole merge, not just the
							// current customer.
							MySqlTransaction myTrans = conn.BeginTransaction();
							try
							{
								using (MySqlCommand cmd = new MySqlCommand())
								{
									cmd.Connection = conn;
									cmd.Transaction = myTrans;
									foreach (int idCi in idCI_list_to_join)
									{
										if (idCi > 0)
										{
											log.Debug(string.Format("Using id {0} from list...", idCi));
											// Drops the old customer's reference ids that the new
											// customer already has, so the following UPDATE does
											// not leave the same pair twice. The inner SELECT is
											// wrapped in a derived table because MySQL will not
											// let a DELETE read its own target table in a plain
											// subquery.
											cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfoReferenceId
WHERE idxCustomerInfo = {0}
AND ReferenceId IN 
(
	SELECT * FROM (
		SELECT ReferenceId 
		FROM tblCustomerInfoReferenceId 
		WHERE idxCustomerInfo = {1}) as x
)", idCi, newIdCI);
											int iAffected = cmd.ExecuteNonQuery();
											log.Debug(string.Format("{0} duplicate CustomerInfoReference records from CI {1} have been deleted.", iAffected, idCi));
											cmd.CommandText = string.Format(@"
UPDATE tblCustomerInfoReferenceId
SET idxCustomerInfo = {1}
WHERE idxCustomerInfo = {0}", idCi, newIdCI);
											iAffected = cmd.ExecuteNonQuery();
											log.Debug(string.Format("{0} CustomerInfoReference records from CI {1} have been joined.", iAffected, idCi));
											cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfoWASActivation
WHERE idxCustomerInfo = {0}
AND idxWASActivation IN 
(
    SELECT * FROM (
	    SELECT idxWASActivation 
	    FROM tblCustomerInfoWASActivation 
	    WHERE idxCustomerInfo = {1}) as x
)", idCi, newIdCI);
											iAffected = cmd.ExecuteNonQuery();
											log.Debug(string.Format("{0} duplicate CustomerInfoWASActivation records from CI {1} have been deleted.", iAffected, idCi));
											cmd.CommandText = string.Format(@"
UPDATE tblCustomerInfoWASActivation
SET idxCustomerInfo = {1}
WHERE idxCustomerInfo = {0}", idCi, newIdCI);
											iAffected = cmd.ExecuteNonQuery();
											log.Debug(string.Format("{0} CustomerInfoReference records from CI {1} have been joined.", iAffected, idCi));

											// Runs only after both link tables have been moved off
											// idCi. Any count other than 1, such as for an id that
											// does not exist, is only logged as a warning and does
											// not fail the merge.
											cmd.CommandText = string.Format(@"
DELETE FROM tblCustomerInfo
WHERE idCustomerInfo = {0}", idCi, newIdCI);
											iAffected = cmd.ExecuteNonQuery();
											if (iAffected == 1)
											{
												log.Debug(string.Format("CustomerInfo {0} has been removed.", idCi));
											}
											else
											{
												log.Warn(string.Format("CustomerInfo {0} has not been removed. Result was {1}", idCi, iAffected));
											}
										}
										else
										{
											log.Debug(string.Format("Ignoring invalid id {0} in list", idCi));
										}
									}
								}
								// An empty or all-invalid list still commits and reports success,
								// leaving the new customer with nothing merged onto it; the logged
								// count includes skipped ids.
								myTrans.Commit();
								iResult = (int)Constants.AS_ErrorCode.AS_NoError;
								log.Debug(string.Format("Successfully joined {0} CustomerInfos onto the new CustomerInfo with id {1}", idCI_list_to_join.Count, newIdCI));
							}
							catch (MySqlException mex)
							{
								try
								{
									myTrans.Rollback();
								}
								catch (MySqlException mexr)
								{
									log.Error("Error rolling back", mexr);
								}
								log.Error("Error joining records. Rolled back!", mex);
								iResult = (int)Constants.AS_ErrorCode.AS_Database_Error;
							}
							// This cleanup is not covered by the rolled-back transaction, because
							// the new record was saved on a separate connection before the
							// transaction began.
							if (iResult != (int)Constants.AS_ErrorCode.AS_NoError)
							{
								if (newIdCI > 0)
								{
									log.Debug(string.Format("Removing previously created CustomerInfo with id {0}...", newIdCI));
									SWUtilMySql.execQuery(conn, string.Format("DELETE FROM tblCustomerInfo WHERE idCustomerInfo = {0}", newIdCI));
								}
							}
						}
					}
				}
				else
				{
					log.Error(string.Format("Provided CustomerInfos collections contains {0} objects, but exactly one is required!", cis.Count));
					iResult = (int)Constants.AS_ErrorCode.AS_NoValidDataProvided;
				}
			}
			catch (Exception ex)
			{
				log.Error(string.Format("joining customers failed"), ex);
			}					
			return iResult;
		}

		public static string testJoinCustomers(string listWithComma)
		{
			// Entries that strToIntDef cannot parse come back as the -1000 default and are
			// dropped. Any other integer, even zero or negative, is passed on, and joinCustomers
			// then skips ids that are not positive.
			string[] icis = listWithComma.Split(new char[] { ',' });
			List<int> list_to_join = new List<int>();
			foreach (string strIdCi in icis)
			{
				int iIdCI = SWUtil.strToIntDef(strIdCi, -1000);
				if (iIdCI != -1000)
				{
					list_to_join.Add(iIdCI);
				}
			}
			// iVal, from 0 to 9999, varies the sample fields between runs. With 42, CustomerNumber
			// is "42", CompanyName is "MyCompany 10042" and Customer1 is "x42".
			int iVal = new Random().Next(0, 10000);
			ASCustomerInfoAggregate cis = new ASCustomerInfoAggregate();
			ASCustomerInfo newCI = new ASCustomerInfo();
			newCI.CustomerNumber = iVal.ToString();
			newCI.CompanyName = string.Format("MyCompany {0}", 10000 + iVal);
			newCI.FirstName = "Max";
			newCI.LastName = "Mustermann";
			newCI.Salutation = "Herr";
			newCI.AcademicTitle = "";
			newCI.JobTitle = "QS Consultant";
			newCI.StreetAddress1 = "Example Street 1";
			newCI.City = "Exampletown";
			newCI.eMail = "test@vendor.example";
			newCI.WebAddress = "www.vendor.example";
			newCI.Customer1 = string.Format("x{0}", iVal);
			newCI.AddressType = 1;
			cis.Add(newCI);

			int res = joinCustomers(cis, list_to_join);

			return res.ToString();
		}
	}

}
