// This project's stand-in for SQL Server: splits T-SQL text into tokens and writes them back as SQLite text.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Splits T-SQL text into tokens that keep their source offset and writes them back as SQLite text.
/// Also matches parentheses, splits ranges at commas, and converts date strings to the stored ISO
/// form that tsdate and tsdatetime return.
/// </summary>
enum K { Ident, QIdent, Str, Num, Param, Op, Raw }

sealed class Tok
{
    public K Kind;
    public string Text;
    public int Pos;
    public Tok(K kind, string text, int pos = -1) { Kind = kind; Text = text; Pos = pos; }
    public string Up => Kind == K.Ident ? Text.ToUpperInvariant() : null;
    public bool Is(string kw) => Kind == K.Ident && string.Equals(Text, kw, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => Kind == K.Op && Text == op;
    public bool IsName => Kind == K.Ident || Kind == K.QIdent;

    public string Emit() => Kind switch
    {
        K.QIdent => Text.Contains(']') ? "\"" + Text.Replace("\"", "\"\"") + "\"" : "[" + Text + "]",
        K.Str => "'" + Text.Replace("'", "''") + "'",
        K.Num => Text.EndsWith('.') ? Text + "0" : Text,
        _ => Text,
    };
}

sealed class SqlErr : Exception
{
    public readonly int Number;
    public SqlErr(int number, string message) : base(message) { Number = number; }
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        char At(int k) => k < n ? s[k] : '\0';
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
            int st = i;
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (s[i] == '\'')
                    {
                        if (At(i + 1) == '\'') { sb.Append('\''); i += 2; continue; }
                        i++; break;
                    }
                    sb.Append(s[i++]);
                }
                l.Add(new Tok(K.Str, sb.ToString(), st));
            }
            else if (c == '[')
            {
                char close = ']';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (s[i] == close)
                    {
                        if (At(i + 1) == close) { sb.Append(close); i += 2; continue; }
                        i++; break;
                    }
                    sb.Append(s[i++]);
                }
                l.Add(new Tok(K.QIdent, sb.ToString(), st));
            }
            else if (char.IsDigit(c))
            {
                while (i < n && char.IsDigit(s[i])) i++;
                if (At(i) == '.') { i++; while (i < n && char.IsDigit(s[i])) i++; }
                l.Add(new Tok(K.Num, s.Substring(st, i - st), st));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                l.Add(new Tok(c == '@' ? K.Param : K.Ident, s.Substring(st, i - st), st));
            }
            else { l.Add(new Tok(K.Op, c.ToString(), st)); i++; }
        }
        return l;
    }

    /// <summary>Index of the ')' that closes the '(' at open.</summary>
    public static int Match(List<Tok> t, int open)
    {
        int depth = 0;
        for (int j = open; j < t.Count; j++)
        {
            if (t[j].IsOp("(")) depth++;
            else if (t[j].IsOp(")") && --depth == 0) return j;
        }
        throw new SqlErr(102, "Incorrect syntax near '('.");
    }

    /// <summary>Splits t[from..to) at the commas outside parentheses; returns (start, end) pairs.</summary>
    public static List<(int, int)> SplitCommas(List<Tok> t, int from, int to)
    {
        var r = new List<(int, int)>();
        int depth = 0, st = from;
        for (int j = from; j < to; j++)
        {
            if (t[j].IsOp("(")) depth++;
            else if (t[j].IsOp(")")) depth--;
            else if (depth == 0 && t[j].IsOp(",")) { r.Add((st, j)); st = j + 1; }
        }
        if (to > st) r.Add((st, to));
        return r;
    }

    public static string Join(IEnumerable<Tok> t) => string.Join(" ", t.Select(x => x.Emit()));
}

/// <summary>Dates as SQL Server reads them from strings, kept in SQLite as ISO text.</summary>
static class Fechas
{
    /// <summary>
    /// Dates are read only in these invariant forms, regardless of the session language or
    /// DATEFORMAT that SQL Server would apply.
    /// </summary>
    static readonly string[] Formatos =
    {
        "yyyy-M-d", "yyyy-M-d H:mm:ss.FFFFFFF",
        "d-M-yyyy", "d-M-yyyy H:mm:ss",
        "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt",
    };

    public static bool TryParse(object v, out DateTime d)
    {
        d = default;
        return v is string s && DateTime.TryParseExact(s.Trim(), Formatos, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d);
    }

    public static string Texto(DateTime d, bool soloFecha) =>
        d.ToString(soloFecha ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>The SQLite functions tsdate/tsdatetime: any accepted form to the stored form.</summary>
    public static object ABase(object v, bool soloFecha)
    {
        if (v == null || v is DBNull) return null;
        if (!TryParse(v, out var d)) throw new SqlErr(241, "Conversion failed when converting date and/or time from character string.");
        return Texto(d, soloFecha);
    }

    /// <summary>"date" or "datetime" for a declared date type, else null.</summary>
    public static string Clase(string declarado)
    {
        string b = Db.Base(declarado);
        return b == "date" ? "date" : b is "datetime" ? "datetime" : null;
    }
}
