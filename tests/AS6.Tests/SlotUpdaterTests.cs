/*
 * Checks SlotUpdater, which builds tblWASActivationSlot rows and tblWASRequestActivationLink rows
 * from the tblHistory entries of each activation. Each test starts from a fresh AS6 schema and
 * adds activations with AddActivationWithHistory. It deletes the tblVersion row 123, which
 * processSlotUpdate(true) writes when it goes live; while that row exists, the call processes
 * nothing and returns 0. The return value the tests expect is the number of activations handled.
 * After going live, processSlotUpdate(false) picks up only activations that have no links yet.
 */
using CaltaLia.NET;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // Slot migration: activation slots and request links built from tblHistory
    public class SlotUpdaterTests
    {
        /// <summary>
        /// Reads the column aliased n as a long, or -1 when no row comes back.
        /// </summary>
        private static long Value(string cs, string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        // an activation with one try: activation, reactivation and deactivation on host PC1, a refused call and a local error
        private static void AddActivationWithHistory(string cs, int idAct)
        {
            // Request ids are idAct * 10 + 1 to 5, so activation 1 uses 11 to 15 and activation 2
            // uses 21 to 25, with no overlap.
            int r = idAct * 10;
            TestDb.Exec(cs, string.Format(@"
INSERT INTO tblWASActivation (idWASActivation, Projectname, ModuleID, Entrykey, Tries, MaxTries) VALUES ({0}, 'P', 'M', 'K{0}', 1, 1);
INSERT INTO tblWASRequest (idWASRequest, Projectname, Requesttype, Result, Hostname, Hosttype, IsReactivation) VALUES
  ({1}+1, 'P', 2, 0, 'PC1', 0, 0), ({1}+2, 'P', 2, 0, 'PC1', 0, 1), ({1}+3, 'P', 22, 0, 'PC1', 0, 0), ({1}+4, 'P', 2, 3010, 'PC2', 0, 0), ({1}+5, 'P', 4, 0, 'PC1', 0, 0);
INSERT INTO tblHistory (idxWASRequest, idxWASActivation, Try, Result, Active) VALUES
  ({1}+1, {0}, 1, 0, 1), ({1}+2, {0}, 1, 0, 1), ({1}+3, {0}, 1, 0, 0), ({1}+4, {0}, 1, 3010, 0), ({1}+5, {0}, 1, 101, 0);", idAct, r));
        }

        [Fact]
        public void GoingLiveGivesEachActivationItsSlotsAndLinksAllItsRequests()
        {
            string cs = TestDb.Create("as6_slots");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            AddActivationWithHistory(cs, 1);
            TestDb.Exec(cs, "DELETE FROM tblVersion WHERE VersionNo = 123");

            // One activation is handled.
            Assert.Equal(1, new SlotUpdater(cs).processSlotUpdate(true));

            // Only PC1 gets a slot; PC2's call was refused with 3010.
            Assert.Equal(1L, Value(cs, "select count(*) as n from tblWASActivationSlot where idxWASActivation = 1"));
            Assert.Equal(1L, Value(cs, "select NoOfReactivations as n from tblWASActivationSlot where Hostname = 'PC1'"));
            // Request 13, the type-22 request with Active 0 in its history, is the last
            // deactivation.
            Assert.Equal(13L, Value(cs, "select idxRequestOfLastDeactivation as n from tblWASActivationSlot where Hostname = 'PC1'"));
            // Requests 11, 12 and 13 are linked to the PC1 slot; 14 and 15 are linked without a
            // slot.
            Assert.Equal(3L, Value(cs, "select count(*) as n from tblWASRequestActivationLink where idxWASActivationSlot is not null"));
            Assert.Equal(2L, Value(cs, "select count(*) as n from tblWASRequestActivationLink where idxWASActivationSlot is null"));
            // Request 15 was inserted with Result 0 and a history result of 101, and it must end
            // up with 3022.
            Assert.Equal(3022L, Value(cs, "select Result as n from tblWASRequest where idWASRequest = 15"));   // local error
            Assert.Equal(1L, Value(cs, "select InternalTag as n from tblWASActivation where idWASActivation = 1"));
            // The version row is written again, so a further live run would do nothing.
            Assert.Equal(1L, Value(cs, "select count(*) as n from tblVersion where VersionNo = 123"));

            AddActivationWithHistory(cs, 2);
            // InternalTag -11 and the removed version row must not stop the rerun from handling
            // activation 2.
            TestDb.Exec(cs, "UPDATE tblWASActivation SET InternalTag = -11 WHERE idWASActivation = 2; DELETE FROM tblVersion WHERE VersionNo = 123");   // left locked by an interrupted run
            Assert.Equal(1, new SlotUpdater(cs).processSlotUpdate(true));
            Assert.Equal(1L, Value(cs, "select count(*) as n from tblWASActivationSlot where idxWASActivation = 2"));
        }

        [Fact]
        public void AfterGoingLiveOnlyActivationsWithoutLinksAreProcessed()
        {
            string cs = TestDb.Create("as6_slots_later");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            AddActivationWithHistory(cs, 1);
            TestDb.Exec(cs, "DELETE FROM tblVersion WHERE VersionNo = 123");
            Assert.Equal(1, new SlotUpdater(cs).processSlotUpdate(true));
            Assert.Equal(0, new SlotUpdater(cs).processSlotUpdate(true));   // already live

            AddActivationWithHistory(cs, 2);
            // Only activation 2, which has no links yet, is handled; activation 1 keeps its single
            // slot, and all five of activation 2's requests are linked.
            Assert.Equal(1, new SlotUpdater(cs).processSlotUpdate(false));

            Assert.Equal(1L, Value(cs, "select count(*) as n from tblWASActivationSlot where idxWASActivation = 1"));
            Assert.Equal(1L, Value(cs, "select count(*) as n from tblWASActivationSlot where idxWASActivation = 2"));
            Assert.Equal(5L, Value(cs, "select count(*) as n from tblWASRequestActivationLink where idxWASActivation = 2"));
        }
    }
}
