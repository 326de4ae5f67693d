// PostgreSQL side: catalog cache (functions, tables, columns), T-SQL text translation and value conversion.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Npgsql;

namespace SqlServerStub;

/// <summary>A public-schema function, seen as a stored procedure: its input argument names, types and defaults.</summary>
sealed record PgFunction(string Name, string[] ArgNames, string[] ArgTypes, int Required, bool ReturnsVoid)
{
    public int IndexOf(string paramName)
    {
        string key = Catalog.Norm(paramName);
        return Array.FindIndex(ArgNames, a => Catalog.Norm(a) == key);
    }
}

/// <summary>What one database contains, cached per database name; reloaded when something is missing.</summary>
sealed class Catalog
{
    static readonly ConcurrentDictionary<string, Catalog> ByDatabase = new();

    public Dictionary<string, List<PgFunction>> Functions = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Tables = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, Dictionary<string, string>> Columns = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Parameter/argument names compare case-insensitively, ignoring spaces and the leading '@'.</summary>
    public static string Norm(string name) => name.Trim().TrimStart('@').Trim().ToLowerInvariant();

    public static async Task<Catalog> GetAsync(NpgsqlConnection pg, NpgsqlTransaction? tx, bool reload = false)
    {
        // Schema changes are seen only after Invalidate or a reload, while SQL Server resolves
        // names against the current schema on every call.
        if (!reload && ByDatabase.TryGetValue(pg.Database, out var cached)) return cached;
        var cat = await LoadAsync(pg, tx);
        ByDatabase[pg.Database] = cat;
        return cat;
    }

    public static void Invalidate(string database) => ByDatabase.TryRemove(database, out _);

    static async Task<Catalog> LoadAsync(NpgsqlConnection pg, NpgsqlTransaction? tx)
    {
        var cat = new Catalog();
        const string functions = """
            SELECT p.proname, coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}'),
                   array(SELECT format_type(t, NULL) FROM unnest(p.proargtypes::oid[]) WITH ORDINALITY u(t, o) ORDER BY o),
                   p.pronargdefaults, p.prorettype = 'void'::regtype
            FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
            WHERE n.nspname = 'public' AND p.prokind = 'f'
            """;
        await using (var cmd = new NpgsqlCommand(functions, pg, tx))
        await using (var rd = await cmd.ExecuteReaderAsync())
            while (await rd.ReadAsync())
            {
                string name = rd.GetString(0);
                var allNames = rd.GetFieldValue<string[]>(1);
                var modes = rd.GetFieldValue<string[]>(2);
                var types = rd.GetFieldValue<string[]>(3);
                // proargnames also lists OUT/TABLE columns; keep the input ones (modes i, b, v), which match proargtypes.
                var inNames = modes.Length == 0
                    ? Enumerable.Range(0, types.Length).Select(i => i < allNames.Length ? allNames[i] : "").ToArray()
                    : allNames.Where((_, i) => modes[i] is "i" or "b" or "v").ToArray();
                var fn = new PgFunction(name, inNames, types, types.Length - rd.GetInt16(4), rd.GetBoolean(5));
                if (!cat.Functions.TryGetValue(name, out var list)) cat.Functions[name] = list = [];
                list.Add(fn);
            }
        const string columns = """
            SELECT c.relname, a.attname
            FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
            JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum > 0 AND NOT a.attisdropped
            WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'm', 'p', 'f')
            ORDER BY c.relname, a.attnum
            """;
        await using (var cmd = new NpgsqlCommand(columns, pg, tx))
        await using (var rd = await cmd.ExecuteReaderAsync())
            while (await rd.ReadAsync())
            {
                string table = rd.GetString(0), column = rd.GetString(1);
                cat.Tables.TryAdd(table, table);
                if (!cat.Columns.TryGetValue(table, out var cols)) cat.Columns[table] = cols = new(StringComparer.OrdinalIgnoreCase);
                cols.TryAdd(column, column);
            }
        return cat;
    }

