// This project's stand-in for SQL Server: the TDS 7.4 side (PRELOGIN, LOGIN7, SQL batches, RPC) for one client connection.
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Tokens of one response, written as TDS and sent in packets at the end.</summary>
sealed class Tokens : ISink
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream m = new();
    readonly BinaryWriter w;
    long ultimoDone = -1;
    public Tokens() { w = new BinaryWriter(m, Encoding.Unicode); }
    public byte[] Bytes => m.ToArray();

    void BVarchar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarchar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    void ConLargo(byte token, Action cuerpo)
    {
        w.Write(token);
        long p = m.Position;
        w.Write((ushort)0);
        cuerpo();
        long fin = m.Position;
        m.Position = p;
        w.Write((ushort)(fin - p - 2));
        m.Position = fin;
    }

    public void EnvChange(byte tipo, string nuevo, string viejo) => ConLargo(0xE3, () => { w.Write(tipo); BVarchar(nuevo); BVarchar(viejo); });
    public void EnvCollation() => ConLargo(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });

    public void LoginAck() => ConLargo(0xAD, () =>
    {
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarchar("Microsoft SQL Server");
        w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
    });

    public void Error(int numero, byte clase, string mensaje) => ConLargo(0xAA, () =>
    {
        w.Write(numero);
        w.Write((byte)1);
        w.Write(clase);
        UsVarchar(mensaje);
        BVarchar("SqlServerStandIn");
        BVarchar("");
        w.Write(1);
    });

    public void DoneTok(byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token);
        ultimoDone = m.Position;
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    /// <summary>Ends the response: the last DONE loses its MORE bit (or a final DONE is added).</summary>
    public void Fin()
    {
        if (ultimoDone < 0) { DoneTok(0xFD, 0, 0, 0); return; }
        long fin = m.Position;
        m.Position = ultimoDone;
        int st = m.ReadByte() | (m.ReadByte() << 8);
        m.Position = ultimoDone;
        w.Write((ushort)(st & ~1));
        m.Position = fin;
    }

    public void Done(byte curCmd, long count, bool hasCount, bool inProc) =>
        DoneTok(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(0x01 | (hasCount ? 0x10 : 0)), curCmd, count);

    public void ProcEnd()
    {
        w.Write((byte)0x79);
        w.Write(0);
        DoneTok(0xFE, 0x01, 0xE0, 0);
    }

    public void Rows(List<Col> cols, List<object[]> rows)
    {
        w.Write((byte)0x81);
        w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            w.Write(0u);
            // Every column is described as nullable with unknown updatability, whatever its
            // definition; SQL Server reports each column's own nullability.
            w.Write((ushort)0x0009); // nullable, updatability unknown
            switch (c.Type)
            {
                case T.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                // Decimal columns always declare the 17-byte length. SQL Server sizes DECIMALN by
                // precision, as 5, 9, 13 or 17 bytes.
                case T.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write(c.Prec); w.Write(c.Scale); break;
                case T.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                // Every nvarchar column is described as nvarchar(max) with PLP values, even where
                // SQL Server would send a sized nvarchar with a plain length prefix.
                case T.NVarChar: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
                case T.VarBinary: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
            }
            BVarchar(c.Name);
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) Valor(cols[i], row[i]);
        }
    }

    void Valor(Col c, object v)
    {
        if (v == null)
        {
            if (c.Type is T.NVarChar or T.VarBinary) w.Write(ulong.MaxValue);
            else w.Write((byte)0);
            return;
        }
        switch (c.Type)
        {
            case T.Int: w.Write((byte)4); w.Write((int)v); break;
            case T.Decimal:
                {
                    var d = (decimal)v;
                    var n = new BigInteger(Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale)));
                    var b = new byte[16];
                    n.ToByteArray(true, false).CopyTo(b, 0);
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(b);
                    break;
                }
            case T.DateTime:
                {
                    var d = (DateTime)v;
                    int dias = (d.Date - new DateTime(1900, 1, 1)).Days;
                    uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) { dias++; ticks = 0; }
                    w.Write((byte)8); w.Write(dias); w.Write(ticks);
                    break;
                }
            default:
                {
                    var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); }
                    w.Write(0u);
                    break;
                }
        }
    }
}

