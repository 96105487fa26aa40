// SQL Server stand-in (stubs/): no SQL Server can be had on these machines, so this small server
// speaks TDS 7.4 on 127.0.0.1 (PRELOGIN without encryption, LOGIN7, SQL batches, RPC
// sp_executesql) and hands each statement to SqlEngine, which keeps the databases in SQLite files.
// Usage: SqlServerStandIn.exe PORT SA_PASSWORD DATA_FOLDER [SEED.sql]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts loopback connections and serves each one on its own background thread until the
    /// client goes away. TdsConnection reads whole messages, logs the client in and passes SQL
    /// batches and sp_executesql calls to its Session. It writes the replies with TokenWriter,
    /// while TdsReader decodes the RPC parameters.
    /// </summary>
    public static class TdsServer
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT SA_PASSWORD DATA_FOLDER [SEED.sql]");
                return 2;
            }
            int port = int.Parse(args[0]);
            var catalog = new Catalog(Path.GetFullPath(args[2]), args[1], "127.0.0.1," + port);
            if (args.Length > 3 && catalog.IsNew)
            {
                catalog.Seed(File.ReadAllText(args[3]));
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in ready on 127.0.0.1," + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var thread = new Thread(() => Serve(client, catalog)) { IsBackground = true };
                thread.Start();
            }
        }

        private static void Serve(TcpClient client, Catalog catalog)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var connection = new TdsConnection(stream, catalog);
                try
                {
                    connection.Run();
                }
                catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException)
                {
                }
                finally
                {
                    connection.Session?.Dispose();
                }
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    internal class TdsConnection
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly Stream stream;
        private readonly Catalog catalog;
        private int packetSize = 4096;
        private string loginDatabase = "master";
        public Session Session;

        public TdsConnection(Stream stream, Catalog catalog)
        {
            this.stream = stream;
            this.catalog = catalog;
        }

        public void Run()
        {
            while (true)
            {
                byte status;
                byte type = ReadMessage(out byte[] payload, out status);
                // RESETCONNECTION (a pooled connection taken again) brings back the login's database.
                if ((status & 0x18) != 0 && Session != null)
                {
                    // Nothing else of the session is reset, whereas SQL Server also drops the
                    // session's temporary tables and returns its SET options to those of the
                    // login.
                    Session.Database = loginDatabase;
                }
                switch (type)
                {
                    case PreLogin:
                        Send(PreLoginReply());
                        break;
                    case Login7:
                        if (!DoLogin(payload))
                        {
                            return;
                        }
                        break;
                    case SqlBatch:
                        int text = SkipHeaders(payload);
                        Send(Execute(Encoding.Unicode.GetString(payload, text, payload.Length - text), null, false));
                        break;
                    case Rpc:
                        Send(DoRpc(payload));
                        break;
                    case Attention:
                        // No statement can be stopped here, because each batch is answered before
                        // the next message is read; the attention only gets a DONE with the
                        // attention bit set.
                        var done = new TokenWriter();
                        done.Done(0xFD, 0x0020, 0, 0);
                        Send(done);
                        break;
                    default:
                        var error = new TokenWriter();
                        error.Message(false, new SqlError(4002, 16, "The incoming tabular data stream (TDS) protocol stream is incorrect."));
                        error.Done(0xFD, 0x0002, 0, 0);
                        Send(error);
                        break;
                }
            }
        }

        private byte ReadMessage(out byte[] payload, out byte status)
        {
            var body = new MemoryStream();
            byte type;
            byte[] header = new byte[8];
            do
            {
                ReadExactly(header, 8);
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[length - 8];
                ReadExactly(data, data.Length);
                body.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            payload = body.ToArray();
            return type;
        }

        private void ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        private void Send(TokenWriter tokens)
        {
            byte[] data = tokens.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[5] = 0x33;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            }
            while (offset < data.Length);
            stream.Flush();
        }

        private static TokenWriter PreLoginReply()
        {
            // Options VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] values =
            {
                new byte[] { Catalog.VersionMajor, 0, (byte)(Catalog.VersionBuild >> 8), (byte)(Catalog.VersionBuild & 0xFF), 0, 0 },
                new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 },
            };
            var w = new TokenWriter();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i);
                w.BigEndian16(offset);
                w.BigEndian16(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values)
            {
                w.Bytes(v);
            }
            return w;
        }

        private bool DoLogin(byte[] p)
        {
            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(p, 8)));
            // Of the LOGIN7 fields, only the packet size, user name, password and database are
            // read; the host name, application name, language and option flags are ignored.
            string user = LoginString(p, 40);
            string password = Unscramble(p, 44);
            string database = LoginString(p, 68);
            var w = new TokenWriter();
            if (!catalog.CheckLogin(user, password))
            {
                w.Message(false, new SqlError(18456, 14, "Login failed for user '" + user + "'.") { State = 1 });
                w.Done(0xFD, 0x0002, 0, 0);
                Send(w);
                return false;
            }
            if (database.Length == 0)
            {
                database = "master";
            }
            string[] entry = catalog.Find(database);
            if (entry == null)
            {
                w.Message(false, new SqlError(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed."));
                w.Message(false, new SqlError(18456, 14, "Login failed for user '" + user + "'.") { State = 1 });
                w.Done(0xFD, 0x0002, 0, 0);
                Send(w);
                return false;
            }
            Session = new Session(catalog, user) { Database = entry[0] };
            loginDatabase = Session.Database;
            w.EnvChange(1, Session.Database, "master");
            w.Message(true, new SqlError(5701, 0, "Changed database context to '" + Session.Database + "'.") { State = 2 });
            w.EnvChangeCollation(Collation);
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
            w.Done(0xFD, 0, 0, 0);
            Send(w);
            return true;
        }

        private static string LoginString(byte[] p, int at)
        {
            int offset = BitConverter.ToUInt16(p, at);
            int chars = BitConverter.ToUInt16(p, at + 2);
            return Encoding.Unicode.GetString(p, offset, chars * 2);
        }

        /// <summary>The LOGIN7 password encoding of the protocol: XOR 0xA5, then swap the nibbles.</summary>
        private static string Unscramble(byte[] p, int at)
        {
            int offset = BitConverter.ToUInt16(p, at);
            int chars = BitConverter.ToUInt16(p, at + 2);
            byte[] clear = new byte[chars * 2];
            for (int i = 0; i < clear.Length; i++)
            {
                int b = p[offset + i] ^ 0xA5;
                clear[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            return Encoding.Unicode.GetString(clear);
        }

        private static int SkipHeaders(byte[] p)
        {
            return p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 0;
        }

        private TokenWriter DoRpc(byte[] p)
        {
            var r = new TdsReader(p, SkipHeaders(p));
            int nameLength = r.UInt16();
            // Only sp_executesql is served, by name or by procedure id 10. Every other procedure
            // gets error 2812, where SQL Server would also run procedures such as sp_prepare and
            // sp_execute.
            string proc = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
            r.UInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (!r.End)
            {
                string name = r.Chars(r.Byte());
                // The status flags of each parameter are skipped, so an output parameter gets no
                // value back, unlike SQL Server.
                r.Byte();
                values.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
            {
                var w = new TokenWriter();
                w.Message(false, new SqlError(2812, 16, "Could not find stored procedure '" + proc + "'."));
                w.Done(0xFE, 0x0002, 0, 0);
                return w;
            }
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The second value, the parameter declaration, is never read, so each parameter keeps
            // the type the client sent.
            for (int i = 2; i < values.Count; i++)
            {
                parameters[values[i].Key] = values[i].Value;
            }
            return Execute(Convert.ToString(values[0].Value), parameters, true);
        }

        /// <summary>Runs a batch and writes its results; inside an RPC the DONE tokens are DONEINPROC.</summary>
        private TokenWriter Execute(string sql, Dictionary<string, object> parameters, bool inProc)
        {
            var w = new TokenWriter();
            bool failed = false;
            List<StatementResult> results = Session.ExecuteBatch(sql, parameters);
            for (int i = 0; i < results.Count; i++)
            {
                StatementResult result = results[i];
                bool last = i == results.Count - 1;
                foreach (SqlError message in result.Messages)
                {
                    w.Message(message.Class <= 10, message);
                }
                if (result.NewDatabase != null)
                {
                    w.EnvChange(1, result.NewDatabase, result.OldDatabase);
                }
                if (result.Columns != null)
                {
                    w.ResultSet(result.Columns, result.Rows);
                }
                failed |= result.Failed;
                int status = (result.Failed ? 0x0002 : 0) | (result.Columns != null || result.RowCount >= 0 ? 0x0010 : 0);
                long count = result.Columns != null ? result.Rows.Count : Math.Max(0, result.RowCount);
                if (inProc)
                {
                    w.Done(0xFF, status | 0x0001, 0xC1, count);
                }
                else
                {
                    w.Done(0xFD, status | (last ? 0 : 0x0001), 0xC1, count);
                }
            }
            if (inProc)
            {
                w.ReturnStatus(failed ? 1 : 0);
                w.Done(0xFE, failed ? 0x0002 : 0, 0, 0);
            }
            else if (results.Count == 0)
            {
                w.Done(0xFD, 0, 0, 0);
            }
            return w;
        }
    }

    /// <summary>Reads the parameters of an RPC request.</summary>
    internal class TdsReader
    {
        private readonly byte[] p;
        private int at;

        public TdsReader(byte[] p, int at)
        {
            this.p = p;
            this.at = at;
        }

        public bool End { get { return at >= p.Length; } }
        public byte Byte() { return p[at++]; }
        public int UInt16() { int v = BitConverter.ToUInt16(p, at); at += 2; return v; }
        public string Chars(int count) { string s = Encoding.Unicode.GetString(p, at, count * 2); at += count * 2; return s; }
        private byte[] Take(int count) { byte[] b = new byte[count]; Buffer.BlockCopy(p, at, b, 0, count); at += count; return b; }

        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
                    {
                        int max = UInt16();
                        at += 5;
                        byte[] bytes = max == 0xFFFF ? Plp() : Short();
                        if (bytes == null) return DBNull.Value;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
                    }
                case 0xA5: case 0xAD: // VARBINARY, BINARY
                    {
                        int max = UInt16();
                        byte[] bytes = max == 0xFFFF ? Plp() : Short();
                        return bytes == null ? (object)DBNull.Value : bytes;
                    }
                case 0x26: case 0x68: // INTN, BITN
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return DBNull.Value;
                        byte[] b = Take(length);
                        switch (length)
                        {
                            case 1: return (long)b[0];
                            case 2: return (long)BitConverter.ToInt16(b, 0);
                            case 4: return (long)BitConverter.ToInt32(b, 0);
                            default: return BitConverter.ToInt64(b, 0);
                        }
                    }
                case 0x6D: // FLTN
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return DBNull.Value;
                        byte[] b = Take(length);
                        return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    }
                default:
                    // Other parameter types that SQL Server accepts, such as datetime, decimal or
                    // uniqueidentifier, raise NotSupportedException here.
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
            }
        }

        private byte[] Short()
        {
            int length = UInt16();
            return length == 0xFFFF ? null : Take(length);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(p, at);
            at += 8;
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(p, at)) != 0)
            {
                at += 4;
                data.Write(p, at, chunk);
                at += chunk;
            }
            at += 4;
            return data.ToArray();
        }
    }

    /// <summary>Builds the token stream of a reply.</summary>
    internal class TokenWriter
    {
        private readonly MemoryStream data = new MemoryStream();

        public byte[] ToArray() { return data.ToArray(); }
        public void Byte(byte b) { data.WriteByte(b); }
        public void Bytes(byte[] b) { data.Write(b, 0, b.Length); }
        public void UInt16(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int32(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void BigEndian16(int v) { Byte((byte)(v >> 8)); Byte((byte)v); }

        private void BVarChar(string s)
        {
            Byte((byte)s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        private void UsVarChar(string s)
        {
            UInt16(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        private void WithLength(byte token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            Byte(token);
            UInt16(bytes.Length);
            Bytes(bytes);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WithLength(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });
        }

        public void EnvChangeCollation(byte[] collation)
        {
            WithLength(0xE3, t => { t.Byte(7); t.Byte((byte)collation.Length); t.Bytes(collation); t.Byte(0); });
        }

        public void LoginAck()
        {
            WithLength(0xAD, t =>
            {
                t.Byte(1);
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar("Microsoft SQL Server");
                t.Bytes(new byte[] { Catalog.VersionMajor, 0, (byte)(Catalog.VersionBuild >> 8), (byte)(Catalog.VersionBuild & 0xFF) });
            });
        }

        /// <summary>INFO (class 10 or less) or ERROR token.</summary>
        public void Message(bool info, SqlError e)
        {
            WithLength(info ? (byte)0xAB : (byte)0xAA, t =>
            {
                t.Int32(e.Number);
                t.Byte(e.State);
                t.Byte(e.Class);
                t.UsVarChar(e.Text);
                t.BVarChar("STANDIN");
                t.BVarChar("");
                t.Int32(1);
            });
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UInt16(status);
            UInt16(command);
            Bytes(BitConverter.GetBytes(count));
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int32(value);
        }

        /// <summary>COLMETADATA and ROW tokens; each column's type comes from its values.</summary>
        public void ResultSet(List<string> columns, List<object[]> rows)
        {
            // Column types come from the values, not from any declared type. Every column is sent
            // as nullable int, bigint, float, varbinary or nvarchar, so a bit, datetime or decimal
            // column comes back as one of these. An empty result gives nvarchar for every column.
            var kinds = new char[columns.Count];
            for (int c = 0; c < columns.Count; c++)
            {
                kinds[c] = 'S';
                bool allInt = true, any = false;
                foreach (object[] row in rows)
                {
                    object v = row[c];
                    if (v == null || v is DBNull) continue;
                    any = true;
                    if (v is long l) { if (l < int.MinValue || l > int.MaxValue) kinds[c] = 'L'; }
                    else allInt = false;
                    if (v is double) kinds[c] = 'F';
                    else if (v is byte[]) kinds[c] = 'B';
                    else if (v is string) kinds[c] = 'S';
                }
                if (any && allInt && kinds[c] != 'L') kinds[c] = 'I';
            }
            Byte(0x81);
            UInt16(columns.Count);
            for (int c = 0; c < columns.Count; c++)
            {
                Int32(0);
                UInt16(0x0001);
                switch (kinds[c])
                {
                    case 'I': Byte(0x26); Byte(4); break;
                    case 'L': Byte(0x26); Byte(8); break;
                    case 'F': Byte(0x6D); Byte(8); break;
                    case 'B': Byte(0xA5); UInt16(8000); break;
                    default: Byte(0xE7); UInt16(8000); Bytes(TdsConnection.Collation); break;
                }
                BVarChar(columns[c]);
            }
            foreach (object[] row in rows)
            {
                Byte(0xD1);
                for (int c = 0; c < columns.Count; c++)
                {
                    object v = row[c];
                    bool isNull = v == null || v is DBNull;
                    switch (kinds[c])
                    {
                        case 'I': if (isNull) Byte(0); else { Byte(4); Int32((int)(long)v); } break;
                        case 'L': if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes((long)v)); } break;
                        case 'F': if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                        case 'B': if (isNull) UInt16(0xFFFF); else { UInt16(((byte[])v).Length); Bytes((byte[])v); } break;
                        default:
                            if (isNull) { UInt16(0xFFFF); break; }
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                            UInt16(text.Length);
                            Bytes(text);
                            break;
                    }
                }
            }
        }
    }
}
