// This project's stand-in for SQL Server: runs T-SQL batches on SQLite, one file per catalog (<data>/<catalog>.db).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Runs T-SQL batches against a SQLite file chosen by catalog name. Batch lexes the text, and Exec
/// walks the statements. It handles IF, BEGIN…END, USE, CREATE DATABASE, procedure definitions and
/// bare procedure calls itself, and passes every other statement to Sentencia. Sentencia rewrites
/// the statement as SQLite text and sends its rows and counts to an ISink. Result column types come
/// from SQLite's declared types plus a cached map of table schemas, which is rebuilt when the
/// schema version changes. Procedures are rows of a hidden table, and a call reruns the stored body
/// as a batch.
/// </summary>
enum T { Int, Decimal, DateTime, NVarChar, VarBinary }

sealed class Col
{
    public string Name;
    public T Type;
    public byte Prec = 18, Scale;
}

/// <summary>Where the results of a batch go (TDS tokens, or nowhere for a script).</summary>
interface ISink
{
    void Rows(List<Col> cols, List<object[]> rows);
    void Done(byte curCmd, long count, bool hasCount, bool inProc);
    void ProcEnd();
}

sealed class NoSink : ISink
{
    public void Rows(List<Col> cols, List<object[]> rows) { }
    public void Done(byte curCmd, long count, bool hasCount, bool inProc) { }
    public void ProcEnd() { }
}

