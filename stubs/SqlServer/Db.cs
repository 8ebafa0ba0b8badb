// This project's stand-in for SQL Server: runs T-SQL batches on SQLite, one file per catalog (<data>/<catalog>.db).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

enum T { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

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
    void Catalog(string old, string now);
}

sealed class NoSink : ISink
{
    public void Rows(List<Col> cols, List<object[]> rows) { }
    public void Done(byte curCmd, long count, bool hasCount, bool inProc) { }
    public void ProcEnd() { }
    public void Catalog(string old, string now) { }
}

sealed class Db : IDisposable
{
    const string Ahora = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
    const string Procs = "__procedimientos";
    static readonly HashSet<string> Inicios = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "IF", "USE", "EXEC", "EXECUTE", "BEGIN", "DECLARE", "PRINT", "TRUNCATE" };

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

    /// <summary>Switches to another catalog (USE, or the reset of a pooled connection).</summary>
    public void Usar(string catalog, ISink sink)
    {
        if (string.Equals(catalog, Catalog, StringComparison.OrdinalIgnoreCase)) return;
        var old = Catalog;
        Abrir(catalog, false);
        sink.Catalog(old, Catalog);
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
            i = Fin(t, i, "IF");
            bool c = run && Condicion(t.GetRange(s, i - s), x);
            Exec(t, ref i, x, c);
            int k = i;
            while (k < t.Count && t[k].IsOp(";")) k++;
            if (k < t.Count && t[k].Is("ELSE")) { i = k + 1; Exec(t, ref i, x, run && !c); }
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
        if ((u == "CREATE" && (Sig(1).Is("PROC") || Sig(1).Is("PROCEDURE") || (Sig(1).Is("OR") && Sig(2).Is("ALTER"))))
            || (u == "ALTER" && (Sig(1).Is("PROC") || Sig(1).Is("PROCEDURE"))))
        {
            if (run) GuardarProc(t, i, x.Texto);
            i = t.Count;
            return;
        }
        if (u == "CREATE" && Sig(1).Is("DATABASE"))
        {
            if (run) CrearBase(Sig(2).Text);
            i += 3;
            return;
        }
        if (u == "USE")
        {
            if (run) Usar(Sig(1).Text, x.Sink);
            i += 2;
            return;
        }
        int fin = Fin(t, i + 1, u);
        if (u == "SET") { i = fin; return; } // SET NOCOUNT ON and the like: nothing to do
        if (u == "EXEC" || u == "EXECUTE" || (primero && t[i].IsName && !Inicios.Contains(t[i].Text)))
        {
            int s = u == "EXEC" || u == "EXECUTE" ? i + 1 : i;
            if (run) LlamarTexto(t, s, fin, x);
            i = fin;
            return;
        }
        if (run) Sentencia(t.GetRange(i, fin - i), x);
        i = fin;
    }

    /// <summary>Where the statement that goes on at t[from] ends (first: its first keyword).</summary>
    static int Fin(List<Tok> t, int from, string first)
    {
        int depth = 0, casos = 0;
        bool insertSelect = first != "INSERT";
        for (int j = from; j < t.Count; j++)
        {
            var k = t[j];
            if (k.IsOp("(")) depth++;
            else if (k.IsOp(")")) depth--;
            if (depth != 0) continue;
            if (k.IsOp(";")) return j;
            if (k.Kind != K.Ident) continue;
            string u = k.Up;
            if (u == "CASE") casos++;
            else if (u == "END") { if (casos > 0) casos--; else return j; }
            else if (u == "ELSE") { if (casos == 0) return j; }
            else if (u == "VALUES") insertSelect = true;
            else if (Inicios.Contains(u))
            {
                if (u == "SELECT" && j > 0 && (t[j - 1].Is("UNION") || t[j - 1].Is("ALL") || t[j - 1].Is("EXCEPT") || t[j - 1].Is("INTERSECT"))) continue;
                if (u == "SELECT" && !insertSelect) { insertSelect = true; continue; }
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
        bool b => b ? 1L : 0L,
        decimal m => (double)m,
        int or short or byte or long => Convert.ToInt64(v),
        float f => (double)f,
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
        string b = Base(decl);
        switch (b)
        {
            case "bigint": c.Type = T.BigInt; return;
            case "int" or "smallint" or "tinyint": c.Type = T.Int; return;
            case "bit": c.Type = T.Bit; return;
            case "float" or "double": c.Type = T.Float; return;
            case "decimal" or "numeric" or "money" or "smallmoney":
                c.Type = T.Decimal;
                var d = Columnas().SelectMany(kv => kv.Value).FirstOrDefault(v => v.Name.Equals(c.Name, StringComparison.OrdinalIgnoreCase) && Base(v.Type) == b);
                var m = Regex.Match(d.Type ?? "", @"\((\d+)\s*(?:,\s*(\d+))?\)");
                if (m.Success) { c.Prec = byte.Parse(m.Groups[1].Value); c.Scale = m.Groups[2].Success ? byte.Parse(m.Groups[2].Value) : (byte)0; }
                else if (b.EndsWith("money")) { c.Prec = 19; c.Scale = 4; }
                return;
            case "date" or "datetime" or "datetime2" or "smalldatetime":
                c.Type = rows.All(row => row[i] == null || Fechas.TryParse(row[i], out _)) ? T.DateTime : T.NVarChar;
                return;
        }
        if (b.Contains("char") || b.Contains("text") || b is "xml" or "uniqueidentifier" or "sysname") { c.Type = T.NVarChar; return; }
        if (b.Contains("binary") || b == "image") { c.Type = T.VarBinary; return; }
        // No declared T-SQL type (expressions, or SQLite's own names): from the values.
        var v0 = rows.Select(row => row[i]).FirstOrDefault(v => v != null);
        c.Type = v0 switch
        {
            long => rows.All(row => row[i] is not long l || (l >= int.MinValue && l <= int.MaxValue)) ? T.Int : T.BigInt,
            double => T.Float,
            byte[] => T.VarBinary,
            string => T.NVarChar,
            _ => b == "integer" ? T.Int : b == "real" ? T.Float : T.NVarChar,
        };
    }

    static object Valor(object v, Col c)
    {
        var inv = CultureInfo.InvariantCulture;
        try
        {
            switch (c.Type)
            {
                case T.Int: return Convert.ToInt32(v is string s1 ? s1.Trim() : v, inv);
                case T.BigInt: return Convert.ToInt64(v is string s2 ? s2.Trim() : v, inv);
                case T.Bit: return Convert.ToInt64(v, inv) != 0;
                case T.Float: return Convert.ToDouble(v, inv);
                case T.Decimal: return Math.Round(Convert.ToDecimal(v, inv), c.Scale);
                case T.DateTime: Fechas.TryParse(v, out var d); return d;
                case T.VarBinary: return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default: return v is byte[] bs ? Encoding.UTF8.GetString(bs) : v is double db ? db.ToString("R", inv) : Convert.ToString(v, inv);
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlErr(245, $"Conversion failed when converting the value '{v}' to data type {c.Type.ToString().ToLowerInvariant()}.");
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
            if (k < s.Count && s[k].Is("DISTINCT")) k++;
            if (k + 1 < s.Count && s[k].Is("TOP"))
            {
                if (s[k + 1].IsOp("("))
                {
                    int c = Lexer.Match(s, k + 1);
                    limite = Lexer.Join(Sustituir(s, k + 2, c));
                    s.RemoveRange(k, c - k + 1);
                }
                else { limite = s[k + 1].Emit(); s.RemoveRange(k, 2); }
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
            if (t.IsName && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < to && s[i + 1].IsOp(".")) { i++; continue; }
            if (t.Kind == K.Ident)
            {
                string u = t.Up;
                if (u == "ISNULL") { o.Add(new Tok(K.Raw, "IFNULL")); continue; }
                if (u == "GETDATE" && abre && i + 2 < to && s[i + 2].IsOp(")")) { o.Add(new Tok(K.Raw, Ahora)); i += 2; continue; }
                if ((u == "OBJECT_ID" || u == "DB_ID") && abre)
                {
                    int c = Lexer.Match(s, i + 1);
                    bool existe = u == "DB_ID" ? Archivo(s[i + 2].Text) != null : ExisteObjeto(s[i + 2].Text);
                    o.Add(new Tok(K.Raw, existe ? "1" : "NULL"));
                    i = c;
                    continue;
                }
                if (u == "INFORMATION_SCHEMA" && i + 2 < to && s[i + 1].IsOp(".") && s[i + 2].Text.Equals("TABLES", StringComparison.OrdinalIgnoreCase))
                {
                    o.Add(new Tok(K.Raw, "(SELECT '" + Catalog.Replace("'", "''") + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, "
                        + "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') "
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
                    if (como < 0) throw new SqlErr(102, "Incorrect syntax near 'CAST'.");
                    var clase = Fechas.Clase(s[como + 1].Text);
                    var tipo = TipoCast(s[como + 1].Text);
                    o.Add(new Tok(K.Raw, clase == "date" ? "tsdate" : clase != null ? "tsdatetime" : "CAST"));
                    o.Add(new Tok(K.Op, "("));
                    o.AddRange(Sustituir(s, i + 2, como));
                    if (clase == null) o.Add(new Tok(K.Raw, "AS " + tipo));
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
        if (b.Contains("binary") || b == "image") return "BLOB";
        if (b.Contains("char") || b.Contains("text")) return "TEXT";
        if (b.Contains("int") || b == "bit") return "INTEGER";
        if (b is "float" or "real") return "REAL";
        return "NUMERIC";
    }

    static bool EsComparacion(Tok t) => t.Kind == K.Op && t.Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=" or "!<" or "!>";

    /// <summary>A string or parameter compared with, or given to, a date column goes through tsdate/tsdatetime.</summary>
    void EnvolverFechas(List<Tok> o, string[] pre, string[] post)
    {
        for (int i = 0; i < o.Count; i++)
        {
            if (o[i].Kind != K.Str && o[i].Kind != K.Param) continue;
            string col = null;
            if (i >= 2 && EsComparacion(o[i - 1]) && o[i - 2].IsName) col = o[i - 2].Text;
            else if (i + 2 < o.Count && EsComparacion(o[i + 1]) && o[i + 2].IsName)
                col = i + 4 < o.Count && o[i + 3].IsOp(".") ? o[i + 4].Text : o[i + 2].Text;
            else if (i >= 2 && o[i - 1].Is("BETWEEN") && o[i - 2].IsName) col = o[i - 2].Text;
            else if (i >= 4 && o[i - 1].Is("AND") && o[i - 3].Is("BETWEEN") && o[i - 4].IsName) col = o[i - 4].Text;
            var clase = col == null ? null : ClaseColumna(null, col);
            if (clase != null) { pre[i] = (clase == "date" ? "tsdate(" : "tsdatetime("); post[i] = ")"; }
        }
        if (!o[0].Is("INSERT")) return;
        int k = 1;
        if (k < o.Count && o[k].Is("INTO")) k++;
        if (k >= o.Count) return;
        string tabla = o[k++].Text;
        while (k + 1 < o.Count && o[k].IsOp(".")) { tabla = o[k + 1].Text; k += 2; }
        List<string> cols;
        if (k < o.Count && o[k].IsOp("("))
        {
            int c = Lexer.Match(o, k);
            cols = o.GetRange(k + 1, c - k - 1).Where(t => t.IsName).Select(t => t.Text).ToList();
            k = c + 1;
        }
        else cols = Columnas().TryGetValue(tabla, out var l) ? l.Select(v => v.Name).ToList() : new List<string>();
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
        if (abre < 0) throw new SqlErr(102, "Incorrect syntax near 'TABLE'.");
        string nombre = Lexer.Join(Sustituir(s, 2, abre));
        int cierra = Lexer.Match(s, abre);
        var partes = new List<string>();
        foreach (var (a, b) in Lexer.SplitCommas(s, abre + 1, cierra))
        {
            var el = s.GetRange(a, b - a).Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList();
            if (el[0].Is("CONSTRAINT") || el[0].Is("PRIMARY") || el[0].Is("UNIQUE") || el[0].Is("FOREIGN") || el[0].Is("CHECK"))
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
                if (tipo.Contains("char") || tipo.Contains("text")) decl += " COLLATE NOCASE";
            }
            partes.Add(el[0].Emit() + " " + decl + " " + Lexer.Join(Sustituir(resto, 0, resto.Count)));
        }
        return "CREATE TABLE " + nombre + " (" + string.Join(", ", partes) + ") " + Lexer.Join(Sustituir(s, cierra + 1, s.Count));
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

    static string SinEsquema(string nombre)
    {
        var n = nombre.Trim();
        int p = n.LastIndexOf('.');
        if (p >= 0) n = n.Substring(p + 1);
        return n.Trim('[', ']');
    }

    bool ExisteObjeto(string nombre)
    {
        var n = SinEsquema(nombre);
        return Escalar($"SELECT (SELECT COUNT(*) FROM sqlite_master WHERE type IN ('table','view') AND name = @n COLLATE NOCASE) + (SELECT COUNT(*) FROM {Procs} WHERE nombre = @n)",
            new Dictionary<string, object> { ["@n"] = n }) is long c && c > 0;
    }

    void CrearBase(string nombre)
    {
        if (Archivo(nombre) != null) throw new SqlErr(1801, $"Database '{nombre}' already exists. Choose a different database name.");
        using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dir, nombre + ".db"), Pooling = false }.ToString());
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {Procs} (nombre TEXT PRIMARY KEY COLLATE NOCASE, parametros TEXT, cuerpo TEXT)";
        cmd.ExecuteNonQuery();
    }

    // ---------------------------------------------------------------- procedures

    /// <summary>CREATE [OR ALTER] PROCEDURE name [(] @p type [= default], ... [)] AS body — the body runs to the end of the batch.</summary>
    void GuardarProc(List<Tok> t, int i, string texto)
    {
        bool reemplazar = !t[i].Is("CREATE") || t[i + 1].Is("OR");
        while (!t[i].Is("PROC") && !t[i].Is("PROCEDURE")) i++;
        i++;
        string nombre = t[i++].Text;
        while (i + 1 < t.Count && t[i].IsOp(".")) { nombre = t[i + 1].Text; i += 2; }
        int como = i;
        while (como < t.Count && !t[como].Is("AS")) como++;
        if (como + 1 >= t.Count) throw new SqlErr(102, $"Incorrect syntax near '{nombre}'.");
        int a = i, b = como;
        if (a < b && t[a].IsOp("(") && t[b - 1].IsOp(")")) { a++; b--; }
        var parametros = new List<string>();
        foreach (var (p, q) in Lexer.SplitCommas(t, a, b))
        {
            int eq = t.FindIndex(p, q - p, x => x.IsOp("="));
            int finTipo = eq >= 0 ? eq : q;
            while (finTipo > p + 1 && (t[finTipo - 1].Is("OUTPUT") || t[finTipo - 1].Is("OUT") || t[finTipo - 1].Is("READONLY"))) finTipo--;
            string tipo = string.Concat(t.GetRange(p + 1, finTipo - p - 1).Select(x => x.Text));
            string defecto = eq >= 0 ? Lexer.Join(t.GetRange(eq + 1, q - eq - 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT"))) : "";
            parametros.Add(t[p].Text + "\t" + tipo + "\t" + defecto);
        }
        if (!reemplazar && ExisteObjeto(nombre)) throw new SqlErr(2714, $"There is already an object named '{nombre}' in the database.");
        using var cmd = Comando($"INSERT OR REPLACE INTO {Procs} (nombre, parametros, cuerpo) VALUES (@n, @p, @c)",
            new Dictionary<string, object> { ["@n"] = nombre, ["@p"] = string.Join("\n", parametros), ["@c"] = texto.Substring(t[como + 1].Pos) });
        cmd.ExecuteNonQuery();
    }

    /// <summary>`name arg, arg` or `EXEC name @p = arg, ...` written in a batch.</summary>
    void LlamarTexto(List<Tok> t, int i, int fin, Ctx x)
    {
        string nombre = t[i++].Text;
        while (i + 1 < fin && t[i].IsOp(".")) { nombre = t[i + 1].Text; i += 2; }
        var args = new List<(string, object)>();
        foreach (var (a, b) in Lexer.SplitCommas(t, i, fin))
        {
            string n = null;
            int v = a;
            if (t[a].Kind == K.Param && a + 1 < b && t[a + 1].IsOp("=")) { n = t[a].Text; v = a + 2; }
            object valor = b - v == 1 && t[v].Kind == K.Ident && !t[v].Is("NULL") ? t[v].Text // bare word: a string, as SQL Server reads it
                : Escalar("SELECT " + Lexer.Join(Sustituir(t, v, b)), x.Prms);
            args.Add((n, valor));
        }
        Llamar(nombre, args, x.Sink);
    }

    public void Llamar(string nombre, List<(string Name, object Value)> args, ISink sink)
    {
        string parametros, cuerpo;
        using (var cmd = Comando($"SELECT parametros, cuerpo FROM {Procs} WHERE nombre = @n", new Dictionary<string, object> { ["@n"] = SinEsquema(nombre) }))
        using (var r = cmd.ExecuteReader())
        {
            if (!r.Read()) throw new SqlErr(2812, $"Could not find stored procedure '{nombre}'.");
            parametros = r.GetString(0);
            cuerpo = r.GetString(1);
        }
        var decl = parametros.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
        var p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int k = 0; k < args.Count; k++)
        {
            var d = args[k].Name == null ? (k < decl.Count ? decl[k] : null)
                : decl.FirstOrDefault(z => z[0].Equals(args[k].Name, StringComparison.OrdinalIgnoreCase));
            if (d == null)
                throw args[k].Name == null ? new SqlErr(8144, $"Procedure or function {nombre} has too many arguments specified.")
                    : new SqlErr(8145, $"{args[k].Name} is not a parameter for procedure {nombre}.");
            p[d[0]] = Coercer(args[k].Value, d[1]);
        }
        foreach (var d in decl)
        {
            if (p.ContainsKey(d[0])) continue;
            if (d[2] == "") throw new SqlErr(201, $"Procedure or function '{nombre}' expects parameter '{d[0]}', which was not supplied.");
            p[d[0]] = Coercer(Escalar("SELECT " + d[2], null), d[1]);
        }
        Batch(cuerpo, p, sink, true);
        sink.ProcEnd();
    }

    static object Coercer(object v, string tipo)
    {
        if (v == null || v is DBNull) return null;
        string b = Base(tipo);
        var inv = CultureInfo.InvariantCulture;
        try
        {
            if (b.Contains("int") || b == "bit") return v is string s ? long.Parse(s.Trim(), inv) : Convert.ToInt64(v, inv);
            if (b is "float" or "real" or "decimal" or "numeric" or "money") return Convert.ToDouble(v, inv);
            if (Fechas.Clase(b) is string k) return Fechas.ABase(v, k == "date");
            if (b.Contains("char") || b.Contains("text")) return v is DateTime d ? Fechas.Texto(d, false) : Convert.ToString(v, inv);
            if (b.Contains("binary") && v is string s2) return Encoding.UTF8.GetBytes(s2);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlErr(8114, $"Error converting data type {v.GetType().Name.ToLowerInvariant()} to {b}.");
        }
        return v;
    }

    // ---------------------------------------------------------------- errors

    public static SqlErr Traducir(SqliteException e)
    {
        var m = e.Message;
        var mm = Regex.Match(m, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
        if (mm.Success) m = mm.Groups[1].Value;
        Match x;
        if ((x = Regex.Match(m, @"^no such table: (?:main\.)?(.*)$")).Success) return new SqlErr(208, $"Invalid object name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(m, @"^no such column: (.*)$")).Success) return new SqlErr(207, $"Invalid column name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(m, "near \"(.*)\": syntax error")).Success) return new SqlErr(102, $"Incorrect syntax near '{x.Groups[1].Value}'.");
        if (m.StartsWith("Conversion failed")) return new SqlErr(241, m);
        if (m.Contains("incomplete input")) return new SqlErr(102, "Incorrect syntax near the end of the statement.");
        if ((x = Regex.Match(m, @"^table (.*) already exists$")).Success) return new SqlErr(2714, $"There is already an object named '{x.Groups[1].Value.Trim('"')}' in the database.");
        if ((x = Regex.Match(m, @"^UNIQUE constraint failed: (\w+)\.")).Success)
            return new SqlErr(2627, $"Violation of PRIMARY KEY constraint 'PK_{x.Groups[1].Value}'. Cannot insert duplicate key in object 'dbo.{x.Groups[1].Value}'.", 14);
        if ((x = Regex.Match(m, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return new SqlErr(515, $"Cannot insert the value NULL into column '{x.Groups[2].Value}', table '{x.Groups[1].Value}'; column does not allow nulls.");
        return new SqlErr(50000, m);
    }
}
