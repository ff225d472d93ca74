/*
 * Pairs an access list with its items. It loads the items by the list's id, either through a given
 * service or over a connection it opens itself. It saves the list and its items together in one
 * transaction. The list's idAccessList must be set before loading, because it selects the item
 * rows.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelvaLix.Domain.BObjects
{
    public class AccessListBO
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AccessList AccessList { get; set; }
        public AccessListItemAggregate AccessListItems { get; set; }

        public AccessListBO()
        {
            AccessList = new AccessList();
            AccessListItems = new AccessListItemAggregate();
        }

        /// <summary>
        /// Replaces the items with the rows whose idxAccessList equals AccessList.idAccessList and
        /// always returns true.
        /// </summary>
        public bool loadAccessListItems( AccessListItemService alisvc)
        {
            AccessListItems = alisvc.LoadByQuery(String.Format(@"
select * from tblAccessListItem 
where idxAccessList = {0}",  AccessList.idAccessList) );
            return true;
        }

        /// <summary>
        /// Opens a connection only for this load, and the using block disposes it after the items
        /// are read.
        /// </summary>
        public bool loadAccessListItems(string connectionString)
        {
            bool ret = false;
            using( MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                AccessListItemService alisvc = new AccessListItemService(conn);

                ret = loadAccessListItems(alisvc);
            }
            return ret;
        }

        /// <summary>
        /// Saves the list first, then sets each item's idxAccessList from the saved list and saves
        /// the item on the same transaction. Any failure is logged and rolled back, and the method
        /// returns false. True is returned only after the commit.
        /// </summary>
        public bool saveWithItems(string connstring)
        {
            bool ret = false;
            using (MySqlConnection conn = new MySqlConnection(connstring))
            {
                conn.Open();
                AccessListService _asrvc = new AccessListService(conn);
                AccessListItemService _asiSvc = new AccessListItemService(conn);

                MySqlTransaction trans = conn.BeginTransaction();
                try
                {
                    if (_asrvc.Save(AccessList, trans))
                    {
                        foreach(AccessListItem ai in(List<AccessListItem>)AccessListItems)
                        {
                            ai.idxAccessList = AccessList.idAccessList;
                            if(!_asiSvc.Save(ai, trans))
                            {
                                throw new Exception(String.Format(@"Error saving AccessListItem for idAccessList {0}", AccessList.idAccessList));
                            }
                        }
                        trans.Commit();
                        ret = true;
                    }
                    else
                    {
                        throw new Exception(String.Format(@"AccessList could not be stored."));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(String.Format(@"Error storing AccessList"), ex);
                    trans.Rollback();
                }

            }

            return ret;
        }
    }

}
