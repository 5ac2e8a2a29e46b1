// Stand-in for SQL Server: one TDS 7.4 session (prelogin, login, SQL batches, RPC calls to
// sp_executesql and transaction requests), without encryption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public class TdsSession
    {
        private const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
            PacketTransaction = 0x0E, PacketLogin7 = 0x10, PacketPrelogin = 0x12;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly ServerSettings _settings;
        private readonly int _spid;
        private int _packetSize = 4096;
        private SqlEngine _engine;
        private long _transactionId;

        public TdsSession(TcpClient client, ServerSettings settings, int spid)
        {
            _client = client;
            _stream = client.GetStream();
            _settings = settings;
            _spid = spid;
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type;
                    var message = ReadMessage(out type);
                    if (message == null) break;
                    switch (type)
                    {
                        case PacketPrelogin: Prelogin(); break;
                        case PacketLogin7: if (!Login(message)) return; break;
                        case PacketSqlBatch: Batch(message); break;
                        case PacketRpc: Rpc(message); break;
                        case PacketTransaction: Transaction(message); break;
                        case PacketAttention: Send(new TokenWriter().Done(0x0020, 0, 0)); break;
                        default: throw new InvalidDataException("Unknown TDS packet type " + type);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            finally
            {
                _engine?.Dispose();
                _client.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            var body = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8)) return null;
                type = header[0];
                var length = (header[2] << 8) | header[3];
                var data = new byte[length - 8];
                if (!ReadExactly(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
                // Only the end-of-message bit of the status byte is read. The reset-connection bit
                // (0x08) that pooled clients set is ignored, so session state is not reset here as
                // SQL Server resets it.
                if ((header[1] & 0x01) != 0) break;
            }
            return body.ToArray();
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = _stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(TokenWriter tokens)
        {
            var data = tokens.ToArray();
            var max = _packetSize - 8;
            var offset = 0;
            byte packetId = 1;
            do
            {
                var chunk = Math.Min(max, data.Length - offset);
                var last = offset + chunk >= data.Length;
                var packet = new byte[chunk + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[4] = (byte)(_spid >> 8);
                packet[5] = (byte)_spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                _stream.Write(packet, 0, packet.Length);
                offset += chunk;
            }
            while (offset < data.Length);
            _stream.Flush();
        }

        private void Prelogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator.
            var options = new List<(byte token, byte[] data)>
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x03, new byte[4]),
                (0x04, new byte[] { 0x00 }),
            };
            var w = new TokenWriter();
            var offset = options.Count * 5 + 1;
            foreach (var o in options)
            {
                w.Byte(o.token);
                w.UInt16BE((ushort)offset);
                w.UInt16BE((ushort)o.data.Length);
                offset += o.data.Length;
            }
            w.Byte(0xFF);
            foreach (var o in options) w.Bytes(o.data);
            Send(w);
        }

        private bool Login(byte[] m)
        {
            _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
            string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            var user = Field(40);
            var passwordBytes = new byte[BitConverter.ToUInt16(m, 46) * 2];
            Buffer.BlockCopy(m, BitConverter.ToUInt16(m, 44), passwordBytes, 0, passwordBytes.Length);
            for (var i = 0; i < passwordBytes.Length; i++)
            {
                var b = (byte)(passwordBytes[i] ^ 0xA5);
                passwordBytes[i] = (byte)((b << 4) | (b >> 4));
            }
            var password = Encoding.Unicode.GetString(passwordBytes);
            var database = Field(68);
            if (string.IsNullOrEmpty(database)) database = "master";

            var w = new TokenWriter();
            if (!string.Equals(user, _settings.User, StringComparison.OrdinalIgnoreCase) || password != _settings.Password)
            {
                w.Error(18456, 1, 14, $"Login failed for user '{user}'.");
                w.Done(0x0002, 0, 0);
                Send(w);
                return false;
            }
            if (!SqlEngine.DatabaseExists(_settings, database))
            {
                w.Error(4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
                w.Error(18456, 1, 14, $"Login failed for user '{user}'.");
                w.Done(0x0002, 0, 0);
                Send(w);
                return false;
            }
            _engine = new SqlEngine(_settings, database);
            w.EnvChangeText(1, database, "master");
            w.EnvChangeCollation();
            w.EnvChangeText(4, _packetSize.ToString(), "4096");
            w.LoginAck();
            w.Done(0, 0, 0);
            Send(w);
            return true;
        }

        private static int SkipAllHeaders(byte[] m)
        {
            return (int)BitConverter.ToUInt32(m, 0);
        }

        private void Batch(byte[] m)
        {
            var start = SkipAllHeaders(m);
            var sql = Encoding.Unicode.GetString(m, start, m.Length - start);
            var w = new TokenWriter();
            Execute(w, sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
            Send(w);
        }

        private void Rpc(byte[] m)
        {
            var r = new TdsReader(m, SkipAllHeaders(m));
            var nameLength = r.UInt16();
            string procedure;
            if (nameLength == 0xFFFF)
            {
                var id = r.UInt16();
                procedure = id == 10 ? "sp_executesql" : "proc#" + id;
            }
            else
            {
                procedure = r.Unicode(nameLength);
            }
            r.UInt16(); // option flags
            var values = new List<(string name, object value)>();
            while (!r.End)
            {
                var name = r.BVarChar();
                r.Byte(); // status flags
                values.Add((name, r.TypedValue()));
            }
            var w = new TokenWriter();
            // Any procedure other than sp_executesql, including the other built-in ones called by
            // number, gets error 2812 here, whereas SQL Server runs them.
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                w.Error(2812, 62, 16, $"Could not find stored procedure '{procedure}'.");
                w.Done(0x0002, 0, 0);
                Send(w);
                return;
            }
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The second parameter, the declaration list, is skipped, and the values go to the
            // engine as they arrived. SQL Server parses that list and converts or rejects the
            // values against it.
            for (var i = 2; i < values.Count; i++)
            {
                parameters[values[i].name] = values[i].value;
            }
            Execute(w, (string)values[0].value, parameters, true);
            Send(w);
        }

        private void Execute(TokenWriter w, string sql, Dictionary<string, object> parameters, bool inProcedure)
        {
            _settings.Log(sql + (parameters.Count > 0 ? Environment.NewLine + string.Join(", ", parameters) : string.Empty));
            try
            {
                var results = _engine.Execute(sql, parameters);
                foreach (var result in results)
                {
                    if (result.Set != null) w.ResultSet(result.Set);
                    var status = (ushort)(0x0001 | (result.HasCount ? 0x0010 : 0));
                    if (inProcedure) w.DoneInProc(status, result.RowCount); else w.Done(status, 0xC1, result.RowCount);
                }
                if (inProcedure)
                {
                    w.ReturnStatus(0);
                    w.DoneProc(0, 0);
                }
                else
                {
                    w.Done(0, 0, 0);
                }
            }
            catch (SqlServerException ex)
            {
                w.Error(ex.Number, 1, ex.Class, ex.Message);
                if (inProcedure) w.DoneProc(0x0002, 0); else w.Done(0x0002, 0, 0);
            }
            catch (Exception ex)
            {
                _settings.Log("ERROR: " + ex.Message);
                // SQLite's "no such table" is SQL Server's error 208.
                w.Error(ex.Message.Contains("no such table") ? 208 : 50000, 1, 16, ex.Message);
                if (inProcedure) w.DoneProc(0x0002, 0); else w.Done(0x0002, 0, 0);
            }
        }

        private void Transaction(byte[] m)
        {
            var r = new TdsReader(m, SkipAllHeaders(m));
            var request = r.UInt16();
            var w = new TokenWriter();
            try
            {
                switch (request)
                {
                    case 5: // begin
                        _engine.Begin();
                        _transactionId++;
                        w.EnvChangeTransaction(8, BitConverter.GetBytes(_transactionId), new byte[0]);
                        break;
                    case 7: // commit
                        _engine.Commit();
                        w.EnvChangeTransaction(9, new byte[0], BitConverter.GetBytes(_transactionId));
                        break;
                    case 8: // rollback
                        _engine.Rollback();
                        w.EnvChangeTransaction(10, new byte[0], BitConverter.GetBytes(_transactionId));
                        break;
                    // A save point is acknowledged but not kept. The rollback above ignores any
                    // save-point name the request carries and undoes the whole transaction,
                    // whereas SQL Server rolls back only to the save point.
                    case 9: // save point: nothing to keep
                        break;
                    default:
                        throw new SqlServerException(50000, 16, "Unsupported transaction request " + request);
                }
                w.Done(0, 0, 0);
            }
            catch (Exception ex)
            {
                w.Error(ex is SqlServerException s ? s.Number : 50000, 1, 16, ex.Message);
                w.Done(0x0002, 0, 0);
            }
            Send(w);
        }
    }

    public class SqlServerException : Exception
    {
        public SqlServerException(int number, byte @class, string message) : base(message)
        {
            Number = number;
            Class = @class;
        }

        public int Number { get; private set; }
        public byte Class { get; private set; }
    }
}
