/*
 * Tests of UserBO and UsersBO against a fresh database: saving a user with a project link and an
 * access list, reading all users back, saving again, removing project links and deleting a user,
 * each checked by counting rows. NewDatabase also reloads ASConfiguration's projects, because
 * ReadAll hands them to readAllData. The last test needs no database: it builds an ASP.NET request
 * for Keys.aspx with an in-process session and shifts a user's private last-action time by
 * reflection to check timeoutSessionIfNec.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using CaltaLia.NET;
using SelvaLix.Domain.BObjects;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The admin application's users, with the projects they may see and their access lists, on the schema of DatabaseUpdater
    // (users admin and supervisor) and the projects of the shipped configuration; the per-user session timeout of its pages
    [Collection("ASConfiguration")]
    public class AdminUserTests
    {
        private static string cs;

        private static void NewDatabase(string database)
        {
            // The static cs is shared by all tests of the class; the xUnit collection keeps them
            // from running at the same time.
            cs = TestConfig.NewDatabase(database);
            // Reloads the projects so ASConfiguration.Projects matches the new database before any
            // user is read.
            ASConfiguration.RefreshProjects();
        }

        private static long Value(string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        private static UsersBO ReadAll()
        {
            UsersBO users = new UsersBO();
            // Users are read against the currently loaded projects, which is why NewDatabase
            // refreshes them first.
            users.readAllData(cs, ASConfiguration.Projects);
            return users;
        }

        // the user clerk stored with the example project and an access list with one value
        private static UserBO SavedClerk(string listValue)
        {
            UserBO clerk = new UserBO();
            clerk.User.Username = "clerk";
            // The user is stored first, then linked to SampleProject with its links saved, then
            // saved again together with its access list.
            Assert.True(clerk.save(cs));
            Assert.True(clerk.addProject(cs, ASConfiguration.Projects.findProject("SampleProject")));
            Assert.True(clerk.saveProjects(cs));
            AccessListBO list = new AccessListBO();
            list.AccessList.Name = "blocked";
            list.AccessListItems.AddValue(listValue);
            clerk.AccessLists.Add(list);
            Assert.True(clerk.saveWithAccessLists(cs));
            return clerk;
        }

        [Fact]
        public void AUserSavedWithAProjectAndAnAccessListIsReadBackWithBoth()
        {
            NewDatabase("as6_ia_users");
            SavedClerk("10.0.0.1");

            UsersBO users = ReadAll();
            // Three users: admin and supervisor from the schema, plus clerk.
            Assert.Equal(3, users.Count);
            // The lookup by Clerk finds the user stored as clerk, so the name lookup ignores case.
            UserBO clerk = users["Clerk"];
            Assert.Equal("10.0.0.1", clerk.AccessLists["blocked"].AccessListItems[0].Value);
            // The description comes from the shipped example project, reached through the user's
            // project link.
            Assert.Equal("Example project of the activation server", clerk.getProjectByProjectId("SampleProject").Projectdesc);
            Assert.True(clerk.CanAccessProject("SampleProject"));
            // OtherProject has no link to clerk.
            Assert.False(clerk.CanAccessProject("OtherProject"));
        }

        [Fact]
        public void ALoadedUserSavedAgainKeepsOneLinkToItsListAndAFailedSaveStoresNothing()
        {
            NewDatabase("as6_ia_users_again");
            SavedClerk("10.0.0.1");
            // The user is loaded from the database, so the second save works on rows that already
            // exist.
            UserBO clerk = ReadAll()["clerk"];
            clerk.User.FirstName = "Carl";
            clerk.AccessLists["blocked"].AccessListItems.AddValue("10.0.0.2");
            Assert.True(clerk.saveWithAccessLists(cs));

            // Saving the loaded user again adds no second link to the list, and the list now holds
            // both items.
            Assert.Equal(1L, Value("select count(*) as n from tblUserAccessList"));
            Assert.Equal(2L, Value("select count(*) as n from tblAccessListItem"));
            Assert.Equal(1L, Value("select count(*) as n from tblUser where FirstName = 'Carl'"));

            // a value longer than its column: the user, the list and its link are rolled back together
            UserBO other = new UserBO();
            other.User.Username = "other";
            AccessListBO list = new AccessListBO();
            list.AccessList.Name = "allowed";
            list.AccessListItems.AddValue(new string('1', 51));
            other.AccessLists.Add(list);
            // The save reports failure; afterwards neither the user other nor a second list
            // exists.
            Assert.False(other.saveWithAccessLists(cs));
            Assert.Equal(0L, Value("select count(*) as n from tblUser where Username = 'other'"));
            Assert.Equal(1L, Value("select count(*) as n from tblAccessList"));
        }

        [Fact]
        public void ProjectsMarkedToDeleteAreRemovedAndOnlyAdministratorsAndAllProjectsUsersSeeEveryProject()
        {
            NewDatabase("as6_ia_users_projects");
            SavedClerk("10.0.0.1");
            UsersBO users = ReadAll();
            // Every project link of clerk is marked for deletion, and saveProjects removes them.
            users["clerk"].Projects.setAllToDelete();
            Assert.True(users["clerk"].saveProjects(cs));

            // Reading again makes the checks use what is stored, not the changed objects.
            users = ReadAll();
            Assert.Equal(0L, Value("select count(*) as n from tblProjectUser"));
            Assert.False(users["clerk"].CanAccessProject("SampleProject"));
            Assert.True(users["admin"].CanAccessProject("OtherProject"));       // all projects
            Assert.True(users["supervisor"].CanAccessProject("OtherProject"));  // administrator
        }

        [Fact]
        public void AUserIsDeletedWithItsProjectsAndListLinksOnly()
        {
            NewDatabase("as6_ia_users_delete");
            SavedClerk("10.0.0.1");
            // The user read from the database is deleted together with its project and list links.
            Assert.True(ReadAll()["clerk"].deleteMeWithAllData(cs));

            // Looking up a missing user gives null.
            Assert.Null(ReadAll()["clerk"]);
            Assert.Equal(0L, Value("select count(*) as n from tblProjectUser"));
            Assert.Equal(0L, Value("select count(*) as n from tblUserAccessList"));
            // The list's item stays; only the link between user and list goes.
            Assert.Equal(1L, Value("select count(*) as n from tblAccessListItem"));
            // Only admin and supervisor remain.
            Assert.Equal(2L, Value("select count(*) as n from tblUser"));
        }

        // a request of the page Keys.aspx with its session, as ASP.NET hands it to the page
        private static HttpContext PageRequest()
        {
            // Application path /, the test's base directory as physical path, and the query id=3
            // that the logout keeps in OriginURL; output goes to a StringWriter.
            HttpContext page = new HttpContext(new SimpleWorkerRequest("/", TestConfig.BaseDir, "Keys.aspx", "id=3", new StringWriter()));
            // Attaches a new in-process session with a 20-minute timeout, so page.Session is not
            // null.
            SessionStateUtility.AddHttpSessionStateToContext(page, new HttpSessionStateContainer("session", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return page;
        }

        // the user's last action lies the given minutes further back; returns whether the page request is sent to the logout
        private static bool LoggedOutAfterIdle(UserBO user, int minutes)
        {
            // lastActionAt is private, so it is moved back by reflection, which simulates idle
            // time without waiting.
            FieldInfo lastActionAt = typeof(UserBO).GetField("lastActionAt", BindingFlags.NonPublic | BindingFlags.Instance);
            lastActionAt.SetValue(user, ((DateTime)lastActionAt.GetValue(user)).AddMinutes(-minutes));
            HttpContext page = PageRequest();
            user.timeoutSessionIfNec(page.Session, page.Request, page.Response);
            // No redirect location means the session was kept.
            if (page.Response.RedirectLocation == null)
            {
                return false;
            }
            Assert.EndsWith("Login.aspx?doLogout=true", page.Response.RedirectLocation);
            // The requested page and its query are saved in the session under OriginURL.
            Assert.EndsWith("/Keys.aspx?id=3", (string)page.Session["OriginURL"]);
            return true;
        }

        [Fact]
        public void ASessionIsLoggedOutOnlyAfterTheUsersTimeoutWithoutAction()
        {
            UserBO user = new UserBO();
            user.User.SessionTimeout = 5;
            Assert.False(LoggedOutAfterIdle(user, 0));     // the first request starts the timeout

            // each action starts it again
            Assert.False(LoggedOutAfterIdle(user, 4));
            Assert.False(LoggedOutAfterIdle(user, 4));
            // 6 minutes since the last call exceed 5, so the session is logged out.
            Assert.True(LoggedOutAfterIdle(user, 6));
            user.User.SessionTimeout = 0;
            // With a timeout of 0 there is no logout even after 600 minutes.
            Assert.False(LoggedOutAfterIdle(user, 600));
        }
    }
}
