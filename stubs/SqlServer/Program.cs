// This project's stand-in for SQL Server: command line (serve TDS on a local port, or run a T-SQL script into a catalog).
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SqlServerStandIn;

// Reads the options, then either runs a script file batch by batch into one Db or listens on the
// loopback port and starts a background session thread for each client.
string puerto = "14330", datos = null, clave = null, catalogo = null, script = null;
var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (int i = 0; i < args.Length; i++)
{
    string Sig() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + args[i]);
    switch (args[i])
    {
        case "--port": puerto = Sig(); break;
        case "--data": datos = Sig(); break;
        case "--password": clave = Sig(); break;
        case "--catalog": catalogo = Sig(); break;
        case "--script": script = Sig(); break;
        case "--var":
            {
                var v = Sig();
                int eq = v.IndexOf('=');
                if (eq <= 0) { Console.Error.WriteLine("--var expects NAME=VALUE"); return 2; }
                vars[v.Substring(0, eq)] = v.Substring(eq + 1);
                break;
            }
        default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
    }
}
if (datos == null || (script == null && clave == null) || (script != null && catalogo == null))
{
    Console.Error.WriteLine("usage: SqlServer --port 14330 --data <folder> --password <pwd>");
    Console.Error.WriteLine("       SqlServer --data <folder> --catalog <name> --script <file.sql> [--var NAME=VALUE ...]");
    return 2;
}
Directory.CreateDirectory(datos);

if (script != null)
{
    // sqlcmd style: batches separated by GO lines, $(NAME) variables, USE switches catalog.
    var lotes = Regex.Split(File.ReadAllText(script), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    using var db = new Db(datos, catalogo, true);
    int n = 0;
    foreach (var lote in lotes)
    {
        n++;
        try
        {
            var sql = Regex.Replace(lote, @"\$\((\w+)\)", m => vars.TryGetValue(m.Groups[1].Value, out var v) ? v
                : throw new SqlErr(0, $"'{m.Groups[1].Value}' scripting variable not defined."));
            db.Batch(sql, null, new NoSink(), false);
        }
        catch (Exception e) when (e is SqlErr || e is Microsoft.Data.Sqlite.SqliteException)
        {
            var err = e as SqlErr ?? Db.Traducir((Microsoft.Data.Sqlite.SqliteException)e);
            Console.Error.WriteLine($"Msg {err.Number}, batch {n} of {script}: {err.Message}");
            return 1;
        }
    }
    Console.WriteLine($"{script}: {n} batches run, catalog now {db.Catalog}.");
    return 0;
}

var escucha = new TcpListener(IPAddress.Loopback, int.Parse(puerto));
escucha.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{puerto}, data in {Path.GetFullPath(datos)}");
while (true)
{
    var cliente = escucha.AcceptTcpClient();
    cliente.NoDelay = true;
    new Thread(() => new Sesion(cliente, datos, clave).Correr()) { IsBackground = true }.Start();
}
