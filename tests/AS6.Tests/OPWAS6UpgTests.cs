using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CaltaLia.NET;
using ProgressMadeEvent;
using SelvaLix.Impl;
using WAS2MySqlPll;
using Xunit;

namespace AS6.Tests
{
    /// <summary>
    /// An ActivationServer 5 ("WAS") database as on MS SQL Server: the tables of DatabaseUpdater's base schema (bit for
    /// boolean, no auto-increments) with two projects, activations, their requests and history, in MariaDB behind the MS SQL stand-in.
    /// </summary>
    public sealed class AS5Source : IDisposable
    {
        public readonly string Cs = TestDb.Create("as6_g_was");
        public readonly MssqlStandInProcess StandIn;

        public AS5Source()
        {
            string code = File.ReadAllText(Path.Combine(TestConfig.RepoDir, "001_ASLib", "src", "SelvaLix", "Impl", "DatabaseUpdater.cs"));
            int start = code.IndexOf("CREATE TABLE tblAccessList");
            // The base schema is cut from the text of DatabaseUpdater.cs, from "CREATE TABLE
            // tblAccessList" up to "CREATE VIEW vCustomer". If either marker is missing, IndexOf
            // gives -1 and Substring throws. Replacing boolean with bit and dropping
            // AUTO_INCREMENT makes the tables look like the MS SQL source, so the inserts below
            // set every id themselves.
            TestDb.Exec(Cs, code.Substring(start, code.IndexOf("CREATE VIEW vCustomer") - start).Replace("boolean", "bit").Replace("AUTO_INCREMENT", ""));
            // These are 14 rows (1 version, 1 user, 2 projects, 2 activations, 4 requests, 4
            // history rows). The run and check tests expect exactly that total, so adding a row
            // here changes their numbers.
            TestDb.Exec(Cs, @"
INSERT INTO tblVersion (idVersion, VersionNo, Ver) VALUES (1, 10000, 'Upgrade to 1.0.0');
INSERT INTO tblUser (idUser, Username, IsAdministrator, IsActive) VALUES (1, 'admin', 1, 1);
INSERT INTO tblProject (idProject, ProjectId, Projectname) VALUES (1, 'P1', 'Project one'), (2, 'P2', 'Project two');
INSERT INTO tblWASActivation (idWASActivation, Projectname, ModuleID, Entrykey, IsLocked, Tries, MaxTries) VALUES (1, 'P1', 'M', 'K1', 0, 1, 1), (2, 'P2', 'M', 'K2', 1, 2, 2);
INSERT INTO tblWASRequest (idWASRequest, Projectname, Requesttype, Result, Hostname, IsReactivation) VALUES
  (1, 'P1', 2, 0, 'PC1', 0), (2, 'P2', 2, 0, 'PC2', 0), (3, 'P2', 2, 0, 'PC3', 0), (4, 'P2', 22, 0, 'PC3', 0);
INSERT INTO tblHistory (idHistory, idxWASRequest, idxWASActivation, Try, Result, Active, NextCheckLicence) VALUES
  (1, 1, 1, 1, 0, 1, '2030-01-01'), (2, 2, 2, 1, 0, 1, NULL), (3, 3, 2, 2, 0, 1, NULL), (4, 4, 2, 2, 0, 0, NULL);");
            // The fixture is shared by every test of the class, so the tests only read from this
            // source.
            StandIn = new MssqlStandInProcess(Cs);
        }

        public void Dispose()
        {
            StandIn.Dispose();
        }
    }

    /// <summary>
    /// P1 run/runfast and P2 check of the program OPWAS6Upg: WAS6UpgraderPll as Program joins it, the exe for its exit codes.
    /// </summary>
    public class OPWAS6UpgTests : IClassFixture<AS5Source>
    {
        private static readonly string Exe = MssqlStandInProcess.FindExe("004_OPWAS6Pll", "OPWAS6Upg.exe");
        /// <summary>
        /// The V6 preparation script is taken from the exe's folder.
        /// </summary>
        private static readonly string Script = Path.Combine(Path.GetDirectoryName(Exe), "prepareV6script.sql");

        private readonly AS5Source source;
        private readonly List<ProgressMadeEventArgs> messages = new List<ProgressMadeEventArgs>();
        private readonly List<ProgressCounterEventArgs> counters = new List<ProgressCounterEventArgs>();

        public OPWAS6UpgTests(AS5Source source)
        {
            this.source = source;
        }

        private WAS6UpgraderPll Upgrader(string csMySql)
        {
            WAS6UpgraderPll wpa = new WAS6UpgraderPll(source.StandIn.ConnectionString, csMySql);
            // xUnit builds a new test class instance per test, so these lists only hold the
            // current test's events.
            wpa.ProgressMade += (s, e) => messages.Add(e);
            wpa.ProgressCounter += (s, e) => counters.Add(e);
            return wpa;
        }

        private static long Value(string cs, string sql)
        {
            return SWUtilMySql.getLongByQuery(cs, sql, "n", -1);
        }

