/*
 * Runs XTableSyncWorker.DoTheSync against real databases and checks the target table against the
 * source, row by row. Each test builds tblSyncItem in a source database, calls Sync once or twice
 * (changing the source in between), then compares the string lists from Rows for both sides. The
 * progress list collects every SyncProgress event of the test instance, so assertions on
 * progress.Last() see the final event of the latest run.
 */
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using ZalviLix.EventEngine.XTableSyncModules;

namespace AS6.Tests
{
    /// <summary>
    /// XTableSyncWorker.DoTheSync copies/syncs one table MySQL -> MySQL (MariaDB) and MS SQL (the stand-in) -> MySQL.
    /// </summary>
    public class XTableSyncTests
    {
        /// <summary>
        /// Connection strings from TestDb.Create, used both by TestDb.Exec and directly by
        /// MySqlConnection in Rows; xUnit builds a new instance per test, so these initializers run
        /// for every test.
        /// </summary>
        private readonly string src = TestDb.Create("as6_sync_src");
        private readonly string tgt = TestDb.Create("as6_sync_tgt");
        private readonly List<XTableSyncProgressEventArgs> progress = new List<XTableSyncProgressEventArgs>();

        /// <summary>
        /// Every row gets the same fixed TS, so rows changed later with a newer TS stand out; rows
        /// = 3 gives ids 1..3 named name1..name3 with amounts 1.5, 2.5 and 3.5.
        /// </summary>
        private void CreateSource(int rows)
        {
            TestDb.Exec(src, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, name VARCHAR(20), amount DECIMAL(10,2), TS TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP)");
            for (int i = 1; i <= rows; i++)
                TestDb.Exec(src, $"INSERT INTO tblSyncItem (id, name, amount, TS) VALUES ({i}, 'name{i}', {i}.5, '2020-01-01 10:00:00')");
        }

        /// <summary>
        /// A null source means the MySQL database src; any other string is opened as an MSSQL
        /// source. The target is always tgt as MySQL, with TS as timestamp field and tblSyncItem_LM
        /// as mirror table name. Tests expect 0 from a clean run and 1 from the run with one
        /// failing row.
        /// </summary>
        private int Sync(string ctrlField, int mirrorMode = TableSyncConst.LOCALMIRRORMODE_IGNORE, string source = null, bool ignoreSizeDifference = false)
        {
            var worker = new XTableSyncWorker(source ?? src, "tblSyncItem", source == null ? TableSyncConst.TS_DBType.MySql : TableSyncConst.TS_DBType.MSSQL, tgt, "tblSyncItem", TableSyncConst.TS_DBType.MySql,
                "TS", ctrlField, "", mirrorMode, "tblSyncItem_LM", ignoreSizeDifference);
            // Attached before DoTheSync so events raised during the run are captured; across two
            // runs in one test the list keeps growing.
            worker.SyncProgress += (s, e) => progress.Add(e);
            string msg = "";
            return worker.DoTheSync(ref msg);
        }

