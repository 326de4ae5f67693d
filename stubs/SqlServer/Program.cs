// Stand-in for Microsoft SQL Server: a small TDS 7.4 server that runs the project's stored-procedure calls as PostgreSQL functions (Npgsql).
// Usage: SqlServer PORT [PGHOST:PGPORT]   (PostgreSQL defaults to 127.0.0.1:5432)
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using SqlServerStub;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer PORT [PGHOST:PGPORT]");
    return 2;
}
string pgTarget = args.Length > 1 ? args[1] : "127.0.0.1:5432";
int colon = pgTarget.LastIndexOf(':');
string pgHost = colon < 0 ? pgTarget : pgTarget[..colon];
int pgPort = colon < 0 ? 5432 : int.Parse(pgTarget[(colon + 1)..]);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
int nextSpid = 51;
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    var session = new Session(client, pgHost, pgPort, Interlocked.Increment(ref nextSpid));
    _ = Task.Run(session.RunAsync);
}

/// <summary>One client connection: reads TDS messages, answers them, and owns one PostgreSQL connection.</summary>
sealed class Session(TcpClient client, string pgHost, int pgPort, int spid)
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int PacketSize = 4096;

    readonly NetworkStream net = client.GetStream();
    byte packetId = 1;
    NpgsqlConnection? pg;
    NpgsqlTransaction? tx;
    bool txAborted;      // a PostgreSQL error happened inside the open transaction
    long txDescriptor;   // last descriptor handed to the client

    public async Task RunAsync()
    {
        client.NoDelay = true;
        try
        {
            while (await ReadMessageAsync() is var (type, status, payload))
            {
                var w = new TdsWriter();
                bool keepOpen = await HandleAsync(type, status, payload, w);
                await SendAsync(w.ToArray());
                if (!keepOpen) break;
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"[spid {spid}] session failed: {e}"); }
        finally
        {
            if (pg is not null) await pg.DisposeAsync();   // rolls back an open transaction, returns to Npgsql's pool
            client.Dispose();
        }
    }

    async Task<bool> HandleAsync(byte type, byte status, byte[] payload, TdsWriter w)
    {
        // RESETCONNECTION (0x08) / RESETCONNECTIONSKIPTRAN (0x10): a pooled connection is being reused.
        if ((status & 0x18) != 0 && pg is not null)
        {
            if ((status & 0x08) != 0 && tx is not null) await EndTransactionAsync(commit: false);
            w.EnvChange(18, [], []);
        }
        switch (type)
        {
            case 0x12: PreLogin(w); return true;
            case 0x10: return await LoginAsync(payload, w);
            case 0x06: w.Done(Done, TdsWriter.DoneAttn, 0, 0); return true;   // attention
        }
        if (pg is null)
        {
            w.Error(4060, 16, "tds-stub: not logged in.", "");
            w.Done(Done, TdsWriter.DoneError, 0, 0);
            return false;
        }
        var r = new TdsReader(payload);
        bool rpc = type == 0x03;
        string proc = "";
        var body = new TdsWriter();
        try
        {
            r.SkipAllHeaders();
            switch (type)
            {
                case 0x01: await RunSqlAsync(r.Rest(), [], body, inProc: false); break;
                case 0x03:
                    (proc, var prms) = ParseRpc(r);
                    await RpcAsync(proc, prms, body);
                    break;
                case 0x0E: await TransactionAsync(r, body); break;
                default: throw new TdsError(50000, $"tds-stub: unsupported TDS message type {type}.");
            }
            w.Append(body);
        }
        catch (Exception e)
        {
            // PostgreSQL errors all come back as number 50000 with PostgreSQL's message text, so
            // code that checks SQL Server error numbers, such as 2627 for a duplicate key or 1205
            // for a deadlock, sees none of them.
            int number = e is TdsError te ? te.Number : 50000;
            string message = e is PostgresException pe ? pe.MessageText : e.Message;
            if (e is PostgresException { SqlState: "42P01" or "42703" or "42883" }) Catalog.Invalidate(pg.Database);
            // After any PostgreSQL error the open transaction takes no more statements until
            // rolled back, whereas SQL Server by default rolls back only the failing statement.
            if (tx is not null && e is NpgsqlException) txAborted = true;
            Console.Error.WriteLine($"[spid {spid}] error {number}: {message}");
            w.Error(number, 16, message, proc);
            w.Done(rpc ? DoneProc : Done, TdsWriter.DoneError, 0, 0);
        }
        return true;
    }

    void PreLogin(TdsWriter w)
    {
        // Option table (token, offset, length) then data: VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS off.
        (byte Token, byte[] Data)[] options = [(0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (3, []), (4, [0])];
        // Encryption is answered as not supported, so no TLS handshake follows, while SQL Server
        // would offer an encrypted channel.
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.U8(token); w.U8(offset >> 8); w.U8(offset); w.U8(data.Length >> 8); w.U8(data.Length);
            offset += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
    }

    async Task<bool> LoginAsync(byte[] p, TdsWriter w)
    {
        string Field(int at, bool password = false)
        {
            int off = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(at)), len = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(at + 2));
            var b = p.AsSpan(off, len * 2).ToArray();
            if (password)
                for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
            return Encoding.Unicode.GetString(b);
        }
        // The login name, password and database go on to PostgreSQL, so PostgreSQL's roles and
        // databases decide whether the login succeeds, not SQL Server logins.
        string user = Field(40), password = Field(44, password: true), database = Field(68);
        var csb = new NpgsqlConnectionStringBuilder
        {
            Host = pgHost, Port = pgPort, Username = user, Password = password, ApplicationName = "tds-stub",
        };
        if (database != "") csb.Database = database;
        try
        {
            pg = new NpgsqlConnection(csb.ConnectionString);
            await pg.OpenAsync();
        }
        catch (Exception e) when (e is NpgsqlException or ArgumentException or SocketException)
        {
            Console.Error.WriteLine($"[spid {spid}] login failed for '{user}' on database '{database}': {e.Message}");
            if (pg is not null) await pg.DisposeAsync();
            pg = null;
            w.Error(18456, 14, $"Login failed for user '{user}'.", "");
            w.Done(Done, TdsWriter.DoneError, 0, 0);
            return false;
        }
        w.EnvChange(1, pg.Database, "master");
        w.EnvChange(7, TdsWriter.Collation, []);
        w.LoginAck();
        // The packet size is fixed at 4096 whatever the client asked for at login, while SQL
        // Server takes the requested size.
        w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        w.Done(Done, 0, 0, 0);
        return true;
    }

    /// <summary>Reads an RPC request: procedure name (or proc id 10 = sp_executesql) and its parameters.</summary>
    static (string Proc, List<(string Name, byte Status, object Value)> Params) ParseRpc(TdsReader r)
    {
        int nameLength = r.U16();
        string name = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Utf16(nameLength);
        r.U16();   // option flags
        var prms = new List<(string Name, byte Status, object Value)>();
        while (!r.End)
        {
            int n = r.U8();
            // A second RPC in the same message is not run, while SQL Server runs each RPC of a
            // batch in turn.
            if (n is 0x80 or 0xFF) break;   // next RPC in a batch (never sent by this client)
            string pname = r.Utf16(n);
            byte status = r.U8();
            prms.Add((pname, status, r.Value()));
        }
        // [dbo].[X], dbo.X, X → X
        return (name.Split('.')[^1].Trim('[', ']', '"', ' '), prms);
    }

    static readonly Regex TranCount = new(@"^\s*set\s+(@\w+)\s*=\s*@@trancount\s*;?\s*$", RegexOptions.IgnoreCase);

    async Task RpcAsync(string proc, List<(string Name, byte Status, object Value)> prms, TdsWriter w)
    {
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            await CallFunctionAsync(proc, prms, w);
            return;
        }
        if (prms.Count == 0 || prms[0].Value is not string stmt) throw new TdsError(50000, "sp_executesql: missing @stmt.");
        if (TranCount.Match(stmt) is { Success: true } m)
        {
            // SqlClient asks this after a failed COMMIT/ROLLBACK to decide whether its transaction is still alive.
            w.ReturnStatus(0);
            w.ReturnValue(m.Groups[1].Value, tx is null ? 0 : 1);
            w.Done(DoneProc, 0, 0, 0);
            return;
        }
        // The @params declaration is skipped, so values go as text and PostgreSQL infers their
        // types, where SQL Server would use the declared types.
        await RunSqlAsync(stmt, prms.Skip(2).Select(x => (x.Name, x.Value)).ToList(), w, inProc: true);
    }

    async Task CallFunctionAsync(string proc, List<(string Name, byte Status, object Value)> prms, TdsWriter w)
    {
        var names = prms.Select(x => x.Name).ToList();
        var cat = await Catalog.GetAsync(pg!, tx);
        var fn = cat.FindFunction(proc, names);
        if (fn is null || names.Any(n => fn.IndexOf(n) < 0))
        {
            cat = await Catalog.GetAsync(pg!, tx, reload: true);   // created or changed since the cache was filled?
            fn = cat.FindFunction(proc, names) ?? throw new TdsError(2812, $"Could not find stored procedure '{proc}'.");
        }
        await using var cmd = new NpgsqlCommand { Connection = pg, Transaction = tx };
        var args = new List<string>();
        var supplied = new HashSet<int>();
        foreach (var (pname, status, value) in prms)
        {
            int i = fn.IndexOf(pname);
            if (i < 0) throw new TdsError(8144, $"Procedure or function {proc} has too many arguments specified.");
            // Output parameters (status bit 0x01) are sent as inputs and no value comes back for
            // them, while SQL Server returns their final values.
            if ((status & 0x02) != 0) continue;   // fDefaultValue (C# null): let the function's DEFAULT apply
            supplied.Add(i);
            cmd.Parameters.Add(Catalog.Parameter(value));
            args.Add($"{Catalog.Quote(fn.ArgNames[i])} => ${cmd.Parameters.Count}::{fn.ArgTypes[i]}");
        }
        for (int i = 0; i < fn.Required; i++)
            if (!supplied.Contains(i))
                throw new TdsError(201, $"Procedure or function '{proc}' expects parameter '{fn.ArgNames[i]}', which was not supplied.");
        string call = $"{Catalog.Quote(fn.Name)}({string.Join(", ", args)})";
        if (fn.ReturnsVoid)
        {
            cmd.CommandText = "SELECT " + call;
            await cmd.ExecuteNonQueryAsync();
            // The return status is always 0, while a SQL Server procedure reports the value of its
            // RETURN statement.
            w.ReturnStatus(0);
            w.Done(DoneProc, TdsWriter.DoneCount, 0, 1);
            return;
        }
        cmd.CommandText = "SELECT * FROM " + call;
        await using (var rd = await cmd.ExecuteReaderAsync())
            await WriteResultSetsAsync(rd, w, DoneInProc);
        w.ReturnStatus(0);
        w.Done(DoneProc, 0, 0, 0);
    }

    static readonly Regex SetOnly = new(@"^\s*(SET\s[^;]*;?\s*)+$", RegexOptions.IgnoreCase);

    /// <summary>A text query (SQL batch or sp_executesql), minimally translated to PostgreSQL.</summary>
    async Task RunSqlAsync(string sql, List<(string Name, object Value)> prms, TdsWriter w, bool inProc)
    {
        int affected = -1;
        // SET options (SqlClient's own, or NOCOUNT etc.) are accepted and ignored.
        for (int attempt = 0; !SetOnly.IsMatch(sql); attempt++)
        {
            var cat = await Catalog.GetAsync(pg!, tx, reload: attempt > 0);
            var order = new List<int>();
            string translated = cat.Translate(sql, prms.Select(x => x.Name).ToList(), order);
            await using var cmd = new NpgsqlCommand(translated, pg, tx);
            foreach (int i in order) cmd.Parameters.Add(Catalog.Parameter(prms[i].Value));
            NpgsqlDataReader rd;
            try { rd = await cmd.ExecuteReaderAsync(); }
            catch (PostgresException e) when (attempt == 0 && tx is null && e.SqlState is "42P01" or "42703")
            {
                continue;   // a table or column created after the catalog was cached: reload it and retry once
            }
            await using (rd)
            {
                await WriteResultSetsAsync(rd, w, inProc ? DoneInProc : Done);
                await rd.CloseAsync();
                affected = rd.RecordsAffected;
            }
            break;
        }
        int count = affected >= 0 ? TdsWriter.DoneCount : 0;
        if (!inProc) { w.Done(Done, count, 0, Math.Max(affected, 0)); return; }
        if (affected >= 0) w.Done(DoneInProc, TdsWriter.DoneMore | count, 0, affected);
        w.ReturnStatus(0);
        w.Done(DoneProc, 0, 0, 0);
    }

    /// <summary>Each result set: COLMETADATA, ROWs, then a DONE-type token with the row count (more follows).</summary>
    static async Task WriteResultSetsAsync(NpgsqlDataReader rd, TdsWriter w, byte doneToken)
    {
        do
        {
            if (rd.FieldCount == 0) continue;
            var cols = new Column[rd.FieldCount];
            for (int i = 0; i < cols.Length; i++) cols[i] = new Column(rd.GetName(i), KindOf(rd.GetFieldType(i)));
            var rows = new List<object?[]>();
            while (await rd.ReadAsync())
            {
                var row = new object?[cols.Length];
                for (int i = 0; i < cols.Length; i++) row[i] = rd.IsDBNull(i) ? null : Normalize(cols[i], rd.GetValue(i));
                rows.Add(row);
            }
            w.ColMetadata(cols);
            foreach (var row in rows) w.Row(cols, row);
            w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC1, rows.Count);
        } while (await rd.NextResultAsync());
    }

    /// <summary>
    /// Any other type, such as uuid, interval or time, goes out as nvarchar text, so the client
    /// reads a string where SQL Server would send uniqueidentifier or time.
    /// </summary>
    static Kind KindOf(Type t) =>
        t == typeof(int) ? Kind.I4 : t == typeof(long) || t == typeof(uint) ? Kind.I8 : t == typeof(short) ? Kind.I2
        : t == typeof(bool) ? Kind.Bit : t == typeof(decimal) ? Kind.Decimal : t == typeof(double) ? Kind.F8 : t == typeof(float) ? Kind.F4
        : t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset) ? Kind.DateTime
        : t == typeof(byte[]) ? Kind.VarBinary : Kind.NVarChar;

    /// <summary>Converts a value to its column's wire form and widens the column (decimal scale, MAX length) to fit it.</summary>
    static object Normalize(Column c, object v)
    {
        switch (c.Kind)
        {
            case Kind.Decimal:
                c.Scale = Math.Max(c.Scale, Math.Min((byte)10, ((decimal)v).Scale));
                return v;
            case Kind.DateTime:
                return v switch
                {
                    DateTime { Kind: DateTimeKind.Utc } d => d.ToLocalTime(),   // timestamptz
                    DateOnly d => d.ToDateTime(TimeOnly.MinValue),
                    DateTimeOffset d => d.LocalDateTime,
                    _ => v,
                };
            case Kind.NVarChar:
                string s = v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "";
                c.Max |= s.Length > 4000;
                return s;
            case Kind.VarBinary:
                c.Max |= ((byte[])v).Length > 8000;
                return v;
            default:
                return v;
        }
    }

    /// <summary>Transaction Manager request: begin / commit / rollback.</summary>
    async Task TransactionAsync(TdsReader r, TdsWriter w)
    {
        int request = r.U16();
        switch (request)
        {
            case 5:   // TM_BEGIN_XACT
                // A BEGIN while a transaction is open reuses it, so the first COMMIT ends all the
                // work, unlike SQL Server, where nested BEGINs raise @@TRANCOUNT.
                if (tx is null) { tx = await pg!.BeginTransactionAsync(); txAborted = false; }
                w.EnvChange(8, BitConverter.GetBytes(++txDescriptor), []);
                break;
            case 7:   // TM_COMMIT_XACT
                if (tx is null) throw new TdsError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (txAborted)
                    throw new TdsError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
                await EndTransactionAsync(commit: true);
                w.EnvChange(9, [], BitConverter.GetBytes(txDescriptor));
                break;
            case 8:   // TM_ROLLBACK_XACT
                if (tx is not null) await EndTransactionAsync(commit: false);
                w.EnvChange(10, [], BitConverter.GetBytes(txDescriptor));
                break;
            default:
                throw new TdsError(50000, $"tds-stub: unsupported transaction request {request}.");
        }
        w.Done(Done, 0, 0, 0);
    }

    async Task EndTransactionAsync(bool commit)
    {
        var t = tx!;
        tx = null;
        txAborted = false;
        if (commit) await t.CommitAsync(); else await t.RollbackAsync();
        await t.DisposeAsync();
    }

    async Task<(byte Type, byte Status, byte[] Payload)?> ReadMessageAsync()
    {
        var header = new byte[8];
        var body = new MemoryStream();
        byte status = 0;
        while (true)
        {
            try { await net.ReadExactlyAsync(header); }
            catch (EndOfStreamException) { return null; }
            status |= header[1];
            int length = header[2] << 8 | header[3];
            var chunk = new byte[length - 8];
            await net.ReadExactlyAsync(chunk);
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) return (header[0], status, body.ToArray());
        }
    }

    /// <summary>Splits a response into tabular-result packets (type 4) of at most PacketSize bytes.</summary>
    async Task SendAsync(byte[] data)
    {
        var output = new MemoryStream();
        int offset = 0;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n == data.Length;
            int length = n + 8;
            output.Write([4, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, (byte)(spid >> 8), (byte)spid, packetId++, 0]);
            output.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
        await net.WriteAsync(output.GetBuffer().AsMemory(0, (int)output.Length));
    }
}
