// Part of MssqlStandIn (a stand-in for MS SQL Server, see Program.cs): reads the typed value of an RPC parameter
// (TYPE_INFO + value) as SqlClient sends it.
using System;
using System.IO;
using System.Text;

namespace MssqlStandIn
{
    public static class TdsParam
    {
        /// <summary>Reads TYPE_INFO and value at pos; returns the value (null for NULL).</summary>
        public static object Read(byte[] b, ref int pos)
        {
            byte type = b[pos++];
            switch (type)
            {
                case 0x1F: return null;                                                        // NULLTYPE
                case 0x30: return b[pos++];                                                    // TINYINT
                case 0x32: return b[pos++] != 0;                                               // BIT
                case 0x34: pos += 2; return BitConverter.ToInt16(b, pos - 2);                  // SMALLINT
                case 0x38: pos += 4; return BitConverter.ToInt32(b, pos - 4);                  // INT
                case 0x7F: pos += 8; return BitConverter.ToInt64(b, pos - 8);                  // BIGINT
                case 0x3B: pos += 4; return BitConverter.ToSingle(b, pos - 4);                 // REAL
                case 0x3E: pos += 8; return BitConverter.ToDouble(b, pos - 8);                 // FLOAT
                case 0x3D: pos += 8; return DateTime8(b, pos - 8);                             // DATETIME
                case 0x3A: pos += 4; return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, pos - 4)).AddMinutes(BitConverter.ToUInt16(b, pos - 2));
                case 0x3C: pos += 8; return Money8(b, pos - 8);                                // MONEY
                case 0x7A: pos += 4; return BitConverter.ToInt32(b, pos - 4) / 10000m;         // SMALLMONEY

                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:            // INTN BITN FLTN DATETIMN MONEYN GUID
                    {
                        pos++; // max length
                        int len = b[pos++];
                        if (len == 0) return null;
                        int at = pos;
                        pos += len;
                        switch (type)
                        {
                            case 0x26: return len == 1 ? (object)b[at] : len == 2 ? BitConverter.ToInt16(b, at) : len == 4 ? (object)BitConverter.ToInt32(b, at) : BitConverter.ToInt64(b, at);
                            case 0x68: return b[at] != 0;
                            case 0x6D: return len == 4 ? (object)BitConverter.ToSingle(b, at) : BitConverter.ToDouble(b, at);
                            case 0x6F: return len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, at)).AddMinutes(BitConverter.ToUInt16(b, at + 2)) : DateTime8(b, at);
                            case 0x6E: return len == 4 ? BitConverter.ToInt32(b, at) / 10000m : Money8(b, at);
                            default: byte[] g = new byte[16]; Array.Copy(b, at, g, 0, 16); return new Guid(g);
                        }
                    }

                case 0x6A: case 0x6C:                                                         // DECIMALN NUMERICN
                    {
                        pos++; // max length
                        pos++; // precision
                        byte scale = b[pos++];
                        int len = b[pos++];
                        if (len == 0) return null;
                        bool positive = b[pos] == 1;
                        byte[] mag = new byte[16];
                        Array.Copy(b, pos + 1, mag, 0, len - 1);
                        pos += len;
                        return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, scale);
                    }

                case 0x28:                                                                    // DATEN
                    {
                        int len = b[pos++];
                        if (len == 0) return null;
                        pos += 3;
                        return DateTime.MinValue.AddDays(Days3(b, pos - 3));
                    }

                case 0x29: case 0x2A: case 0x2B:                                              // TIMEN DATETIME2N DATETIMEOFFSETN
                    {
                        byte scale = b[pos++];
                        int len = b[pos++];
                        if (len == 0) return null;
                        int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long units = 0;
                        for (int i = timeLen - 1; i >= 0; i--) units = (units << 8) | b[pos + i];
                        long ticks = units;
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        TimeSpan time = new TimeSpan(ticks);
                        int at = pos + timeLen;
                        pos += len;
                        if (type == 0x29) return time;
                        DateTime dt = DateTime.MinValue.AddDays(Days3(b, at)).Add(time);
                        if (type == 0x2B) dt = dt.AddMinutes(BitConverter.ToInt16(b, at + 3)); // UTC -> the offset's local time
                        return dt;
                    }

                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:            // (N)VARCHAR (N)CHAR VARBINARY BINARY
                    {
                        int maxLen = BitConverter.ToUInt16(b, pos); pos += 2;
                        bool chars = type != 0xA5 && type != 0xAD;
                        // The five collation bytes are skipped without being read. Non-Unicode
                        // text is therefore always decoded with the Ansi encoding below, whereas
                        // SQL Server uses the code page of the collation that was sent.
                        if (chars) pos += 5; // collation
                        byte[] data;
                        if (maxLen == 0xFFFF) data = ReadPlp(b, ref pos);
                        else
                        {
                            int len = BitConverter.ToUInt16(b, pos); pos += 2;
                            if (len == 0xFFFF) return null;
                            data = new byte[len];
                            Array.Copy(b, pos, data, 0, len);
                            pos += len;
                        }
                        if (data == null) return null;
                        if (!chars) return data;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Ansi.GetString(data);
                    }

                case 0x63: case 0x23: case 0x22:                                              // NTEXT TEXT IMAGE
                    {
                        pos += 4; // max length
                        if (type != 0x22) pos += 5; // collation
                        int len = BitConverter.ToInt32(b, pos); pos += 4;
                        if (len == -1) return null;
                        byte[] data = new byte[len];
                        Array.Copy(b, pos, data, 0, len);
                        pos += len;
                        return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? (object)Ansi.GetString(data) : data;
                    }

                // Types with no case here, such as XML, SQL_VARIANT, UDT or table-valued
                // parameters, throw, and Rpc turns that into an error reply, while SQL Server
                // accepts these types.
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        private static byte[] ReadPlp(byte[] b, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(b, pos); pos += 8;
            if (total == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(b, pos); pos += 4;
                if (chunk == 0) break;
                ms.Write(b, pos, chunk);
                pos += chunk;
            }
            return ms.ToArray();
        }

        private static DateTime DateTime8(byte[] b, int at)
        {
            int days = BitConverter.ToInt32(b, at);
            uint ticks = BitConverter.ToUInt32(b, at + 4);
            return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 10000000m / 300m));
        }

        private static decimal Money8(byte[] b, int at)
        {
            long v = ((long)BitConverter.ToInt32(b, at) << 32) | BitConverter.ToUInt32(b, at + 4);
            return v / 10000m;
        }

        private static int Days3(byte[] b, int at) { return b[at] | (b[at + 1] << 8) | (b[at + 2] << 16); }

        private static Encoding ansi;
        private static Encoding Ansi
        {
            get
            {
                if (ansi == null)
                {
                    try { ansi = Encoding.GetEncoding(1252); }
                    catch (Exception) { ansi = Encoding.GetEncoding(28591); }
                }
                return ansi;
            }
        }
    }
}