        /// <summary>
        /// Ordering by id makes both lists comparable regardless of insert order; columns is
        /// spliced into the SELECT as is, so it can hold expressions such as MD5(FileContent).
        /// </summary>
        private static List<string> Rows(string cs, string columns = "id, name, amount")
        {
            var rows = new List<string>();
            using (var con = new MySqlConnection(cs))
            {
                con.Open();
                using (var dr = new MySqlCommand("SELECT " + columns + " FROM tblSyncItem ORDER BY id", con).ExecuteReader())
                    while (dr.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, dr.FieldCount).Select(i => dr[i].ToString())));
            }
            return rows;
        }

        /// <summary>
        /// One insert, one update and one delete, each with a TS later than the rows from
        /// CreateSource, so a rerun must carry all three kinds of change.
        /// </summary>
        private void ChangeSource()
        {
            TestDb.Exec(src, "INSERT INTO tblSyncItem (id, name, amount, TS) VALUES (11, 'new', 1.25, '2020-01-02 10:00:00')");
            TestDb.Exec(src, "UPDATE tblSyncItem SET name = 'changed', TS = '2020-01-03 10:00:00' WHERE id = 2");
            TestDb.Exec(src, "DELETE FROM tblSyncItem WHERE id = 3");
        }

        [Fact]
        public void FirstCopy_CreatesTargetWithAllRows()
        {
            CreateSource(3);

            Assert.Equal(0, Sync(""));

            Assert.Equal(Rows(src), Rows(tgt));
            // Every copied row still holds the source's fixed TS, not the time of the copy.
            Assert.Equal(new[] { "2020-01-01 10:00:00.0000" }, Rows(tgt, "TS").Distinct());
            Assert.True(progress.Last().Done);
            // A successful run ends with Done and CurrentRow 0, unlike the -1 checked in
            // FailedRows_ReportedByResultAndFinalProgress.
            Assert.Equal(0, progress.Last().CurrentRow);
        }

        [Fact]
        public void Rerun_WithControlField_InsertUpdateDeleteReachTarget()
        {
            CreateSource(10);
            Assert.Equal(0, Sync("Ctrl"));
            ChangeSource();

            Assert.Equal(0, Sync("Ctrl"));

            Assert.Equal(Rows(src), Rows(tgt));
        }

        [Fact]
        public void Rerun_ColumnAddedToSourceIsAddedToTarget()
        {
            CreateSource(10);
            Assert.Equal(0, Sync(""));
            TestDb.Exec(src, "ALTER TABLE tblSyncItem ADD COLUMN remark VARCHAR(10)");
            // TS moves forward together with the new column's values so the rerun sees every row
            // as changed.
            TestDb.Exec(src, "UPDATE tblSyncItem SET remark = CONCAT('r', id), TS = '2020-01-05 10:00:00'");

            Assert.Equal(0, Sync(""));

            Assert.Equal(Rows(src, "id, remark"), Rows(tgt, "id, remark"));
        }

        [Fact]
        public void LocalMirrorUse_SecondRunSyncsChangesAndDeletes()
        {
            CreateSource(10);
            Assert.Equal(0, Sync("", TableSyncConst.LOCALMIRRORMODE_USE));
            ChangeSource();

            Assert.Equal(0, Sync("", TableSyncConst.LOCALMIRRORMODE_USE));

            Assert.Equal(Rows(src), Rows(tgt));
        }

        [Fact]
        public void LocalMirrorUse_TargetOfAnotherSizeIsRebuiltUnlessIgnored()
        {
            CreateSource(3);
            Assert.Equal(0, Sync("", TableSyncConst.LOCALMIRRORMODE_USE));
            // A row present only in the target makes its count 4 against the source's 3.
            TestDb.Exec(tgt, "INSERT INTO tblSyncItem (id, name, amount, TS) VALUES (99, 'extra', 1, '2020-01-01 10:00:00')");

            // With ignoreSizeDifference the extra row survives the run, hence 4 rows.
            Assert.Equal(0, Sync("", TableSyncConst.LOCALMIRRORMODE_USE, ignoreSizeDifference: true));
            Assert.Equal(4, Rows(tgt).Count);

            // Without it the same size difference leads to a target equal to the source again, so
            // id 99 is gone.
            Assert.Equal(0, Sync("", TableSyncConst.LOCALMIRRORMODE_USE));
            Assert.Equal(Rows(src), Rows(tgt));
        }

        [Fact]
        public void FirstCopy_DoubleAndLongblobValuesArriveWhole()
        {
            TestDb.Exec(src, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, dValue DOUBLE, FileContent LONGBLOB, TS TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP)");
            // A 70000-byte value and a binary value containing a zero byte; comparing MD5 sums
            // keeps the row strings short.
            TestDb.Exec(src, "INSERT INTO tblSyncItem (id, dValue, FileContent) VALUES (1, 1234.56789, REPEAT('x', 70000)), (2, 0.918273, UNHEX('00FF'))");

            Assert.Equal(0, Sync(""));

            Assert.Equal(Rows(src, "id, dValue, MD5(FileContent)"), Rows(tgt, "id, dValue, MD5(FileContent)"));
        }

        [Fact]
        public void FailedRows_ReportedByResultAndFinalProgress()
        {
            CreateSource(3);
            TestDb.Exec(src, "UPDATE tblSyncItem SET name = 'much too long' WHERE id = 2");
            // The target exists beforehand with name VARCHAR(5), too narrow for row 2's
            // 13-character name, and with TS as text.
            TestDb.Exec(tgt, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, name VARCHAR(5), amount DECIMAL(10,2), TS VARCHAR(30) NOT NULL)");

            Assert.Equal(1, Sync(""));

            Assert.True(progress.Last().Done);
            // With a failed row the final event still has Done, but CurrentRow is -1.
            Assert.Equal(-1, progress.Last().CurrentRow);
        }

        [Fact]
        public void FirstCopy_IgnoresSameNamedTableOfOtherDatabase()
        {
            CreateSource(3);
            string other = TestDb.Create("as6_sync_other");
            // Same table name with all-INT columns in another database; the copy must take its
            // column layout from src only.
            TestDb.Exec(other, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, name INT, amount INT, TS INT)");

            try
            {
                Assert.Equal(0, Sync(""));

                Assert.Equal(Rows(src), Rows(tgt));
            }
            finally
            {
                // Dropped even if an assertion fails, so a later run starts without this database.
                TestDb.Exec(other, "DROP DATABASE as6_sync_other");
            }
        }

        /// <summary>
        /// MS SQL source: the MS SQL stand-in (stubs/MssqlStandIn) over a MariaDB database of this test; BINARY(8) is its rowversion.
        /// </summary>
        [Fact]
        public void MSSQLSource_FirstCopyAndRerunReachTarget()
        {
            string ms = TestDb.Create("as6_sync_ms");
            TestDb.Exec(ms, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, name VARCHAR(20), amount DECIMAL(10,2), TS BINARY(8) NOT NULL)");
            for (int i = 1; i <= 10; i++)
                TestDb.Exec(ms, $"INSERT INTO tblSyncItem VALUES ({i}, 'name{i}', {i}.5, UNHEX('00000000000007D{i % 10}'))");

            using (var standIn = new MssqlStandInProcess(ms))
            {
                Assert.Equal(0, Sync("Ctrl", source: standIn.ConnectionString));
                Assert.Equal(Rows(ms), Rows(tgt));
                // Row 0 is id 1, whose binary TS reads in the target as the hex string
                // 0x00000000000007D1.
                Assert.Equal("0x00000000000007D1", Rows(tgt, "TS")[0]);

                // Same insert, update and delete pattern as ChangeSource, with rowversion values
                // above all of the first run's.
                TestDb.Exec(ms, "INSERT INTO tblSyncItem VALUES (11, 'new', 1.25, UNHEX('0000000000000800'))");
                TestDb.Exec(ms, "UPDATE tblSyncItem SET name = 'changed', TS = UNHEX('0000000000000801') WHERE id = 2");
                TestDb.Exec(ms, "DELETE FROM tblSyncItem WHERE id = 3");

                Assert.Equal(0, Sync("Ctrl", source: standIn.ConnectionString));
                Assert.Equal(Rows(ms), Rows(tgt));
            }
        }

        /// <summary>
        /// MS SQL source: a tinyint above 127 (the stand-in's TINYINT UNSIGNED) arrives whole.
        /// </summary>
        [Fact]
        public void MSSQLSource_TinyintAbove127ArrivesWhole()
        {
            string ms = TestDb.Create("as6_sync_ms_tinyint");
            // TINYINT UNSIGNED in the database behind MssqlStandInProcess; 200 is above the signed
            // maximum of 127, while 5 is below it.
            TestDb.Exec(ms, "CREATE TABLE tblSyncItem (id INT NOT NULL PRIMARY KEY, flag TINYINT UNSIGNED)");
            TestDb.Exec(ms, "INSERT INTO tblSyncItem VALUES (1, 200), (2, 5)");

            using (var standIn = new MssqlStandInProcess(ms))
            {
                Assert.Equal(0, Sync("", source: standIn.ConnectionString));
            }
            // Runs after MssqlStandInProcess is disposed, reading the ms database directly.
            Assert.Equal(Rows(ms, "id, flag"), Rows(tgt, "id, flag"));
        }
    }
}