sealed class Sesion
{
    readonly TcpClient cliente;
    readonly NetworkStream red;
    readonly string datos, clave;
    Db db;
    int tamPaquete = 4096;

    public Sesion(TcpClient cliente, string datos, string clave)
    {
        this.cliente = cliente;
        red = cliente.GetStream();
        this.datos = datos;
        this.clave = clave;
    }

    public void Correr()
    {
        try
        {
            while (true)
            {
                var (tipo, p) = Leer();
                if (p == null) break;
                // Only PRELOGIN, LOGIN7, SQL batch and RPC packets get a reply. Attention (0x06)
                // and transaction manager (0x0E) requests are read and dropped, while SQL Server
                // acknowledges an attention with a DONE carrying the attention bit.
                switch (tipo)
                {
                    case 0x12: Enviar(PreLogin()); break;
                    case 0x10: if (!Login(p)) return; break;
                    case 0x01:
                    case 0x03:
                        Enviar(Pedido(tipo, p));
                        break;
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            db?.Dispose();
            cliente.Close();
        }
    }

    (byte, byte[]) Leer()
    {
        var todo = new MemoryStream();
        byte tipo = 0;
        bool primero = true;
        var h = new byte[8];
        while (true)
        {
            if (!Exacto(h, 8)) return (0, null);
            if (primero) { tipo = h[0]; primero = false; }
            int largo = (h[2] << 8) | h[3];
            var cuerpo = new byte[largo - 8];
            if (!Exacto(cuerpo, cuerpo.Length)) return (0, null);
            todo.Write(cuerpo);
            if ((h[1] & 1) != 0) return (tipo, todo.ToArray());
        }
    }

    bool Exacto(byte[] b, int n)
    {
        int k = 0;
        while (k < n)
        {
            int r = red.Read(b, k, n - k);
            if (r <= 0) return false;
            k += r;
        }
        return true;
    }

    void Enviar(byte[] datos)
    {
        int max = tamPaquete - 8, id = 1, off = 0;
        var salida = new MemoryStream();
        do
        {
            int n = Math.Min(max, datos.Length - off);
            bool ultimo = off + n >= datos.Length;
            salida.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, (byte)id++, 0 });
            salida.Write(datos, off, n);
            off += n;
        } while (off < datos.Length);
        red.Write(salida.ToArray());
    }

    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP (no TLS), INSTOPT, THREADID, MARS off
        var opciones = new (byte, byte[])[] { (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
        var m = new MemoryStream();
        int off = opciones.Length * 5 + 1;
        foreach (var (k, v) in opciones)
        {
            m.Write(new byte[] { k, (byte)(off >> 8), (byte)off, (byte)(v.Length >> 8), (byte)v.Length });
            off += v.Length;
        }
        m.WriteByte(0xFF);
        foreach (var (_, v) in opciones) m.Write(v);
        return m.ToArray();
    }

    bool Login(byte[] p)
    {
        string Cadena(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        int pedido = BitConverter.ToInt32(p, 8);
        string usuario = Cadena(40);
        var cp = new byte[BitConverter.ToUInt16(p, 46) * 2];
        Array.Copy(p, BitConverter.ToUInt16(p, 44), cp, 0, cp.Length);
        for (int i = 0; i < cp.Length; i++) { int x = cp[i] ^ 0xA5; cp[i] = (byte)(((x << 4) & 0xF0) | (x >> 4)); }
        string pass = Encoding.Unicode.GetString(cp);
        string catalogo = Cadena(68);

        var t = new Tokens();
        // Only the password is compared, and the user name is used only in the message. SQL Server
        // authenticates the login name and password together.
        if (pass != clave)
        {
            t.Error(18456, 14, $"Login failed for user '{usuario}'.");
            t.DoneTok(0xFD, 0x02, 0, 0);
            Enviar(t.Bytes);
            return false;
        }
        try { db = new Db(datos, catalogo, false); }
        catch (SqlErr)
        {
            t.Error(4060, 11, $"Cannot open database \"{catalogo}\" requested by the login. The login failed.");
            t.DoneTok(0xFD, 0x02, 0, 0);
            Enviar(t.Bytes);
            return false;
        }
        if (pedido >= 512 && pedido <= 32767) tamPaquete = pedido;
        t.EnvChange(1, db.Catalog, "master");
        t.EnvCollation();
        t.EnvChange(4, tamPaquete.ToString(CultureInfo.InvariantCulture), "4096");
        t.LoginAck();
        t.DoneTok(0xFD, 0, 0, 0);
        Enviar(t.Bytes);
        return true;
    }

    byte[] Pedido(byte tipo, byte[] p)
    {
        var t = new Tokens();
        bool rpc = tipo == 0x03;
        try
        {
            int pos = BitConverter.ToInt32(p, 0); // ALL_HEADERS
            if (!rpc) db.Batch(Encoding.Unicode.GetString(p, pos, p.Length - pos), null, t, false);
            else Rpc(p, pos, t);
        }
        catch (Exception e)
        {
            var err = e as SqlErr ?? (e is Microsoft.Data.Sqlite.SqliteException se ? Db.Traducir(se) : new SqlErr(50000, e.Message));
            t.Error(err.Number, 16, err.Message);
            t.DoneTok(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
        }
        t.Fin();
        return t.Bytes;
    }

    void Rpc(byte[] p, int pos, Tokens t)
    {
        var r = new Lector(p, pos);
        // The name form of a procedure and ids other than sp_executesql are not told apart: the
        // first two values are skipped as they stand, unlike SQL Server.
        r.U16(); r.U16(); // 0xFFFF and procedure id 10: sp_executesql
        r.U16(); // option flags
        var args = new List<(string Name, object Value)>();
        while (!r.Fin && p[r.Pos] != 0x80 && p[r.Pos] != 0xFF)
        {
            string n = r.Texto(r.U8());
            r.U8(); // status flags
            var ti = r.TipoInfo();
            args.Add((n, r.Valor(ti)));
        }
        var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 2; i < args.Count; i++) prms[args[i].Name] = args[i].Value;
        db.Batch((string)args[0].Value, prms, t, true);
        t.ProcEnd();
    }
}

/// <summary>Reads RPC parameters: TYPE_INFO and values.</summary>
sealed class Lector
{
    readonly byte[] p;
    public int Pos;
    public Lector(byte[] p, int pos) { this.p = p; Pos = pos; }
    public bool Fin => Pos >= p.Length;
    public byte U8() => p[Pos++];
    public int U16() { int v = BitConverter.ToUInt16(p, Pos); Pos += 2; return v; }
    public string Texto(int chars) { var s = Encoding.Unicode.GetString(p, Pos, chars * 2); Pos += chars * 2; return s; }
    byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(p, Pos, b, 0, n); Pos += n; return b; }

    public sealed class TI { public byte Tipo; }

    public TI TipoInfo()
    {
        var ti = new TI { Tipo = U8() };
        switch (ti.Tipo)
        {
            case 0x26: case 0x6F: U8(); break;
            case 0xA5: U16(); break;
            case 0xE7: U16(); Pos += 5; break;
        }
        return ti;
    }

    public object Valor(TI ti)
    {
        byte[] b;
        switch (ti.Tipo)
        {
            case 0xA5: case 0xE7:
                {
                    int n = U16();
                    if (n == 0xFFFF) return null;
                    b = Bytes(n);
                }
                break;
            default:
                {
                    int n = U8();
                    if (n == 0) return null;
                    b = Bytes(n);
                    break;
                }
        }
        switch (ti.Tipo)
        {
            case 0x26: return BitConverter.ToInt32(b);
            case 0x6F: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
            case 0xE7: return Encoding.Unicode.GetString(b);
            case 0xA5: return b;
        }
        throw new SqlErr(8016, $"The RPC parameter type 0x{ti.Tipo:X2} is not supported by the stand-in.");
    }
}
