/*
 * Runs DatabaseUpdater.CheckDatabase on a new empty database and checks the result by queries: the
 * highest version, the version 123 row, a column, a table, the supervisor's password flag and the
 * vActivation view. A second run must leave the version rows as they are.
 */
using CaltaLia.NET;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // The AS6 schema on an empty MySQL database
    public class DatabaseUpdaterTests
    {
        private static long Count(string cs, string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        [Fact]
        public void CheckDatabaseCreatesTheSchemaUpToTheLastVersionAndGoesLiveWithSlots()
        {
            string cs = TestDb.Create("as6_dbu");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));

            // The highest version recorded after the update is 60034.
            Assert.Equal(60034L, Count(cs, "select max(VersionNo) as n from tblVersion"));
            Assert.Equal(1L, Count(cs, "select count(*) as n from tblVersion where VersionNo = 123"));   // slot update marker
            Assert.Equal(1L, Count(cs, "select count(*) as n from information_schema.columns where table_schema = database() and table_name = 'tblProject' and column_name = 'Projectdesc'"));
            Assert.Equal(1L, Count(cs, "select count(*) as n from information_schema.tables where table_schema = database() and table_name = 'tblWASRequestActivationLink'"));
            Assert.Equal(1L, Count(cs, "select ChangePassword + 0 as n from tblUser where Username = 'supervisor'"));   // its built-in password is to be changed

            // One activation linked to a customer of address type 1 and to one of address type 2.
            TestDb.Exec(cs, @"
INSERT INTO tblWASActivation (idWASActivation, Projectname, ModuleID, Entrykey) VALUES (1, 'P', 'M', 'K1');
INSERT INTO tblCustomerInfo (idCustomerInfo, AddressType, LastName) VALUES (1, 1, 'Customer'), (2, 2, 'Reseller');
INSERT INTO tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) VALUES (1, 1), (2, 1);");
            // vActivation puts the type-2 customer's LastName into LastNameReseller.
            Assert.Equal("Reseller", SWUtilMySql.getStringByQuery(cs, "select LastNameReseller from vActivation where idWASActivation = 1", "LastNameReseller", ""));
        }

        [Fact]
        public void CheckDatabaseOnAnUpToDateDatabaseChangesNothing()
        {
            string cs = TestDb.Create("as6_dbu_again");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            long versions = Count(cs, "select count(*) as n from tblVersion");

            // The second call finds the schema current and adds no version rows.
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            Assert.Equal(versions, Count(cs, "select count(*) as n from tblVersion"));
        }
    }
}
