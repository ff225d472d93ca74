/*
 * Wraps one ASUser together with the access lists and project links that belong to that user. It
 * loads the user's data from MySQL through the service classes and writes changes back. Loading
 * and saving use SQL built with string.Format around User.idUser, so that id must be set first.
 * saveWithAccessLists and deleteMeWithAllData run their steps in one transaction and roll back on
 * any exception. save and saveProjects do not use a transaction. It also handles idle-session
 * timeout for web pages and turns the user's date format into a .NET format string.
 */
using System;
using System.Linq;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Util;
using CaltaLia.NET;
using log4net;
using System.Reflection;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.Domain.BObjects
{
    /// <summary>
    /// Holds one user and that user's related data for the web layer. The constructor gives every
    /// collection an empty starting value.
    /// </summary>
    public class UserBO
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public ASUser User { get; set; }



        public AccessListsBO AccessLists { get; set; }

        /// <summary>
        /// Project links for this user. loadUserProjects replaces the whole collection, while
        /// addProject and setAllToDelete change it in memory until saveProjects runs.
        /// </summary>
        public ASProjectUserAggregate Projects { get; set; }
        /// <summary>
        /// Name chosen for database use. The user named "supervisor" gets an empty string. Other
        /// users get their Alias when it is non-empty, otherwise their Username. Example: Username
        /// "jdoe" with Alias "" gives "jdoe".
        /// </summary>
        public string DBName
        {
            get
            {
                if (User.Username == "supervisor")
                    return string.Empty;
                else
                    if (!string.IsNullOrEmpty(User.Alias))
                        return User.Alias;
                    else
                        return User.Username;
            }
        }

        /// <summary>
        /// MinValue means no page action has been seen yet. timeoutSessionIfNec treats it as a
        /// first visit and does not time out.
        /// </summary>
        private DateTime lastActionAt = DateTime.MinValue;

        /// <summary>
        /// The non-null empty containers mean that load, save and CanAccessProject can iterate
        /// without null checks on a fresh object.
        /// </summary>
        public UserBO()
        {
            this.User = new ASUser();
            this.AccessLists = new AccessListsBO();
            this.Projects = new ASProjectUserAggregate();
        }

        /// <summary>
        /// Loads every access list linked to the user through tblUserAccessList, then loads each
        /// list's items with the item service. Results are appended to AccessLists without clearing
        /// it first.
        /// </summary>
        public bool loadAccessLists(AccessListService alsvc, AccessListItemService alisvc)
        {
            AccessListAggregate als = alsvc.LoadByQuery(string.Format(@"
SELECT AL.* 
FROM tblAccessList AL
INNER JOIN tblUserAccessList UAL on UAL.idxAccessList = AL.idAccessList
WHERE UAL.idxUser = {0}", User.idUser));
            // Nothing in the method sets this to false, so every return is true. Query failures
            // surface as exceptions instead.
            bool blnRet = true;
            foreach (AccessList item in als)
            {

                AccessListBO alBO = new AccessListBO();
                alBO.AccessList = item;
                alBO.loadAccessListItems(alisvc);
                AccessLists.Add(alBO);

            }
            return blnRet;
        }

        public bool loadUserProjects(ASProjectUserService prjusvc, SelvaLix.service.WebProjects allprojects)
        {
            bool blnRet = true;
            string strQuery = string.Format(@"
SELECT PU.*
FROM tblProject P
INNER JOIN tblProjectUser PU ON PU.idxProject = P.idProject
WHERE PU.idxUser = {0}", User.idUser);
            // Replaces Projects with the user's link rows. The project names and descriptions are
            // then copied from allprojects by matching idProject.
            Projects = prjusvc.LoadByQuery(strQuery);
            foreach (ASProjectUser pu in Projects)
            {
                foreach (SelvaLix.service.WebProject prj in allprojects)
                {
                    // The first matching project wins. A link whose project is absent from
                    // allprojects keeps whatever name the loaded row had.
                    if (prj.idProject == pu.idxProject)
                    {
                        pu.Projectname = prj.Projectname;
                        pu.Projectdesc = prj.ProjectDescription;
                        break;
                    }
                }
            }

            return blnRet;
        }





        /// <summary>
        /// Deletes the user's access-list links, then the project links, then the user row, inside
        /// one transaction. The link rows go first so that no link is left behind once the user row
        /// is gone. Any exception rolls the transaction back and returns false.
        /// </summary>
        public bool deleteMeWithAllData(string connstring)
        {
            bool retVal = false;
            using (MySqlConnection conn = new MySqlConnection(connstring))
            {
                conn.Open();
                MySqlTransaction tr = conn.BeginTransaction();

                try
                {
                    SWUtilMySql.execQuery(conn, tr, string.Format(
@"
DELETE FROM tblUserAccessList WHERE idxUser = {0}", User.idUser));
                    SWUtilMySql.execQuery(conn, tr, string.Format(
@"
DELETE FROM tblProjectUser WHERE idxUser = {0}", User.idUser));
                    SWUtilMySql.execQuery(conn, tr, string.Format(
@"
DELETE FROM tblUser WHERE idUser = {0}", User.idUser));
                    tr.Commit();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error deleting User with all data"), ex);
                    tr.Rollback();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Administrators and users flagged AllProjects pass without a lookup. Everyone else needs
        /// a loaded project link with exactly that name, case-sensitive. Links already marked
        /// ToDelete still count until they are saved.
        /// </summary>
        public bool CanAccessProject(string projectname)
        {

            if (User.IsAdministrator || User.AllProjects)
                return true;

            foreach (ASProjectUser pu in Projects)
            {
                if (pu.Projectname == projectname)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Saves only the User row, without a transaction. A false result from the service is
        /// turned into an exception so that both failure paths log and return false.
        /// </summary>
        public bool save(string connectionString)
        {
            bool retVal = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                ASUserService usvc = new ASUserService(conn);

                try
                {
                    if (usvc.Save(User))
                    {
                        retVal = true;
                    }
                    else
                    {
                        throw new Exception(string.Format("User {0} could not be stored.", User.Username));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error storing User."), ex);

                }
            }
            return retVal;
        }



        /// <summary>
        /// Writes each project link separately, without a transaction. Flagged rows are deleted and
        /// the rest are saved. A failure is logged but the loop continues, so earlier rows stay
        /// written and the result is false.
        /// </summary>
        public bool saveProjects(string connectionString)
        {
            bool retVal = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                ASProjectUserService pusvc = new ASProjectUserService(conn);

                try
                {
                    retVal = true;
                    foreach (ASProjectUser pu in Projects)
                    {
                        // The current user id is stamped on every link before writing, so links
                        // added before the user had an id still get it.
                        pu.idxUser = User.idUser;
                        if (pu.ToDelete)
                        {
                            if (!pusvc.Delete(pu))
                            {
                                log.Error(string.Format("Error deleting ProjectUser {0}", pu.Projectdesc));
                                retVal = false;
                            }
                        }
                        else
                        {
                            if (!pusvc.Save(pu))
                            {
                                log.Error(string.Format("Error saving ProjectUser {0}", pu.Projectdesc));
                                retVal = false;
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error storing Projects for User."), ex);
                    retVal = false;

                }
            }
            return retVal;
        }



        /// <summary>
        /// Saves the user, then each access list, its items and the user-to-list link row, all in
        /// one transaction. Any failure throws, which rolls everything back and returns false.
        /// </summary>
        public bool saveWithAccessLists(string connectionString)
        {
            bool retVal = false;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {

                conn.Open();
                ASUserService usvc = new ASUserService(conn);
                AccessListService alsvc = new AccessListService(conn);
                AccessListItemService alisvc = new AccessListItemService(conn);
                MySqlTransaction tr = conn.BeginTransaction();

                try
                {
                    if (usvc.Save(User, tr))
                    {
                        foreach (AccessListBO alBO in AccessLists)
                        {
                            if (alsvc.Save(alBO.AccessList, tr))
                            {
                                foreach (AccessListItem alitm in alBO.AccessListItems)
                                {
                                    // Items take their list id after that list's Save call, so a
                                    // list must be saved before its items.
                                    alitm.idxAccessList = alBO.AccessList.idAccessList;
                                    if (!alisvc.Save(alitm, tr))
                                        throw new Exception(string.Format("Error saving AccessListItem for AccessList {0}", alBO.AccessList.idAccessList));
                                }
                                //add link between user & access-list
                                if (SWUtilMySql.execQuery(conn, tr,
    string.Format(@"
insert into tblUserAccessList (idxUser, idxAccessList) 
select {1}, {0} from dual 
where not exists 
(
    select * 
    from tblUserAccessList 
    where idxAccessList = {0} 
    and idxUser = {1}
);", alBO.AccessList.idAccessList, User.idUser)) < 0)
                                    throw new Exception(string.Format("Error assigning AccessList {0} to user {1}", alBO.AccessList.idAccessList, User.idUser));
                            }
                            else
                                throw new Exception(string.Format("Error saving AccessList {0}", alBO.AccessList.Name));
                        }
                        //all errythang's perfect
                        tr.Commit();
                        // Reached only when the user, every list, every item and every link row
                        // were written and committed.
                        retVal = true;
                    }
                    else
                    {
                        throw new Exception(string.Format("User {0} could not be stored.", User.Username));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error storing User with AccessList"), ex);
                    tr.Rollback();
                }

            }
            return retVal;
        }





        /// <summary>
        /// Despite the method name, the argument is matched against Projectname with a
        /// case-sensitive comparison. Returns the first match, or null if none.
        /// </summary>
        public ASProjectUser getProjectByProjectId(string projectname)
        {
            foreach (ASProjectUser pu in Projects)
            {
                if (pu.Projectname == projectname)
                    return pu;
            }
            return null;
        }

        /// <summary>
        /// Resolves the project id by name from tblProject and adds a new link to Projects in
        /// memory only. saveProjects must run afterwards to store it. A null Projectname is looked
        /// up as an empty name.
        /// </summary>
        public bool addProject(string connectionString, SelvaLix.service.WebProject prj)
        {
            bool retVal = true;
            ASProjectUser pu = new ASProjectUser();
            try
            {
                pu.idxUser = User.idUser;
                pu.idxProject = SWUtilMySql.getIntegerByQuery(connectionString, string.Format("select idProject from tblProject where Projectname = '{0}'", MySqlHelper.EscapeString(prj.Projectname ?? "")), "idProject");
                pu.Projectname = prj.Projectname;
                // An empty description is not copied, so Projectdesc keeps the default value of a
                // new link.
                if (!string.IsNullOrEmpty(prj.ProjectDescription))
                    pu.Projectdesc = prj.ProjectDescription;


                Projects.Add(pu);
            }
            catch (Exception ex)
            {
                log.Error("User.AddProject causes an exception: ", ex);
                retVal = false;
            }
            return retVal;
        }







        /// <summary>
        /// Called on each request. The first call only records the time. Later calls log the user
        /// out when the idle time reaches SessionTimeout minutes. A SessionTimeout of zero or less
        /// never times out.
        /// </summary>
        public void timeoutSessionIfNec(System.Web.SessionState.HttpSessionState session, System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            if (lastActionAt == DateTime.MinValue)
            {
                lastActionAt = DateTime.Now;
                return;
            }

            // Example: SessionTimeout 20 with the last action 25 minutes ago gives 25 ≥ 20. The
            // original URL is saved in the session, then the user is sent to the logout page.
            if (this.User.SessionTimeout > 0 && (DateTime.Now - lastActionAt).TotalMinutes >= this.User.SessionTimeout)
            {
                session.Add("OriginURL", request.Url.OriginalString);
                response.Redirect("Login.aspx?doLogout=true");
                return;
            }

            // Only a request that is not timed out refreshes the timestamp, so each request
            // restarts the idle period.
            lastActionAt = DateTime.Now;

        }
        /// <summary>
        /// Lower-cases Y and D in the user's date format so it fits .NET custom format strings.
        /// Example: "DD.MM.YYYY" becomes "dd.MM.yyyy". M is left as is because upper-case M means
        /// month in .NET.
        /// </summary>
        public string DateFormatForConversion
        {
            get
            {
                return User.DateFormat.Replace("Y", "y").Replace("D", "d");
            }
        }

    }
}
