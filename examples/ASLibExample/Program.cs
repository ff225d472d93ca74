using System;
using System.Collections.Generic;
using System.IO;
using CaltaLia.NET;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using SelvaLix.service;

namespace ASLibExample
{
    /// <summary>
    /// A caller's use of the library, as the admin application uses it: the AS6 schema on the database "AS3" of the
    /// App.config, the projects of the example configuration next to the exe, a serial number generated and analysed,
    /// and the due notifications of a user.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string cs = ASConfiguration.ConnectionString;
            if (!DatabaseUpdater.CheckDatabase(cs))
            {
                Console.WriteLine("The schema of the database can not be created or upgraded: " + cs);
                return 1;
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            LanguageCollection.ReadLanguageFile(Path.Combine(baseDir, "language.xml"));

            foreach (WebProject project in ASConfiguration.Projects)
            {
                Console.WriteLine("Project " + project.Projectname + ": " + project.ProjectDescription);
            }

            string serial = KeyGeneration.GenerateSerialNumber(ASConfiguration.Projects.findProject("SampleProject"), "USERS", 3, "10", "", false);
            Console.WriteLine("Serial number for 3 more licences of the module USERS: " + serial);
            foreach (KeyValuePair<string, string> info in KeyGeneration.analyzeKeyForProject("SampleProject", serial, "english"))
            {
                Console.WriteLine("  " + info.Key + ": " + info.Value);
            }

            string notificationFile = SWUtil.getAppConfig("NotificationFile", "notifications.xml", true);
            ASUser admin = new ASUser { idUser = 1, Username = "admin", Language = "english", IsAdministrator = true };
            ASNotifications notifications = new ASNotifications();
            notifications.ReadDueNotifications(admin, notificationFile, Path.ChangeExtension(notificationFile, ".xsd"), cs);
            Console.WriteLine("Due notifications of the user admin: " + notifications.Count);
            foreach (ASNotification notification in notifications)
            {
                Console.WriteLine("  " + notification.Id + " (" + notification.ShowType + "): " + notification.Languages["en"].Title + " - " + notification.Languages["en"].NotificationText);
            }
            return 0;
        }
    }
}
