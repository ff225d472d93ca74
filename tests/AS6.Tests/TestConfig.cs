using System;
using System.Configuration;
using System.IO;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    /// <summary>
    /// ASConfiguration (static, one per process) reads the connection string "AS3" and, without the appSetting
    /// licprotectorwsconfig, the licprotectorws.config in the base directory. Test classes that use it run one
    /// after the other (collection "ASConfiguration"), point AS3 at their database and use the configuration
    /// shipped in 001_ASLib/config, copied to the base directory.
    /// </summary>
    public static class TestConfig
    {
        public static string BaseDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>the checkout's top folder (the one holding 001_ASLib) above the base directory</summary>
        public static string RepoDir
        {
            get
            {
                string dir = BaseDir;
                // Walks up until a folder holds 001_ASLib/config; past the root GetDirectoryName
                // gives null and the loop ends with null.
                while (dir != null && !Directory.Exists(Path.Combine(dir, "001_ASLib", "config")))
                {
                    // TrimEnd, because GetDirectoryName of a path ending in a separator gives the
                    // same folder back.
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        public static void UseDatabase(string connectionString)
        {
            // Mono: the first use of System.Web's hosting environment (WebProject.getBaseDir) replaces the
            // configuration read so far (and with it a connection string added here): do it before adding AS3
            System.Web.Hosting.HostingEnvironment.MapPath("~/");
            ConnectionStringSettings as3 = ConfigurationManager.ConnectionStrings["AS3"];
            // The first call adds AS3, later calls repoint it, so each test class can work on its
            // own database.
            if (as3 == null)
            {
                ConfigurationManager.ConnectionStrings.Add(new ConnectionStringSettings("AS3", connectionString));
            }
            else
            {
                as3.ConnectionString = connectionString;
            }
        }

        /// <summary>the folder 001_ASLib/config of the checkout</summary>
        public static string ShippedConfigDir
        {
            get { return Path.Combine(RepoDir, "001_ASLib", "config"); }
        }

        /// <summary>copies 001_ASLib/config into the base directory and reads its language file</summary>
        public static void CopyShippedConfig()
        {
            foreach (string file in Directory.GetFiles(ShippedConfigDir))
            {
                // Overwrite, so a test that changed a copied file gets the shipped one back.
                File.Copy(file, Path.Combine(BaseDir, Path.GetFileName(file)), true);
            }
            // The language collection is static and keeps what it read until a file is read again.
            LanguageCollection.ReadLanguageFile(Path.Combine(BaseDir, "language.xml"));
        }

        /// <summary>creates the database with the AS6 schema, makes it AS3 and copies the shipped configuration</summary>
        public static string NewDatabase(string database)
        {
            string cs = TestDb.Create(database);
            // CheckDatabase builds the AS6 schema in the empty database.
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            UseDatabase(cs);
            CopyShippedConfig();
            return cs;
        }
    }

    /// <summary>
    /// Classes with [Collection("ASConfiguration")] run one after the other, never in parallel,
    /// because they share the static ASConfiguration.
    /// </summary>
    [CollectionDefinition("ASConfiguration")]
    public class ASConfigurationCollection
    {
    }
}
