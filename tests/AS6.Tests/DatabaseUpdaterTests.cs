using CaltaLia.NET;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // W1: the AS6 schema on an empty MySQL database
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

            Assert.Equal(60034L, Count(cs, "select max(VersionNo) as n from tblVersion"));
            Assert.Equal(1L, Count(cs, "select count(*) as n from tblVersion where VersionNo = 123"));   // slot update marker
            Assert.Equal(1L, Count(cs, "select count(*) as n from information_schema.columns where table_schema = database() and table_name = 'tblProject' and column_name = 'Projectdesc'"));
            Assert.Equal(1L, Count(cs, "select count(*) as n from information_schema.tables where table_schema = database() and table_name = 'tblWASRequestActivationLink'"));
        }

        [Fact]
        public void CheckDatabaseOnAnUpToDateDatabaseChangesNothing()
        {
            string cs = TestDb.Create("as6_dbu_again");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            long versions = Count(cs, "select count(*) as n from tblVersion");

            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            Assert.Equal(versions, Count(cs, "select count(*) as n from tblVersion"));
        }
    }
}
