/*
 * Runs the SWUtilDB query, exec and exists helpers against MS SQL Server connections that
 * MssqlStandInProcess answers from a MariaDB database. SWUtilDBServer builds that database once,
 * with projects, modules and a second database that must stay out of view. It then starts the
 * process and keeps it for every test of the class. Each test reaches the data only through the
 * process's connection string. The test data is built in MariaDB syntax, while the queries use MS
 * SQL syntax such as brackets, TOP and GETDATE.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using PelteLin.NET;
using Xunit;

namespace AS6.Tests
{
    /// <summary>A MariaDB database served as MS SQL Server by the stand-in, for the SWUtilDB tests.</summary>
    public sealed class SWUtilDBServer : IDisposable
    {
        /// <summary>
        /// Connection string of the MariaDB database, for building tables directly with
        /// TestDb.Exec.
        /// </summary>
        public readonly string MariaDb;
        public readonly MssqlStandInProcess StandIn;

        public SWUtilDBServer()
        {
            // a table of the same name in another database must stay invisible (MS SQL's INFORMATION_SCHEMA is per database)
            TestDb.Exec(TestDb.Create("as6_mssql_swutildb_other"), "create table tblOther (id int primary key)");
            MariaDb = TestDb.Create("as6_mssql_swutildb");
            TestDb.Exec(MariaDb, @"
create table tblProject (idProject int auto_increment primary key, Projectname varchar(50) not null, Price decimal(10,2),
  Rate double, Created datetime, Counter bigint, index IDX_Projectname (Projectname));
create table tblModule (idModule int auto_increment primary key, idxProject int,
  constraint FK_Module_Project foreign key (idxProject) references tblProject (idProject));
insert into tblProject (Projectname, Price, Rate, Created, Counter) values
  ('alpha', 12.34, 2.5, '2024-02-29 13:45:56', 5000000000), ('beta', 7.5, null, '2023-01-01 00:00:00', 1), ('gamma', null, 1, null, 2);");
            // Started after the data is inserted, and given the MariaDB connection string it
            // serves.
            StandIn = new MssqlStandInProcess(MariaDb);
        }

        /// <summary>
        /// Only the process is stopped; both databases are left as they are.
        /// </summary>
        public void Dispose() { StandIn.Dispose(); }
    }

    // SWUtilDB, the MS SQL query helpers, against the MS SQL Server stand-in over MariaDB
    public class SWUtilDBTests : IClassFixture<SWUtilDBServer>
    {
        /// <summary>
        /// Held so that a test can add tables to the MariaDB database behind the connection string.
        /// </summary>
        private readonly SWUtilDBServer server;
        private readonly string cs;

        public SWUtilDBTests(SWUtilDBServer server)
        {
            this.server = server;
            this.cs = server.StandIn.ConnectionString;
        }

        [Fact]
        public void QueryHelpersAnswerFromTheMariaDbData()
        {
            Assert.Equal("beta", SWUtilDB.getStringByQuery(cs, "SELECT Projectname FROM [dbo].[tblProject] WHERE idProject = 2", "Projectname", ""));
            Assert.Equal("none", SWUtilDB.getStringByQuery(cs, "SELECT Projectname FROM tblProject WHERE idProject = 9", "Projectname", "none"));
            // Counts alpha (12.34) and beta (7.5); gamma's null price fails Price > 5, so the
            // count is 2.
            Assert.Equal(2, SWUtilDB.getIntegerByQuery(cs, "SELECT COUNT(*) AS n FROM [tblProject] WHERE Price > 5", "n", -1));
            // A missing table is expected to give the default -1 rather than an exception.
            Assert.Equal(-1, SWUtilDB.getIntegerByQuery(cs, "SELECT COUNT(*) AS n FROM tblMissing", "n", -1));
            // The value 5000000000 exceeds the int maximum of 2147483647, so only the long helper
            // can return it.
            Assert.Equal(5000000000L, SWUtilDB.getLongByQuery(cs, "SELECT TOP 1 Counter FROM tblProject ORDER BY Counter DESC", "Counter", -1));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 45, 56), SWUtilDB.getDateTimeByQuery(cs, "SELECT Created FROM tblProject WHERE Projectname = N'alpha'", "Created", DateTime.MinValue));
            Assert.Equal(2.5, SWUtilDB.getDoubleByQuery(cs, "SELECT Rate FROM tblProject WHERE idProject = 1", "Rate", 0));
            Assert.Equal(5000000000.0, SWUtilDB.getDoubleByQuery(cs, "SELECT Counter FROM tblProject WHERE idProject = 1", "Counter", 0));
            Assert.Equal(12.34m, SWUtilDB.getDecimalByQuery(cs, "SELECT Price FROM tblProject WHERE idProject = 1", "Price", 0));

            // With 2 as the last argument, only two of the three names are expected.
            Assert.Equal(new List<string> { "alpha", "beta" }, SWUtilDB.getStringsByQuery(cs, "SELECT Projectname FROM tblProject ORDER BY idProject", "Projectname", 2));
            Assert.Equal(new List<int> { 1, 2, 3 }, SWUtilDB.getIntegersByQuery(cs, "SELECT idProject FROM tblProject ORDER BY idProject", "idProject", 0));
            // Three rows but two values: gamma's null price is expected to be left out of the
            // list.
            Assert.Equal(new List<decimal> { 12.34m, 7.5m }, SWUtilDB.getDecimalsByQuery(cs, "SELECT Price FROM tblProject ORDER BY idProject", "Price", 0));
            // Beta's null rate is expected to come back as 0, keeping its place between 2.5 and 1.
            Assert.Equal(new List<double> { 2.5, 0, 1 }, SWUtilDB.getDoublesByQuery(cs, "SELECT Rate FROM tblProject ORDER BY idProject", "Rate", 0, false));
        }

        [Fact]
        public void ExecHelpersChangeTheMariaDbData()
        {
            // Created here on the shared fixture database, so the first insert gets id 1.
            TestDb.Exec(server.MariaDb, "create table tblLog (idLog int auto_increment primary key, Msg varchar(100), Logged datetime)");

            // The text holds both an apostrophe and a backslash; the read-back below expects both
            // unchanged.
            int id = SWUtilDB.execInsertAndGetID(cs, "INSERT INTO tblLog (Msg, Logged) VALUES (" +
                                                     SWUtilDB.asSQLString("it's C:\\temp") + ", " + SWUtilDB.asSQLDateTimeString(new DateTime(2025, 1, 2, 3, 4, 5)) + ")");
            Assert.Equal(1, id);
            Assert.Equal("it's C:\\temp", SWUtilDB.getStringByQuery(cs, "SELECT Msg FROM tblLog WHERE idLog = " + id, "Msg", ""));
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), SWUtilDB.getDateTimeByQuery(cs, "SELECT Logged FROM tblLog WHERE idLog = " + id, "Logged", DateTime.MinValue));
            Assert.Equal(2, SWUtilDB.execInsertAndGetID(cs, "INSERT INTO tblLog (Msg, Logged) VALUES ('two', GETDATE())"));

            // Both logged rows are updated, so the expected count is 2.
            Assert.Equal(2, SWUtilDB.execQuery(cs, "UPDATE [tblLog] SET [Msg] = 'x'"));
            Assert.Equal(-1, SWUtilDB.execQuery(cs, "UPDATE tblMissing SET Msg = 'x'"));

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                SqlTransaction trans = con.BeginTransaction();
                // Deletes both rows inside the transaction, and the rollback restores them.
                Assert.Equal(2, SWUtilDB.execQuery(con, trans, "DELETE FROM tblLog"));
                trans.Rollback();
                // Runs on the same connection after the rollback, removing only the second row.
                Assert.Equal(1, SWUtilDB.execQuery(con, "DELETE FROM tblLog WHERE idLog = 2"));
            }
            // One of the two rows is left after the rollback and the single delete.
            Assert.Equal(1, SWUtilDB.getIntegerByQuery(cs, "SELECT COUNT(*) AS n FROM tblLog", "n", -1));
        }

        [Fact]
        public void ExistsHelpersLookIntoThisDatabaseOnly()
        {
            Assert.True(SWUtilDB.existsRecord(cs, "SELECT * FROM tblProject WHERE Price IS NULL"));
            Assert.False(SWUtilDB.existsRecord(cs, "SELECT * FROM tblProject WHERE Projectname = 'zeta'"));

            using (SqlConnection con = new SqlConnection(cs))
            {
                con.Open();
                // The command starts with empty text and is shared by every exists call below on
                // the one open connection.
                SqlCommand cmd = new SqlCommand("", con);
                Assert.True(SWUtilDB.existsTable(cmd, "tblProject"));
                Assert.False(SWUtilDB.existsTable(cmd, "tblOther"));
                Assert.True(SWUtilDB.existsField(cmd, "tblProject", "Price"));
                Assert.False(SWUtilDB.existsField(cmd, "tblProject", "Cost"));
                Assert.True(SWUtilDB.existsData(cmd, "tblProject", "Projectname", "beta"));
                // The extra column and value narrow the match: beta has idProject 2, so no row has
                // both beta and 3.
                Assert.False(SWUtilDB.existsData(cmd, "tblProject", "Projectname", "beta", "idProject", "3"));
                Assert.True(SWUtilDB.existsIndex(cmd, "tblProject", "IDX_Projectname"));
                // The index exists only on tblProject, so the lookup is bound to the table named.
                Assert.False(SWUtilDB.existsIndex(cmd, "tblModule", "IDX_Projectname"));
                // The foreign key on tblModule is found by its name alone.
                Assert.True(SWUtilDB.existsConstraint(cmd, "FK_Module_Project"));
                Assert.False(SWUtilDB.existsConstraint(cmd, "FK_None"));
            }
        }
    }
}
