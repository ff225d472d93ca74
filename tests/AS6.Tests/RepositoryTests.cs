using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace AS6.Tests
{
    // Repository / EntityService load, save (insert with new id, update of changed columns), delete; through a 001 service
    public class RepositoryTests
    {
        private static string CreateCustomerInfoTable(string database)
        {
            string cs = TestDb.Create(database);
            // Created defaults to the insert time and Modified follows every update, as in the
            // service's real table.
            TestDb.Exec(cs, @"CREATE TABLE tblCustomerInfo(
	idCustomerInfo int NOT NULL AUTO_INCREMENT, CompanyName nvarchar(250) NULL, FirstName nvarchar(250) NULL, LastName nvarchar(250) NULL,
	Salutation nvarchar(250) NULL, AcademicTitle nvarchar(250) NULL, JobTitle nvarchar(250) NULL, StreetAddress1 nvarchar(250) NULL,
	StreetAddress2 nvarchar(250) NULL, ZIP nvarchar(250) NULL, City nvarchar(250) NULL, State nvarchar(250) NULL, Country nvarchar(250) NULL,
	Phone1 nvarchar(250) NULL, Phone2 nvarchar(250) NULL, eMail nvarchar(250) NULL, Language nvarchar(250) NULL, WebAddress nvarchar(250) NULL,
	Newsletter1 boolean NULL DEFAULT 0, Newsletter2 boolean NULL DEFAULT 0, Newsletter3 boolean NULL DEFAULT 0, Newsletter4 boolean NULL DEFAULT 0,
	Customer1 nvarchar(250) NULL, Customer2 nvarchar(250) NULL, EntryKey nvarchar(255) NULL, Projectname nvarchar(50) NULL,
	Created datetime NULL DEFAULT CURRENT_TIMESTAMP, CreatedBy varchar(40) NULL, Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP, ModifiedBy varchar(40) NULL,
	CustomerNumber nvarchar(250) NULL, AddressType int NULL, PRIMARY KEY (idCustomerInfo))");
            return cs;
        }

        private static ASCustomerInfo Load(ASCustomerInfoService svc, int id)
        {
            ASCustomerInfoAggregate rows = svc.LoadByQuery("select * from tblCustomerInfo where idCustomerInfo = " + id);
            return rows.Count > 0 ? rows[0] : null;
        }

        [Fact]
        public void SaveInsertsUpdatesChangedColumnsAndDeletes()
        {
            string cs = CreateCustomerInfoTable("as6_repository");
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                ASCustomerInfoService svc = new ASCustomerInfoService(con);
                ASCustomerInfo ci = new ASCustomerInfo { CompanyName = "ACME", EntryKey = "K-1", Newsletter2 = true, AddressType = 1 };
                Assert.True(svc.Save(ci));
                // The insert fills in the generated id and leaves no changed attributes behind.
                Assert.True(ci.idCustomerInfo > 0);
                Assert.Empty(ci.ChangedAttributes);

                // Two copies of one row are loaded and each changes a different column. An update
                // that sent every column would let b overwrite a's City.
                ASCustomerInfo a = Load(svc, ci.idCustomerInfo);
                ASCustomerInfo b = Load(svc, ci.idCustomerInfo);
                Assert.Empty(a.ChangedAttributes);
                Assert.True(a.Newsletter2);
                a.City = "Berlin";
                b.Phone1 = "123";
                Assert.True(svc.Save(a));
                Assert.True(svc.Save(b));   // sends only Phone1: the City saved through a stays
                // This change bypasses the service. It survives only because the unchanged b sends
                // nothing.
                TestDb.Exec(cs, "update tblCustomerInfo set CompanyName = 'Other'");
                Assert.True(svc.Save(b));   // nothing changed: nothing is sent
                ASCustomerInfo c = Load(svc, ci.idCustomerInfo);
                Assert.Equal("Berlin", c.City);
                Assert.Equal("123", c.Phone1);
                Assert.Equal("Other", c.CompanyName);

                Assert.True(svc.Delete(c));
                Assert.Null(Load(svc, ci.idCustomerInfo));
            }
        }

        [Fact]
        public void SaveReportsAFailedStatement()
        {
            string cs = CreateCustomerInfoTable("as6_repository_err");
            // The table is dropped so that the insert statement fails.
            TestDb.Exec(cs, "drop table tblCustomerInfo");
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                ASCustomerInfo ci = new ASCustomerInfo { CompanyName = "ACME" };
                Assert.False(new ASCustomerInfoService(con).Save(ci));
                // A failed insert leaves the id at 0.
                Assert.Equal(0, ci.idCustomerInfo);
            }
        }
    }
}
