/*
 * Tests of LVSBO.DeleteKey, DeleteLVS and setLVSchanged. Each test makes a fresh database,
 * activates keys through WSWorker, adds a licence value set with AddLVS and rows in further
 * tables, and snapshots the row counts of every table in Tables. A delete must bring each count
 * back to exactly what it was before the deleted data was added. A failing delete must leave every
 * count unchanged, and bad ids or names return false.
 */
using System;
using CaltaLia.NET;
using SelvaLix.Domain.BObjects;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The admin application deletes an activation with all its data (LVSBO.DeleteKey), a licence value set (DeleteLVS), marks an LVS changed
    [Collection("ASConfiguration")]
    public class DeleteDataTests
    {
        // every table that holds data of an activation
        private static readonly string[] Tables = { "tblWASActivation", "tblWASRequest", "tblHistory", "tblInstcode", "tblAnswer", "tblToAcknowledge",
            "tblWASActivationSlot", "tblWASRequestActivationLink", "tblNotice", "tblCustomerInfoWASActivation", "tblMDataHead", "tblMData",
            "tblLicValueSet", "tblLVSActivation", "tblLicVal", "tblLicValueGroup", "tblLicValuePart", "tblLicValue", "tblLVSActivationSlot" };

        /// <summary>
        /// Connection string of the current test's database, shared by the helpers; the collection
        /// runs its tests one at a time.
        /// </summary>
        private static string cs;

        private static long Count(string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        private static long[] Counts()
        {
            // One count per table, in the order of Tables, so two snapshots compare table by
            // table.
            return Array.ConvertAll(Tables, t => Count("select count(*) as n from " + t));
        }

        // an activation of the example project through the web service worker, as a client makes it
        private static int Activate(WSWorker worker, string key)
        {
            // Request type 2 with two instcodes, as a client sends it; return code 0 is required.
            Assert.Equal(0, worker.AdvActivateModule(WSWorkerTests.Request(2, key, "1A2B3C4D;5E6F7A8B"), "127.0.0.1", true, "req", 0).Returncode);
            // The new activation is found by its entry key.
            return (int)Count("select idWASActivation as n from tblWASActivation where Entrykey = '" + key + "'");
        }

        // a licence value set of the activation with values of both kinds (tblLicVal, and the older groups, parts and values)
        private static int AddLVS(int idActivation)
        {
            TestDb.Exec(cs, "insert into tblLicValueSet (LVSName, LVState) values ('backup', 0)");
            // The highest id is the set just inserted.
            int lvs = (int)Count("select max(idLicValueSet) as n from tblLicValueSet");
            // {0} is the set and {1} the activation; each LAST_INSERT_ID refers to the row
            // inserted just before, so the part belongs to the new group and the value to the new
            // part.
            TestDb.Exec(cs, string.Format(@"insert into tblLVSActivation (idxLicValueSet, idxWASActivation) values ({0}, {1});
insert into tblLicVal (idxLicValueSet, Grouptype, Parttype, LVToken, LVValue) values ({0}, 1, 1, 4, 'Licencee');
insert into tblLicValueGroup (idxLicValueSet, Grouptype) values ({0}, 1);
insert into tblLicValuePart (idxLicValueGroup, Parttype) values (LAST_INSERT_ID(), 1);
insert into tblLicValue (idxLicValuePart, LVToken, LVValue) values (LAST_INSERT_ID(), 4, 'Licencee');
insert into tblLVSActivationSlot (idxLicValueSet) values ({0});", lvs, idActivation));
            return lvs;
        }

        private static WSWorker NewWorker(string database)
        {
            // cs is set before the worker is made, and Activate's checks through cs show this is
            // the database the worker writes to.
            cs = TestConfig.NewDatabase(database);
            return new WSWorker();
        }

        [Fact]
        public void DeleteKeyRemovesTheActivationWithAllItsDataAndNothingElse()
        {
            WSWorker worker = NewWorker("as6_ib_delete_key");
            // KEY-OTHER gets its own set before the snapshot, so its rows must survive the delete.
            AddLVS(Activate(worker, "KEY-OTHER"));
            long[] before = Counts();

            int id = Activate(worker, "KEY-1");
            AddLVS(id);
            // Notice, customer link and usage data of KEY-1; the customer itself and the usage
            // section lie in no table of Tables.
            TestDb.Exec(cs, string.Format(@"insert into tblNotice (idxWASActivation, Text) values ({0}, 'called');
insert into tblCustomerInfo (CompanyName) values ('ACME');
insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (LAST_INSERT_ID(), {0});
insert into tblMDataSection (Projectname, MDSection, MDEntry) values ('SampleProject', 'Usage', 'Starts');
insert into tblMDataHead (idxWASActivation, MDKey) values ({0}, 'KEY-1');
insert into tblMData (idxMDataHead, idxMDataSection, iValue) select max(idMDataHead), max(idMDataSection), 3 from tblMDataHead, tblMDataSection;", id));

            Assert.True(LVSBO.DeleteKey(id.ToString(), cs));
            // Every table is back to its count before KEY-1, so all of KEY-1's rows went and none
            // of KEY-OTHER's.
            Assert.Equal(before, Counts());
            // The customer stays; only its link to the activation was removed.
            Assert.Equal(1L, Count("select count(*) as n from tblCustomerInfo"));
        }

        [Fact]
        public void DeleteKeyRefusesABadIdAndKeepsEverythingWhenADeleteFails()
        {
            WSWorker worker = NewWorker("as6_ib_delete_key_fails");
            int id = Activate(worker, "KEY-1");
            // An entry key instead of a numeric id is refused.
            Assert.False(LVSBO.DeleteKey("KEY-1", cs));

            // a request of the activation is also in the history of another activation: its delete fails
            int other = Activate(worker, "KEY-OTHER");
            // Copies the requests of the first activation into the history of the second.
            TestDb.Exec(cs, string.Format("insert into tblHistory (idxWASRequest, idxWASActivation) select idxWASRequest, {1} from tblWASRequestActivationLink where idxWASActivation = {0}", id, other));
            long[] before = Counts();
            Assert.False(LVSBO.DeleteKey(id.ToString(), cs));
            // After the failure no table has lost a row.
            Assert.Equal(before, Counts());
        }

        [Fact]
        public void DeleteLVSRemovesTheValueSetWithItsValuesAndKeepsTheActivation()
        {
            WSWorker worker = NewWorker("as6_ib_delete_lvs");
            int id = Activate(worker, "KEY-1");
            // The snapshot is taken before the set is added, so the counts after DeleteLVS must
            // match it.
            long[] before = Counts();
            int lvs = AddLVS(id);

            Assert.True(LVSBO.DeleteLVS(lvs.ToString(), cs));
            Assert.Equal(before, Counts());
            // The set's name is no id and is refused.
            Assert.False(LVSBO.DeleteLVS("backup", cs));
        }

        [Fact]
        public void SetLVSchangedStoresExactlyOneValueSetAndThrowsOtherwise()
        {
            WSWorker worker = NewWorker("as6_ib_lvs_changed");
            int lvs = AddLVS(Activate(worker, "KEY-1"));

            // A query reading exactly one set runs without exception.
            LVSBO.setLVSchanged("select * from tblLicValueSet where idLicValueSet = " + lvs, cs);
            // A query reading no set throws this message.
            Assert.Equal("Read not just one LicValueSet!",
                Assert.Throws<Exception>(() => LVSBO.setLVSchanged("select * from tblLicValueSet where idLicValueSet = 0", cs)).Message);
            // A query that cannot run throws a different message.
            Assert.Equal("Unable to read LicValueSet!",
                Assert.Throws<Exception>(() => LVSBO.setLVSchanged("select * from tblNoSuchTable", cs)).Message);
        }
    }
}
