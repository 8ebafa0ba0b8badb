// This project's stand-in for SQL Server: splits T-SQL text into tokens and writes them back as SQLite text.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum K { Ident, QIdent, Str, Num, Hex, Param, Op, Raw }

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
        K.Hex => "X'" + (Text.Length % 2 == 1 ? "0" : "") + Text + "'",
        _ => Text,
    };
}

sealed class SqlErr : Exception
{
    public readonly int Number;
    public readonly byte Class;
    public SqlErr(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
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
            if (c == '/' && At(i + 1) == '*')
            {
                int depth = 0;
                do
                {
                    if (s[i] == '/' && At(i + 1) == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && At(i + 1) == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            int st = i;
            if (c == '\'' || ((c == 'N' || c == 'n') && At(i + 1) == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlErr(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'')
                    {
                        if (At(i + 1) == '\'') { sb.Append('\''); i += 2; continue; }
                        i++; break;
                    }
                    sb.Append(s[i++]);
                }
                l.Add(new Tok(K.Str, sb.ToString(), st));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlErr(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == close)
                    {
                        if (At(i + 1) == close) { sb.Append(close); i += 2; continue; }
                        i++; break;
                    }
                    sb.Append(s[i++]);
                }
                l.Add(new Tok(K.QIdent, sb.ToString(), st));
            }
            else if (c == '0' && (At(i + 1) == 'x' || At(i + 1) == 'X'))
            {
                i += 2;
                while (i < n && Uri.IsHexDigit(s[i])) i++;
                l.Add(new Tok(K.Hex, s.Substring(st + 2, i - st - 2), st));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                while (i < n && char.IsDigit(s[i])) i++;
                if (At(i) == '.') { i++; while (i < n && char.IsDigit(s[i])) i++; }
                if ((At(i) == 'e' || At(i) == 'E') && (char.IsDigit(At(i + 1)) || ((At(i + 1) == '-' || At(i + 1) == '+') && char.IsDigit(At(i + 2)))))
                {
                    i += 2;
                    while (i < n && char.IsDigit(s[i])) i++;
                }
                l.Add(new Tok(K.Num, s.Substring(st, i - st), st));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                l.Add(new Tok(c == '@' ? K.Param : K.Ident, s.Substring(st, i - st), st));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>") { l.Add(new Tok(K.Op, two, st)); i += 2; }
                else { l.Add(new Tok(K.Op, c.ToString(), st)); i++; }
            }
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
    static readonly string[] Formatos =
    {
        "yyyy-M-d", "yyyy-M-d H:mm", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm:ss.FFFFFFF", "yyyy-M-d'T'H:mm:ss", "yyyy-M-d'T'H:mm:ss.FFFFFFF",
        "yyyyMMdd", "yyyyMMdd H:mm:ss", "yyyy/M/d", "yyyy/M/d H:mm:ss",
        "d-M-yyyy", "d-M-yyyy H:mm", "d-M-yyyy H:mm:ss", "d-M-yyyy H:mm:ss.FFFFFFF", "d-M-yyyy h:mm:ss tt",
        "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm:ss.FFFFFFF", "M/d/yyyy h:mm tt", "M/d/yyyy h:mm:ss tt",
        "d/M/yyyy", "d/M/yyyy H:mm:ss", "d.M.yyyy", "d.M.yyyy H:mm:ss",
    };

    public static bool TryParse(object v, out DateTime d)
    {
        d = default;
        if (v is DateTime dt) { d = dt; return true; }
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
        return b == "date" ? "date" : b is "datetime" or "datetime2" or "smalldatetime" ? "datetime" : null;
    }
}
