/*
 * Checks SWUtil behaviour through its results: tickets that expire with time and depend on their
 * key, scrambled text that round-trips, and ISO date parsing and formatting. It also covers config
 * defaults, case-insensitive CountHelpers, text splitting and replacing, directory copy and
 * external commands. It ends with the SWUtilMySql query helpers on a MariaDB table. Each test
 * builds its own data, so no state is shared between them. Command runs sit in tasks with a
 * timeout, so a hang fails the test instead of blocking it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using Xunit;

namespace AS6.Tests
{
    // SWUtil tickets, scrambled texts, ISO dates, config defaults, CountHelper timing, text and folder helpers, commands and the SWUtilMySql query helpers
    public class SWUtilTests
    {
        [Fact]
        public void TicketIsValidOnlyWithItsKeyAndWithinItsMinutes()
        {
            string ticket = SWUtil.getTicket("K3yOne");
            Assert.True(SWUtil.isTicketValid(ticket, "K3yOne", 5));
            Assert.False(SWUtil.isTicketValid(ticket, "OtherKey", 5));
            // Builds a ticket dated 30 minutes back, so it falls outside a 5-minute window but
            // inside a 60-minute one.
            string old = SWUtil.scrambleTimestamp(DateTime.Now.ToUniversalTime().AddMinutes(-30), "K3yOne", 12);
            Assert.False(SWUtil.isTicketValid(old, "K3yOne", 5));
            Assert.True(SWUtil.isTicketValid(old, "K3yOne", 60));
        }

        [Fact]
        public void ScrambledTextComesBackAtEveryLength()
        {
            // Covers every length from 1 to 12; each scrambled form must differ from its text and
            // unscramble back to it.
            for (int len = 1; len <= 12; len++)
            {
                string text = "Ab3dE6gH9jKm".Substring(0, len);
                string scrambled = SWUtil.scrambleText(text);
                Assert.NotEqual(text, scrambled);
                Assert.Equal(text, SWUtil.unscrambleText(scrambled));
            }
        }

        [Fact]
        public void IsoDatesConfigDefaultsAndCountHelpers()
        {
            Assert.Equal(new DateTime(2024, 1, 31, 13, 45, 10), SWUtil.parseISO("2024-01-31T13:45:10"));
            // The trailing Z marks UTC, so the expected result is that instant converted to local
            // time.
            Assert.Equal(new DateTime(2024, 1, 31, 13, 45, 10, DateTimeKind.Utc).ToLocalTime(), SWUtil.parseISO("2024-01-31T13:45:10Z"));
            // A dotted day-month-year form is expected to give DateTime.MinValue instead of
            // throwing.
            Assert.Equal(DateTime.MinValue, SWUtil.getDateTimeFromISOString("31.01.2024"));
            Assert.Equal("2024-01-31 13:45:10", SWUtil.getDateTimeToISOStr(new DateTime(2024, 1, 31, 13, 45, 10)));

            // With the key unset and true passed, the default file name is expected to be combined
            // with the application base directory.
            Assert.Equal(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x.config"), SWUtil.getAppConfig("AS6NotSet", "x.config", true));
            Assert.Equal(7, SWUtil.getAppConfig("AS6NotSet", 7));

            CountHelpers helpers = new CountHelpers();
            helpers.Start("copy", "tables");
            helpers.IncrementCounter("copy", "Rows");
            // Differs from the line above only in letter case, so it is expected to add to the
            // same counter.
            helpers.IncrementCounter("COPY", "rows");
            System.Threading.Thread.Sleep(20);
            helpers.End("copy");
            TimeSpan duration = helpers.GetDuration("copy");
            // Sleeps 20 ms but checks for 15 ms, leaving room for timer resolution.
            Assert.True(duration.TotalMilliseconds >= 15);
            Assert.Equal(duration, helpers.GetDuration("Copy"));
            Assert.Equal(2, helpers.GetCounter("copy", "ROWS"));
            // All spellings of "copy" are expected to have made only one entry.
            Assert.Single(helpers);
        }

        [Fact]
        public void TextHelpersKeepTheirValuesAndAFailedSubfolderCopyFails()
        {
            // The key is matched regardless of case, and the value keeps its trailing '='.
            Assert.Equal("YWJj=", SWUtil.extractParamValue("User=as6;Key=YWJj=", "key"));
            // "$10" must take the tenth value "j", not "$1" followed by "0", which would give
            // "a0".
            Assert.Equal("a j", SWUtil.resReplace("$1 $10", new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" }));
            // The empty quoted value survives as an empty string, and the inner quotes come back
            // unescaped.
            Assert.Equal(new List<string> { "", "say \"hi\"" }, SWUtil.splitByBlank(SWUtil.doubleQuote("") + " " + SWUtil.doubleQuote("say \"hi\"")));

            // a file that is already in the target's subfolder is not overwritten: the copy fails
            string dir = Path.Combine(Path.GetTempPath(), "as6_dircopy_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "source", "sub"));
            Directory.CreateDirectory(Path.Combine(dir, "target", "sub"));
            File.WriteAllText(Path.Combine(dir, "source", "sub", "a.txt"), "new");
            File.WriteAllText(Path.Combine(dir, "target", "sub", "a.txt"), "old");
            // With false as the last argument, the existing a.txt is kept and the call is expected
            // to fail.
            Assert.False(SWUtil.DirectoryCopy(Path.Combine(dir, "source"), Path.Combine(dir, "target"), true, false));
            Assert.True(SWUtil.DirectoryCopy(Path.Combine(dir, "source"), Path.Combine(dir, "target"), true, true));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "target", "sub", "a.txt")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CommandsWithLargeOutputOrReadingTheirInputEnd()
        {
            // more output than a pipe holds, on stdout and on stderr, and a command that reads its input
            Task<string> output = Task.Run(() => SWUtil.RunCommandAndGetOutput("seq", "1 100000"));
            Assert.True(output.Wait(30000));
            Assert.EndsWith("\n100000\n", output.Result);
            // Fills stderr instead of stdout and exits with code 3, which is expected to give
            // false.
            Task<bool> failed = Task.Run(() => SWUtil.RunCommand("sh", "-c \"seq 1 100000 >&2; exit 3\""));
            Assert.True(failed.Wait(30000));
            Assert.False(failed.Result);
            // cat with no arguments ends only when its input reaches end, so the call must supply
            // or close that input.
            Task<bool> reading = Task.Run(() => SWUtil.RunCommand("cat", ""));
            Assert.True(reading.Wait(30000));
            Assert.True(reading.Result);
        }

        [Fact]
        public void MySqlHelpersAnswerFromTheTable()
        {
            string cs = TestDb.Create("as6_swutilmysql");
            TestDb.Exec(cs, "create table tblProject (idProject int auto_increment primary key, Projectname varchar(50)); insert into tblProject (Projectname) values ('alpha'), ('beta')");
            Assert.Equal(2, SWUtilMySql.getIntegerByQuery(cs, "select idProject from tblProject where Projectname = 'beta'", "idProject"));
            // No row matches, and with no default argument the expected result is 0.
            Assert.Equal(0, SWUtilMySql.getIntegerByQuery(cs, "select idProject from tblProject where Projectname = 'gamma'", "idProject"));
            Assert.Equal("alpha", SWUtilMySql.getStringByQuery(cs, "select Projectname from tblProject order by idProject", "Projectname", ""));
            Assert.True(SWUtilMySql.existsRecord(cs, "select * from tblProject where Projectname = 'alpha'"));
            Assert.False(SWUtilMySql.existsRecord(cs, "select * from tblProject where Projectname = 'gamma'"));
            // The int column is expected to read as the double 2.0.
            Assert.Equal(2.0, SWUtilMySql.getDoubleByQuery(cs, "select idProject from tblProject where Projectname = 'beta'", "idProject", -1));

            using (MySqlConnection con = new MySqlConnection(cs))
            {
                con.Open();
                MySqlCommand cmd = new MySqlCommand("select Projectname from tblProject", con);
                Assert.Equal(-1, SWUtilMySql.getIntegerByQuery(cmd, "Projectname", -1));   // no integer: the reader is closed all the same
                cmd.CommandText = "select idProject from tblProject where Projectname = 'beta'";
                // Reusing this command and connection would fail while a reader from the previous
                // call is still open.
                Assert.Equal(2, SWUtilMySql.getIntegerByQuery(cmd, "idProject", -1));
            }
        }
    }
}
