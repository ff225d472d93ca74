// MssqlStandIn: a STAND-IN FOR MS SQL SERVER, for this project's MS SQL code paths, backed by MariaDB.
//
// MS SQL Server can't run on these machines. The project's MS SQL code (002 SWUtilDB, 005 SyncTableMSSQL and
// LocalMirrorTableMSSQL, the program OPWAS6Upg) talks to it through System.Data.SqlClient (Mono's, the corefx
// managed client). This console program listens on 127.0.0.1, speaks enough TDS 7.4 for that client (PRELOGIN
// without encryption, LOGIN7, SQL batches, RPC sp_executesql, begin/commit/rollback of a SqlTransaction) and hands
// every statement on to a MariaDB database, after TSqlRewriter has turned the T-SQL the project sends into MariaDB
// SQL. Every row it answers comes from that MariaDB database; results go back as TDS result sets with the column
// types mapped (TdsWriter), MariaDB errors as TDS errors (class 16).
//
// Settings (App.config appSettings, overridden by the command line):
//   Port              -port 1433
//   ConnectionString  -cs "Server=127.0.0.1;Port=3306;Uid=as6;Pwd=as6pw;SslMode=None;Database=was"
// A login's user name/password and database (User Id, Password, Initial Catalog of the SqlClient connection
// string) replace Uid, Pwd and Database of that MariaDB connection string when they are given.
// Start: mono stubs/MssqlStandIn/bin/Release/net48/MssqlStandIn.exe -port 1433 -cs "Server=127.0.0.1;...;Database=was"
//
// How MariaDB columns look through it: BINARY(8) columns are MS SQL rowversion (timestamp) columns (IsRowVersion;
// MariaDB does not bump them, whoever changes a row sets a new value, as a dump of a real one carries them);
// DATETIME and TIMESTAMP = datetime, DATE = date, TIME = time; CHAR(36) = uniqueidentifier; TINYINT(1) and BIT(1)
// = bit; TINYINT UNSIGNED = tinyint; TINYINT/SMALLINT = smallint; INT = int; BIGINT and INT UNSIGNED = bigint;
// FLOAT = real; DOUBLE = float; DECIMAL = decimal (precision at most 38); character types = nvarchar (TEXT types
// nvarchar(max)); BINARY/VARBINARY = varbinary, BLOB types = varbinary(max).
// Not there: TLS, SSPI, MARS, Prepare (sp_prepexec), stored procedures by name, output parameters.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using log4net;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "MssqlStandIn.log4net", Watch = true)]

namespace MssqlStandIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            int.TryParse(ConfigurationManager.AppSettings["Port"] ?? "1433", out port);
            string cs = ConfigurationManager.AppSettings["ConnectionString"] ?? "";

            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-port") { int.TryParse(args[++i], out port); }
                else if (args[i] == "-cs") { cs = args[++i]; }
            }
            if (port <= 0 || string.IsNullOrEmpty(cs))
            {
                Console.WriteLine("Usage: MssqlStandIn [-port 1433] [-cs \"<MariaDB connection string>\"]");
                return 1;
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (Exception ex)
            {
                log.Error("Can not listen on 127.0.0.1:" + port, ex);
                return 2;
            }
            log.Info("MssqlStandIn (MS SQL Server stand-in over MariaDB) listening on 127.0.0.1:" + port);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => new TdsSession(client, cs).Run());
                t.IsBackground = true;
                t.Start();
            }
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
