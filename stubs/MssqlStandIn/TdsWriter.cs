// Part of MssqlStandIn (a stand-in for MS SQL Server, see Program.cs): writes TDS replies (type 0x04 packets)
// and maps MariaDB result columns to TDS column types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;

namespace MssqlStandIn
{
    /// <summary>Kinds of TDS columns this stand-in sends.</summary>
    public enum ColKind { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, Decimal, DateTime, Date, Time, NVarChar, VarBinary, Guid, RowVersion }

    /// <summary>One result column as it goes out in COLMETADATA.</summary>
    public class TdsColumn
    {
        public string Name;
        public ColKind Kind;
        public bool Nullable;
        public bool Identity;
        public bool IsKey;
        public bool Plp;          // nvarchar(max) / varbinary(max)
        public int MaxLength;     // characters for nvarchar, bytes for varbinary
        public byte Precision;
        public byte Scale;
        public string BaseTable;  // empty for expressions
        public string BaseColumn;
    }

    public class TdsWriter
    {
        public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        public const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;

        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        /// <summary>
        /// Packets are always cut at 4096 bytes here, whereas SQL Server uses the packet size
        /// agreed at login and announced in an ENVCHANGE token.
        /// </summary>
        private const int PacketSize = 4096;

        private readonly Stream stream;
        private readonly byte[] packet = new byte[PacketSize];
        private int pos = 8;
        private byte packetId = 1;

        public TdsWriter(Stream stream) { this.stream = stream; }

        #region Packets and plain values
        private MemoryStream rowBuffer; // a row is put together here first, so that a failing value sends nothing of it

        public void Byte(byte b)
        {
            if (rowBuffer != null) { rowBuffer.WriteByte(b); return; }
            if (pos == PacketSize) { SendPacket(false); }
            packet[pos++] = b;
        }

        public void Bytes(byte[] b) { Bytes(b, 0, b.Length); }

        public void Bytes(byte[] b, int offset, int count)
        {
            if (rowBuffer != null) { rowBuffer.Write(b, offset, count); return; }
            while (count > 0)
            {
                if (pos == PacketSize) { SendPacket(false); }
                int n = Math.Min(count, PacketSize - pos);
                Buffer.BlockCopy(b, offset, packet, pos, n);
                pos += n; offset += n; count -= n;
            }
        }

        public void UShort(int v) { Byte((byte)v); Byte((byte)(v >> 8)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }

        /// <summary>B_VARCHAR: char count as byte + UTF-16LE</summary>
        public void BVarChar(string s) { s = s ?? ""; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>US_VARCHAR: char count as ushort + UTF-16LE</summary>
        public void UsVarChar(string s) { s = s ?? ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Sends what is buffered as the last packet of the reply.</summary>
        public void Flush() { SendPacket(true); }

        private void SendPacket(bool last)
        {
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)(pos >> 8);
            packet[3] = (byte)pos;
            // The SPID bytes of every packet header are always 0 in this writer, while SQL Server
            // puts the session's id there.
            packet[4] = 0; packet[5] = 0;
            packet[6] = packetId++;
            packet[7] = 0;
            stream.Write(packet, 0, pos);
            if (last) { stream.Flush(); packetId = 1; }
            pos = 8;
        }
        #endregion

        #region Tokens
        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(count);
        }

        /// <summary>ERROR (class >= 11) or INFO token</summary>
        public void Error(int number, byte cls, string message)
        {
            byte[] msg = Encoding.Unicode.GetBytes(message);
            string server = "MssqlStandIn";
            Byte(cls >= 11 ? (byte)0xAA : (byte)0xAB);
            UShort(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length * 2 + 1 + 4);
            Int(number); Byte(1); Byte(cls);
            UShort(message.Length); Bytes(msg);
            BVarChar(server); BVarChar(""); Int(1);
        }

        /// <summary>ENVCHANGE with B_VARCHAR values (1 = database)</summary>
        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            Byte(type); BVarChar(newValue); BVarChar(oldValue);
        }

