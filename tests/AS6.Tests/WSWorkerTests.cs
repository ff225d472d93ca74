using System;
using System.IO;
using System.Reflection;
using CaltaLia.NET;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The calls of the web service through one WSWorker, as the service calls it (client IP, request id, system type),
    // on the schema of DatabaseUpdater and the shipped example project
    [Collection("ASConfiguration")]
    public class WSWorkerTests
    {
        private const string Ip = "127.0.0.1";
        /// <summary>
        /// Connection string of the current test's database; it is static and set by NewWorker, so
        /// it always points to the database created last.
        /// </summary>
        private static string cs;

        private static WSWorker NewWorker(string database)
        {
            cs = TestConfig.NewDatabase(database);
            return new WSWorker();
        }

        private static long Value(string sql)
        {
            // Reads the column aliased n from the query's result, which is why every query here
            // names its count or value n; -1 is the fallback value passed to getLongByQuery.
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        // the ticket and the request of a client of the example project, as a protected client sends them
        internal static string ClientTicket()
        {
            // The ticket is computed from sTicketKey1, sCallTicketKey2 and sTicketKey3 joined in
            // that order.
            return SWUtil.getTicket(WSWorker.sTicketKey1 + WSWorker.sCallTicketKey2 + WSWorker.sTicketKey3);
        }

        internal static LPAdvRequest Request(int requesttype, string key, string instcodes)
        {
            // Host, customer and client version are fixed; tests change the fields they need on
            // the returned object.
            return new LPAdvRequest
            {
                Projectname = "SampleProject", Modulename = "SAMPLE", EntryKey = key, InstCodes = instcodes, Requesttype = requesttype,
                Hostname = "PC1", Customername = "Customer", LPVersion = "Test:1.0", Ticket = ClientTicket()
            };
        }

        private static LPAdvResult Activate(WSWorker worker, string key, string instcodes)
        {
            // Request type 2 with the true flag and system type 0; only the key and the instcodes
            // vary.
            return worker.AdvActivateModule(Request(2, key, instcodes), Ip, true, "req", 0);
        }

        [Fact]
        public void ActivationReturnsKeysStoresItAndRecognisesTheSameMachineAgain()
        {
            WSWorker worker = NewWorker("as6_ws_activate");
            // Two instcodes separated by ';' give two rows each in tblInstcode and tblAnswer,
            // while each of the other tables gets one row for the single request.
            LPAdvResult result = Activate(worker, "KEY-1", "1A2B3C4D;5E6F7A8B");

            Assert.Equal(0, result.Returncode);
            // The returned keys end with the module id after a ';'.
            Assert.EndsWith(";SAMPLE", result.Keys);
            // Ack is the id of the tblToAcknowledge row waiting for confirmation; the ASReq test
            // looks that row up by this id.
            Assert.True(result.Ack > 0);
            // A key in good standing gets a real ticket instead of the ###ABUSED### marker.
            Assert.NotEqual("###ABUSED###", result.Ticket);
            foreach (string table in new[] { "tblWASRequest", "tblWASActivation", "tblWASActivationSlot", "tblWASRequestActivationLink", "tblToAcknowledge" })
            {
                Assert.Equal(1L, Value("select count(*) as n from " + table));
            }
            Assert.Equal(2L, Value("select count(*) as n from tblInstcode"));
            Assert.Equal(2L, Value("select count(*) as n from tblAnswer"));

            // the same machine through the older ActivateModule: a reactivation of the one try; another machine: key already used
            LPRequest again = new LPRequest { Projectname = "SampleProject", Modulename = "SAMPLE", EntryKey = "KEY-1", InstCodes = "1A2B3C4D;5E6F7A8B", Requesttype = 2, Ticket = ClientTicket() };
            // The older LPRequest carries no host or customer, and ActivateModule takes no flag;
            // the same instcodes make this a reactivation, with state 2 and Tries still 1.
            LPAdvResult reactivated = worker.ActivateModule(again, Ip, "req", 0);
            Assert.Equal(0, reactivated.Returncode);
            Assert.Equal(2, reactivated.NewWebActivationState);
            // Adding +0 makes MySQL return the flag as a number that getLongByQuery can read.
            Assert.Equal(1L, Value("select IsReactivation+0 as n from tblWASRequest order by idWASRequest desc limit 1"));
            Assert.Equal(1L, Value("select Tries as n from tblWASActivation"));
            // Different instcodes on the same key give 3010, the code of the key-already-used
            // text.
            Assert.Equal(3010, Activate(worker, "KEY-1", "99999999;88888888").Returncode);
        }

        [Fact]
        public void EachRequestTypeGivesItsAnswerAndBadRequestsTheirReturnCode()
        {
            WSWorker worker = NewWorker("as6_ws_types");
            Assert.Equal(0, Activate(worker, "KEY-1", "1A2B3C4D;5E6F7A8B").Returncode);

            // Type 41 answers with a NextValidation date in ISO form.
            LPAdvResult check = worker.AdvActivateModule(Request(41, "KEY-1", "1A2B3C4D;5E6F7A8B"), Ip, true, "req", 0);
            Assert.Equal(0, check.Returncode);
            Assert.True(SWUtil.isISODate(check.NextValidation));
            Assert.Equal(0, worker.AdvActivateModule(Request(4, "KEY-1", "1A2B3C4D;5E6F7A8B"), Ip, true, "req", 0).Returncode);
            // Type 31 with the system key SYSTEM-1 and no instcodes returns licence data that
            // contains the project name.
            Assert.Contains("<ProjectName>SampleProject</ProjectName>", worker.AdvActivateModule(Request(31, "SYSTEM-1", ""), Ip, true, "req", 0).licData);
            // Type 51 with a second key returns the text Standard edition as licData.
            Assert.Equal("Standard edition", worker.AdvActivateModule(Request(51, "KEY-2", "1A2B3C4D"), Ip, true, "req", 0).licData);

            // deactivations from the same machine free the slots of the module (type 22) and of the licence type 4 registered (type 5)
            Assert.Equal(0, worker.AdvActivateModule(Request(22, "KEY-1", "1A2B3C4D;5E6F7A8B"), Ip, true, "req", 0).Returncode);
            Assert.Equal(0, worker.AdvActivateModule(Request(5, "KEY-1", "1A2B3C4D;5E6F7A8B"), Ip, true, "req", 0).Returncode);
            // Active <> 0 counts any non-zero flag, so 0 means no slot of KEY-1 is still in use.
            Assert.Equal(0L, Value("select count(*) as n from tblWASActivationSlot s join tblWASActivation a on s.idxWASActivation = a.idWASActivation where a.Entrykey = 'KEY-1' and s.Active <> 0"));
            // Type 5 for a key that was never activated gives 3015.
            Assert.Equal(3015, worker.AdvActivateModule(Request(5, "KEY-9", ""), Ip, true, "req", 0).Returncode);

            // Each bad request has its own code: type 7 gives 3007, an unknown project 3011, an
            // empty key 3003 and an empty ticket 3014.
            Assert.Equal(3007, worker.AdvActivateModule(Request(7, "KEY-1", ""), Ip, true, "req", 0).Returncode);
            LPAdvRequest unknown = Request(2, "KEY-1", "");
            unknown.Projectname = "Unknown";
            Assert.Equal(3011, worker.AdvActivateModule(unknown, Ip, true, "req", 0).Returncode);
            Assert.Equal(3003, worker.AdvActivateModule(Request(2, "", ""), Ip, true, "req", 0).Returncode);
            LPAdvRequest noTicket = Request(2, "KEY-1", "");
            noTicket.Ticket = "";
            Assert.Equal(3014, worker.AdvActivateModule(noTicket, Ip, true, "req", 0).Returncode);
        }

        [Fact]
        public void AfterADeactivationAnotherSystemTakesTheFreedSlotAndIsReactivatedThere()
        {
            WSWorker worker = NewWorker("as6_ws_move");
            Assert.Equal(0, Activate(worker, "KEY-1", "1A2B3C4D;5E6F7A8B").Returncode);
            // The first machine activates and then deactivates with type 22, which frees its slot.
            Assert.Equal(0, worker.AdvActivateModule(Request(22, "KEY-1", "1A2B3C4D;5E6F7A8B"), Ip, true, "req", 0).Returncode);

            // the activation's MaxTries is NULL: the project's limit counts
            Assert.Equal(0, Activate(worker, "KEY-1", "99999999;88888888").Returncode);
            // Only the new machine's slot is active after it takes the freed slot.
            Assert.Equal(1L, Value("select count(*) as n from tblWASActivationSlot where Active <> 0"));
            // The same machine activating again counts as a reactivation on that slot, not as a
            // new try.
            Assert.Equal(0, Activate(worker, "KEY-1", "99999999;88888888").Returncode);
            Assert.Equal(1L, Value("select IsReactivation+0 as n from tblWASRequest order by idWASRequest desc limit 1"));
        }

        [Fact]
        public void ALockedKeyIsRefusedAndAnAbusedOneGetsNoRealTicket()
        {
            WSWorker worker = NewWorker("as6_ws_locked");
            Assert.Equal(0, Activate(worker, "KEY-1", "1A2B3C4D").Returncode);

            // Setting IsLocked directly in the table makes the next activation fail with 3018.
            TestDb.Exec(cs, "update tblWASActivation set IsLocked = 1");
            Assert.Equal(3018, Activate(worker, "KEY-1", "1A2B3C4D").Returncode);

            // An abused key that is not locked still activates with return code 0, but gets the
            // ###ABUSED### marker as its ticket.
            TestDb.Exec(cs, "update tblWASActivation set IsLocked = 0, IsAbused = 1");
            LPAdvResult abused = Activate(worker, "KEY-1", "1A2B3C4D");
            Assert.Equal(0, abused.Returncode);
            Assert.Equal("###ABUSED###", abused.Ticket);
        }

        [Fact]
        public void AcknowledgeKeepsOrRollsBackTheAnswerAndOldAnswersAreRolledBack()
        {
            WSWorker worker = NewWorker("as6_ws_ack");
            // The Ack of the KEY-OK activation is confirmed with true, the Ack of KEY-NOK refused
            // with false, and an Ack id with no row gives 3014.
            Assert.Equal(0, worker.Acknowledge(Ip, "", Activate(worker, "KEY-OK", "1A2B3C4D").Ack, true, "req"));
            Assert.Equal(0, worker.Acknowledge(Ip, "", Activate(worker, "KEY-NOK", "1A2B3C4D").Ack, false, "req"));
            Assert.Equal(3014, worker.Acknowledge(Ip, "", 999, true, "req"));

            Activate(worker, "KEY-OLD", "1A2B3C4D");
            // Moving Created back three minutes makes the pending KEY-OLD answer old enough for
            // rollbackAllAcknowledges to undo.
            TestDb.Exec(cs, "update tblToAcknowledge set Created = NOW() - INTERVAL 3 MINUTE");
            Assert.Equal(0, worker.rollbackAllAcknowledges(cs));

            // Only KEY-OK keeps its activation: the refused answer and the old answer are both
            // rolled back, which leaves no pending row and two requests with result 3023.
            Assert.Equal(1L, Value("select count(*) as n from tblWASActivation"));
            Assert.Equal(1L, Value("select count(*) as n from tblWASActivation where Entrykey = 'KEY-OK'"));
            Assert.Equal(0L, Value("select count(*) as n from tblToAcknowledge"));
            Assert.Equal(2L, Value("select count(*) as n from tblWASRequest where Result = 3023"));
        }

        [Fact]
        public void ChkLicAnswersTheLicenceInfoOfAKey()
        {
            WSWorker worker = NewWorker("as6_ws_chklic");
            // On success ChkLic returns the return code and the licence text joined by ':',
            // otherwise only the code: a second system on the same key gives 3010 and an unknown
            // project 3011.
            Assert.Equal("0:Standard edition", worker.ChkLic("SampleProject", 715, "KEY-1", "SYSTEM-1", "Customer", "a@b.example", "1.0", Ip, "PC1", "req"));
            Assert.Equal("3010", worker.ChkLic("SampleProject", 715, "KEY-1", "SYSTEM-2", "Customer", "a@b.example", "1.0", Ip, "PC2", "req"));
            Assert.Equal("3011", worker.ChkLic("Unknown", 715, "KEY-1", "SYSTEM-1", "Customer", "a@b.example", "1.0", Ip, "PC1", "req"));
        }

        [Fact]
        public void AnUploadedLicenceValueSetIsDownloadedAgain()
        {
            WSWorker worker = NewWorker("as6_ws_lvs");
            Activate(worker, "KEY-1", "1A2B3C4D");
            // The fields are joined with NUL characters; the download is later compared with this
            // string minus its last field.
            string transport = string.Join("\0", "$$$PL#$$$", "1", "Licencee", "$$$PM#$$$", "MID", "SAMPLE", "SAMPLE--3", "5", "$$$X#$$$");
            LPAdvRequest upload = Request(0, "KEY-1", "");
            upload.ActivationKeytype = 2;
            upload.LVSName = "backup";
            // The transport is base64-encoded and then encrypted with the same key string that
            // decrypts the download.
            upload.LicData = PelteLin64.encryptBase64(PelteLin64.encode64(transport), "ENCRYPTION_KEY_PLACEHOLDER");
            Assert.Equal(0, worker.UploadLic(upload, Ip, "req", 0));
            // Polls LVState every 100 ms, at most 100 times (about ten seconds), until it reads 0,
            // and only then downloads.
            for (int i = 0; i < 100 && Value("select LVState as n from tblLicValueSet") != 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            LPAdvResult download = worker.DownloadLic(upload, Ip, "req", 0);
            Assert.Equal(0, download.Returncode);
            string values = PelteLin64.decode64(PelteLin64.decryptBase64(download.licData, "ENCRYPTION_KEY_PLACEHOLDER"));
            // The downloaded values begin with every uploaded field except the last.
            Assert.StartsWith(transport.Substring(0, transport.Length - "$$$X#$$$".Length), values);
            // The upload is logged as a request marked Uploaded under the set name backup.
            Assert.Equal(1L, Value("select count(*) as n from tblWASRequest where Uploaded = 1 and LVSName = 'backup'"));

            upload.EntryKey = "KEY-NONE";
            // Uploading for a key without an activation gives 3015.
            Assert.Equal(3015, worker.UploadLic(upload, Ip, "req", 0));
        }

        [Fact]
        public void CustomerInfoIsStoredForTheActivationAndOverwrittenWithNewValues()
        {
            WSWorker worker = NewWorker("as6_ws_customer");
            Activate(worker, "KEY-1", "1A2B3C4D");
            LPCustomerinfo customer = new LPCustomerinfo { Projectname = "SampleProject", EntryKey = "KEY-1", CompanyName = "ACME", City = "Town", Ticket = ClientTicket() };
            Assert.Equal(0, worker.SendCustomerinfo(customer, "req", true));
            customer.City = "City";
            customer.CompanyName = "";
            // The second send changes City and sends an empty CompanyName; the query shows the
            // name stays ACME, City becomes City, and one customer row stays linked.
            Assert.Equal(0, worker.SendCustomerinfo(customer, "req", true));

            Assert.Equal(1L, Value("select count(*) as n from tblCustomerInfo c join tblCustomerInfoWASActivation l on l.idxCustomerInfo = c.idCustomerInfo where c.CompanyName = 'ACME' and c.City = 'City'"));
            customer.Projectname = "Unknown";
            // An unknown project gives 3006 for customer info.
            Assert.Equal(3006, worker.SendCustomerinfo(customer, "req", true));
        }

        // ASReq: the client packs its call with the project's ASRPs code (Win: 715, Mac: 101); the server's own licence refuses it (it stays in force)
        private static string Pack(int ctype, string rtype, params string[] tokensAndValues)
        {
            ASRPs call = new ASRPs { Requesttype = rtype, RPW = "ClientPassword" };
            // Tokens and values come in pairs, so tokensAndValues must have an even length.
            for (int i = 0; i < tokensAndValues.Length; i += 2)
            {
                call.setParam(tokensAndValues[i], tokensAndValues[i + 1]);
            }
            if (ctype == 715)
            {
                // For call type 715 the call is encoded with a key that getWinPw4 derives from the
                // project password.
                return call.getAsEncodedString(LPUtils.getWinPw4("SampleProjectPassword"));
            }
            // For the other type the private getTicket result is read by reflection, joined with
            // the XML between fixed separators, and coded with getMacPw3 of the project password.
            string ticket = (string)typeof(ASRPs).GetMethod("getTicket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(call, null);
            return LPUtils.codeStringForMac("Mac##*#+" + ticket + "#++#*#" + call.buildXML(), LPUtils.getMacPw3("SampleProjectPassword"));
        }

        // behind the licence check, as WSWorker.ASReq goes on: unpack with the project and hand on to the Call* class of the request type
        private static string CallBehindLicenceCheck(WSWorker worker, int ctype, string method, string parms, params object[] more)
        {
            // The ASRPs is built for the call type and SampleProject, and it must unpack the
            // packed string with result 0 before the call can go on.
            ASRPs asrps = new ASRPs(ctype, ASConfiguration.Projects.findProject("SampleProject"));
            Assert.Equal(0, asrps.unpackParams(parms));
            // The private methods take asrps, the call type, the IP and the request id, followed
            // by the extras that some of them need, such as request type 21 or the project name
            // and main module id.
            object[] args = new object[] { asrps, ctype, Ip, "req" };
            Array.Resize(ref args, 4 + more.Length);
            more.CopyTo(args, 4);
            string packed = (string)typeof(WSWorker).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(worker, args);
            // The answers come back encoded with the client password, by the Win routine for 715
            // and by the Mac routine otherwise.
            return ctype == 715 ? LPUtils.decodeStringForWin(packed, LPUtils.getWinPw4("ClientPassword")) : LPUtils.decodeStringForMac(packed, LPUtils.getMacPw3("ClientPassword"));
        }

        private static string Token(string result, string token)
        {
            // Takes the text after the token's opening Rs tag up to the next </Rs>.
            return SWUtil.getStrUpTo(SWUtil.getStrFrom(result, "<Rs Tk=\"" + token + "\">", ""), "</Rs>", "");
        }

        [Fact]
        public void ASReqIsRefusedByTheServerLicenceAndBehindItTheCallsAnswer()
        {
            WSWorker worker = NewWorker("as6_ws_asreq");
            string[] module = { "PN", "SampleProject", "MID", "SAMPLE", "EK", "KEY-1", "IC", "1A2B3C4D", "HN", "MAC1", "ACM", "0" };
            // The public ASReq answers the activation with an empty string, because the server's
            // own licence refuses it.
            Assert.Equal("", worker.ASReq("SampleProject", 715, Pack(715, "ActivateModule", module), Ip, "req"));

            // The system id is coded with the project's Mac password before it goes in as SID.
            string sid = LPUtils.codeStringForMac("SYSTEM-1", LPUtils.getMacPw3("SampleProjectPassword"));
            string init = CallBehindLicenceCheck(worker, 101, "ASReq_InitLic", Pack(101, "InitLic_Mac", "PN", "SampleProject", "SID", sid));
            Assert.Equal("0", Token(init, "RC"));
            // The LF token holds licence data coded with getMacPw2 of the client password.
            Assert.Contains("<ProjectName>SampleProject</ProjectName>", LPUtils.decodeStringForMac(Token(init, "LF"), LPUtils.getMacPw2("ClientPassword")));

            Assert.Equal(0, worker.AdvActivateModule(Request(51, "KEY-1", "1A2B3C4D"), Ip, true, "req", 0).Returncode);    // same key, other module
            // Request type 21 is passed to ASReq_CheckModule as the extra argument.
            string activated = CallBehindLicenceCheck(worker, 715, "ASReq_CheckModule", Pack(715, "ActivateModule", module), 21);
            Assert.Equal("0", Token(activated, "RC"));
            Assert.EndsWith(";SAMPLE", Token(activated, "KY"));
            string ack = Token(activated, "ACK");
            // The ACK from the activation is confirmed with S set to yes; afterwards its
            // tblToAcknowledge row is gone.
            Assert.Equal("0", Token(CallBehindLicenceCheck(worker, 715, "ASReq_Ack", Pack(715, "Ack", "ACK", ack, "S", "yes")), "RC"));
            Assert.Equal("0", Token(CallBehindLicenceCheck(worker, 715, "ASReq_SendCustomerinfo", Pack(715, "SendCustomerinfo", "PN", "SampleProject", "EK", "KEY-1", "CN", "ACME", "CTY", "Town")), "RC"));
            // The MData holds one value of type i, 3 under Usage and Starts, which is stored as
            // iValue 3 for the SAMPLE activation.
            Assert.Equal("0", Token(CallBehindLicenceCheck(worker, 715, "ASReq_SendMData", Pack(715, "SendMData", "PRJ", "SampleProject", "SN", "KEY-1", "ANO", "0",
                "MDATA", "<MDs><MD t=\"i\" sec=\"Usage\" et=\"Starts\">3</MD></MDs>"), "SampleProject", ASConfiguration.Projects.findProject("SampleProject").MainModuleID), "RC"));
            Assert.Equal("0", Token(CallBehindLicenceCheck(worker, 715, "ASReq_DeactivateModule", Pack(715, "DeactivateModule", module)), "RC"));

            Assert.Equal(0L, Value("select count(*) as n from tblToAcknowledge where idToAcknowledge = " + ack));
            // SendCustomerinfo stores the customer once for each of the two activations of KEY-1.
            Assert.Equal(2L, Value("select count(*) as n from tblCustomerInfo where CompanyName = 'ACME' and City = 'Town'"));   // one per activation of the key
            Assert.Equal(3L, Value("select iValue as n from tblMData d join tblMDataHead h on d.idxMDataHead = h.idMDataHead join tblWASActivation a on h.idxWASActivation = a.idWASActivation where a.ModuleID = 'SAMPLE'"));
            // After DeactivateModule, the slot of the activation with Keytype 2 reads inactive.
            Assert.Equal(0L, Value("select Active+0 as n from tblWASActivationSlot where idxWASActivation = (select idWASActivation from tblWASActivation where Keytype = 2)"));
        }

        [Fact]
        public void VersionRefreshAndTestConfigurationReport()
        {
            WSWorker worker = NewWorker("as6_ws_diag");
            // A minimal log4net configuration is written as log.config before the diagnostic
            // calls.
            File.WriteAllText(Path.Combine(TestConfig.BaseDir, "log.config"), "<log4net/>");
            // Version returns the full name of the assembly that holds WSWorker.
            Assert.Equal(typeof(WSWorker).Assembly.GetName().FullName, worker.Version(true, "req"));
            Assert.Equal(0, worker.Refresh("req"));

            // The report must show the version check, the two keys created for WebActivation 2,
            // and end with the message that no problem was found.
            string report = worker.TestConfiguration("SampleProject", "SAMPLE", "req");
            Assert.Contains("Version(60034)...ok", report);
            Assert.Contains("successful: Set WebActivation to 2. Created 2 keys", report);
            Assert.EndsWith("No problem recognized at testing configuration. Continue with further setup tests.", report);
        }
    }
}
