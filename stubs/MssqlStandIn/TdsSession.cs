// Part of MssqlStandIn (a stand-in for MS SQL Server, see Program.cs): one client connection. Reads TDS messages
// (PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, transaction manager), runs the statements on its own MariaDB
// connection and answers through TdsWriter.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using MySql.Data.MySqlClient;

namespace MssqlStandIn
{
    public class TdsSession
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly TdsWriter w;
        private readonly string baseConnectionString;
        private MySqlConnection db;
        private string user = "";
        private bool inTransaction;
        private long transactionId;

        // the DONE of the last statement waits until it is known whether more follows
        private bool hasPending;
        private ushort pendingStatus, pendingCmd;
        private long pendingCount;

        private static readonly Regex UseDb = new Regex(@"^USE\s+`?([^`]+?)`?\s*$", RegexOptions.IgnoreCase);

        public TdsSession(TcpClient client, string mariaDbConnectionString)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.w = new TdsWriter(stream);
            this.baseConnectionString = mariaDbConnectionString;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] msg = ReadMessage(out type, out status);
                    if (msg == null) break;
                    // A reset only rolls back an open transaction. SQL Server also restores the
                    // login's database and session settings and drops temporary tables, but here
                    // the MariaDB session state stays as it was.
                    if ((status & 0x08) != 0 && inTransaction) // RESETCONNECTION of a pooled connection
                    {
                        new MySqlCommand("ROLLBACK", db).ExecuteNonQuery();
                        inTransaction = false;
                    }
                    switch (type)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: if (!Login(msg)) return; break;
                        case 0x01: Batch(msg); break;
                        case 0x03: Rpc(msg); break;
                        case 0x0E: TransactionManager(msg); break;
                        case 0x06: w.Done(TdsWriter.DONE, TdsWriter.DONE_ATTN, 0, 0); w.Flush(); break;
                        default:
                            w.Error(50000, 16, "MssqlStandIn: TDS message type " + type + " is not supported");
                            w.Done(TdsWriter.DONE, TdsWriter.DONE_ERROR, 0, 0);
                            w.Flush();
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception ex)
            {
                log.Error("Session ended by an error", ex);
            }
            finally
            {
                if (db != null) db.Dispose();
                client.Close();
            }
        }

        /// <summary>Reads one client message (its packets up to the one with the EOM bit); null at the end of the stream.</summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0; status = 0;
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                if (first) { type = header[0]; status = header[1]; first = false; }
                int len = (header[2] << 8) | header[3];
                byte[] body = new byte[len - 8];
                if (!ReadFully(body, body.Length)) return null;
                msg.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return msg.ToArray();
            }
        }

        private bool ReadFully(byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        #region Login
        /// <summary>
        /// The client's PRELOGIN payload is not read, so every client gets this same fixed answer
        /// whatever options it sent, while SQL Server answers the client's options.
        /// </summary>
        private void Prelogin()
        {
            // VERSION 15.0.2000, ENCRYPTION = NOT_SUP (else the client starts TLS), INSTOPT, THREADID (empty), MARS off
            w.Bytes(new byte[] {
                0x00, 0x00, 0x1A, 0x00, 0x06,  0x01, 0x00, 0x20, 0x00, 0x01,  0x02, 0x00, 0x21, 0x00, 0x01,
                0x03, 0x00, 0x22, 0x00, 0x00,  0x04, 0x00, 0x22, 0x00, 0x01,  0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00,  0x02,  0x00,  0x00 });
            w.Flush();
        }

        /// <summary>
        /// Only the user, password and database are taken from LOGIN7, and fields such as packet
        /// size, application name or integrated security are ignored. The password is passed on to
        /// MariaDB rather than being checked as a SQL Server login.
        /// </summary>
        private bool Login(byte[] msg)
        {
            user = LoginString(msg, 40, false);
            string password = LoginString(msg, 44, true);
            string database = LoginString(msg, 68, false);

            MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder(baseConnectionString);
            if (user.Length > 0) { b.UserID = user; b.Password = password; }
            if (database.Length > 0) b.Database = database;
            b.Pooling = false;
            db = new MySqlConnection(b.ConnectionString);
            try
            {
                db.Open();
            }
            catch (MySqlException ex)
            {
                log.Warn("Login of '" + user + "' to '" + b.Database + "' failed: " + ex.Message);
                MySqlException inner = ex.InnerException as MySqlException;
                if (ex.Number == 1049 || (inner != null && inner.Number == 1049)) w.Error(4060, 14, "Cannot open database \"" + b.Database + "\" requested by the login. The login failed.");
                else w.Error(18456, 14, "Login failed for user '" + user + "'.");
                w.Done(TdsWriter.DONE, TdsWriter.DONE_ERROR, 0, 0);
                w.Flush();
                return false;
            }
            log.Debug("Login of '" + user + "' to database '" + db.Database + "'");
            w.EnvChange(1, db.Database, "master");
            w.CollationChange(); // without it every parameterized command fails inside the client
            w.LoginAck();
            w.Done(TdsWriter.DONE, 0, 0, 0);
            w.Flush();
            return true;
        }

        private static string LoginString(byte[] msg, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(msg, at);
            int chars = BitConverter.ToUInt16(msg, at + 2);
            byte[] b = new byte[chars * 2];
            Array.Copy(msg, offset, b, 0, b.Length);
            if (password)
            {
                for (int i = 0; i < b.Length; i++)
                {
                    int x = b[i] ^ 0xA5;
                    b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4));
                }
            }
            return Encoding.Unicode.GetString(b);
        }
        #endregion

        #region Requests
        private void Batch(byte[] msg)
        {
            int headers = BitConverter.ToInt32(msg, 0);
            string sql = Encoding.Unicode.GetString(msg, headers, msg.Length - headers);
            Execute(sql, new List<KeyValuePair<string, object>>(), false);
        }

        private void Rpc(byte[] msg)
        {
            int pos = BitConverter.ToInt32(msg, 0);
            int nameLen = BitConverter.ToUInt16(msg, pos); pos += 2;
            string proc;
            if (nameLen == 0xFFFF) { proc = BitConverter.ToUInt16(msg, pos) == 10 ? "sp_executesql" : "procid " + BitConverter.ToUInt16(msg, pos); pos += 2; }
            else { proc = Encoding.Unicode.GetString(msg, pos, nameLen * 2); pos += nameLen * 2; }
            pos += 2; // option flags

            List<KeyValuePair<string, object>> prms = new List<KeyValuePair<string, object>>();
            try
            {
                while (pos < msg.Length && msg[pos] != 0x80 && msg[pos] != 0xFF)
                {
                    int n = msg[pos++];
                    string name = Encoding.Unicode.GetString(msg, pos, n * 2); pos += n * 2;
                    pos++; // status (output parameters get no value back)
                    prms.Add(new KeyValuePair<string, object>(name, TdsParam.Read(msg, ref pos)));
                }
            }
            catch (Exception ex)
            {
                log.Error("Can not read the parameters of an RPC", ex);
                RpcError("MssqlStandIn: can not read the parameters: " + ex.Message);
                return;
            }
            // Only sp_executesql is run. Any other procedure name gets error 2812, even if such a
            // procedure exists in the MariaDB database, whereas SQL Server would execute it.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || prms.Count < 1 || !(prms[0].Value is string))
            {
                RpcError("Could not find stored procedure '" + proc + "'.");
                return;
            }
            string stmt = (string)prms[0].Value;
            prms.RemoveRange(0, Math.Min(2, prms.Count)); // @stmt, @params
            Execute(stmt, prms, true);
        }

        private void RpcError(string message)
        {
            w.Error(2812, 16, message);
            w.Done(TdsWriter.DONEPROC, TdsWriter.DONE_ERROR, 0, 0);
            w.Flush();
        }

        /// <summary>
        /// Only begin, commit and rollback requests are handled, and the isolation level and
        /// transaction name in the request are not read. Savepoints, promotion and distributed
        /// transactions end in an error, while SQL Server supports them.
        /// </summary>
        private void TransactionManager(byte[] msg)
        {
            int pos = BitConverter.ToInt32(msg, 0);
            int request = BitConverter.ToUInt16(msg, pos);
            byte[] none = new byte[0];
            try
            {
                switch (request)
                {
                    case 5: // begin
                        new MySqlCommand("START TRANSACTION", db).ExecuteNonQuery();
                        inTransaction = true;
                        transactionId++;
                        w.EnvChange(8, BitConverter.GetBytes(transactionId), none);
                        break;
                    case 7: // commit
                    case 8: // rollback
                        new MySqlCommand(request == 7 ? "COMMIT" : "ROLLBACK", db).ExecuteNonQuery();
                        inTransaction = false;
                        w.EnvChange((byte)(request == 7 ? 9 : 10), none, BitConverter.GetBytes(transactionId));
                        break;
                    default:
                        throw new NotSupportedException("MssqlStandIn: transaction request " + request + " is not supported");
                }
                w.Done(TdsWriter.DONE, 0, 0, 0);
            }
            catch (Exception ex)
            {
                w.Error(ex is MySqlException ? ((MySqlException)ex).Number : 50000, 16, ex.Message);
                w.Done(TdsWriter.DONE, TdsWriter.DONE_ERROR, 0, 0);
            }
            w.Flush();
        }
        #endregion

        #region Running statements
        // what SqlClient puts around a command for CommandBehavior.KeyInfo / SchemaOnly and FillSchema
        private static readonly string[] Prefixes = {
            " SET FMTONLY OFF; SET NO_BROWSETABLE ON; SET FMTONLY ON;", " SET FMTONLY OFF; SET NO_BROWSETABLE ON;", " SET FMTONLY OFF; SET FMTONLY ON;" };
        private static readonly string[] Suffixes = {
            " SET FMTONLY OFF; SET NO_BROWSETABLE OFF;", " SET NO_BROWSETABLE OFF;", " SET FMTONLY OFF;" };

        private void Execute(string tsql, List<KeyValuePair<string, object>> prms, bool rpc)
        {
            bool keyInfo = false, fmtOnly = false;
            foreach (string p in Prefixes)
            {
                if (!tsql.StartsWith(p, StringComparison.Ordinal)) continue;
                keyInfo = p.Contains("NO_BROWSETABLE ON");
                fmtOnly = p.Contains("FMTONLY ON");
                tsql = tsql.Substring(p.Length);
                break;
            }
            foreach (string s in Suffixes)
            {
                if (tsql.EndsWith(s, StringComparison.Ordinal)) { tsql = tsql.Substring(0, tsql.Length - s.Length); break; }
            }

            byte done = rpc ? TdsWriter.DONEINPROC : TdsWriter.DONE;
            bool failed = false;
            hasPending = false;
            try
            {
                foreach (string stmt in TSqlRewriter.Split(tsql)) RunStatement(stmt, prms, keyInfo, fmtOnly, done);
            }
            catch (Exception ex)
            {
                failed = true;
                MySqlException mex = ex as MySqlException;
                log.Warn("Statement failed: " + ex.Message + "\n" + tsql);
                FlushPending(done, true);
                w.Error(mex != null ? MapErrorNumber(mex.Number) : 50000, 16, ex.Message);
                SetPending(TdsWriter.DONE_ERROR, 0, 0);
            }
            if (rpc)
            {
                FlushPending(done, true);
                w.ReturnStatus(failed ? -6 : 0);
                w.Done(TdsWriter.DONEPROC, failed ? TdsWriter.DONE_ERROR : (ushort)0, 0xE0, 0);
            }
            else if (hasPending) FlushPending(done, false);
            else w.Done(TdsWriter.DONE, 0, 0, 0);
            w.Flush();
        }

        private void RunStatement(string stmt, List<KeyValuePair<string, object>> prms, bool keyInfo, bool fmtOnly, byte done)
        {
            string cond, thenPart, elsePart;
            bool countIsInt;
            if (TSqlRewriter.TryParseIf(stmt, out cond, out thenPart, out elsePart))
            {
                string test = "SELECT CASE WHEN " + TSqlRewriter.Rewrite(cond, out countIsInt) + " THEN 1 ELSE 0 END";
                log.Debug("IF: " + test);
                object yes;
                using (MySqlCommand cmd = Command(test, prms)) yes = cmd.ExecuteScalar();
                string branch = Convert.ToInt32(yes) == 1 ? thenPart : elsePart;
                if (branch != null) RunStatement(branch, prms, keyInfo, fmtOnly, done);
                return;
            }

            Match use = UseDb.Match(stmt);
            if (use.Success)
            {
                string old = db.Database;
                db.ChangeDatabase(use.Groups[1].Value);
                FlushPending(done, true);
                w.EnvChange(1, db.Database, old);
                SetPending(0, 0, 0);
                return;
            }

            string sql = TSqlRewriter.Rewrite(stmt, out countIsInt);
            log.Debug("T-SQL:   " + stmt + "\nMariaDB: " + sql);
            string verb = sql.Split(new[] { ' ', '\t', '\r', '\n', '(' }, 2)[0].ToUpperInvariant();
            if (fmtOnly && verb != "SELECT") return; // FMTONLY ON: nothing is run, only metadata comes back
            ushort curCmd = (ushort)(verb == "SELECT" ? 0xC1 : verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0);

            using (MySqlCommand cmd = Command(sql, prms))
            using (MySqlDataReader r = cmd.ExecuteReader(fmtOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default))
            {
                bool hadResult = false;
                do
                {
                    if (r.FieldCount == 0) continue;
                    hadResult = true;
                    List<TdsColumn> cols = TdsWriter.MapColumns(r, countIsInt);
                    FlushPending(done, true);
                    w.ColMetadata(cols);
                    if (keyInfo) w.KeyInfo(cols);
                    long rows = 0;
                    if (!fmtOnly)
                    {
                        while (r.Read()) { w.Row(cols, r); rows++; }
                    }
                    SetPending(TdsWriter.DONE_COUNT, 0xC1, rows);
                } while (r.NextResult());
                r.Close();
                if (!hadResult)
                {
                    FlushPending(done, true);
                    bool counts = curCmd == 0xC3 || curCmd == 0xC4 || curCmd == 0xC5;
                    SetPending(counts ? TdsWriter.DONE_COUNT : (ushort)0, curCmd, counts ? Math.Max(0, r.RecordsAffected) : 0);
                }
            }
        }

        private MySqlCommand Command(string sql, List<KeyValuePair<string, object>> prms)
        {
            MySqlCommand cmd = new MySqlCommand(sql, db);
            foreach (KeyValuePair<string, object> p in prms) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        private void SetPending(ushort status, ushort curCmd, long count)
        {
            hasPending = true;
            pendingStatus = status; pendingCmd = curCmd; pendingCount = count;
        }

        private void FlushPending(byte token, bool more)
        {
            if (!hasPending) return;
            w.Done(token, (ushort)(pendingStatus | (more ? TdsWriter.DONE_MORE : 0)), pendingCmd, pendingCount);
            hasPending = false;
        }

        /// <summary>MariaDB error numbers as MS SQL Server's, where the code may check SqlException.Number</summary>
        private static int MapErrorNumber(int mariaDb)
        {
            switch (mariaDb)
            {
                case 1146: return 208;   // invalid object name
                case 1054: return 207;   // invalid column name
                case 1062: return 2627;  // duplicate key
                case 1451: case 1452: return 547; // foreign key conflict
                case 1064: return 102;   // syntax error
                case 1050: return 2714;  // object exists
                case 1051: return 3701;  // can not drop, does not exist
                // MariaDB numbers not listed above go out unchanged, so a client sees numbers that
                // SQL Server would not send for that error.
                default: return mariaDb;
            }
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
