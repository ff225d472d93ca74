/*
 * Exercises two data-layer services directly on MariaDB tables that each test creates for itself.
 * One test checks that MDataSectionService.getOrAddSection returns the same id for the same
 * arguments, a new id for a different entry, and a negative value once its table is gone. The
 * other test stores a LicValAggregate with LicValService, reloads it, runs a tag pass that marks
 * values for deletion, and stores it again.
 */
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace AS6.Tests
{
    // 001 data layer: entities and services on the schema DatabaseUpdater creates
    public class ASDataLayerTests
    {
        [Fact]
        public void GetOrAddSectionAddsOnceThenFindsTheSameSection()
        {
            string cs = TestDb.Create("as6_data_sect");
            // Only this one table is created, so the test depends on no other part of the schema.
            TestDb.Exec(cs, @"CREATE TABLE tblMDataSection(
	idMDataSection int NOT NULL AUTO_INCREMENT, Projectname nvarchar(50) NULL, ModuleID nvarchar(50) NULL, MDType int NULL,
	MDSection nvarchar(255) NULL, MDEntry nvarchar(255) NULL, DType int NULL, Created datetime NULL DEFAULT CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblMDataSection PRIMARY KEY (idMDataSection))");
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                con.Open();
                MDataSectionService svc = new MDataSectionService(con);
                int first = svc.getOrAddSection("P1", "M1", 1, "Usage", "Starts", 2, null);
                Assert.True(first > 0);
                // With the same seven arguments again, the existing row's id comes back and no
                // second row is added. A different MDEntry ("Stops") gets a new id.
                Assert.Equal(first, svc.getOrAddSection("P1", "M1", 1, "Usage", "Starts", 2, null));
                Assert.NotEqual(first, svc.getOrAddSection("P1", "M1", 1, "Usage", "Stops", 2, null));

                TestDb.Exec(cs, "drop table tblMDataSection");
                // With the table dropped, the service reports the failure as a value below zero,
                // and the test expects no exception.
                Assert.True(svc.getOrAddSection("P1", "M1", 1, "Usage", "Starts", 2, null) < 0);
            }
        }

        [Fact]
        public void StoreLicValsSavesKeptAndNewValuesAndDeletesTaggedOnes()
        {
            string cs = TestDb.Create("as6_data_licval");
            TestDb.Exec(cs, @"CREATE TABLE tblLicVal(
	idLicVal int NOT NULL AUTO_INCREMENT, idxLicValueSet int NULL, Grouptype int NOT NULL, ModuleID nvarchar(50) NULL, Parttype int NOT NULL,
	PartID int NULL, Partname nvarchar(250) NULL, LVToken int NULL, LVName nvarchar(255) NULL, LVValue nvarchar(4000) NULL, Modifier int NULL,
	LVChangeValue nvarchar(4000) NULL, isVisible boolean NULL DEFAULT 0, isSystem boolean NULL DEFAULT 0, Tag int NULL, LastApplied datetime NULL,
	Created datetime NULL DEFAULT CURRENT_TIMESTAMP, CreatedBy varchar(40) NULL, Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP, ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLicVal PRIMARY KEY (idLicVal))");
            // Unlike the test above, the connection is not opened here; storeLicVals and
            // LoadByQuery receive it unopened.
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                LicValService svc = new LicValService(con);
                LicValAggregate agg = new LicValAggregate();
                agg.getValue(1, "M1", 2, "P", 10, true).LVValue = "a";
                agg.getValue(1, "M1", 2, "P", 11, true).LVValue = "b";
                Assert.True(svc.storeLicVals(con, null, agg));

                // a new upload keeps token 10 (changed) and no longer has token 11
                LicValAggregate loaded = svc.LoadByQuery("select * from tblLicVal");
                // The tag pass follows the pattern of an upload. All loaded values are tagged, the
                // value the upload still has (token 10) is looked up without adding and changed,
                // and setDelIfTagged marks what stays tagged (token 11) for deletion on the next
                // store.
                loaded.setDelTag();
                loaded.getValue(1, "M1", 2, "P", 10, false).LVValue = "a2";
                loaded.setDelIfTagged();
                Assert.True(svc.storeLicVals(con, null, loaded));

                LicValAggregate again = svc.LoadByQuery("select * from tblLicVal");
                // Only token 10 remains, and it carries its changed value.
                Assert.Single(again);
                Assert.Equal(10, again[0].LVToken);
                Assert.Equal("a2", again[0].LVValue);
            }
        }
    }
}
