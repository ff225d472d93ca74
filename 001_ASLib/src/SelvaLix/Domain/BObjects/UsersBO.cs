/*
 * Untyped ArrayList of UserBO objects. Typed indexers give access by position and by username.
 * readAllData rebuilds the whole list from MySQL by creating a UserBO for each tblUser row and
 * loading its access lists and project links. Lookups by id or alias scan the list in order and
 * return the first match, or null.
 */
using System;
using System.Collections;
using System.Linq;
using SelvaLix.service;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using log4net;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using MySql.Data.MySqlClient;

namespace SelvaLix.Domain.BObjects
{
    public class UsersBO : ArrayList
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// Elements that are not UserBO come back as null because of the as cast.
        /// </summary>
        public UserBO this[int index]
        {
            get { return base[index] as UserBO; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Lookup ignores case and returns the first match, or null. Assignment compares
        /// case-sensitively, replaces every matching entry and adds nothing when there is no match.
        /// </summary>
        public UserBO this[string username]
        {

            get
            {
                log.Debug(string.Format("Looking for user {0} in collection with {1} items...", username, this.Count));


                for (int i = 0; i < this.Count; i++)
                {
                    UserBO found = this[i];
                    if (found.User.Username.ToLower() == username.ToLower())
                    {
                        log.Debug(string.Format("User {0} has been found.", username));
                        return found;
                    }
                }

                log.Debug(string.Format("User {0} could not been found.", username));

                return null;

            }

            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].User.Username == username)
                    {
                        this[i] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the list only after the user query has returned, so a failing query leaves the
        /// old contents in place. Errors are logged and swallowed, so a failure part way leaves
        /// only the users added so far.
        /// </summary>
        public void readAllData(string connectionString, SelvaLix.service.WebProjects allprojects)
        {
            try
            {
                log.Debug(string.Format("Loading all user data from database..."));
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASUserService usvc = new ASUserService(conn);
                    AccessListService alsvc = new AccessListService(conn);
                    AccessListItemService alisvc = new AccessListItemService(conn);
                    ASProjectUserService prjusvc = new ASProjectUserService(conn);

                    ASUserAggregate ul = new ASUserAggregate();
                    ul = usvc.LoadByQuery("Select * from tblUser");
                    this.Clear();
                    foreach (ASUser u in ul)
                    {
                        UserBO ubo = new UserBO();
                        ubo.User = u;
                        if (!ubo.loadAccessLists(alsvc, alisvc))
                            log.Error(string.Format("Error loading AccessList for user {0}", ubo.User.Username));
                        if (!ubo.loadUserProjects(prjusvc, allprojects))
                            log.Error(string.Format("Error loading UserProjects for user {0}", ubo.User.Username));

                        this.Add(ubo);
                        log.Debug(string.Format("Added user  {0} to list, now containing {1} items.", ubo.User.Username, Count));
                    }



                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error reading all user data"), ex);


            }

        }

        /// <summary>
        /// Compares the string form of idUser, so "7" finds user 7 but "07" does not.
        /// </summary>
        public UserBO getByID(string id)
        {
            foreach (UserBO ubo in this)
            {
                if (ubo.User.idUser.ToString() == id)
                    return ubo;
            }
            return null;
        }
        /// <summary>
        /// Exact, case-sensitive alias match. Returns the first user found, or null.
        /// </summary>
        public UserBO getByAlias(string alias)
        {
            foreach (UserBO ubo in this)
            {
                if (ubo.User.Alias == alias)
                    return ubo;
            }
            return null;
        }
    }
}
