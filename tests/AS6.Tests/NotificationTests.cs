using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaltaLia.NET;
using SelvaLix.Domain.Entities;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The admin application reads a user's due notifications from the notification file (shipped with its XSD in 001_ASLib/config)
    // and stores that the user has seen or rejected one (tblUserNotification)
    [Collection("ASConfiguration")]
    public class NotificationTests
    {
        private static readonly ASUser Anna = new ASUser { idUser = 1, Username = "anna", Language = "english" };
        private static readonly ASUser Boss = new ASUser { idUser = 2, Username = "boss", Language = "english", IsAdministrator = true };
        private static string cs;

        private static string Shipped(string file)
        {
            return Path.Combine(TestConfig.BaseDir, file);
        }

        // a notification with an English text unless it has texts of its own
        private static string Notification(string id, string inner)
        {
            return "<Notification id='" + id + "'>" + inner + (inner.Contains("<Languages>") ? "" : "<Languages><Language code='en'><Title>T</Title></Language></Languages>") + "</Notification>";
        }

        private static string File(params string[] notifications)
        {
            string file = Path.Combine(TestConfig.BaseDir, "as6_ib_notifications.xml");
            System.IO.File.WriteAllText(file, "<Notifications xmlns='http://www.vendor.example/ActivationServer/4.0/Notification'>" + string.Concat(notifications) + "</Notifications>");
            return file;
        }

        private static List<string> Due(ASUser user, string file)
        {
            ASNotifications notifications = new ASNotifications();
            Assert.True(notifications.ReadDueNotifications(user, file, Shipped("notifications.xsd"), cs));
            return notifications.Cast<ASNotification>().Select(n => n.Id).ToList();
        }

        [Fact]
        public void TheShippedNotificationsAreDueUntilSeen()
        {
            cs = TestConfig.NewDatabase("as6_ib_notify");
            ASNotifications notifications = new ASNotifications();
            Assert.True(notifications.ReadDueNotifications(Anna, Shipped("notifications.xml"), Shipped("notifications.xsd"), cs));
            Assert.Equal("welcome", notifications[0].Id);
            Assert.Equal("Welcome", notifications[0].Languages["en"].Title);
            Assert.Equal(new[] { "welcome", "upload" }, Due(Boss, Shipped("notifications.xml")));

            notifications.NotficationSeen("welcome", false, Anna, cs);
            Assert.Equal(0, notifications.Count);
            Assert.Empty(Due(Anna, Shipped("notifications.xml")));
            Assert.Equal(new[] { "welcome", "upload" }, Due(Boss, Shipped("notifications.xml")));
        }

        [Fact]
        public void ANotificationIsDueInItsTimeForItsUsersInTheirLanguage()
        {
            cs = TestConfig.NewDatabase("as6_ib_notify_rules");
            string file = File(
                Notification("expired", "<NotifyTo>2021-01-01T00:00:00</NotifyTo><Users/>"),
                Notification("future", "<NotifyFrom>2098-01-01T00:00:00</NotifyFrom><Users/>"),
                Notification("admins", "<AdminOnly>true</AdminOnly><Users/>"),
                Notification("named", "<Users all='false'><User username='anna'/></Users>"),
                Notification("ignored", "<Users><User username='anna' ignore='true'/></Users>"),
                Notification("german", "<Users/><Languages><Language code='de'><Title>T</Title></Language></Languages>"));

            Assert.Equal(new[] { "named" }, Due(Anna, file));
            Assert.Equal(new[] { "admins", "ignored" }, Due(Boss, file));
        }

        [Fact]
        public void ARejectableOneIsDueUntilRejectedAndAUserCanGetItAlways()
        {
            cs = TestConfig.NewDatabase("as6_ib_notify_types");
            TestConfig.UseDatabase(TestDb.Create("as6_ib_notify_as3"));    // AS3 names another database than the one given
            string file = File(
                Notification("rejectable", "<ShowType>rejectable</ShowType><Users/>"),
                Notification("always", "<ShowType>once</ShowType><Users><User username='anna' showType='always'/></Users>"));
            ASNotifications notifications = new ASNotifications();
            notifications.NotficationSeen("rejectable", false, Anna, cs);
            notifications.NotficationSeen("always", false, Anna, cs);
            Assert.Equal(new[] { "rejectable", "always" }, Due(Anna, file));

            notifications.NotficationSeen("rejectable", true, Anna, cs);
            Assert.Equal(new[] { "always" }, Due(Anna, file));
            Assert.Equal(1L, SWUtilMySql.getLongByQuery(cs, "select ChangeVal as n from tblUserNotification where NotificationId = 'rejectable'", "n", -1));
        }

        [Fact]
        public void AMissingFileOrOneThatDoesNotFitTheSchemaGivesNoNotifications()
        {
            cs = TestConfig.NewDatabase("as6_ib_notify_bad");
            ASNotifications notifications = new ASNotifications();
            Assert.False(notifications.ReadDueNotifications(Anna, Shipped("no-such-file.xml"), Shipped("notifications.xsd"), cs));
            Assert.False(notifications.ReadDueNotifications(Anna, File(Notification("bad", "<ShowType>sometimes</ShowType><Users/>")), Shipped("notifications.xsd"), cs));
            Assert.Equal(0, notifications.Count);
        }
    }
}
