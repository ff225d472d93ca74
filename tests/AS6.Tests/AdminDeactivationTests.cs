/*
 * Tests for two ways an administrator frees a licence: deactivateSlotByGUI on a given activation
 * and slot, and AdvActivateModule fed with a stored request rebuilt under another request type in
 * the name of admin. Each test starts from WorkerWithActivatedKey, which makes a fresh database,
 * keeps its connection string in the static cs and lets a client activate KEY-1 once. The
 * unfiltered queries below rely on that single activation and its slot. The assertions read single
 * values back through Value. The static cs is shared by all tests of the class, which works
 * because xUnit runs the tests of one collection one after another.
 */
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The admin GUI deactivates a slot of an activation, or re-runs a stored client request as a deactivation in the name of its user,
    // through the WSWorker of the web service, on keys a client activated before
    [Collection("ASConfiguration")]
    public class AdminDeactivationTests
    {
        private const string Ip = "10.0.0.9";
        private static string cs;

        /// <summary>
        /// Reads the column aliased n from the query's result on the current test database; every
        /// query in this class names its value n.
        /// </summary>
        private static long Value(string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        // a worker on a new database with the shipped example project, and the key activated (request type 2 module, 4 licence) by a client
        private static WSWorker WorkerWithActivatedKey(string database, int requesttype)
        {
            // Replaces cs with the new database's connection string, so Value reads the database
            // this test works on.
            cs = TestConfig.NewDatabase(database);
            WSWorker worker = new WSWorker();
            // The client call carries two instcodes separated by ';', which is why the re-run
            // later stores two instcodes; return code 0 must hold before any admin action is
            // tried.
            Assert.Equal(0, worker.AdvActivateModule(WSWorkerTests.Request(requesttype, "KEY-1", "1A2B3C4D;5E6F7A8B"), "127.0.0.1", true, "req", 0).Returncode);
            return worker;
        }

        [Fact]
        public void ASlotDeactivatedByTheGUIIsFreedAndProtocolledAsTheUsersRequest()
        {
            WSWorker worker = WorkerWithActivatedKey("as6_ia_gui_slot", 2);
            // With one activation and one slot in the database, the unfiltered selects return
            // their ids.
            int act = (int)Value("select idWASActivation as n from tblWASActivation");
            int slot = (int)Value("select idWASActivationSlot as n from tblWASActivationSlot");

            Assert.Equal(0, worker.deactivateSlotByGUI(Ip, act, slot, "admin"));

            // Freeing the only slot brings the activation's Tries down to 0.
            Assert.Equal(0L, Value("select Tries as n from tblWASActivation"));
            // Adding 0 makes MySQL return Active as a number; 0 means the slot is no longer
            // active.
            Assert.Equal(0L, Value("select Active+0 as n from tblWASActivationSlot"));
            // The GUI writes its own request of type 11, with caller type User, the admin's name,
            // the given IP and the slot id in RunNo; this finds its id.
            long req = Value("select idWASRequest as n from tblWASRequest where Requesttype = 11 and CallerType = 'User' and Username = 'admin' and IPAddress = '" + Ip + "' and RunNo = " + slot);
            // The slot records that request as the one that last deactivated it.
            Assert.Equal(req, Value("select idxRequestOfLastDeactivation as n from tblWASActivationSlot"));
            // Exactly one link row ties the new request to both the activation and the slot.
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequestActivationLink where idxWASRequest = " + req + " and idxWASActivation = " + act + " and idxWASActivationSlot = " + slot));
        }

        [Fact]
        public void APseudoSlotIsRemovedByDecreasingTheTriesAndNothingElseCanBeDeactivated()
        {
            WSWorker worker = WorkerWithActivatedKey("as6_ia_gui_pseudo", 2);
            int act = (int)Value("select idWASActivation as n from tblWASActivation");
            int slot = (int)Value("select idWASActivationSlot as n from tblWASActivationSlot");
            // one try more than active slots, as an activation brought over from ActivationServer 5 has
            TestDb.Exec(cs, "update tblWASActivation set Tries = 2");

            // Slot id 0 addresses the pseudo-slot: Tries drops from 2 to 1 while the real slot
            // stays active.
            Assert.Equal(0, worker.deactivateSlotByGUI(Ip, act, 0, "admin"));
            Assert.Equal(1L, Value("select Tries as n from tblWASActivation"));
            Assert.Equal(1L, Value("select Active+0 as n from tblWASActivationSlot"));
            // The pseudo-slot's request carries RunNo 0 and its link row has no slot.
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequestActivationLink l join tblWASRequest r on r.idWASRequest = l.idxWASRequest where r.Requesttype = 11 and r.RunNo = 0 and l.idxWASActivationSlot is null"));

            // no pseudo-slot left, a slot that is not active, one of another activation, an activation that does not exist
            Assert.Equal(3030, worker.deactivateSlotByGUI(Ip, act, 0, "admin"));
            // Each refused case returns 3030; the slot is set inactive here and made active again
            // below, so the following calls fail only on the activation id.
            TestDb.Exec(cs, "update tblWASActivationSlot set Active = 0");
            Assert.Equal(3030, worker.deactivateSlotByGUI(Ip, act, slot, "admin"));
            TestDb.Exec(cs, "update tblWASActivationSlot set Active = 1");
            Assert.Equal(3030, worker.deactivateSlotByGUI(Ip, act + 1, slot, "admin"));
            Assert.Equal(3030, worker.deactivateSlotByGUI(Ip, act + 1, 0, "admin"));
            // None of the refused calls changed Tries or stored another type 11 request.
            Assert.Equal(1L, Value("select Tries as n from tblWASActivation"));
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequest where Requesttype = 11"));
        }

        // the stored request of the activation, built again as a client request of the given type and handed to the worker by the GUI's user
        private static LPAdvResult ReRunByGUI(WSWorker worker, int requesttype, bool loadInstcodes)
        {
            // The first stored request that is not of the GUI's type 11 is the client's activation
            // request.
            ASRequestBO stored = new ASRequestBO();
            using (MySqlConnection con = new MySqlConnection(cs))
            {
                stored.request = new ASRequestService(con).LoadByQuery("select * from tblWASRequest where Requesttype <> 11 order by idWASRequest limit 1")[0];
                // Instcodes are loaded from tblInstcode only when asked; the licence test re-runs
                // without them.
                if (loadInstcodes)
                {
                    Assert.True(stored.LoadInstcodes(new ASInstCodeService(con)));
                }
            }
            // Unlike the client call in WorkerWithActivatedKey, this passes the test Ip, false for
            // the flag after it, and admin as user name.
            return worker.AdvActivateModule(stored.buildLPAdvResult(requesttype, cs), Ip, false, "req", 0, string.Empty, "admin", 0, false);
        }

        [Fact]
        public void AStoredRequestReRunByTheGUIDeactivatesTheModuleInTheUsersName()
        {
            WSWorker worker = WorkerWithActivatedKey("as6_ia_gui_rerun", 2);

            Assert.Equal(0, ReRunByGUI(worker, 22, true).Returncode);

            // The re-run's request is the newest one stored.
            long req = Value("select max(idWASRequest) as n from tblWASRequest");
            // It keeps type 22, records admin in DeactivatedBy, has a value in Deactivated, and
            // carries the GUI's IP.
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequest where Requesttype = 22 and DeactivatedBy = 'admin' and Deactivated is not null and IPAddress = '" + Ip + "' and idWASRequest = " + req));
            // Both instcodes of the original request are stored again for the new request.
            Assert.Equal(2L, Value("select count(*) as n from tblInstcode where idxWASRequest = " + req));
            Assert.Equal(0L, Value("select Active+0 as n from tblWASActivationSlot where idxRequestOfLastDeactivation = " + req));
            Assert.Equal(0L, Value("select Tries as n from tblWASActivation"));
            // Nothing is left to acknowledge for this request.
            Assert.Equal(0L, Value("select count(*) as n from tblToAcknowledge where idxWASRequest = " + req));
        }

        [Fact]
        public void ALicenceReRunByTheGUIIsDeactivatedWithTheInstcodesLoadedByTheRequest()
        {
            // Here the client activated a licence (request type 4) rather than a module.
            WSWorker worker = WorkerWithActivatedKey("as6_ia_gui_licence", 4);

            // The re-run as type 5 goes without loaded instcodes.
            Assert.Equal(0, ReRunByGUI(worker, 5, false).Returncode);

            long req = Value("select max(idWASRequest) as n from tblWASRequest");
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequest where Requesttype = 5 and DeactivatedBy = 'admin' and idWASRequest = " + req));
            // The slot of the activation with Keytype 3 was deactivated by this request.
            Assert.Equal(0L, Value("select Active+0 as n from tblWASActivationSlot s join tblWASActivation a on a.idWASActivation = s.idxWASActivation where a.Keytype = 3 and s.idxRequestOfLastDeactivation = " + req));
        }
    }
}
