// Stand-in for Microsoft SQL Server, for running Silkroad Discord Manager where no SQL Server can be had.
// It speaks the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without TLS, LOGIN7, SQL batches)
// on 127.0.0.1 and keeps every database as one SQLite file in a data folder, running there the T-SQL
// the program sends, rewritten only where SQLite differs. It also holds the game server's side that
// the program reads: SRO_VT_ACCOUNT.dbo.TB_User, SRO_VT_LOG.dbo._OnlineOffline, the SRO_VT_SHARD
// character, guild and job tables, and the procedure _getcharinfo.
// Usage: dotnet run -- <data folder> [port]   (port 1433 unless given)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
    static string DataFolder = "data";
    static SqliteConnection Db;
    static readonly object DbLock = new object();
    static readonly HashSet<string> Attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    // The game server's procedures, by name; @p1.. are their arguments.
    static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["_getcharinfo"] = @"SELECT CASE WHEN EXISTS (SELECT 1 FROM SRO_VT_LOG._OnlineOffline o WHERE o.CharName = q.n AND o.Status = 'Online') THEN 'Online' ELSE 'Offline' END AS x1,
            c.CurLevel AS x2, j.JobType AS x3, c.RemainSkillPoint AS x4, g.Name AS x5, c.RemainGold AS x6, c.Strength AS x7, c.Intellect AS x8, c.RefObjID AS x9
            FROM (SELECT @p1 AS n) q LEFT JOIN SRO_VT_SHARD._Char c ON c.CharName16 = q.n
            LEFT JOIN SRO_VT_SHARD._Guild g ON g.ID = c.GuildID AND c.GuildID <> 0
            LEFT JOIN SRO_VT_SHARD._CharTrijob j ON j.CharID = c.CharID"
    };

    static void Main(string[] args)
    {
        if (args.Length > 0) DataFolder = args[0];
        int port = args.Length > 1 ? int.Parse(args[1]) : 1433;
        Directory.CreateDirectory(DataFolder);
        Db = new SqliteConnection("Data Source=:memory:");
        Db.Open();
        Run("PRAGMA busy_timeout = 5000");
        Run(@"CREATE TABLE IF NOT EXISTS SRO_VT_ACCOUNT.""TB_User"" (JID INTEGER PRIMARY KEY AUTOINCREMENT, StrUserID TEXT NOT NULL, password TEXT)");
        Run(@"CREATE TABLE IF NOT EXISTS SRO_VT_LOG.""_OnlineOffline"" (ID INTEGER PRIMARY KEY AUTOINCREMENT, CharName TEXT NOT NULL, Status TEXT NOT NULL)");
        Run(@"CREATE TABLE IF NOT EXISTS SRO_VT_SHARD.""_Guild"" (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL)");
        Run(@"CREATE TABLE IF NOT EXISTS SRO_VT_SHARD.""_Char"" (CharID INTEGER PRIMARY KEY AUTOINCREMENT, RefObjID INTEGER NOT NULL DEFAULT 1907, CharName16 TEXT NOT NULL,
            CurLevel INTEGER NOT NULL DEFAULT 1, Strength INTEGER NOT NULL DEFAULT 20, Intellect INTEGER NOT NULL DEFAULT 20, RemainGold INTEGER NOT NULL DEFAULT 0,
            RemainSkillPoint INTEGER NOT NULL DEFAULT 0, GuildID INTEGER NOT NULL DEFAULT 0)");
        Run(@"CREATE TABLE IF NOT EXISTS SRO_VT_SHARD.""_CharTrijob"" (CharID INTEGER PRIMARY KEY, JobType INTEGER NOT NULL DEFAULT 0, Level INTEGER NOT NULL DEFAULT 1)");

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {Path.GetFullPath(DataFolder)}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            _ = Task.Run(() => new Session(client).Serve());
        }
    }

    static void Run(string sql)
    {
        lock (DbLock)
        {
            AttachNamed(sql);
            using var cmd = new SqliteCommand(sql, Db);
            cmd.ExecuteNonQuery();
        }
    }

    // Every database named as "DB.table" (after rewriting) is attached under its own name, its file made when missing.
    static void AttachNamed(string sql)
    {
        foreach (Match m in Regex.Matches(StripLiterals(sql), "\\b(\\w+)\\.\""))
            Attach(m.Groups[1].Value);
    }

    static void Attach(string name)
    {
        if (Attached.Contains(name))
            return;
        using var cmd = new SqliteCommand($"ATTACH DATABASE @file AS \"{name}\"", Db);
        cmd.Parameters.AddWithValue("@file", DbFile(name));
        cmd.ExecuteNonQuery();
        Attached.Add(name);
    }

    static string DbFile(string name) => Path.Combine(DataFolder, name + ".db");

    static string StripLiterals(string sql) => Regex.Replace(sql, "'(?:[^']|'')*'", "''");

    // Rewrites one T-SQL statement into SQLite, outside its string literals.
    static string Rewrite(string sql, string currentDb)
    {
        var parts = Regex.Split(sql, "('(?:[^']|'')*')");
        string limit = null;
        for (int i = 0; i < parts.Length; i += 2)
        {
            string s = parts[i];
            s = Regex.Replace(s, @"\[?(\w+)\]?\.\[?dbo\]?\.\[?(\w+)\]?", "$1.\"$2\"", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"(?<![\w\]""])\[?dbo\]?\.\[?(\w+)\]?", currentDb + ".\"$1\"", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
            // TOP n is removed and its number is appended as LIMIT at the end of the whole
            // statement, so with several TOPs the last one matched wins. In SQL Server, each TOP
            // limits only its own SELECT.
            s = Regex.Replace(s, @"\bTOP\s*\(?\s*(\d+)\s*\)?", m => { limit = m.Groups[1].Value; return ""; }, RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\[?int\]?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @",\s*CONSTRAINT\s+\[?\w+\]?\s+PRIMARY\s+KEY\s+(NON)?CLUSTERED\s*\([^)]*\)\s*(WITH\s*\([^)]*\))?\s*(ON\s+\[?\w+\]?)?", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\)\s*ON\s+\[?PRIMARY\]?(\s+TEXTIMAGE_ON\s+\[?PRIMARY\]?)?", ")", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\[?(n?varchar)\]?\s*\(\s*max\s*\)", "TEXT", RegexOptions.IgnoreCase);
            parts[i] = s;
        }
        sql = string.Concat(parts).Trim();
        return limit == null ? sql : sql + " LIMIT " + limit;
    }

    // Splits a batch on ';' outside string literals.
    static List<string> Statements(string batch)
    {
        var list = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false;
        foreach (char c in batch)
        {
            if (c == '\'') quoted = !quoted;
            if (c == ';' && !quoted) { list.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        }
        list.Add(sb.ToString());
        return list.Where(s => s.Trim().Length > 0).ToList();
    }

    class Result
    {
        public List<string> Columns = new List<string>();
        public List<object[]> Rows = new List<object[]>();
        public int Affected = -1;
    }

    // Runs one statement; USE changes the session's database.
    static Result Execute(string statement, ref string currentDb)
    {
        string sql = statement.Trim();
        var use = Regex.Match(sql, @"^USE\s+\[?(\w+)\]?\s*", RegexOptions.IgnoreCase);
        if (use.Success)
        {
            currentDb = use.Groups[1].Value;
            sql = sql.Substring(use.Length);
            if (sql.Length == 0) return new Result { Affected = -1 };
        }
        var parameters = new List<string>();
        var objectId = Regex.Match(sql, @"^IF\s+OBJECT_ID\s*\(\s*N?'(?:\[?(\w+)\]?\.)?(?:\[?\w+\]?\.)?\[?(\w+)\]?'\s*(?:,\s*N?'U'\s*)?\)\s*IS\s+NOT\s+NULL\s+SELECT\s+1\s+AS\s+(\w+)\s+ELSE\s+SELECT\s+0\s+AS\s+\w+$", RegexOptions.IgnoreCase);
        var exec = Regex.Match(sql, @"^EXEC(?:UTE)?\s+(?:\[?(\w+)\]?\.\[?dbo\]?\.|\[?dbo\]?\.)?\[?(\w+)\]?\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (objectId.Success)
        {
            string db = objectId.Groups[1].Success ? objectId.Groups[1].Value : currentDb;
            sql = $"SELECT CASE WHEN EXISTS (SELECT 1 FROM {db}.\"sqlite_master\" WHERE type = 'table' AND name = '{objectId.Groups[2].Value}') THEN 1 ELSE 0 END AS {objectId.Groups[3].Value}";
        }
        else if (exec.Success)
        {
            if (!Procedures.TryGetValue(exec.Groups[2].Value, out var body))
                throw new InvalidOperationException($"Could not find stored procedure '{exec.Groups[2].Value}'.");
            foreach (Match a in Regex.Matches(exec.Groups[3].Value, @"N?'((?:[^']|'')*)'|(-?\d+)"))
                parameters.Add(a.Groups[1].Success ? a.Groups[1].Value.Replace("''", "'") : a.Groups[2].Value);
            sql = body;
        }
        else
            sql = Rewrite(sql, currentDb);

        lock (DbLock)
        {
            AttachNamed(sql);
            using var cmd = new SqliteCommand(sql, Db);
            for (int i = 0; i < parameters.Count; i++)
                cmd.Parameters.AddWithValue("@p" + (i + 1), parameters[i]);
            using var reader = cmd.ExecuteReader();
            var result = new Result();
            if (reader.FieldCount == 0)
            {
                result.Affected = reader.RecordsAffected;
                return result;
            }
            for (int i = 0; i < reader.FieldCount; i++)
                result.Columns.Add(reader.GetName(i));
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                result.Rows.Add(row);
            }
            return result;
        }
    }

    // One client connection: TDS packets in, TDS packets out.
    class Session
    {
        const int PacketSize = 4096;
        readonly TcpClient client;
        readonly NetworkStream stream;
        string loginDb = "master";
        string currentDb = "master";

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    var (type, status, payload) = ReadMessage();
                    if (payload == null) break;
                    // On a reset the stub only returns the session to its login database. SQL
                    // Server's reset also clears other session state, such as temporary tables and
                    // SET options.
                    if ((status & 0x08) != 0) currentDb = loginDb; // RESETCONNECTION from the client's pool
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(payload); break;
                        case 0x01: Batch(payload); break;
                        case 0x06: Send(new TokenWriter().Done(0x20, 0, false)); break;
                        // Message types other than these four get an error here, RPC requests
                        // among them. SQL Server runs RPC calls, which SqlClient uses for commands
                        // that carry parameters.
                        default: Send(new TokenWriter().Error(0, "The SQL Server stand-in does not take TDS message type " + type + ".").Done(0x02, 0, false)); break;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception ex) { Console.WriteLine("Session ended: " + ex.Message); }
            finally { client.Close(); }
        }

        (byte, byte, byte[]) ReadMessage()
        {
            var body = new MemoryStream();
            byte type = 0, status = 0, first = 0;
            var header = new byte[8];
            do
            {
                if (!ReadExactly(header)) return (0, 0, null);
                type = header[0];
                status = header[1];
                if (body.Length == 0) first = status;
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(data)) return (0, 0, null);
                body.Write(data);
            } while ((status & 0x01) == 0);
            return (type, first, body.ToArray());
        }

        bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        void Send(TokenWriter tokens, byte type = 0x04)
        {
            var data = tokens.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + size >= data.Length;
                var packet = new byte[size + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            } while (offset < data.Length);
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported: no TLS), INSTOPT, THREADID, MARS
            var w = new TokenWriter();
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (var v in values) w.Bytes(v);
            Send(w);
        }

        void Login(byte[] p)
        {
            // Only the database name is read from LOGIN7, and user name and password are ignored,
            // so every login succeeds. SQL Server checks the credentials and rejects a wrong
            // login.
            int dbOffset = BitConverter.ToUInt16(p, 68), dbLength = BitConverter.ToUInt16(p, 70);
            if (dbLength > 0)
                loginDb = Encoding.Unicode.GetString(p, dbOffset, dbLength * 2);
            currentDb = loginDb;
            lock (DbLock) Attach(loginDb);
            var w = new TokenWriter();
            w.EnvChange(1, loginDb, "master");
            w.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }).Byte(0);
            w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Byte(0xAD).UShort((ushort)(1 + 4 + 1 + name.Length + 4)).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 0x04 })
             .Byte((byte)(name.Length / 2)).Bytes(name).Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            Send(w.Done(0, 0, false));
        }

        void Batch(byte[] p)
        {
            int headers = BitConverter.ToInt32(p, 0);
            string text = Encoding.Unicode.GetString(p, headers, p.Length - headers);
            var w = new TokenWriter();
            var statements = Statements(text);
            if (statements.Count == 0) w.Done(0, 0, false);
            for (int i = 0; i < statements.Count; i++)
            {
                bool more = i < statements.Count - 1;
                try
                {
                    string db = currentDb;
                    var result = Execute(statements[i], ref db);
                    if (db != currentDb) w.EnvChange(1, db, currentDb);
                    currentDb = db;
                    if (result.Columns.Count > 0)
                        w.Rows(result).Done(0x10, result.Rows.Count, more);
                    else
                        w.Done((ushort)(result.Affected >= 0 ? 0x10 : 0), Math.Max(result.Affected, 0), more);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"(stand-in) statement failed: {statements[i].Trim()} -> {ex.Message}");
                    // Every failure is sent as error 50000 at severity 16 and ends the batch. SQL
                    // Server gives each error its own number and often goes on to the next
                    // statement after a severity 16 error.
                    w.Error(50000, ex.Message).Done(0x02, 0, false);
                    break;
                }
            }
            Send(w);
        }
    }

    class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public byte[] ToArray() => ms.ToArray();
        public TokenWriter Byte(byte b) { ms.WriteByte(b); return this; }
        public TokenWriter Bytes(byte[] b) { ms.Write(b); return this; }
        public TokenWriter UShort(ushort v) => Bytes(BitConverter.GetBytes(v));
        public TokenWriter Int(int v) => Bytes(BitConverter.GetBytes(v));
        public TokenWriter Long(long v) => Bytes(BitConverter.GetBytes(v));
        public TokenWriter BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
        public TokenWriter UsVarChar(string s) => UShort((ushort)s.Length).Bytes(Encoding.Unicode.GetBytes(s));

        public TokenWriter EnvChange(byte type, string value, string old)
            => Byte(0xE3).UShort((ushort)(3 + 2 * (value.Length + old.Length))).Byte(type).BVarChar(value).BVarChar(old);

        public TokenWriter Done(ushort status, long count, bool more)
            => Byte(0xFD).UShort((ushort)(status | (more ? 0x01 : 0))).UShort(0xC1).Long(count);

        public TokenWriter Error(int number, string message)
        {
            var server = "SQLSTANDIN";
            return Byte(0xAA).UShort((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4))
                .Int(number).Byte(1).Byte(16).UsVarChar(message).BVarChar(server).BVarChar("").Int(1);
        }

        // COLMETADATA and ROW tokens: whole numbers as int (bigint past its range), reals as float, the rest as nvarchar(max).
        public TokenWriter Rows(Result r)
        {
            // Column types come from the returned values, not from the declared columns, so a
            // column that is empty or all null comes back as nvarchar(max). SQL Server reports the
            // declared type of each column.
            var kinds = new char[r.Columns.Count];
            for (int c = 0; c < kinds.Length; c++)
            {
                var values = r.Rows.Select(row => row[c]).Where(v => v != null).ToList();
                kinds[c] = values.Count > 0 && values.All(v => v is long) ? (values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 'i' : 'l')
                         : values.Count > 0 && values.All(v => v is long || v is double) ? 'f' : 's';
            }
            Byte(0x81).UShort((ushort)kinds.Length);
            for (int c = 0; c < kinds.Length; c++)
            {
                Int(0).UShort(0x0001);
                if (kinds[c] == 'i') Byte(0x26).Byte(4);
                else if (kinds[c] == 'l') Byte(0x26).Byte(8);
                else if (kinds[c] == 'f') Byte(0x6D).Byte(8);
                else Byte(0xE7).UShort(0xFFFF).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                BVarChar(r.Columns[c]);
            }
            foreach (var row in r.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < kinds.Length; c++)
                {
                    var v = row[c];
                    if (kinds[c] == 's')
                    {
                        if (v == null) { Long(-1); continue; }
                        var bytes = Encoding.Unicode.GetBytes(v is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        Long(bytes.Length);
                        if (bytes.Length > 0) Int(bytes.Length).Bytes(bytes);
                        Int(0);
                    }
                    else if (v == null) Byte(0);
                    else if (kinds[c] == 'i') Byte(4).Int((int)(long)v);
                    else if (kinds[c] == 'l') Byte(8).Long((long)v);
                    else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                }
            }
            return this;
        }
    }
}