        /// <summary>ENVCHANGE with B_VARBYTE values (7 = collation, 8/9/10 = transaction begin/commit/rollback)</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length); Bytes(newValue);
            Byte((byte)oldValue.Length); Bytes(oldValue);
        }

        public void CollationChange() { EnvChange(7, Collation, new byte[0]); }

        public void LoginAck()
        {
            // LOGINACK always reports TDS 7.4 and version 15.0.2000, whatever the client asked
            // for, while SQL Server answers with the TDS version it agreed from the client's
            // request.
            string prog = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            Byte(1);                                   // SQL_TSQL
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar(prog);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });   // 15.0.2000
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }
        #endregion

        #region Result sets
        public void ColMetadata(List<TdsColumn> cols)
        {
            Byte(0x81);
            UShort(cols.Count);
            foreach (TdsColumn c in cols)
            {
                Int(c.Kind == ColKind.RowVersion ? 80 : 0);               // UserType
                int flags = (c.Nullable ? 0x01 : 0) | (c.Identity ? 0x10 : 0);
                if (c.Kind != ColKind.RowVersion && !string.IsNullOrEmpty(c.BaseTable)) flags |= 0x08; // updatable
                UShort(flags);
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        private void TypeInfo(TdsColumn c)
        {
            switch (c.Kind)
            {
                case ColKind.TinyInt: FixedOrN(c, 0x30, 0x26, 1); break;
                case ColKind.SmallInt: FixedOrN(c, 0x34, 0x26, 2); break;
                case ColKind.Int: FixedOrN(c, 0x38, 0x26, 4); break;
                case ColKind.BigInt: FixedOrN(c, 0x7F, 0x26, 8); break;
                case ColKind.Bit: FixedOrN(c, 0x32, 0x68, 1); break;
                case ColKind.Real: FixedOrN(c, 0x3B, 0x6D, 4); break;
                case ColKind.Float: FixedOrN(c, 0x3E, 0x6D, 8); break;
                case ColKind.DateTime: FixedOrN(c, 0x3D, 0x6F, 8); break;
                case ColKind.Decimal: Byte(0x6A); Byte(DecimalLength(c.Precision)); Byte(c.Precision); Byte(c.Scale); break;
                case ColKind.Date: Byte(0x28); break;
                // Every time column goes out with scale 7 and 5 value bytes, whereas SQL Server
                // declares each column's own fractional-second scale.
                case ColKind.Time: Byte(0x29); Byte(7); break;
                case ColKind.Guid: Byte(0x24); Byte(16); break;
                case ColKind.RowVersion: Byte(0xAD); UShort(8); break;
                // All nvarchar columns carry the one fixed collation, while SQL Server sends each
                // column's own collation.
                case ColKind.NVarChar: Byte(0xE7); UShort(c.Plp ? 0xFFFF : c.MaxLength * 2); Bytes(Collation); break;
                case ColKind.VarBinary: Byte(0xA5); UShort(c.Plp ? 0xFFFF : c.MaxLength); break;
            }
        }

        private void FixedOrN(TdsColumn c, byte fixedType, byte nType, byte len)
        {
            // a NOT NULL column must go out with the fixed type, a nullable one with the N type (else the client loses its place)
            if (c.Nullable) { Byte(nType); Byte(len); }
            else { Byte(fixedType); }
        }

        private static byte DecimalLength(byte precision)
        {
            return (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);
        }

        /// <summary>TABNAME and COLINFO (after COLMETADATA when the client asked for key information)</summary>
        public void KeyInfo(List<TdsColumn> cols)
        {
            List<string> tables = new List<string>();
            foreach (TdsColumn c in cols)
            {
                if (!string.IsNullOrEmpty(c.BaseTable) && !tables.Contains(c.BaseTable)) tables.Add(c.BaseTable);
            }
            int len = 0;
            foreach (string t in tables) len += 1 + 2 + 6 + 2 + t.Length * 2;
            Byte(0xA4); UShort(len);
            // Each base table goes out as a two-part name with the schema always dbo, whereas SQL
            // Server sends the table's real schema.
            foreach (string t in tables) { Byte(2); UsVarChar("dbo"); UsVarChar(t); }

            len = 0;
            foreach (TdsColumn c in cols)
            {
                len += 3;
                if (!string.IsNullOrEmpty(c.BaseTable) && c.BaseColumn != c.Name) len += 1 + c.BaseColumn.Length * 2;
            }
            Byte(0xA5); UShort(len);
            for (int i = 0; i < cols.Count; i++)
            {
                TdsColumn c = cols[i];
                Byte((byte)(i + 1));
                if (string.IsNullOrEmpty(c.BaseTable)) { Byte(0); Byte(0x04); continue; }
                bool renamed = c.BaseColumn != c.Name;
                Byte((byte)(tables.IndexOf(c.BaseTable) + 1));
                Byte((byte)((c.IsKey ? 0x08 : 0) | (renamed ? 0x20 : 0)));
                if (renamed) BVarChar(c.BaseColumn);
            }
        }

        public void Row(List<TdsColumn> cols, MySqlDataReader r)
        {
            MemoryStream row = new MemoryStream();
            rowBuffer = row;
            try
            {
                row.WriteByte(0xD1);
                for (int i = 0; i < cols.Count; i++)
                {
                    object v = r.IsDBNull(i) ? null : r.GetValue(i);
                    Value(cols[i], v);
                }
            }
            finally
            {
                rowBuffer = null;
            }
            Bytes(row.GetBuffer(), 0, (int)row.Length);
        }

        private void Value(TdsColumn c, object v)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            switch (c.Kind)
            {
                case ColKind.TinyInt: if (Len(c, v, 1)) Byte(Convert.ToByte(v, ci)); break;
                case ColKind.SmallInt: if (Len(c, v, 2)) UShort(Convert.ToInt16(v, ci)); break;
                case ColKind.Int: if (Len(c, v, 4)) Int(v is ulong && (ulong)v > int.MaxValue ? -1 : Convert.ToInt32(v, ci)); break; // -1 = max, as MS SQL's INFORMATION_SCHEMA
                case ColKind.BigInt: if (Len(c, v, 8)) Long(Convert.ToInt64(v, ci)); break;
                case ColKind.Bit: if (Len(c, v, 1)) Byte((byte)(Convert.ToInt64(v is bool ? ((bool)v ? 1 : 0) : v, ci) != 0 ? 1 : 0)); break;
                case ColKind.Real: if (Len(c, v, 4)) Bytes(BitConverter.GetBytes(Convert.ToSingle(v, ci))); break;
                case ColKind.Float: if (Len(c, v, 8)) Bytes(BitConverter.GetBytes(Convert.ToDouble(v, ci))); break;
                case ColKind.DateTime:
                    if (Len(c, v, 8))
                    {
                        DateTime dt = Convert.ToDateTime(v, ci);
                        int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                        long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        Int(days); Int((int)ticks);
                    }
                    break;
                case ColKind.Date:
                    if (v == null) { Byte(0); break; }
                    Byte(3); Days3(Convert.ToDateTime(v, ci));
                    break;
                case ColKind.Time:
                    if (v == null) { Byte(0); break; }
                    Byte(5); Bytes(BitConverter.GetBytes(((TimeSpan)v).Ticks), 0, 5);
                    break;
                case ColKind.Decimal: DecimalValue(c, v == null ? (decimal?)null : Convert.ToDecimal(v, ci)); break;
                case ColKind.Guid:
                    if (v == null) { Byte(0); break; }
                    Byte(16); Bytes(v is Guid ? ((Guid)v).ToByteArray() : new Guid(v.ToString()).ToByteArray());
                    break;
                case ColKind.RowVersion:
                    if (v == null) { UShort(0xFFFF); break; }
                    UShort(8); Bytes((byte[])v);
                    break;
                case ColKind.NVarChar:
                    VarValue(c, v == null ? null : Encoding.Unicode.GetBytes(v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, ci)));
                    break;
                case ColKind.VarBinary:
                    VarValue(c, v == null ? null : v is byte[] ? (byte[])v : Encoding.UTF8.GetBytes(Convert.ToString(v, ci)));
                    break;
            }
        }

        /// <summary>Length byte of an N type (or nothing for a fixed one); false for NULL</summary>
        private bool Len(TdsColumn c, object v, byte len)
        {
            if (v == null)
            {
                if (!c.Nullable) throw new InvalidOperationException("NULL in NOT NULL column " + c.Name);
                Byte(0);
                return false;
            }
            if (c.Nullable) Byte(len);
            return true;
        }

        private void Days3(DateTime dt)
        {
            int days = (int)(dt.Date - DateTime.MinValue).TotalDays;
            Byte((byte)days); Byte((byte)(days >> 8)); Byte((byte)(days >> 16));
        }

        private void DecimalValue(TdsColumn c, decimal? value)
        {
            if (value == null) { Byte(0); return; }
            // bring the value to the column's scale: round, then add a zero of that scale
            decimal d = decimal.Round(value.Value, c.Scale) + new decimal(0, 0, 0, false, c.Scale);
            int[] bits = decimal.GetBits(d);
            byte len = DecimalLength(c.Precision);
            Byte(len);
            Byte((byte)(d < 0 ? 0 : 1));
            byte[] mag = new byte[16];
            Buffer.BlockCopy(bits, 0, mag, 0, 12);
            Bytes(mag, 0, len - 1);
        }

        private void VarValue(TdsColumn c, byte[] b)
        {
            if (c.Plp)
            {
                if (b == null) { Long(-1); return; }
                Long(b.Length);
                if (b.Length > 0) { Int(b.Length); Bytes(b); }
                Int(0);
            }
            else
            {
                if (b == null) { UShort(0xFFFF); return; }
                UShort(b.Length); Bytes(b);
            }
        }
        #endregion

        #region MariaDB column -> TDS column
        // INFORMATION_SCHEMA columns that MS SQL Server types as int/tinyint/smallint (MariaDB: BIGINT UNSIGNED)
        private static readonly Dictionary<string, ColKind> InfoSchemaInts = new Dictionary<string, ColKind>(StringComparer.OrdinalIgnoreCase)
        {
            { "ORDINAL_POSITION", ColKind.Int }, { "CHARACTER_MAXIMUM_LENGTH", ColKind.Int }, { "CHARACTER_OCTET_LENGTH", ColKind.Int },
            { "NUMERIC_PRECISION", ColKind.TinyInt }, { "NUMERIC_PRECISION_RADIX", ColKind.SmallInt }, { "NUMERIC_SCALE", ColKind.Int },
            { "DATETIME_PRECISION", ColKind.SmallInt }
        };

        /// <summary>
        /// The TDS columns for a MariaDB result. countIsInt: the T-SQL said COUNT (int in MS SQL), not COUNT_BIG.
        /// </summary>
        public static List<TdsColumn> MapColumns(MySqlDataReader r, bool countIsInt)
        {
            List<TdsColumn> cols = new List<TdsColumn>();
            DataTable schema = r.GetSchemaTable();
            for (int i = 0; i < r.FieldCount; i++)
            {
                DataRow s = schema.Rows[i];
                TdsColumn c = new TdsColumn();
                c.Name = r.GetName(i);
                c.Nullable = Bool(s, "AllowDBNull");
                c.Identity = Bool(s, "IsAutoIncrement");
                c.IsKey = Bool(s, "IsKey");
                c.BaseTable = Str(s, "BaseTableName");
                c.BaseColumn = Str(s, "BaseColumnName");
                if (string.IsNullOrEmpty(c.BaseColumn)) c.BaseColumn = c.Name;
                if (string.Equals(Str(s, "BaseSchemaName"), "information_schema", StringComparison.OrdinalIgnoreCase)) c.BaseTable = "";
                int size = s["ColumnSize"] is DBNull ? 0 : Convert.ToInt32(s["ColumnSize"]);
                MySqlDbType mt = (MySqlDbType)Convert.ToInt32(s["ProviderType"]);
                Type t = r.GetFieldType(i);

                if (mt == MySqlDbType.Bit) c.Kind = size <= 1 ? ColKind.Bit : ColKind.BigInt;
                else if (t == typeof(bool)) c.Kind = ColKind.Bit;
                else if (t == typeof(byte)) c.Kind = ColKind.TinyInt;
                else if (t == typeof(sbyte) || t == typeof(short)) c.Kind = ColKind.SmallInt;
                else if (t == typeof(ushort) || t == typeof(int)) c.Kind = ColKind.Int;
                else if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong))
                {
                    ColKind k;
                    if (InfoSchemaInts.TryGetValue(c.Name, out k) && t == typeof(ulong)) c.Kind = k;
                    else if (countIsInt && string.IsNullOrEmpty(c.BaseTable) && size == 21 && t == typeof(long)) c.Kind = ColKind.Int; // COUNT(...)
                    else c.Kind = ColKind.BigInt;
                }
                else if (t == typeof(float)) c.Kind = ColKind.Real;
                else if (t == typeof(double)) c.Kind = ColKind.Float;
                else if (t == typeof(decimal))
                {
                    c.Kind = ColKind.Decimal;
                    int p = s["NumericPrecision"] is DBNull ? 38 : Convert.ToInt32(s["NumericPrecision"]);
                    int sc = s["NumericScale"] is DBNull ? 0 : Convert.ToInt32(s["NumericScale"]);
                    c.Precision = (byte)Math.Max(1, Math.Min(38, p));
                    // Scale is capped at 28 because System.Decimal and decimal.Round hold no more,
                    // while SQL Server allows a scale up to 38.
                    c.Scale = (byte)Math.Min(Math.Min(sc, 28), c.Precision);
                }
                else if (t == typeof(DateTime)) c.Kind = (mt == MySqlDbType.Date || mt == MySqlDbType.Newdate) ? ColKind.Date : ColKind.DateTime;
                else if (t == typeof(TimeSpan)) c.Kind = ColKind.Time;
                else if (t == typeof(Guid)) c.Kind = ColKind.Guid;
                else if (t == typeof(byte[]) && mt == MySqlDbType.Binary && size == 8) c.Kind = ColKind.RowVersion;
                else if (t == typeof(byte[]))
                {
                    c.Kind = ColKind.VarBinary;
                    c.MaxLength = Math.Max(1, size);
                    c.Plp = size <= 0 || size > 8000 || mt == MySqlDbType.Blob || mt == MySqlDbType.MediumBlob || mt == MySqlDbType.LongBlob || mt == MySqlDbType.TinyBlob;
                }
                else
                {
                    c.Kind = ColKind.NVarChar;
                    c.MaxLength = Math.Max(1, size);
                    c.Plp = size <= 0 || size > 4000 || mt == MySqlDbType.Text || mt == MySqlDbType.MediumText || mt == MySqlDbType.LongText || mt == MySqlDbType.TinyText || mt == MySqlDbType.JSON;
                }
                cols.Add(c);
            }
            return cols;
        }

        private static bool Bool(DataRow s, string col)
        {
            return s.Table.Columns.Contains(col) && !(s[col] is DBNull) && Convert.ToBoolean(s[col]);
        }

        private static string Str(DataRow s, string col)
        {
            return s.Table.Columns.Contains(col) && !(s[col] is DBNull) ? s[col].ToString() : "";
        }
        #endregion
    }
}