sealed class Db : IDisposable
{
    const string Ahora = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
    const string Procs = "__procedimientos";
    static readonly HashSet<string> Inicios = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "IF", "USE", "BEGIN" };

    readonly string dir;
    SqliteConnection cn;
    Dictionary<string, List<(string Name, string Type)>> tablas;
    long versionTablas = -1;
    public string Catalog { get; private set; }

    public Db(string dir, string catalog, bool crear)
    {
        this.dir = dir;
        Abrir(catalog, crear);
    }

    public void Dispose() => cn?.Dispose();

    public static string Base(string declarado)
    {
        var s = (declarado ?? "").Trim().ToLowerInvariant();
        int k = s.IndexOfAny(new[] { '(', ' ' });
        return k < 0 ? s : s.Substring(0, k);
    }

    string Archivo(string catalog)
    {
        foreach (var f in Directory.GetFiles(dir, "*.db"))
            if (string.Equals(Path.GetFileNameWithoutExtension(f), catalog, StringComparison.OrdinalIgnoreCase)) return f;
        return null;
    }

    void Abrir(string catalog, bool crear)
    {
        var f = Archivo(catalog);
        if (f == null)
        {
            if (!crear) throw new SqlErr(911, $"Database '{catalog}' does not exist. Make sure that the name is entered correctly.");
            f = Path.Combine(dir, catalog + ".db");
        }
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = f, Pooling = false }.ToString());
        c.Open();
        c.CreateFunction<object, object>("tsdate", v => Fechas.ABase(v, true));
        c.CreateFunction<object, object>("tsdatetime", v => Fechas.ABase(v, false));
        using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {Procs} (nombre TEXT PRIMARY KEY COLLATE NOCASE, parametros TEXT, cuerpo TEXT)";
            cmd.ExecuteNonQuery();
        }
        cn?.Dispose();
        cn = c;
        Catalog = Path.GetFileNameWithoutExtension(f);
        tablas = null;
    }

    /// <summary>Switches to another catalog (USE).</summary>
    public void Usar(string catalog)
    {
        if (string.Equals(catalog, Catalog, StringComparison.OrdinalIgnoreCase)) return;
        Abrir(catalog, false);
    }

    // ---------------------------------------------------------------- batches

    sealed class Ctx
    {
        public Dictionary<string, object> Prms;
        public ISink Sink;
        public bool InProc;
        public string Texto;
    }

    public void Batch(string sql, Dictionary<string, object> prms, ISink sink, bool inProc)
    {
        var t = Lexer.Lex(sql);
        var x = new Ctx { Prms = prms ?? new(StringComparer.OrdinalIgnoreCase), Sink = sink, InProc = inProc, Texto = sql };
        int i = 0;
        while (i < t.Count) Exec(t, ref i, x, true);
    }

    void Exec(List<Tok> t, ref int i, Ctx x, bool run)
    {
        while (i < t.Count && t[i].IsOp(";")) i++;
        if (i >= t.Count) return;
        bool primero = i == 0;
        string u = t[i].Up;
        int at = i;
        Tok Sig(int k) => at + k < t.Count ? t[at + k] : new Tok(K.Op, "");

        if (u == "IF")
        {
            int s = ++i;
            i = Fin(t, i);
            bool c = run && Condicion(t.GetRange(s, i - s), x);
            Exec(t, ref i, x, c);
            return;
        }
        if (u == "BEGIN")
        {
            i++;
            while (true)
            {
                while (i < t.Count && t[i].IsOp(";")) i++;
                if (i >= t.Count || t[i].Is("END")) break;
                Exec(t, ref i, x, run);
            }
            i++;
            return;
        }
        if (u == "CREATE" && Sig(1).Is("OR") && Sig(2).Is("ALTER"))
        {
            if (run) GuardarProc(t, i, x.Texto);
            i = t.Count;
            return;
        }
        if (u == "CREATE" && Sig(1).Is("DATABASE"))
        {
            // If a file for that name already exists, it is simply opened and the statement
            // succeeds, whereas SQL Server fails because the database already exists.
            if (run) CrearBase(Sig(2).Text);
            i += 3;
            return;
        }
        if (u == "USE")
        {
            if (run) Usar(Sig(1).Text);
            i += 2;
            return;
        }
        int fin = Fin(t, i + 1);
        if (primero && t[i].IsName && !Inicios.Contains(t[i].Text))
        {
            if (run) LlamarTexto(t, i, fin, x);
            i = fin;
            return;
        }
        if (run) Sentencia(t.GetRange(i, fin - i), x);
        i = fin;
    }

    /// <summary>Where the statement that goes on at t[from] ends.</summary>
    static int Fin(List<Tok> t, int from)
    {
        int depth = 0;
        for (int j = from; j < t.Count; j++)
        {
            var k = t[j];
            if (k.IsOp("(")) depth++;
            else if (k.IsOp(")")) depth--;
            if (depth != 0) continue;
            if (k.IsOp(";")) return j;
            if (k.Kind != K.Ident) continue;
            string u = k.Up;
            if (u == "END") return j;
            else if (Inicios.Contains(u))
            {
                if (u == "SELECT" && j > 0 && t[j - 1].Is("UNION")) continue;
                return j;
            }
        }
        return t.Count;
    }

    bool Condicion(List<Tok> cond, Ctx x)
    {
        var sql = "SELECT CASE WHEN " + Lexer.Join(Sustituir(cond, 0, cond.Count)) + " THEN 1 ELSE 0 END";
        return Convert.ToInt64(Escalar(sql, x.Prms)) == 1;
    }

    object Escalar(string sql, Dictionary<string, object> prms)
    {
        using var cmd = Comando(sql, prms);
        try { var v = cmd.ExecuteScalar(); return v is DBNull ? null : v; }
        catch (SqliteException e) { throw Traducir(e); }
    }

    SqliteCommand Comando(string sql, Dictionary<string, object> prms)
    {
        var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        if (prms != null)
            foreach (var kv in prms)
                if (sql.Contains(kv.Key, StringComparison.OrdinalIgnoreCase))
                    cmd.Parameters.AddWithValue(kv.Key, ASqlite(kv.Value));
        return cmd;
    }

    static object ASqlite(object v) => v switch
    {
        null => DBNull.Value,
        DateTime d => Fechas.Texto(d, false),
        int or long => Convert.ToInt64(v),
        _ => v,
    };

    // ---------------------------------------------------------------- one statement

    void Sentencia(List<Tok> s, Ctx x)
    {
        string first = s[0].Up;
        string sql = Traducir(s);
        using var cmd = Comando(sql, x.Prms);
        try
        {
            using var r = cmd.ExecuteReader();
            if (r.FieldCount > 0)
            {
                var (cols, rows) = Leer(r);
                x.Sink.Rows(cols, rows);
                x.Sink.Done(0xC1, rows.Count, true, x.InProc);
            }
            else
            {
                while (r.NextResult()) { }
                r.Close();
                byte cur = first switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
                x.Sink.Done(cur, Math.Max(0, r.RecordsAffected), cur != 0, x.InProc);
            }
        }
        catch (SqliteException e) { throw Traducir(e); }
    }

    (List<Col>, List<object[]>) Leer(SqliteDataReader r)
    {
        int n = r.FieldCount;
        var decl = new string[n];
        var rows = new List<object[]>();
        bool tipos = false;
        while (r.Read())
        {
            if (!tipos) { for (int i = 0; i < n; i++) decl[i] = Declarado(r, i); tipos = true; }
            var a = new object[n];
            for (int i = 0; i < n; i++) a[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(a);
        }
        if (!tipos) for (int i = 0; i < n; i++) decl[i] = Declarado(r, i);
        var cols = new List<Col>();
        for (int i = 0; i < n; i++)
        {
            var c = new Col { Name = r.GetName(i) };
            Tipo(c, decl[i], rows, i);
            foreach (var row in rows)
                if (row[i] != null) row[i] = Valor(row[i], c);
            cols.Add(c);
        }
        return (cols, rows);
    }

    static string Declarado(SqliteDataReader r, int i)
    {
        try { return r.GetDataTypeName(i); } catch { return ""; }
    }

    void Tipo(Col c, string decl, List<object[]> rows, int i)
    {
        // Only int, decimal, date, datetime and the char, text or binary families keep their
        // declared type. Others, such as bigint, bit or float, are typed from the first non-null
        // value: a whole number becomes int and anything else nvarchar. SQL Server reports the
        // declared type instead.
        string b = Base(decl);
        switch (b)
        {
            case "int": c.Type = T.Int; return;
            case "decimal":
                c.Type = T.Decimal;
                var d = Columnas().SelectMany(kv => kv.Value).FirstOrDefault(v => v.Name.Equals(c.Name, StringComparison.OrdinalIgnoreCase) && Base(v.Type) == b);
                var m = Regex.Match(d.Type ?? "", @"\((\d+)\s*(?:,\s*(\d+))?\)");
                if (m.Success) { c.Prec = byte.Parse(m.Groups[1].Value); c.Scale = m.Groups[2].Success ? byte.Parse(m.Groups[2].Value) : (byte)0; }
                return;
            case "date" or "datetime":
                c.Type = T.DateTime;
                return;
        }
        if (b.Contains("char") || b.Contains("text")) { c.Type = T.NVarChar; return; }
        if (b.Contains("binary")) { c.Type = T.VarBinary; return; }
        // No declared T-SQL type (expressions, or SQLite's own names): from the values.
        var v0 = rows.Select(row => row[i]).FirstOrDefault(v => v != null);
        c.Type = v0 switch
        {
            long => T.Int,
            _ => T.NVarChar,
        };
    }

    static object Valor(object v, Col c)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (c.Type)
        {
            case T.Int: return Convert.ToInt32(v, inv);
            // Decimal values are rounded to the column scale only when read back, while SQL Server
            // rounds them when they are stored.
            case T.Decimal: return Math.Round(Convert.ToDecimal(v, inv), c.Scale);
            case T.DateTime: Fechas.TryParse(v, out var d); return d;
            case T.VarBinary: return v as byte[];
            default: return Convert.ToString(v, inv);
        }
    }

    // ---------------------------------------------------------------- T-SQL to SQLite

    string Traducir(List<Tok> stmt)
    {
        var s = new List<Tok>(stmt);
        string limite = null;
        if (s[0].Is("SELECT"))
        {
            int k = 1;
            // Only TOP (n) with parentheses becomes a LIMIT. SQL Server also accepts TOP n without
            // them, which passes through here unchanged.
            if (k + 1 < s.Count && s[k].Is("TOP"))
            {
                if (s[k + 1].IsOp("("))
                {
                    int c = Lexer.Match(s, k + 1);
                    limite = Lexer.Join(Sustituir(s, k + 2, c));
                    s.RemoveRange(k, c - k + 1);
                }
            }
        }
        if (s.Count > 2 && s[0].Is("CREATE") && s[1].Is("TABLE")) return CrearTabla(s);
        var o = Sustituir(s, 0, s.Count);
        var pre = new string[o.Count];
        var post = new string[o.Count];
        EnvolverFechas(o, pre, post);
        var sb = new StringBuilder();
        for (int i = 0; i < o.Count; i++) sb.Append(pre[i]).Append(o[i].Emit()).Append(post[i]).Append(' ');
        if (limite != null) sb.Append("LIMIT ").Append(limite);
        return sb.ToString();
    }

    List<Tok> Sustituir(List<Tok> s, int from, int to)
    {
        var o = new List<Tok>();
        for (int i = from; i < to; i++)
        {
            var t = s[i];
            bool abre = i + 1 < to && s[i + 1].IsOp("(");
            if (t.Kind == K.Ident)
            {
                string u = t.Up;
                if (u == "ISNULL") { o.Add(new Tok(K.Raw, "IFNULL")); continue; }
                if (u == "GETDATE" && abre && i + 2 < to && s[i + 2].IsOp(")")) { o.Add(new Tok(K.Raw, Ahora)); i += 2; continue; }
                // OBJECT_ID looks only at tables, and both functions give 1 or NULL. SQL Server
                // returns the actual object or database id and also finds views, procedures and
                // other objects.
                if ((u == "OBJECT_ID" || u == "DB_ID") && abre)
                {
                    int c = Lexer.Match(s, i + 1);
                    bool existe = u == "DB_ID" ? Archivo(s[i + 2].Text) != null : ExisteObjeto(s[i + 2].Text);
                    o.Add(new Tok(K.Raw, existe ? "1" : "NULL"));
                    i = c;
                    continue;
                }
                // The replacement has only a TABLE_NAME column, whereas SQL Server's view also has
                // TABLE_CATALOG, TABLE_SCHEMA and TABLE_TYPE.
                if (u == "INFORMATION_SCHEMA" && i + 2 < to && s[i + 1].IsOp(".") && s[i + 2].Text.Equals("TABLES", StringComparison.OrdinalIgnoreCase))
                {
                    o.Add(new Tok(K.Raw, "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' "
                        + $"AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> '{Procs}') AS TABLES"));
                    i += 2;
                    continue;
                }
                if (u == "CAST" && abre)
                {
                    int c = Lexer.Match(s, i + 1), como = -1, depth = 0;
                    for (int j = i + 2; j < c; j++)
                    {
                        if (s[j].IsOp("(")) depth++;
                        else if (s[j].IsOp(")")) depth--;
                        else if (depth == 0 && s[j].Is("AS")) como = j;
                    }
                    // Every non-binary target is cast to NUMERIC instead of the named type, so
                    // varchar, date and the like, along with any length, are not applied as SQL
                    // Server would.
                    var tipo = TipoCast(s[como + 1].Text);
                    o.Add(new Tok(K.Raw, "CAST"));
                    o.Add(new Tok(K.Op, "("));
                    o.AddRange(Sustituir(s, i + 2, como));
                    o.Add(new Tok(K.Raw, "AS " + tipo));
                    o.Add(new Tok(K.Op, ")"));
                    i = c;
                    continue;
                }
            }
            o.Add(t);
        }
        return o;
    }

    static string TipoCast(string tsql)
    {
        string b = Base(tsql);
        if (b.Contains("binary")) return "BLOB";
        return "NUMERIC";
    }

    /// <summary>
    /// Only a value right after "column =" is wrapped for dates. SQL Server also converts date
    /// strings compared with &lt;, &gt;, BETWEEN or IN.
    /// </summary>
    static bool EsComparacion(Tok t) => t.Kind == K.Op && t.Text is "=";

    /// <summary>A string or parameter compared with, or given to, a date column goes through tsdate/tsdatetime.</summary>
    void EnvolverFechas(List<Tok> o, string[] pre, string[] post)
    {
        for (int i = 0; i < o.Count; i++)
        {
            if (o[i].Kind != K.Str && o[i].Kind != K.Param) continue;
            string col = null;
            if (i >= 2 && EsComparacion(o[i - 1]) && o[i - 2].IsName) col = o[i - 2].Text;
            var clase = col == null ? null : ClaseColumna(null, col);
            if (clase != null) { pre[i] = (clase == "date" ? "tsdate(" : "tsdatetime("); post[i] = ")"; }
        }
        if (!o[0].Is("INSERT")) return;
        int k = 1;
        if (k < o.Count && o[k].Is("INTO")) k++;
        if (k >= o.Count) return;
        string tabla = o[k++].Text;
        List<string> cols = null;
        if (k < o.Count && o[k].IsOp("("))
        {
            int c = Lexer.Match(o, k);
            cols = o.GetRange(k + 1, c - k - 1).Where(t => t.IsName).Select(t => t.Text).ToList();
            k = c + 1;
        }
        if (k >= o.Count || !o[k].Is("VALUES")) return;
        k++;
        while (k < o.Count && o[k].IsOp("("))
        {
            int c = Lexer.Match(o, k), n = 0;
            foreach (var (a, b) in Lexer.SplitCommas(o, k + 1, c))
            {
                var clase = n < cols.Count ? ClaseColumna(tabla, cols[n]) : null;
                n++;
                if (clase == null || b <= a) continue;
                pre[a] = (clase == "date" ? "tsdate(" : "tsdatetime(") + pre[a];
                post[b - 1] += ")";
            }
            k = c + 1;
            if (k < o.Count && o[k].IsOp(",")) k++;
        }
    }

    string CrearTabla(List<Tok> s)
    {
        int abre = s.FindIndex(t => t.IsOp("("));
        string nombre = Lexer.Join(Sustituir(s, 2, abre));
        int cierra = Lexer.Match(s, abre);
        var partes = new List<string>();
        foreach (var (a, b) in Lexer.SplitCommas(s, abre + 1, cierra))
        {
            var el = s.GetRange(a, b - a);
            if (el[0].Is("PRIMARY"))
            {
                partes.Add(Lexer.Join(Sustituir(el, 0, el.Count)));
                continue;
            }
            string tipo = el[1].Text.ToLowerInvariant(), args = null;
            int k = 2;
            if (k < el.Count && el[k].IsOp("("))
            {
                int c = Lexer.Match(el, k);
                args = string.Concat(el.GetRange(k + 1, c - k - 1).Select(t => t.Text));
                k = c + 1;
            }
            bool identidad = false;
            var resto = new List<Tok>();
            for (; k < el.Count; k++)
            {
                // The seed and increment are skipped, so numbering starts at 1 and steps by 1,
                // unlike SQL Server's IDENTITY(seed, increment).
                if (el[k].Is("IDENTITY")) { identidad = true; if (k + 1 < el.Count && el[k + 1].IsOp("(")) k = Lexer.Match(el, k + 1); }
                else resto.Add(el[k]);
            }
            string decl;
            if (identidad)
            {
                decl = "INTEGER PRIMARY KEY AUTOINCREMENT";
                int p = resto.FindIndex(t => t.Is("PRIMARY"));
                if (p >= 0) resto.RemoveRange(p, 2);
            }
            else
            {
                decl = tipo + (args == null || args.Equals("max", StringComparison.OrdinalIgnoreCase) ? "" : "(" + args + ")");
                if (tipo.Contains("char")) decl += " COLLATE NOCASE";
            }
            partes.Add(el[0].Emit() + " " + decl + " " + Lexer.Join(Sustituir(resto, 0, resto.Count)));
        }
        return "CREATE TABLE " + nombre + " (" + string.Join(", ", partes) + ")";
    }

    // ---------------------------------------------------------------- catalog of declared types

    Dictionary<string, List<(string Name, string Type)>> Columnas()
    {
        long version = Convert.ToInt64(Escalar("PRAGMA schema_version", null)); // another connection may have changed the tables
        if (tablas != null && version == versionTablas) return tablas;
        versionTablas = version;
        var d = new Dictionary<string, List<(string, string)>>(StringComparer.OrdinalIgnoreCase);
        var nombres = new List<string>();
        using (var cmd = cn.CreateCommand())
        {
            cmd.CommandText = $"SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> '{Procs}'";
            using var r = cmd.ExecuteReader();
            while (r.Read()) nombres.Add(r.GetString(0));
        }
        foreach (var n in nombres)
        {
            using var cmd = cn.CreateCommand();
            cmd.CommandText = "PRAGMA table_info(\"" + n.Replace("\"", "\"\"") + "\")";
            using var r = cmd.ExecuteReader();
            var l = new List<(string, string)>();
            while (r.Read()) l.Add((r.GetString(1), r.GetString(2)));
            d[n] = l;
        }
        return tablas = d;
    }

    string ClaseColumna(string tabla, string col)
    {
        foreach (var kv in Columnas())
        {
            if (tabla != null && !kv.Key.Equals(tabla, StringComparison.OrdinalIgnoreCase)) continue;
            foreach (var c in kv.Value)
                if (c.Name.Equals(col, StringComparison.OrdinalIgnoreCase) && Fechas.Clase(c.Type) is string k) return k;
        }
        return null;
    }

    bool ExisteObjeto(string nombre)
    {
        return Escalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE",
            new Dictionary<string, object> { ["@n"] = nombre }) is long c && c > 0;
    }

    void CrearBase(string nombre)
    {
        using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dir, nombre + ".db"), Pooling = false }.ToString());
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {Procs} (nombre TEXT PRIMARY KEY COLLATE NOCASE, parametros TEXT, cuerpo TEXT)";
        cmd.ExecuteNonQuery();
    }

    // ---------------------------------------------------------------- procedures

    /// <summary>CREATE OR ALTER PROCEDURE name @p type, ... AS body — the body runs to the end of the batch.</summary>
    void GuardarProc(List<Tok> t, int i, string texto)
    {
        while (!t[i].Is("PROCEDURE")) i++;
        i++;
        string nombre = t[i++].Text;
        int como = i;
        while (como < t.Count && !t[como].Is("AS")) como++;
        var parametros = new List<string>();
        foreach (var (p, q) in Lexer.SplitCommas(t, i, como))
        {
            parametros.Add(t[p].Text);
        }
        using var cmd = Comando($"INSERT OR REPLACE INTO {Procs} (nombre, parametros, cuerpo) VALUES (@n, @p, @c)",
            new Dictionary<string, object> { ["@n"] = nombre, ["@p"] = string.Join("\n", parametros), ["@c"] = texto.Substring(t[como + 1].Pos) });
        cmd.ExecuteNonQuery();
    }

    /// <summary>`name arg, arg` written in a batch.</summary>
    void LlamarTexto(List<Tok> t, int i, int fin, Ctx x)
    {
        string nombre = t[i++].Text;
        var args = new List<object>();
        foreach (var (a, b) in Lexer.SplitCommas(t, i, fin))
        {
            args.Add(Escalar("SELECT " + Lexer.Join(Sustituir(t, a, b)), x.Prms));
        }
        Llamar(nombre, args, x.Sink);
    }

    public void Llamar(string nombre, List<object> args, ISink sink)
    {
        string parametros, cuerpo;
        using (var cmd = Comando($"SELECT parametros, cuerpo FROM {Procs} WHERE nombre = @n", new Dictionary<string, object> { ["@n"] = nombre }))
        using (var r = cmd.ExecuteReader())
        {
            // An unknown procedure name does not give SQL Server's error 2812 here; reading the
            // empty result throws a non-SQL error instead.
            r.Read();
            parametros = r.GetString(0);
            cuerpo = r.GetString(1);
        }
        var decl = parametros.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // Parameter types and defaults are dropped, and arguments bind by position only. A missing
        // argument stays unbound and reads as NULL, where SQL Server reports that the procedure
        // expects the parameter.
        for (int k = 0; k < args.Count; k++)
        {
            p[decl[k]] = args[k];
        }
        Batch(cuerpo, p, sink, true);
        sink.ProcEnd();
    }

    // ---------------------------------------------------------------- errors

    public static SqlErr Traducir(SqliteException e)
    {
        var m = e.Message;
        var mm = Regex.Match(m, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
        if (mm.Success) m = mm.Groups[1].Value;
        Match x;
        // Only missing tables (208) and date conversion failures (241) keep SQL Server numbers.
        // Every other SQLite error becomes 50000, the number SQL Server uses for user messages
        // raised without a number.
        if ((x = Regex.Match(m, @"^no such table: (?:main\.)?(.*)$")).Success) return new SqlErr(208, $"Invalid object name '{x.Groups[1].Value}'.");
        if (m.StartsWith("Conversion failed")) return new SqlErr(241, m);
        return new SqlErr(50000, m);
    }
}