    /// <summary>The overload that declares every parameter sent (or the only one).</summary>
    public PgFunction? FindFunction(string name, IEnumerable<string> paramNames) =>
        Functions.TryGetValue(name, out var list)
            ? list.FirstOrDefault(f => paramNames.All(p => f.IndexOf(p) >= 0)) ?? list[0]
            : null;

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "from", "where", "and", "or", "not", "null", "is", "in", "like", "as", "on", "join", "inner", "left",
        "right", "outer", "full", "cross", "order", "by", "group", "having", "distinct", "between", "case", "when",
        "then", "else", "end", "asc", "desc", "union", "all", "exists", "insert", "into", "values", "update", "set",
        "delete", "count", "sum", "min", "max", "avg", "cast", "with", "limit", "offset", "true", "false",
    };

    /// <summary>
    /// Minimal T-SQL → PostgreSQL rewrite: [Name] and bare names of existing tables/views (and of their columns)
    /// become "Name" with the catalog's spelling, the dbo. prefix goes, and @param becomes $n. paramOrder receives,
    /// for each $n, the index in paramNames of the parameter it refers to.
    /// </summary>
    public string Translate(string sql, IReadOnlyList<string> paramNames, List<int> paramOrder)
    {
        var tokens = Tokenize(sql);
        // Columns of the tables/views the statement mentions.
        var columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (kind, text) in tokens)
            if (kind is 'w' or 'b' && Tables.ContainsKey(text))
                foreach (var c in Columns[text].Values) columns.TryAdd(c, c);

        var sb = new StringBuilder();
        // Only names, the dbo. prefix and @parameters are rewritten; T-SQL-only syntax such as
        // TOP, ISNULL or + between strings passes through unchanged and runs only as far as
        // PostgreSQL accepts it, where SQL Server would run it.
        for (int i = 0; i < tokens.Count; i++)
        {
            var (kind, text) = tokens[i];
            if (kind is 'w' or 'b' && text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count && tokens[i + 1].Text == ".")
            {
                i++;
                continue;
            }
            switch (kind)
            {
                case 'w' when Keywords.Contains(text):
                    sb.Append(text);
                    break;
                case 'w' or 'b':
                    string? actual = Tables.TryGetValue(text, out var t) ? t : columns.TryGetValue(text, out var c) ? c : null;
                    // A bracketed name found in neither the tables nor the mentioned columns is
                    // quoted as written, so PostgreSQL matches it with its exact case, while SQL
                    // Server under a case-insensitive collation would match [Name] in any case.
                    sb.Append(actual is not null || kind == 'b' ? Quote(actual ?? text) : text);
                    break;
                case 'p':
                    int index = Enumerable.Range(0, paramNames.Count).FirstOrDefault(k => Norm(paramNames[k]) == Norm(text), -1);
                    if (index < 0) throw new TdsError(137, $"Must declare the scalar variable \"{text}\".");
                    int n = paramOrder.IndexOf(index);
                    if (n < 0) { paramOrder.Add(index); n = paramOrder.Count - 1; }
                    sb.Append('$').Append(n + 1);
                    break;
                default:
                    sb.Append(text);
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>Token kinds: w word, b [bracketed] name (unescaped), p @param, o anything else (copied as is).</summary>
    static List<(char Kind, string Text)> Tokenize(string s)
    {
        var list = new List<(char, string)>();
        int i = 0;
        while (i < s.Length)
        {
            char ch = s[i];
            int start = i;
            if (ch is '\'' or '"')
            {
                for (i++; i < s.Length; i++)
                    if (s[i] == ch) { if (i + 1 < s.Length && s[i + 1] == ch) i++; else { i++; break; } }
                list.Add(('o', s[start..i]));
            }
            else if (ch == '[' && i + 1 < s.Length && s[i + 1] != ']')
            {
                var sb = new StringBuilder();
                for (i++; i < s.Length; i++)
                    if (s[i] == ']') { if (i + 1 < s.Length && s[i + 1] == ']') { sb.Append(']'); i++; } else { i++; break; } }
                    else sb.Append(s[i]);
                list.Add(('b', sb.ToString()));
            }
            else if (ch == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                list.Add(('o', s[start..i]));
            }
            else if (ch == '@' && i + 1 < s.Length && s[i + 1] == '@')
            {
                // @@ names such as @@ROWCOUNT are copied unchanged; SQL Server reads them as
                // system functions, PostgreSQL does not.
                for (i += 2; i < s.Length && IsWordChar(s[i]); i++) { }
                list.Add(('o', s[start..i]));
            }
            else if (ch == '@' || char.IsLetter(ch) || ch == '_')
            {
                for (i++; i < s.Length && IsWordChar(s[i]); i++) { }
                list.Add((ch == '@' ? 'p' : 'w', s[start..i]));
            }
            else if (char.IsDigit(ch))
            {
                for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.'); i++) { }
                list.Add(('o', s[start..i]));
            }
            else
            {
                i++;
                list.Add(('o', ch.ToString()));
            }
        }
        return list;
    }

    static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c is '_' or '$' or '#';

    public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Parameter values travel as text (PostgreSQL "unknown" literals) and PostgreSQL converts them to the
    /// declared argument type or to whatever the query context needs, as SQL Server's implicit conversions would.
    /// </summary>
    public static NpgsqlParameter Parameter(object value) => new()
    {
        NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown,
        Value = value switch
        {
            DBNull => DBNull.Value,
            string s => s,
            bool b => b ? "1" : "0",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("yyyy-MM-dd HH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture),
            TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
            byte[] b => "\\x" + Convert.ToHexString(b),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()!,
        },
    };
}
