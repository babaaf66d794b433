// Stand-in for SQL Server written for this project: a TDS server on 127.0.0.1 that speaks just enough of
// MS-TDS for Mono's managed System.Data.SqlClient on MacManager.InsertIntoDB's path (login without
// encryption, transactions, SqlBulkCopy). Tables come from the CREATE TABLE statements of a schema file;
// the rows of committed loads are appended to <datadir>/<table>.tsv (a header line, then one line a row).
// Usage: SqlServer.exe [port=14330] [schema=src/Database/MacList.sql] [datadir=run/sqldata]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    class Column
    {
        public string Name, Type;
        public int Size;
        public bool Nullable;
        public Column(string name, string type, int size, bool nullable) { Name = name; Type = type; Size = size; Nullable = nullable; }
    }

    class Program
    {
        static readonly Dictionary<string, List<Column>> Tables = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const string CollationName = "SQL_Latin1_General_CP1_CI_AS";
        static readonly object FileLock = new object();
        static string dataDir;
        static long lastTran;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string schema = args.Length > 1 ? args[1] : "src/Database/MacList.sql";
            dataDir = args.Length > 2 ? args[2] : "run/sqldata";
            foreach (Match t in Regex.Matches(File.ReadAllText(schema), @"CREATE\s+TABLE\s+(\S+)\s*\((.*?)\)\s*;", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var cols = new List<Column>();
                foreach (string def in t.Groups[2].Value.Split(','))
                {
                    Match c = Regex.Match(def, @"^\s*\[?(\w+)\]?\s+(\w+)\s*(?:\(\s*(\d+)\s*\))?(.*)$", RegexOptions.Singleline);
                    string type = c.Groups[2].Value.ToLowerInvariant();
                    if (!c.Success || (type != "nvarchar" && type != "int" && type != "datetime"))
                        throw new Exception("schema: unsupported column definition: " + def.Trim());
                    cols.Add(new Column(c.Groups[1].Value, type, type == "nvarchar" ? int.Parse(c.Groups[3].Value) : 0,
                        !Regex.IsMatch(c.Groups[4].Value, @"NOT\s+NULL", RegexOptions.IgnoreCase)));
                }
                Tables[TableName(t.Groups[1].Value)] = cols;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, tables {1}, data in {2}", port, string.Join(", ", Tables.Keys), Path.GetFullPath(dataDir));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client.GetStream()).Run(client)) { IsBackground = true }.Start();
            }
        }

        // "[dbo].[MacList]" and "MacDb..MacList" give "MacList".
        static string TableName(string name) => name.Split('.').Last().Trim('[', ']', '"');

        static void Append(string table, List<string> lines)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(dataDir);
                string path = Path.Combine(dataDir, table + ".tsv");
                if (!File.Exists(path)) File.WriteAllText(path, string.Join("\t", Tables[table].Select(c => c.Name)) + "\n");
                File.AppendAllText(path, string.Concat(lines.Select(l => l + "\n")));
            }
        }

        class Session
        {
            readonly NetworkStream stream;
            byte[] tran;
            string bulkTable;
            readonly List<KeyValuePair<string, string>> pending = new List<KeyValuePair<string, string>>();
            MemoryStream outBuf = new MemoryStream();
            BinaryWriter w;

            public Session(NetworkStream s) { stream = s; w = new BinaryWriter(outBuf); }

            public void Run(TcpClient client)
            {
                using (client)
                {
                    try
                    {
                        int type, status;
                        byte[] p;
                        while ((p = Read(out type, out status)) != null)
                        {
                            // The reset-connection status bit only drops the open transaction and
                            // its pending rows here; real SQL Server also resets the rest of the
                            // session state.
                            if ((status & 0x08) != 0) { pending.Clear(); tran = null; }
                            try { Handle(type, p); }
                            catch (Exception e) { Error(50000, e.Message); Done(0x02, 0); }
                            Send();
                        }
                    }
                    catch (Exception) { } // the client went away: an open transaction is dropped
                }
            }

            byte[] Read(out int type, out int status)
            {
                var msg = new MemoryStream();
                var h = new byte[8];
                type = status = 0;
                bool first = true;
                do
                {
                    if (!Fill(h)) return null;
                    if (h[0] == 6) msg.SetLength(0); // an attention ends a request in the middle: its part is dropped
                    if (first || h[0] == 6) { type = h[0]; status = h[1]; first = false; }
                    var b = new byte[(h[2] << 8 | h[3]) - 8];
                    if (!Fill(b)) return null;
                    msg.Write(b, 0, b.Length);
                } while ((h[1] & 1) == 0);
                return msg.ToArray();
            }

            bool Fill(byte[] b)
            {
                for (int n = 0, r; n < b.Length; n += r)
                    if ((r = stream.Read(b, n, b.Length - n)) == 0) return false;
                return true;
            }

            void Send() // as one tabular result packet: no answer of this stand-in outgrows the smallest packet size
            {
                byte[] data = outBuf.ToArray();
                outBuf.SetLength(0);
                var h = new byte[] { 4, 1, (byte)((data.Length + 8) >> 8), (byte)(data.Length + 8), 0, 51, 1, 0 };
                stream.Write(h, 0, 8);
                stream.Write(data, 0, data.Length);
            }

            void Handle(int type, byte[] p)
            {
                switch (type)
                {
                    case 0x12: // pre-login: version 13.0, encryption not supported
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 13, 0, 0, 0, 0, 0, 2 });
                        break;
                    // Login is accepted without checking the user name or password. The requested
                    // database is reported back as the current one even if no such database
                    // exists; real SQL Server would refuse the login in both cases.
                    case 0x10: // login7
                        int packetSize = BitConverter.ToInt32(p, 8);
                        string db = Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, 68), 2 * BitConverter.ToUInt16(p, 70));
                        Token(0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(t, "SqlServer stand-in"); t.Write(new byte[] { 13, 0, 0, 0 }); });
                        EnvChange(1, Var(db), Var("master"));
                        EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
                        // The requested packet size is echoed as the negotiated one, but Send
                        // ignores it and always answers in a single packet with SPID 51.
                        EnvChange(4, Var(packetSize.ToString()), Var(packetSize.ToString()));
                        Done(0, 0);
                        break;
                    case 0x01: // SQL batch, after ALL_HEADERS
                        Batch(Encoding.Unicode.GetString(p, BitConverter.ToInt32(p, 0), p.Length - BitConverter.ToInt32(p, 0)));
                        break;
                    case 0x0E: // transaction manager request
                        Transaction(BitConverter.ToUInt16(p, BitConverter.ToInt32(p, 0)));
                        break;
                    case 0x07:
                        BulkLoad(p);
                        break;
                    case 0x06: // attention
                        Done(0x20, 0);
                        break;
                    default:
                        throw new Exception("request type " + type + " is not supported by this stand-in");
                }
            }

            /// <summary>
            /// Only "insert bulk" and "select * from" are recognised. Every other statement is
            /// answered with an empty DONE and nothing is run, whereas real SQL Server executes it.
            /// </summary>
            void Batch(string sql)
            {
                Console.WriteLine("batch: " + sql);
                Match m;
                if ((m = Regex.Match(sql, @"insert\s+bulk\s+([^\s(]+)", RegexOptions.IgnoreCase)).Success)
                {
                    if ((bulkTable = Known(m.Groups[1].Value)) != null) Done(0, 0);
                }
                else if ((m = Regex.Match(sql, @"select\s+\*\s+from\s+([^\s;]+)", RegexOptions.IgnoreCase)).Success)
                {
                    // Any batch naming a table this way gets three fixed results, whatever else it
                    // contains: the transaction count as 1 or 0 (never a nesting depth), the
                    // column metadata with no rows, and one collation row per column. Real SQL
                    // Server would run the batch's actual statements.
                    string table = Known(m.Groups[1].Value);
                    if (table == null) return;
                    var cols = Tables[table];
                    ColMetadata(new[] { new Column("", "int", 0, true) });
                    w.Write((byte)0xD1);
                    Value(new Column("", "int", 0, true), tran == null ? 0 : 1);
                    Done(0x11, 1);
                    ColMetadata(cols);
                    Done(0x11, 0);
                    var coll = new[] { new Column("colid", "int", 0, true), new Column("name", "nvarchar", 128, true),
                        new Column("tds_collation_100", "varbinary", 5, true), new Column("collation_name", "nvarchar", 128, true) };
                    ColMetadata(coll);
                    for (int i = 0; i < cols.Count; i++)
                    {
                        bool text = cols[i].Type == "nvarchar";
                        w.Write((byte)0xD1);
                        Value(coll[0], i + 1);
                        Value(coll[1], cols[i].Name);
                        Value(coll[2], text ? Collation : null);
                        Value(coll[3], text ? CollationName : null);
                    }
                    Done(0x10, cols.Count);
                }
                else Done(0, 0);
            }

            string Known(string name)
            {
                string table = TableName(name);
                if (Tables.ContainsKey(table)) return table;
                Error(208, "Invalid object name '" + table + "' (the stand-in's schema file has " + string.Join(", ", Tables.Keys) + ").");
                Done(0x02, 0);
                return null;
            }

            void Transaction(int request)
            {
                byte[] old = tran ?? new byte[8];
                // Only begin (5), commit (7) and rollback (8) are handled, and other requests
                // throw. Loaded rows stay in this session's memory until commit, so no other
                // connection sees them before then.
                if (request == 5) // begin
                {
                    tran = BitConverter.GetBytes(Interlocked.Increment(ref lastTran));
                    pending.Clear();
                    EnvChange(8, new byte[] { 8 }.Concat(tran).ToArray(), new byte[] { 0 });
                }
                else if (request == 7 || request == 8) // commit or rollback
                {
                    if (request == 7)
                        foreach (var g in pending.GroupBy(r => r.Key)) Append(g.Key, g.Select(r => r.Value).ToList());
                    Console.WriteLine("{0}: {1} rows", request == 7 ? "commit" : "rollback", pending.Count);
                    pending.Clear();
                    tran = null;
                    EnvChange(request == 7 ? 9 : 10, new byte[] { 0 }, new byte[] { 8 }.Concat(old).ToArray());
                }
                else throw new Exception("transaction request " + request + " is not supported by this stand-in");
                Done(0, 0);
            }

            void BulkLoad(byte[] p)
            {
                if (bulkTable == null || p[0] != 0x81) throw new Exception("bulk load without insert bulk");
                int pos = 1, count = BitConverter.ToUInt16(p, pos);
                pos += 2;
                var cols = new List<Tuple<string, int>>();
                for (int i = 0; i < count; i++)
                {
                    // Only non-null int (0x38), datetime (0x3D) and nvarchar (0xE7) columns are
                    // accepted, so any other type, including nullable int (0x26), throws.
                    int type = p[pos + 6];
                    pos += 7;
                    if (type == 0xE7) pos += 7;
                    else if (type != 0x38 && type != 0x3D) throw new Exception("column type 0x" + type.ToString("X2") + " is not supported by this stand-in");
                    cols.Add(Tuple.Create(Encoding.Unicode.GetString(p, pos + 1, 2 * p[pos]), type));
                    pos += 1 + 2 * p[pos];
                }
                var rows = new List<string>();
                while (p[pos] == 0xD1)
                {
                    pos++;
                    var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var c in cols) row[c.Item1] = ReadValue(p, ref pos, c.Item2);
                    // Columns are matched to the schema by name, and schema columns that are
                    // missing from the load are written as empty fields. NOT NULL and nvarchar
                    // lengths are not enforced here, unlike on real SQL Server.
                    rows.Add(string.Join("\t", Tables[bulkTable].Select(c => row.TryGetValue(c.Name, out string v) ? v : "")));
                }
                pending.AddRange(rows.Select(r => new KeyValuePair<string, string>(bulkTable, r)));
                Done(0x10, rows.Count);
            }

            static string ReadValue(byte[] p, ref int pos, int type)
            {
                int n = type == 0x38 ? 4 : type == 0x3D ? 8 : BitConverter.ToUInt16(p, pos);
                if (type == 0xE7) pos += 2;
                string v = type == 0xE7 ? Encoding.Unicode.GetString(p, pos, n)
                    : type == 0x3D ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(p, pos)).AddMilliseconds(BitConverter.ToUInt32(p, pos + 4) * 10 / 3.0).ToString("yyyy-MM-dd HH:mm:ss.fff")
                    : BitConverter.ToInt32(p, pos).ToString();
                pos += n;
                return v;
            }

            void ColMetadata(IList<Column> cols)
            {
                w.Write((byte)0x81);
                w.Write((ushort)cols.Count);
                foreach (Column c in cols)
                {
                    w.Write(0);
                    w.Write((ushort)((c.Nullable ? 1 : 0) | 8));
                    if (c.Type == "int") w.Write(c.Nullable ? new byte[] { 0x26, 4 } : new byte[] { 0x38 });
                    else if (c.Type == "datetime") w.Write((byte)0x3D);
                    else if (c.Type == "varbinary") { w.Write((byte)0xA5); w.Write((ushort)c.Size); }
                    else { w.Write((byte)0xE7); w.Write((ushort)(2 * c.Size)); w.Write(Collation); }
                    BVarChar(w, c.Name);
                }
            }

            void Value(Column c, object v)
            {
                if (c.Type == "int") { if (c.Nullable) w.Write((byte)(v == null ? 0 : 4)); if (v != null) w.Write((int)v); }
                else
                {
                    byte[] b = v as byte[] ?? (v == null ? null : Encoding.Unicode.GetBytes((string)v));
                    w.Write((ushort)(b == null ? 0xFFFF : b.Length));
                    if (b != null) w.Write(b);
                }
            }

            void Done(int status, long count) { w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)0); w.Write(count); }

            void Error(int number, string text)
            {
                Console.WriteLine("error {0}: {1}", number, text);
                Token(0xAA, t => { t.Write(number); t.Write((byte)1); t.Write((byte)16); t.Write((ushort)text.Length); t.Write(Encoding.Unicode.GetBytes(text)); BVarChar(t, "SqlServer"); BVarChar(t, ""); t.Write(1); });
            }

            void EnvChange(int type, byte[] newValue, byte[] oldValue) =>
                Token(0xE3, t => { t.Write((byte)type); t.Write(newValue); t.Write(oldValue); });

            void Token(byte token, Action<BinaryWriter> body)
            {
                var ms = new MemoryStream();
                body(new BinaryWriter(ms));
                w.Write(token);
                w.Write((ushort)ms.Length);
                w.Write(ms.ToArray());
            }

            static byte[] Var(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

            static void BVarChar(BinaryWriter t, string s) => t.Write(Var(s));
        }
    }
}
