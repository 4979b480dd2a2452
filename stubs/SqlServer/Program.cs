/*
 * SQL Server stand-in, for local runs and tests only (it is not SQL Server): a small TDS 7.x server on
 * 127.0.0.1 that accepts what Mono's System.Data.SqlClient sends (pre-login without encryption, login7,
 * SQL batches, RPC sp_executesql with typed parameters, attention) and runs the
 * statements on SQLite (Mono.Data.Sqlite), one SQLite connection per client connection.
 *
 * Start: mono SqlServer.exe <port> <database file>
 *
 * The T-SQL it takes:
 * - statements separated by ';' (a batch may hold several and return several result sets); @name
 *   parameters of the types int, smallint, bit, datetime, nvarchar and varbinary
 * - CREATE TABLE with `int IDENTITY(1,1) PRIMARY KEY` (the key declared on the identity column) and
 *   the types int, smallint, bit, datetime, nvarchar(n), varbinary(max); nvarchar columns compare
 *   without case, as under SQL Server's default collation
 * - SCOPE_IDENTITY(), GETDATE()
 * - the rest as SQLite runs it: ROW_NUMBER() OVER (ORDER BY ...), COUNT(*), joins, subqueries, CAST
 * Not taken: DECLARE and variables, BEGIN ... END blocks, stored procedures, output parameters,
 * transactions, ';' within a literal or comment, CREATE DATABASE and USE (the database is the file
 * named at the start). Result columns are typed from their declared types; expressions (COUNT(*),
 * SCOPE_IDENTITY(), ROW_NUMBER()) come back as int.
 * An error comes back as an ERROR token (number 50000, class 16) and ends the batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe <port> <database file>");
                Environment.Exit(2);
            }
            string path = Path.GetFullPath(args[1]);
            using (var db = new SqliteConnection("Data Source=" + path))
            {
                db.Open();
                using (var command = new SqliteCommand("PRAGMA journal_mode=WAL", db))
                    command.ExecuteNonQuery();
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", database " + path);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(delegate() { new Session(client, path).Run(); }) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages, answers each with one TDS response.
    /// </summary>
    class Session
    {
        const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const int More = 1, Error = 2, Count = 0x10, Attention = 0x20;
        const RegexOptions I = RegexOptions.IgnoreCase;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        static readonly Encoding Ucs2 = Encoding.Unicode;
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        TcpClient client;
        Stream net;
        SqliteConnection db;
        MemoryStream o = new MemoryStream();
        int packetSize = 4096;

        public Session(TcpClient client, string path)
        {
            this.client = client;
            net = new BufferedStream(client.GetStream());
            db = new SqliteConnection("Data Source=" + path);
        }

        public void Run()
        {
            try
            {
                db.Open();
                // A statement that waits on another connection's SQLite lock gives up with an
                // error after 10000 ms, unlike SQL Server, whose default lock timeout of -1 waits
                // without limit.
                Exec("PRAGMA busy_timeout=10000");
                int type, status;
                byte[] message;
                while ((message = Receive(out type, out status)) != null)
                {
                    var r = new Reader(message);
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(r); break;
                        case 0x01: r.SkipHeaders(); Batch(r.Str((message.Length - r.Pos) / 2), null, false); break;
                        case 0x03: Rpc(r); break;
                        case 0x06: Done(DoneToken, Attention, 0, 0); break;
                        default: Fail("TDS message type " + type + " is not supported"); Done(DoneToken, Error, 0, 0); break;
                    }
                    Send();
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException))
                    Console.Error.WriteLine(e);
            }
            finally
            {
                db.Dispose();
                client.Close();
            }
        }

        #region packets
        byte[] Receive(out int type, out int status)
        {
            var body = new MemoryStream();
            var head = new byte[8];
            type = status = 0;
            do
            {
                if (!Fill(head, 8))
                    return null;
                type = head[0];
                status |= head[1];
                var data = new byte[(head[2] << 8 | head[3]) - 8];
                if (!Fill(data, data.Length))
                    return null;
                body.Write(data, 0, data.Length);
            } while ((head[1] & 1) == 0);
            return body.ToArray();
        }

        bool Fill(byte[] b, int n)
        {
            for (int p = 0, k; p < n; p += k)
                if ((k = net.Read(b, p, n - p)) <= 0)
                    return false;
            return true;
        }

        void Send()
        {
            byte[] d = o.ToArray();
            o.SetLength(0);
            int p = 0, id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, d.Length - p);
                byte last = (byte)(p + n == d.Length ? 1 : 0);
                net.Write(new byte[] { 4, last, (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 }, 0, 8);
                net.Write(d, p, n);
                p += n;
            } while (p < d.Length);
            net.Flush();
        }
        #endregion

        #region login
        void PreLogin()
        {
            // VERSION, ENCRYPTION (2: not supported, so nothing is encrypted), INSTOPT, THREADID, MARS (off)
            byte[][] options = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                o.WriteByte((byte)i);
                o.WriteByte((byte)(offset >> 8)); o.WriteByte((byte)offset);
                o.WriteByte(0); o.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            o.WriteByte(0xFF);
            foreach (byte[] v in options)
                o.Write(v, 0, v.Length);
        }

        /// <summary>
        /// The user name and password in the login packet are never read, so any credentials are
        /// accepted, unlike SQL Server, which refuses a login it cannot authenticate.
        /// </summary>
        void Login(Reader r)
        {
            r.Pos = 4;
            int version = r.I32();
            packetSize = r.I32();
            if (packetSize < 512)
                packetSize = 4096;
            r.Pos = 68;
            int at = r.U16(), length = r.U16();
            r.Pos = at;
            // Whatever database the client names is acknowledged and the one SQLite file is used,
            // unlike SQL Server, which fails the login when the named database does not exist.
            EnvChange(1, length > 0 ? r.Str(length) : "master", "master");
            o.WriteByte(0xE3); W16(3 + Collation.Length); o.WriteByte(7);
            o.WriteByte((byte)Collation.Length); o.Write(Collation, 0, Collation.Length); o.WriteByte(0);
            EnvChange(4, packetSize.ToString(Inv), "4096");
            string name = "Microsoft SQL Server";
            o.WriteByte(0xAD); W16(10 + name.Length * 2);
            o.WriteByte(1);
            for (int k = 24; k >= 0; k -= 8)
                o.WriteByte((byte)(version >> k));
            BVarChar(name);
            o.Write(new byte[] { 11, 0, 0, 0 }, 0, 4);
            Done(DoneToken, 0, 0, 0);
        }

        void Exec(string sql)
        {
            using (var command = new SqliteCommand(sql, db))
                command.ExecuteNonQuery();
        }
        #endregion

        #region statements
        void Rpc(Reader r)
        {
            string sql = null;
            var parameters = new List<KeyValuePair<string, object>>();
            try
            {
                r.SkipHeaders();
                int n = r.U16();
                string proc = n == 0xFFFF ? "#" + r.U16() : r.Str(n);
                // Only sp_executesql, sent by its procedure id 10, is run; any other procedure, by
                // name or by id, gets an error here, where SQL Server would run it.
                if (proc != "#10") // sp_executesql
                    throw new NotSupportedException("procedure " + proc + " is not supported");
                r.U16();
                for (int i = 0; r.Pos < r.B.Length && r.B[r.Pos] < 0x80; i++)
                {
                    string name = r.Str(r.U8());
                    r.U8();
                    object value = Value(r);
                    if (i == 0)
                        sql = (string)value;
                    else if (i > 1)
                        parameters.Add(new KeyValuePair<string, object>(name, value));
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
                Done(DoneProc, Error, 0, 0);
                return;
            }
            Batch(sql, parameters, true);
        }

        void Batch(string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
        {
            byte done = rpc ? DoneInProc : DoneToken;
            long mark = o.Length;
            try
            {
                foreach (string statement in Split(sql))
                {
                    mark = o.Length;
                    Statement(statement, parameters, done);
                }
                if (rpc)
                {
                    o.WriteByte(0x79); W32(0);
                }
                Done(rpc ? DoneProc : DoneToken, 0, 0, 0);
            }
            catch (Exception e)
            {
                o.SetLength(mark);
                string message = Regex.Replace(e.Message, @"\s*\n\s*", ": ");
                Console.Error.WriteLine(message + " <- " + sql);
                Fail(message);
                Done(rpc ? DoneProc : DoneToken, Error, 0, 0);
            }
        }

        void Statement(string sql, List<KeyValuePair<string, object>> parameters, byte done)
        {
            string verb = Regex.Match(sql, @"^\s*(\w*)").Groups[1].Value.ToUpperInvariant();
            using (SqliteCommand command = Command(sql, parameters))
                Execute(command, verb, done);
        }

        void Execute(SqliteCommand command, string verb, byte done)
        {
            int cur = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
            if (cur != 0)
            {
                int n = command.ExecuteNonQuery();
                Done(done, More | Count, cur, n);
                return;
            }
            using (SqliteDataReader r = command.ExecuteReader())
            {
                if (r.FieldCount == 0)
                {
                    Done(done, More, 0, 0);
                    return;
                }
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rows.Add(row);
                }
                var columns = new Column[r.FieldCount];
                for (int i = 0; i < columns.Length; i++)
                    columns[i] = new Column(r.GetName(i), r.GetDataTypeName(i));
                ColumnMetadata(columns);
                foreach (object[] row in rows)
                    Row(columns, row);
                Done(done, More | Count, 0xC1, rows.Count);
            }
        }

        SqliteCommand Command(string sql, List<KeyValuePair<string, object>> parameters)
        {
            var command = new SqliteCommand(Map(sql), db);
            if (parameters != null)
                foreach (var p in parameters)
                    if (p.Key.Length > 1 && Regex.IsMatch(sql, Regex.Escape(p.Key) + @"\b", I))
                        command.Parameters.AddWithValue(p.Key, p.Value);
            return command;
        }

        /// <summary>The T-SQL that SQLite lacks, in SQLite's words.</summary>
        static string Map(string sql)
        {
            if (Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE\b", I))
            {
                sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
                // NOCASE folds only ASCII letters, so other text still compares with case, unlike
                // SQL Server's case-insensitive collation. This runs before (max) is rewritten, so
                // an nvarchar(max) column gets no NOCASE at all and compares with case.
                sql = Regex.Replace(sql, @"(?<=\w\s+)nvarchar\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", I);
            }
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(-1)", I);
            // last_insert_rowid() keeps the connection's last insert, including one from an
            // earlier batch, and gives 0 before any insert. SQL Server's SCOPE_IDENTITY() covers
            // only the current scope and gives NULL when no identity insert happened in it.
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", I);
            return sql;
        }

        /// <summary>Splits a batch at its semicolons.</summary>
        static List<string> Split(string sql)
        {
            var list = new List<string>();
            foreach (string statement in sql.Split(';'))
                if (statement.Trim().Length > 0)
                    list.Add(statement);
            return list;
        }

        #endregion

        #region values
        /// <summary>Reads an RPC parameter (TYPE_INFO then value) into what SQLite stores.</summary>
        static object Value(Reader r)
        {
            int type = r.U8(), size;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6F: // INTN, BITN, DATETIMN
                    r.U8();
                    size = r.U8();
                    if (size == 0)
                        return DBNull.Value;
                    if (type == 0x6F)
                        return Stamp(ToDate(r.I32(), r.I32()));
                    return size == 1 ? r.U8() : size == 2 ? (short)r.U16() : r.I32();
                case 0xA5: case 0xE7: // varbinary, nvarchar
                    r.U16();
                    if (type == 0xE7)
                        r.Pos += 5;
                    return Decode(type, r.VarBytes());
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        static object Decode(int type, byte[] b)
        {
            if (b == null)
                return DBNull.Value;
            return type == 0xE7 ? Ucs2.GetString(b) : (object)b;
        }

        static DateTime ToDate(int days, int ticks)
        {
            return Epoch.AddDays(days).AddMilliseconds((ticks * 10L + 1) / 3);
        }

        static string Stamp(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
        }

        /// <summary>A result column: its TDS type and size, from the declared type; an expression is an int.</summary>
        class Column
        {
            public string Name;
            public byte Type;
            public int Size;

            public Column(string name, string declared)
            {
                Name = name;
                Match m = Regex.Match(declared ?? "", @"^\s*(\w+)\s*(\(\s*(-?\d+))?");
                string type = m.Groups[1].Value.ToLowerInvariant();
                int n = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : -1;
                switch (type)
                {
                    case "": case "int": case "integer": Type = 0x26; Size = 4; break;
                    case "smallint": Type = 0x26; Size = 2; break;
                    case "bit": Type = 0x68; Size = 1; break;
                    case "datetime": Type = 0x6F; Size = 8; break;
                    case "varbinary": Type = 0xA5; Size = n < 0 || n > 8000 ? 0xFFFF : n; break;
                    // Any other declared type, such as float or varchar, comes back as nvarchar
                    // text, unlike SQL Server, which sends those columns with their own types.
                    default: Type = 0xE7; Size = n < 0 || n > 4000 ? 0xFFFF : n * 2; break;
                }
            }
        }

        void ColumnMetadata(Column[] columns)
        {
            o.WriteByte(0x81); W16(columns.Length);
            foreach (Column c in columns)
            {
                // Every column is flagged nullable with user type 0, even NOT NULL and identity
                // columns, unlike SQL Server, which reports each column's own nullability and
                // identity flag.
                W32(0); W16(1); o.WriteByte(c.Type); // user type, flags (nullable), type
                if (c.Type == 0xE7 || c.Type == 0xA5)
                    W16(c.Size);
                else
                    o.WriteByte((byte)c.Size);
                if (c.Type == 0xE7)
                    o.Write(Collation, 0, Collation.Length);
                BVarChar(c.Name);
            }
        }

        void Row(Column[] columns, object[] row)
        {
            o.WriteByte(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                Column c = columns[i];
                object v = row[i];
                if (c.Type == 0xE7 || c.Type == 0xA5)
                {
                    byte[] b = v == null ? null : c.Type == 0xA5 && v is byte[] ? (byte[])v : (c.Type == 0xA5 ? Encoding.UTF8 : Ucs2).GetBytes(
                        v is byte[] ? Encoding.UTF8.GetString((byte[])v) : v is DateTime ? Stamp((DateTime)v) : Convert.ToString(v, Inv));
                    if (c.Size != 0xFFFF)
                        W16(b == null ? 0xFFFF : b.Length);
                    else if (b == null)
                        W64(-1);
                    else
                    {
                        W64(b.Length);
                        if (b.Length > 0)
                            W32(b.Length);
                    }
                    if (b != null)
                        o.Write(b, 0, b.Length);
                    if (b != null && c.Size == 0xFFFF)
                        W32(0);
                    continue;
                }
                if (v == null)
                {
                    o.WriteByte(0);
                    continue;
                }
                o.WriteByte((byte)c.Size);
                if (c.Type == 0x26)
                    for (long x = Convert.ToInt64(v, Inv), k = 0; k < c.Size; k++)
                        o.WriteByte((byte)(x >> (int)(8 * k)));
                else if (c.Type == 0x68)
                    o.WriteByte((byte)(Convert.ToInt64(v, Inv) != 0 ? 1 : 0));
                else
                {
                    DateTime d = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, Inv), Inv);
                    long ticks = (d.TimeOfDay.Ticks * 3 + 50000) / 100000;
                    int days = (d.Date - Epoch).Days;
                    if (ticks >= 25920000)
                    {
                        days++;
                        ticks = 0;
                    }
                    W32(days); W32((int)ticks);
                }
            }
        }
        #endregion

        #region tokens
        void Done(byte token, int status, int command, long count)
        {
            o.WriteByte(token); W16(status); W16(command); W64(count);
        }

        void Fail(string message)
        {
            string server = "SqlServerStandIn";
            o.WriteByte(0xAA); W16(14 + 2 * (message.Length + server.Length));
            W32(50000); o.WriteByte(1); o.WriteByte(16);
            W16(message.Length); o.Write(Ucs2.GetBytes(message), 0, message.Length * 2);
            BVarChar(server); BVarChar(""); W32(1);
        }

        void EnvChange(int type, string value, string old)
        {
            o.WriteByte(0xE3); W16(3 + 2 * (value.Length + old.Length)); o.WriteByte((byte)type);
            BVarChar(value); BVarChar(old);
        }

        void BVarChar(string s)
        {
            o.WriteByte((byte)s.Length); o.Write(Ucs2.GetBytes(s), 0, s.Length * 2);
        }

        void W16(int v) { o.WriteByte((byte)v); o.WriteByte((byte)(v >> 8)); }
        void W32(int v) { o.Write(BitConverter.GetBytes(v), 0, 4); }
        void W64(long v) { o.Write(BitConverter.GetBytes(v), 0, 8); }
        #endregion
    }

    /// <summary>Reads the little-endian fields of one TDS message.</summary>
    class Reader
    {
        public byte[] B;
        public int Pos;

        public Reader(byte[] b) { B = b; }

        public int U8() { return B[Pos++]; }
        public int U16() { Pos += 2; return BitConverter.ToUInt16(B, Pos - 2); }
        public int I32() { Pos += 4; return BitConverter.ToInt32(B, Pos - 4); }
        public string Str(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
        public void SkipHeaders() { Pos += BitConverter.ToInt32(B, Pos); } // ALL_HEADERS

        public byte[] Bytes(int n)
        {
            var b = new byte[n];
            Buffer.BlockCopy(B, Pos, b, 0, n);
            Pos += n;
            return b;
        }

        public byte[] VarBytes()
        {
            int n = U16();
            return n == 0xFFFF ? null : Bytes(n);
        }
    }
}
