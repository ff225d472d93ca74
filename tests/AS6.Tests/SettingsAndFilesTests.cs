/*
 * Tests parts of the admin application that depend on the static ASConfiguration and on files in
 * the base directory, so the class runs in the ASConfiguration collection. Projects gives a test a
 * fresh database through TestConfig.NewDatabase, which also makes it AS3 and copies the shipped
 * configuration, and then reloads ASConfiguration.Projects. The static cs field carries that
 * connection string into the test. ComesBack checks a store, read and clear cycle for a file kept
 * in the database, and it recurses one level for a second file.
 */
using System;
using System.IO;
using System.Xml;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The admin application's settings file, the files it keeps in the database, the instcode info box and the shop article of an order
    [Collection("ASConfiguration")]
    public class SettingsAndFilesTests
    {
        /// <summary>
        /// Overwritten by each Projects call and read by the test right after it.
        /// </summary>
        private static string cs;

        private static void Projects(string database)
        {
            cs = TestConfig.NewDatabase(database);
            // Reloaded after AS3 has been switched, so that ASConfiguration.Projects describes
            // this database; loadShopArticle receives it later.
            ASConfiguration.RefreshProjects();
        }

        [Fact]
        public void TheSecuritySettingsAreWrittenAndReadBack()
        {
            // no appSetting SecuritySettingsFile: pagecontent/SecuritySettings.xml in the base directory
            string file = Path.Combine(TestConfig.BaseDir, "pagecontent", "SecuritySettings.xml");
            // The directory is created and any old file deleted, so the first two calls see no
            // file; even WriteConfiguration then returns false.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Delete(file);
            Assert.False(new SecuritySettingsXML().ReadConfiguration());
            Assert.False(new SecuritySettingsXML().WriteConfiguration());

            // The shipped file starts with an empty RestrictedIPAddresses, which the next asserts
            // rely on.
            File.Copy(Path.Combine(TestConfig.ShippedConfigDir, "pagecontent", "SecuritySettings.xml"), file);
            SecuritySettingsXML settings = new SecuritySettingsXML();
            Assert.True(settings.ReadConfiguration());
            Assert.Equal("", settings.WebsiteActivation.RestrictedIPAddresses);
            settings.WebsiteActivation.RestrictedIPAddresses = "10.0.0.1;10.0.0.2";
            settings.WebsiteActivation.Password = "secret";
            Assert.True(settings.WriteConfiguration());

            // A new instance reads from disk, so matching values prove that WriteConfiguration
            // saved them.
            SecuritySettingsXML again = new SecuritySettingsXML();
            Assert.True(again.ReadConfiguration());
            Assert.Equal("10.0.0.1;10.0.0.2", again.WebsiteActivation.RestrictedIPAddresses);
            Assert.Equal("secret", again.WebsiteActivation.Password);
        }

        /// <summary>
        /// Target file that every database read writes into; each round overwrites it.
        /// </summary>
        private static readonly string Back = Path.Combine(TestConfig.BaseDir, "as6_ib_back");

        // a file stored in the database comes back as it was, is gone when cleared and comes back as another file stored
        private static void ComesBack(string stored, Func<string, bool> getInto, Func<bool> clear, string other, Func<string, bool> store)
        {
            // Reading must succeed with identical bytes, the clear must succeed, and reading must
            // then fail. If a store function is given, the other file is stored and the cycle
            // repeats with null, which ends the recursion after one more round.
            Assert.True(getInto(Back));
            Assert.Equal(File.ReadAllBytes(stored), File.ReadAllBytes(Back));
            Assert.True(clear());
            Assert.False(getInto(Back));
            if (store != null)
            {
                Assert.True(store(other));
                ComesBack(other, getInto, clear, null, null);
            }
        }

        [Fact]
        public void TheLogoAndTheProjectFilesGoIntoTheDatabaseAndComeBackAsTheyWere()
        {
            Projects("as6_ib_files");
            string logo = Path.Combine(TestConfig.BaseDir, "as6_ib_logo.png");
            byte[] image = new byte[300];    // a multiple of the 100 bytes read at a time
            // Seed 1 makes the 300 bytes the same in every run.
            new Random(1).NextBytes(image);
            File.WriteAllBytes(logo, image);

            // without a CompanyInformation: the (one) row of DatabaseUpdater
            Assert.True(CompanyInformationService.storeLogo(cs, logo, null));
            // No store function is passed, so the logo goes through a single round.
            ComesBack(logo, f => CompanyInformationService.getLogoInto(cs, f, null), () => CompanyInformationService.clearLogo(cs, null), null, null);

            // the project XML and the workflow file, imported with the projects
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                // The main PLicence row of the imported projects. Index 0 requires the query to
                // return at least one row.
                PLicence plicence = new PLicenceService(con).LoadByQuery("select * from tblPLicence where IsMain = 1")[0];
                // The stored project XML must match SampleProject.xml in the base directory.
                // Afterwards the logo bytes are stored as the second file, so the content need not
                // be XML.
                ComesBack(Path.Combine(TestConfig.BaseDir, "SampleProject.xml"), f => PLicenceService.getFileContentFromDBIntoFile(cs, f, plicence),
                    () => PLicenceService.clearFileContent(cs, plicence), logo, f => PLicenceService.storeFileContentInDB(cs, f, plicence));
                PKeyGenConf keygenconf = new PKeyGenConfService(con).LoadByQuery("select * from tblPKeyGenConf where ModuleID = 'SAMPLE'")[0];
                ComesBack(Path.Combine(TestConfig.BaseDir, "config-workflow-SampleProject.xml"), f => PKeyGenConfService.getFileContentFromDBIntoFile(cs, f, keygenconf),
                    () => PKeyGenConfService.clearFileContent(cs, keygenconf), logo, f => PKeyGenConfService.storeFileContentInDB(cs, f, keygenconf));
            }
            // A file that does not exist gives false, even with an empty PLicence.
            Assert.False(PLicenceService.storeFileContentInDB(cs, Path.Combine(TestConfig.BaseDir, "no-such-file"), new PLicence()));
        }

        [Fact]
        public void TheInfoBoxShowsTheInstcodesOfARequestWithTheUsedOneMarked()
        {
            Projects("as6_ib_infobox");
            // The request carries three instcodes, separated by semicolons.
            LPAdvRequest client = new LPAdvRequest { Projectname = "SampleProject", Modulename = "SAMPLE", EntryKey = "KEY-1", Requesttype = 2, InstCodes = "1A2B3C4D;5E6F7A8B;9C0D1E2F" };
            // protocolRequest records the request with its instcodes, and its id links them in
            // tblInstcode.
            int id = client.protocolRequest(cs, "10.0.0.1", 0).request.idWASRequest;
            // With UsedInstcodeType set to 2, the info box is expected to mark the row labelled
            // InstCode 2 with a style attribute.
            TestDb.Exec(cs, "update tblWASRequest set UsedInstcodeType = 2 where idWASRequest = " + id);
            ASInstCodeAggregate instcodes = ASInstCodeService.getByQuery(cs, "select * from tblInstcode where idxWASRequest = " + id + " order by Code");
            // The directory ends in a separator, because the file path on the later Load is built
            // by plain concatenation.
            string dir = Path.Combine(TestConfig.BaseDir, "pagecontent", "infobox") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);

            ASInstCodeService service = new ASInstCodeService(new MySqlConnection(cs));
            // The return value is the path relative to the base directory, with forward slashes
            // and the file name R<id>.xml.
            Assert.Equal("pagecontent/infobox/R" + id + ".xml", service.WriteInfoBoxXMLFile(instcodes, id.ToString(), "english", dir));
            XmlDocument box = new XmlDocument();
            box.Load(dir + "R" + id + ".xml");
            Assert.Equal("Information", box.SelectSingleNode("//thead/tr/td").InnerText);
            Assert.Equal("InstCode 2:", box.SelectSingleNode("//tr[@style]/td").InnerText);
            // Among tbody rows without a class attribute, the sixth cell (index 5) must hold
            // 9C0D1E2F, the last code in Code order.
            Assert.Equal("9C0D1E2F", box.SelectNodes("//tbody/tr[not(@class)]/td")[5].InnerText);

            // An empty aggregate gives an empty string and writes no file.
            Assert.Equal("", service.WriteInfoBoxXMLFile(new ASInstCodeAggregate(), "0", "english", dir));
            Assert.False(File.Exists(dir + "R0.xml"));
        }

        [Fact]
        public void TheShopArticleIsFoundByIdOrByShopProjectAndModule()
        {
            Projects("as6_ib_shop");
            // The article is placed in shop 1 for SampleProject and module SAMPLE, with ShopId
            // CB-1 and 30 days.
            TestDb.Exec(cs, "insert into tblShopArticle (idxShop, idxProject, ModuleId, ShopId, Days) select 1, idProject, 'SAMPLE', 'CB-1', 30 from tblProject where Projectname = 'SampleProject'");
            long id = SWUtilMySql.getLongByQuery(cs, "select idShopArticle as n from tblShopArticle", "n", -1);

            Assert.Equal("CB-1", ASShopArticleService.loadShopArticle(cs, id.ToString()).ShopId);
            Assert.Equal(30, ASShopArticleService.loadShopArticle(cs, ASConfiguration.Projects, "1", "SampleProject", "SAMPLE").Days);
            // No article has the next id, so the lookup answers null rather than throwing.
            Assert.Null(ASShopArticleService.loadShopArticle(cs, (id + 1).ToString()));
            // Shop 2 has no article for this project and module, which gives null.
            Assert.Null(ASShopArticleService.loadShopArticle(cs, ASConfiguration.Projects, "2", "SampleProject", "SAMPLE"));

            // An id that is not a plain number must raise this message instead of returning rows.
            Assert.Equal("Unable to load shop article!", Assert.Throws<Exception>(() => ASShopArticleService.loadShopArticle(cs, "1 or 1=1")).Message);
            // Project and module names are resolved through ASConfiguration.Projects; an unknown
            // name raises the matching message.
            Assert.Equal("Unable to determine project information!",
                Assert.Throws<Exception>(() => ASShopArticleService.loadShopArticle(cs, ASConfiguration.Projects, "1", "Unknown", "SAMPLE")).Message);
            Assert.Equal("Unable to determine module information!",
                Assert.Throws<Exception>(() => ASShopArticleService.loadShopArticle(cs, ASConfiguration.Projects, "1", "SampleProject", "NONE")).Message);
        }
    }
}