        private static int RunExe(string args, out string output)
        {
            // The working directory is the exe's folder, so a relative script name such as
            // as6_g_missing.sql is looked for there.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(Exe)
            };
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child while we wait for it.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void Run_CopiesPreparesAndCreatesSlots_ThenAS6UpgradesTheDatabase()
        {
            string target = TestDb.Create("as6_g_run");
            WAS6UpgraderPll wpa = Upgrader(target);

            // The last argument is the step to start at. 0 starts with the table copy, while the
            // resume test starts at STEP_SCRIPT.
            Assert.True(wpa.copyAll2MySql(Script, 2, 0, 0));
            Assert.True(wpa.slotCreation(0));

            // Every reported event except PREPARING_DATA ones belongs to a copied table.
            List<ProgressCounterEventArgs> tables = counters.Where(c => c.Done && c.Description != WAS6UpgraderPll.PREPARING_DATA).ToList();
            // The 36 tables each report once with Current 0, and their Totals add up to the 14
            // source rows.
            Assert.Equal(36, tables.Count(c => c.Current == 0));
            Assert.Equal(14, tables.Sum(c => c.Total));
            // concat_ws leaves out NULL columns, so a NextCheckLicence that turned non-NULL would
            // change the string.
            const string history = "select group_concat(concat_ws(',', idHistory, idxWASRequest, idxWASActivation, Try, Result, Active, NextCheckLicence) order by idHistory) as s from tblHistory";
            // The two defaults differ ("" and "-"), so a failed read on either side cannot pass as
            // equal.
            Assert.Equal(SWUtilMySql.getStringByQuery(source.Cs, history, "s", ""), SWUtilMySql.getStringByQuery(target, history, "s", "-"));
            // Every activation must have at least one slot after slotCreation.
            Assert.Equal(0L, Value(target, "select count(*) as n from tblWASActivation a where not exists (select * from tblWASActivationSlot s where s.idxWASActivation = a.idWASActivation)"));

            Assert.True(DatabaseUpdater.CheckDatabase(target));
            Assert.Equal(60034L, Value(target, "select max(VersionNo) as n from tblVersion"));
            Assert.Equal(1L, Value(target, "select count(*) as n from tblShop"));   // version 6.0.0 ran after the script's 10002
        }

        [Fact]
        public void Runfast_FlushesTheServerLogLessOnlyWhileCopying()
        {
            string target = TestDb.Create("as6_g_fast");
            const string flush = "select @@GLOBAL.innodb_flush_log_at_trx_commit as n";
            long before = Value(target, flush);
            long during = -1;
            WAS6UpgraderPll wpa = Upgrader(target);
            // The setting is read once, at the first progress event, which comes while the copy is
            // running.
            wpa.ProgressCounter += (s, e) => { if (during < 0) during = Value(target, flush); };

            Assert.True(wpa.copyAll2MySql(Script, 2, 3, 0));

            Assert.Equal(0L, during);
            // After the copy the server setting is back to its earlier value.
            Assert.Equal(before, Value(target, flush));
        }

        [Fact]
        public void Check_EstimatesTheNormalRunLongerThanTheFastOne()
        {
            double minMinutes = 0.0;
            double maxMinutes = 0.0;

            // An empty MySQL connection string is passed, because the check reads only the source.
            Assert.True(Upgrader("").getExpectedMinutes(ref minMinutes, ref maxMinutes));

            Assert.True(minMinutes > maxMinutes && maxMinutes > 0.0);
            // Single() requires that the check sends exactly one message.
            Assert.Contains("14 rows in 36 tables, 2 of them activations", messages.Single().Description);
        }

        [Fact]
        public void Resume_AtTheScriptAfterAFailedScript_CopiesNothingAgain()
        {
            string target = TestDb.Create("as6_g_resume");
            string broken = Path.Combine(Path.GetTempPath(), "as6_g_broken.sql");
            File.WriteAllText(broken, "ALTER TABLE tblNoSuchTable ADD x INT;");
            Assert.False(Upgrader(target).copyAll2MySql(broken, 2, 0, 0));
            // A failed script shows as a last counter with Current -1 and a last message with
            // Actiontype 2.
            Assert.Equal(-1, counters.Last().Current);
            Assert.Equal(2, messages.Last().Actiontype);
            // Only the resumed run's counters are checked below.
            counters.Clear();

            WAS6UpgraderPll wpa = Upgrader(target);
            Assert.True(wpa.copyAll2MySql(Script, 2, 0, WAS6UpgraderPll.STEP_SCRIPT));
            Assert.True(wpa.slotCreation(WAS6UpgraderPll.STEP_SCRIPT));

            // Starting at STEP_SCRIPT must report nothing but PREPARING_DATA, so no table is
            // copied a second time.
            Assert.All(counters, c => Assert.Equal(WAS6UpgraderPll.PREPARING_DATA, c.Description));
            Assert.Equal(3L, Value(target, "select count(*) as n from tblWASActivationSlot"));
        }

        [Fact]
        public void Exe_MissingScriptOrAFailedCheckEndsWith1_UnreachableSourceWith2()
        {
            string output;
            Assert.Equal(1, RunExe("run -s as6_g_missing.sql", out output));
            Assert.Contains("ERROR: Scriptfile as6_g_missing.sql can not be found!", output);
            // Nothing listens on port 1 of the loopback, and the 2-second timeout keeps the
            // failure quick.
            Assert.Equal(1, RunExe("check -csms \"Data Source=127.0.0.1,1;Initial Catalog=was;User Id=as6;Password=as6pw;Connect Timeout=2\"", out output));
            Assert.Contains("Check failed!", output);

            // The same unreachable source ends run with 2, where check ends with 1.
            Assert.Equal(2, RunExe("run -csms \"Data Source=127.0.0.1,1;Initial Catalog=was;User Id=as6;Password=as6pw;Connect Timeout=2\"", out output));
            Assert.Contains("ERROR: The MS SQL database can not be reached", output);
        }
    }
}
