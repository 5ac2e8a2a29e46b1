// Stand-in for SQL Server: reading TDS parameter values and writing TDS tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public enum SqlType
    {
        Int,
        BigInt,
        Bit,
        Float,
        Guid,
        DateTime,
        NVarChar,
        VarBinary,
        RowVersion
    }

    public class ResultColumn
    {
        public string Name;
        public SqlType Type;
    }

    public class ResultSet
    {
        public List<ResultColumn> Columns = new List<ResultColumn>();
        public List<object[]> Rows = new List<object[]>();
    }

    public class TdsReader
    {
        private readonly byte[] _m;
        private int _p;

        public TdsReader(byte[] message, int position)
        {
            _m = message;
            _p = position;
        }

        public bool End => _p >= _m.Length;
        public byte Byte() => _m[_p++];
        public ushort UInt16() { var v = BitConverter.ToUInt16(_m, _p); _p += 2; return v; }
        public uint UInt32() { var v = BitConverter.ToUInt32(_m, _p); _p += 4; return v; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(_m, _p, chars * 2); _p += chars * 2; return s; }
        public string BVarChar() => Unicode(Byte());

        public byte[] Take(int count)
        {
            var b = new byte[count];
            Buffer.BlockCopy(_m, _p, b, 0, count);
            _p += count;
            return b;
        }

        private byte[] Plp()
        {
            var total = BitConverter.ToUInt64(_m, _p);
            _p += 8;
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            while (true)
            {
                var chunk = (int)UInt32();
                if (chunk == 0) break;
                data.Write(_m, _p, chunk);
                _p += chunk;
            }
            return data.ToArray();
        }

        /// <summary>Reads TYPE_INFO and the value of an RPC parameter.</summary>
        public object TypedValue()
        {
            var type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                {
                    Byte();
                    var len = Byte();
                    if (len == 0) return null;
                    var b = Take(len);
                    return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                }
                case 0x68: // BITN
                {
                    Byte();
                    var len = Byte();
                    return len == 0 ? null : (object)(Byte() != 0);
                }
                case 0x6D: // FLTN
                {
                    Byte();
                    var len = Byte();
                    if (len == 0) return null;
                    var b = Take(len);
                    return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                }
                case 0x24: // GUIDN
                {
                    Byte();
                    var len = Byte();
                    return len == 0 ? null : (object)new Guid(Take(16));
                }
                case 0x6F: // DATETIMN
                {
                    Byte();
                    var len = Byte();
                    if (len == 0) return null;
                    if (len == 4)
                    {
                        var days = UInt16();
                        var minutes = UInt16();
                        return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                    }
                    var d = (int)UInt32();
                    var ticks = UInt32();
                    return new DateTime(1900, 1, 1).AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                }
                case 0x2A: // DATETIME2N
                {
                    var scale = Byte();
                    var len = Byte();
                    if (len == 0) return null;
                    var timeLength = len - 3;
                    var t = Take(timeLength);
                    ulong units = 0;
                    for (var i = timeLength - 1; i >= 0; i--) units = (units << 8) | t[i];
                    var dateBytes = Take(3);
                    var days = dateBytes[0] | (dateBytes[1] << 8) | (dateBytes[2] << 16);
                    var ticks = (long)units * (long)Math.Pow(10, 7 - scale);
                    return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                }
                case 0x28: // DATEN
                {
                    var len = Byte();
                    if (len == 0) return null;
                    var b = Take(3);
                    return new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));
                }
                case 0x6A:
                case 0x6C: // DECIMALN, NUMERICN
                {
                    Byte();
                    Byte();
                    var scale = Byte();
                    var len = Byte();
                    if (len == 0) return null;
                    var sign = Byte();
                    var b = Take(len - 1);
                    decimal v = 0;
                    for (var i = b.Length - 1; i >= 0; i--) v = v * 256 + b[i];
                    for (var i = 0; i < scale; i++) v /= 10;
                    return sign == 0 ? -v : v;
                }
                case 0xE7:
                case 0xEF: // NVARCHAR, NCHAR
                {
                    var max = UInt16();
                    Take(5);
                    if (max == 0xFFFF)
                    {
                        var plp = Plp();
                        return plp == null ? null : Encoding.Unicode.GetString(plp);
                    }
                    var len = UInt16();
                    return len == 0xFFFF ? null : Encoding.Unicode.GetString(Take(len));
                }
                case 0xA7:
                case 0xAF: // VARCHAR, CHAR
                {
                    var max = UInt16();
                    Take(5);
                    if (max == 0xFFFF)
                    {
                        var plp = Plp();
                        // The collation bytes skipped above are ignored and the text is always
                        // decoded as Latin-1, whereas SQL Server uses the code page of the
                        // parameter's collation.
                        return plp == null ? null : Encoding.Latin1.GetString(plp);
                    }
                    var len = UInt16();
                    return len == 0xFFFF ? null : Encoding.Latin1.GetString(Take(len));
                }
                case 0xA5:
                case 0xAD: // VARBINARY, BINARY
                {
                    var max = UInt16();
                    if (max == 0xFFFF) return Plp();
                    var len = UInt16();
                    return len == 0xFFFF ? null : Take(len);
                }
                case 0x63: // NTEXT
                {
                    UInt32();
                    Take(5);
                    var len = (int)UInt32();
                    return len == -1 ? null : Encoding.Unicode.GetString(Take(len));
                }
                // Other TDS types, such as money, time or datetimeoffset parameters, are refused
                // here, though SQL Server accepts them.
                default:
                    throw new SqlServerException(50000, 16, "Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }
    }

    public class TokenWriter
    {
        /// <summary>
        /// One fixed collation is sent for every nvarchar column and for the collation change,
        /// whereas SQL Server reports the collation of each database and column.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream _s = new MemoryStream();

        public byte[] ToArray() => _s.ToArray();
        public TokenWriter Byte(byte b) { _s.WriteByte(b); return this; }
        public TokenWriter Bytes(byte[] b) { _s.Write(b, 0, b.Length); return this; }
        public TokenWriter UInt16(ushort v) => Bytes(BitConverter.GetBytes(v));
        public TokenWriter UInt16BE(ushort v) => Byte((byte)(v >> 8)).Byte((byte)v);
        public TokenWriter Int32(int v) => Bytes(BitConverter.GetBytes(v));
        public TokenWriter Int64(long v) => Bytes(BitConverter.GetBytes(v));

        private static byte[] BVarChar(string s)
        {
            var b = Encoding.Unicode.GetBytes(s ?? string.Empty);
            var r = new byte[b.Length + 1];
            r[0] = (byte)(s ?? string.Empty).Length;
            Buffer.BlockCopy(b, 0, r, 1, b.Length);
            return r;
        }

        private TokenWriter Token(byte token, byte[] body)
        {
            Byte(token);
            UInt16((ushort)body.Length);
            return Bytes(body);
        }

        public TokenWriter EnvChangeText(byte type, string newValue, string oldValue)
        {
            var body = new MemoryStream();
            body.WriteByte(type);
            var n = BVarChar(newValue);
            body.Write(n, 0, n.Length);
            var o = BVarChar(oldValue);
            body.Write(o, 0, o.Length);
            return Token(0xE3, body.ToArray());
        }

        public TokenWriter EnvChangeCollation()
        {
            var body = new byte[] { 7, 5, Collation[0], Collation[1], Collation[2], Collation[3], Collation[4], 0 };
            return Token(0xE3, body);
        }

        public TokenWriter EnvChangeTransaction(byte type, byte[] newValue, byte[] oldValue)
        {
            var body = new MemoryStream();
            body.WriteByte(type);
            body.WriteByte((byte)newValue.Length);
            body.Write(newValue, 0, newValue.Length);
            body.WriteByte((byte)oldValue.Length);
            body.Write(oldValue, 0, oldValue.Length);
            return Token(0xE3, body.ToArray());
        }

        /// <summary>
        /// Every field of this acknowledgement is fixed, whatever the client requested, whereas SQL
        /// Server answers with the TDS version it negotiated and its own version.
        /// </summary>
        public TokenWriter LoginAck()
        {
            var body = new MemoryStream();
            body.WriteByte(1);
            body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            var name = BVarChar("Microsoft SQL Server");
            body.Write(name, 0, name.Length);
            body.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            return Token(0xAD, body.ToArray());
        }

        /// <summary>
        /// The server name is always localhost, the procedure name empty and the line number 1,
        /// whereas SQL Server sends its own name and where the error arose.
        /// </summary>
        public TokenWriter Error(int number, byte state, byte @class, string message)
        {
            var body = new MemoryStream();
            body.Write(BitConverter.GetBytes(number), 0, 4);
            body.WriteByte(state);
            body.WriteByte(@class);
            var text = Encoding.Unicode.GetBytes(message);
            body.Write(BitConverter.GetBytes((ushort)message.Length), 0, 2);
            body.Write(text, 0, text.Length);
            var server = BVarChar("localhost");
            body.Write(server, 0, server.Length);
            body.WriteByte(0);
            body.Write(BitConverter.GetBytes(1), 0, 4);
            return Token(0xAA, body.ToArray());
        }

        public TokenWriter Done(ushort status, ushort command, long rows) => Byte(0xFD).UInt16(status).UInt16(command).Int64(rows);
        public TokenWriter DoneInProc(ushort status, long rows) => Byte(0xFF).UInt16(status).UInt16(0xC1).Int64(rows);
        public TokenWriter DoneProc(ushort status, long rows) => Byte(0xFE).UInt16(status).UInt16(0xE0).Int64(rows);
        public TokenWriter ReturnStatus(int value) => Byte(0x79).Int32(value);

        public TokenWriter ResultSet(ResultSet set)
        {
            Byte(0x81);
            UInt16((ushort)set.Columns.Count);
            foreach (var c in set.Columns)
            {
                Int32(c.Type == SqlType.RowVersion ? 0x50 : 0);
                // Every column except rowversion is flagged nullable, whatever it allows, whereas
                // SQL Server reports each column's real nullability.
                UInt16((ushort)(c.Type == SqlType.RowVersion ? 0x0000 : 0x0009)); // nullable, updateable
                switch (c.Type)
                {
                    case SqlType.Int: Byte(0x26).Byte(4); break;
                    case SqlType.BigInt: Byte(0x26).Byte(8); break;
                    case SqlType.Bit: Byte(0x68).Byte(1); break;
                    case SqlType.Float: Byte(0x6D).Byte(8); break;
                    case SqlType.Guid: Byte(0x24).Byte(16); break;
                    case SqlType.DateTime: Byte(0x6F).Byte(8); break;
                    // Every text column is sent as nvarchar(max) and every binary one as
                    // varbinary(max), whereas SQL Server sends each column's declared length.
                    case SqlType.NVarChar: Byte(0xE7).UInt16(0xFFFF).Bytes(Collation); break;
                    case SqlType.VarBinary: Byte(0xA5).UInt16(0xFFFF); break;
                    case SqlType.RowVersion: Byte(0xAD).UInt16(8); break;
                }
                Bytes(BVarChar(c.Name));
            }
            foreach (var row in set.Rows)
            {
                Byte(0xD1);
                for (var i = 0; i < set.Columns.Count; i++)
                {
                    Value(set.Columns[i].Type, row[i]);
                }
            }
            return this;
        }

        private void Value(SqlType type, object v)
        {
            var isNull = v == null || v is DBNull;
            switch (type)
            {
                case SqlType.Int:
                    if (isNull) Byte(0); else Byte(4).Int32(Convert.ToInt32(v));
                    break;
                case SqlType.BigInt:
                    if (isNull) Byte(0); else Byte(8).Int64(Convert.ToInt64(v));
                    break;
                case SqlType.Bit:
                    if (isNull) Byte(0); else Byte(1).Byte((byte)(Convert.ToInt64(v) != 0 ? 1 : 0));
                    break;
                case SqlType.Float:
                    if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case SqlType.Guid:
                    if (isNull) Byte(0); else Byte(16).Bytes(Guid.Parse(v.ToString()).ToByteArray());
                    break;
                case SqlType.DateTime:
                    if (isNull)
                    {
                        Byte(0);
                    }
                    else
                    {
                        var d = SqlEngine.ParseDate(v);
                        var days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                        var ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                        Byte(8).Int32(days).Bytes(BitConverter.GetBytes(ticks));
                    }
                    break;
                case SqlType.NVarChar:
                    Plp(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case SqlType.VarBinary:
                    Plp(isNull ? null : (byte[])v);
                    break;
                case SqlType.RowVersion:
                    if (isNull) UInt16(0xFFFF); else UInt16(8).Bytes((byte[])v);
                    break;
            }
        }

        private void Plp(byte[] data)
        {
            if (data == null)
            {
                Int64(-1);
                return;
            }
            Int64(data.Length);
            if (data.Length > 0)
            {
                Int32(data.Length);
                Bytes(data);
            }
            Int32(0);
        }
    }
}
