// This project's stand-in for the SII's web services: a small HTTP server on 127.0.0.1 that answers the program's SII calls from what it was sent.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

static class Program
{
    const string SiiNs = "http://www.sii.cl/XMLSchema";
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
    const string RrNs = "http://ws.registroreclamodte.diii.sdi.sii.cl";
    const string DsNs = "http://www.w3.org/2000/09/xmldsig#";

    class Upload { public long TrackId; public string RutCompany, Estado, Glosa; public List<Count> Counts = new List<Count>(); }
    class Count { public string Tipo; public int Informados, Aceptados, Rechazados, Reparos; }
    class Evento { public string Cod, Rut, Dv, Fecha; }
    record Reply(int Code, string Type, byte[] Body, string Note);

    static readonly Dictionary<string, string> Acciones = new Dictionary<string, string>
    {
        ["ACD"] = "Acepta Contenido del Documento",
        ["RCD"] = "Reclamo al Contenido del Documento",
        ["ERM"] = "Otorga Recibo de Mercaderías o Servicios",
        ["RFP"] = "Reclamo por Falta Parcial de Mercaderías",
        ["RFT"] = "Reclamo por Falta Total de Mercaderías",
    };

    // Everything the stand-in holds, guarded by Gate.
    static readonly object Gate = new object();
    static readonly HashSet<string> Seeds = new HashSet<string>();                         // issued and not yet used
    static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();   // token -> holder's RUT "11111111-1"
    static readonly Dictionary<long, Upload> Uploads = new Dictionary<long, Upload>();
    static readonly Dictionary<string, DateTime> Recibidos = new Dictionary<string, DateTime>(); // "rut|tipo|folio" -> reception time
    static readonly Dictionary<string, List<Evento>> Eventos = new Dictionary<string, List<Evento>>();
    static readonly Random Rng = new Random();
    static byte[] Contribuyentes = new byte[0];
    static long NextTrackId;
    static int Atenciones;

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int port = 8090;
        for (int i = 0; i < args.Length; i += 2)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[i + 1]);
            else if (args[i] == "--contribuyentes" && i + 1 < args.Length) Contribuyentes = ToLatin1(File.ReadAllBytes(args[i + 1]));
            else { Console.Error.WriteLine("usage: SII --port 8090 --contribuyentes <file.csv>"); return 2; }
        }
        NextTrackId = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 1000000000; // different after a restart
        var listener = new HttpListener();
        // This stub serves plain HTTP on the loopback address, while the SII's services are
        // reached over HTTPS.
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("SII stand-in listening on http://127.0.0.1:" + port + "/");
        while (true)
        {
            var ctx = listener.GetContext();
            Task.Run(() => Serve(ctx));
        }
    }

    static void Serve(HttpListenerContext ctx)
    {
        var rq = ctx.Request;
        string path = rq.Url.AbsolutePath.TrimStart('/');
        Reply r;
        try
        {
            var ms = new MemoryStream();
            rq.InputStream.CopyTo(ms);
            string token = CookieToken(rq.Headers["Cookie"]);
            lock (Gate) r = Route((rq.HttpMethod + " " + path).ToLowerInvariant(), rq.ContentType, ms.ToArray(), token);
        }
        catch (Exception e) { r = Fault("soap:Client", e.Message, "error: " + e.Message); }
        try
        {
            ctx.Response.StatusCode = r.Code;
            ctx.Response.ContentType = r.Type;
            ctx.Response.ContentLength64 = r.Body.Length;
            ctx.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
            ctx.Response.Close();
        }
        catch (Exception e) { r = r with { Note = r.Note + " (reply not sent: " + e.Message + ")" }; }
        Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {rq.HttpMethod} /{path} -> {r.Code} {r.Note}");
    }

    static Reply Route(string call, string ctype, byte[] req, string token)
    {
        switch (call)
        {
            case "post dtews/crseed.jws": return GetSeed();
            case "post dtews/gettokenfromseed.jws": return GetToken(req);
            case "post cgi_dte/upl/dteupload": return DteUpload(Multipart(ctype, req), token);
            case "post dtews/queryestup.jws": return QueryEstUp(req, token);
            case "post recursos/v1/boleta.electronica.envio": return Boleta(Multipart(ctype, req), token);
            case "post wsregistroreclamodte/registroreclamodteservice": return Reclamo(req, token);
            case "get cvc_cgi/dte/ce_empresas_dwnld":
                if (token == null || !Tokens.ContainsKey(token)) return Text(401, "No autorizado: token invalido", "token invalido");
                return new Reply(200, "text/plain; charset=ISO-8859-1", Contribuyentes, Contribuyentes.Length + " bytes");
            default: return Text(404, "Not found", "unknown path");
        }
    }

    // 1. Seed
    static Reply GetSeed()
    {
        string seed;
        do seed = Rng.NextInt64(100000000000, 1000000000000).ToString(CultureInfo.InvariantCulture); while (!Seeds.Add(seed));
        string inner = $"<SII:RESPUESTA xmlns:SII=\"{SiiNs}\"><SII:RESP_BODY><SEMILLA>{seed}</SEMILLA></SII:RESP_BODY><SII:RESP_HDR><ESTADO>00</ESTADO></SII:RESP_HDR></SII:RESPUESTA>";
        return Soap($"<getSeedResponse><getSeedReturn>{Esc(inner)}</getSeedReturn></getSeedResponse>", "seed " + seed);
    }

    // 2. Token from a signed seed
    static Reply GetToken(byte[] req)
    {
        var op = SoapOp(req);
        var doc = new XmlDocument { PreserveWhitespace = true };
        try { doc.LoadXml(Child(op, "pszXml")?.InnerText ?? ""); }
        catch { return TokenReply("11", "Error: el XML firmado no es valido", null); }
        string seed = Desc(doc.DocumentElement, "Semilla");
        if (seed == null || !Seeds.Contains(seed)) return TokenReply("10", "Error: semilla no existe o ya fue usada", null);
        var (ok, cert) = Verify(doc, doc.DocumentElement, "");
        if (!ok || cert == null) return TokenReply("11", "Error: firma no valida", null);
        string rut = CertRut(cert);
        if (rut == null) return TokenReply("11", "Error: el certificado no tiene RUT", null);
        Seeds.Remove(seed);
        const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        string token;
        do token = new string(Enumerable.Range(0, 13).Select(_ => abc[Rng.Next(abc.Length)]).ToArray()); while (Tokens.ContainsKey(token));
        // Tokens issued here stay valid until the process stops; the SII's tokens expire after a
        // while, which this stub never reproduces.
        Tokens[token] = rut;
        return TokenReply("00", "Token Creado", token, rut);
    }

    static Reply TokenReply(string estado, string glosa, string token, string rut = null)
    {
        string body = token == null ? "" : $"<SII:RESP_BODY><TOKEN>{token}</TOKEN></SII:RESP_BODY>";
        string inner = $"<SII:RESPUESTA xmlns:SII=\"{SiiNs}\">{body}<SII:RESP_HDR><ESTADO>{estado}</ESTADO><GLOSA>{Esc(glosa)}</GLOSA></SII:RESP_HDR></SII:RESPUESTA>";
        return Soap($"<getTokenResponse><getTokenReturn>{Esc(inner)}</getTokenReturn></getTokenResponse>",
            "ESTADO " + estado + (token == null ? " " + glosa : " token " + token + " for " + rut));
    }

    // 3. Envelope upload
    static Reply DteUpload(Dictionary<string, (string File, byte[] Data)> f, string token)
    {
        var now = DateTime.Now;
        f.TryGetValue("archivo", out var a);
        string head = $"<?xml version=\"1.0\"?><RECEPCIONDTE><RUTSENDER>{Esc(Field(f, "rutSender"))}-{Esc(Field(f, "dvSender"))}</RUTSENDER>" +
                      $"<RUTCOMPANY>{Esc(Field(f, "rutCompany"))}-{Esc(Field(f, "dvCompany"))}</RUTCOMPANY><FILE>{Esc(a.File ?? "")}</FILE><TIMESTAMP>{now:yyyy-MM-dd HH:mm:ss}</TIMESTAMP>";
        if (token == null || !Tokens.ContainsKey(token))
            return new Reply(200, "text/xml", Encoding.UTF8.GetBytes(head + "<STATUS>5</STATUS></RECEPCIONDTE>"), "STATUS 5 (token)");
        if (!LooksLikeXml(a.Data))
            return new Reply(200, "text/xml", Encoding.UTF8.GetBytes(head + "<STATUS>7</STATUS></RECEPCIONDTE>"), "STATUS 7 (not XML)");
        var up = Receive(a.Data, Field(f, "rutCompany"), Field(f, "dvCompany"), now);
        return new Reply(200, "text/xml", Encoding.UTF8.GetBytes(head + $"<STATUS>0</STATUS><TRACKID>{up.TrackId}</TRACKID></RECEPCIONDTE>"),
            $"STATUS 0 TRACKID {up.TrackId} {up.Estado} {up.Glosa}");
    }

    // 5. Boleta upload (JSON)
    static Reply Boleta(Dictionary<string, (string File, byte[] Data)> f, string token)
    {
        if (token == null || !Tokens.ContainsKey(token))
            return Json(401, new { estado = "401", trackid = -1 }, "401 (token)");
        var now = DateTime.Now;
        f.TryGetValue("archivo", out var a);
        var up = Receive(a.Data ?? new byte[0], Field(f, "rutCompany"), Field(f, "dvCompany"), now);
        string estado = up.Estado == "RSC" ? "RSC" : "REC";
        return Json(200, new
        {
            rut_emisor = Field(f, "rutCompany") + "-" + Field(f, "dvCompany"),
            rut_envia = Field(f, "rutSender") + "-" + Field(f, "dvSender"),
            trackid = up.TrackId,
            fecha_recepcion = now.ToString("yyyy-MM-dd HH:mm:ss"),
            estado,
            file = a.File ?? ""
        }, $"trackid {up.TrackId} {estado} ({up.Estado} {up.Glosa})");
    }

    // Keeps an upload and works out its status from the envelope; records the reception of each accepted document.
    static Upload Receive(byte[] data, string rutCompany, string dvCompany, DateTime now)
    {
        var up = new Upload { TrackId = NextTrackId++, RutCompany = RutNum(rutCompany) };
        Uploads[up.TrackId] = up;
        (up.Estado, up.Glosa) = ("RSC", "Rechazado por Error en Schema");
        var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        try { doc.Load(new MemoryStream(data)); } catch { return up; }
        var root = doc.DocumentElement;
        string setName = root.LocalName == "EnvioDTE" || root.LocalName == "EnvioBOLETA" ? "SetDTE"
                       : root.LocalName == "ConsumoFolios" ? "DocumentoConsumoFolios" : null;
        var set = setName == null ? null : Child(root, setName);
        var caratula = set == null ? null : Child(set, "Caratula");
        var dtes = set == null ? new List<XmlElement>() : set.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "DTE" || e.LocalName == "Resumen").ToList();
        // Schema rejection here covers only a missing Caratula or a SetDTE without DTE elements;
        // the SII validates the whole envelope against its XML schemas, which this stub does not.
        if (caratula == null || (setName == "SetDTE" && dtes.Count == 0)) return up;
        string id = set.GetAttribute("ID");
        if (id == "" || !Verify(doc, root, "#" + id).Ok) { (up.Estado, up.Glosa) = ("RFR", "Rechazado por Error en Firma"); return up; }
        if (RutFull(Child(caratula, "RutEmisor")?.InnerText) != RutFull(rutCompany + "-" + dvCompany))
        { (up.Estado, up.Glosa) = ("RCT", "Rechazado por Error en Caratula"); return up; }
        // Each document (a report's Resumen by type) is rejected when its MntTotal is negative, and accepted with
        // repairs when its VAT (IVA, a Resumen's MntIva) differs from MntNeto at TasaIVA (19 when absent), rounded.
        foreach (var dte in dtes)
        {
            bool esDte = dte.LocalName == "DTE";
            string tipo = Num(Desc(dte, esDte ? "TipoDTE" : "TipoDocumento")), folio = Num(Desc(dte, "Folio")), rut = RutNum(Desc(dte, "RUTEmisor"));
            bool rechazado = Monto(dte, "MntTotal") < 0;
            bool reparo = Monto(dte, "MntNeto") is decimal neto && Monto(dte, esDte ? "IVA" : "MntIva") is decimal iva
                          && iva != Math.Round(neto * (Monto(dte, "TasaIVA") ?? 19) / 100, MidpointRounding.AwayFromZero);
            var c = up.Counts.FirstOrDefault(x => x.Tipo == tipo);
            if (c == null) up.Counts.Add(c = new Count { Tipo = tipo });
            c.Informados++;
            if (rechazado) { c.Rechazados++; continue; }
            c.Aceptados++;
            if (reparo) c.Reparos++;
            if (esDte) Recibidos.TryAdd(rut + "|" + tipo + "|" + folio, now); // first reception wins
        }
        (up.Estado, up.Glosa) = ("EPR", "Envio Procesado");
        return up;
    }

    // 4. Upload status
    static Reply QueryEstUp(byte[] req, string cookieToken)
    {
        var op = SoapOp(req);
        string rut = Child(op, "RutCompania")?.InnerText.Trim(), trackText = Child(op, "TrackId")?.InnerText.Trim() ?? "";
        string token = Child(op, "Token")?.InnerText.Trim();
        if (string.IsNullOrEmpty(token)) token = cookieToken;
        string hdr = $"<TRACKID>{Esc(trackText)}</TRACKID>", body = "";
        string estado, glosa;
        if (token == null) (estado, glosa) = ("001", "Error de cookie: falta el token");
        else if (token == "") (estado, glosa) = ("003", "Token no existe");
        else if (!Tokens.ContainsKey(token)) (estado, glosa) = ("002", "Token Inactivo");
        else if (!long.TryParse(trackText, out long track) || !Uploads.TryGetValue(track, out var up)) (estado, glosa) = ("-11", "Error: TrackId no existe");
        else if (RutNum(rut) != up.RutCompany) (estado, glosa) = ("-3", "Error: RUT de la empresa no autorizado para este TrackId");
        else
        {
            (estado, glosa) = (up.Estado, up.Glosa);
            body = string.Concat(up.Counts.Select(c => $"<TIPO_DOCTO>{c.Tipo}</TIPO_DOCTO><INFORMADOS>{c.Informados}</INFORMADOS><ACEPTADOS>{c.Aceptados}</ACEPTADOS><RECHAZADOS>{c.Rechazados}</RECHAZADOS><REPAROS>{c.Reparos}</REPAROS>"));
            if (body != "") body = "<SII:RESP_BODY>" + body + "</SII:RESP_BODY>";
        }
        hdr += $"<ESTADO>{estado}</ESTADO><GLOSA>{Esc(glosa)}</GLOSA><NUM_ATENCION>{++Atenciones} ( {DateTime.Now:yyyy/MM/dd HH:mm:ss})</NUM_ATENCION>";
        string inner = $"<SII:RESPUESTA xmlns:SII=\"{SiiNs}\"><SII:RESP_HDR>{hdr}</SII:RESP_HDR>{body}</SII:RESPUESTA>";
        return Soap($"<getEstUpResponse><getEstUpReturn>{Esc(inner)}</getEstUpReturn></getEstUpResponse>", $"TrackId {trackText} ESTADO {estado}");
    }

    // 6. registroreclamodte service
    static Reply Reclamo(byte[] req, string token)
    {
        var op = SoapOp(req);
        if (token == null || !Tokens.TryGetValue(token, out string holder))
            return Fault("soap:Server", "No se ha podido autenticar, token invalido", "token invalido");
        string key = RutNum(Child(op, "rutEmisor")?.InnerText) + "|" + Num(Child(op, "tipoDoc")?.InnerText) + "|" + Num(Child(op, "folio")?.InnerText);
        string Resp(string inner) => $"<ns2:{op.LocalName}Response xmlns:ns2=\"{RrNs}\"><return>{inner}</return></ns2:{op.LocalName}Response>";
        switch (op.LocalName)
        {
            case "ingresarAceptacionReclamoDoc":
                string accion = Child(op, "accionDoc")?.InnerText.Trim() ?? "";
                if (!Acciones.ContainsKey(accion))
                    return Soap(Resp("<codResp>2</codResp><descResp>Accion no valida</descResp>"), key + " " + accion + " codResp 2");
                if (!Eventos.TryGetValue(key, out var list)) Eventos[key] = list = new List<Evento>();
                string[] h = holder.Split('-');
                list.Add(new Evento { Cod = accion, Rut = h[0], Dv = h.Length > 1 ? h[1] : "", Fecha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                return Soap(Resp("<codResp>0</codResp><descResp>Accion Completada OK</descResp>"), key + " " + accion + " codResp 0");
            case "listarEventosHistDoc":
                if (!Eventos.TryGetValue(key, out var evs))
                    return Soap(Resp("<codResp>16</codResp><descResp>No existen eventos asociados al documento</descResp>"), key + " codResp 16");
                string items = string.Concat(evs.Select(e => $"<listaEventosDoc><codEvento>{e.Cod}</codEvento><descEvento>{Esc(Acciones[e.Cod])}</descEvento>" +
                    $"<rutResponsable>{e.Rut}</rutResponsable><dvResponsable>{e.Dv}</dvResponsable><fechaEvento>{e.Fecha}</fechaEvento></listaEventosDoc>"));
                return Soap(Resp("<codResp>15</codResp><descResp>Listado de eventos del documento</descResp>" + items), key + " codResp 15, " + evs.Count + " event(s)");
            case "consultarFechaRecepcionSii":
                string fecha = Recibidos.TryGetValue(key, out var t) ? t.ToString("dd-MM-yyyy HH:mm:ss") : "";
                return Soap(Resp(fecha), key + " '" + fecha + "'");
            default:
                return Fault("soap:Client", "Operacion desconocida: " + op.LocalName, "unknown operation " + op.LocalName);
        }
    }

    // Checks the enveloped XMLDSig that is a child of 'parent' and references 'uri'; gives the signer's certificate when KeyInfo holds one.
    static (bool Ok, X509Certificate2 Cert) Verify(XmlDocument doc, XmlElement parent, string uri)
    {
        foreach (var sig in parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Signature" && e.NamespaceURI == DsNs))
        {
            try
            {
                var sx = new SignedXml(doc);
                sx.LoadXml(sig);
                if (!sx.SignedInfo.References.Cast<Reference>().Any(r => r.Uri == uri)) continue;
                var x = sx.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates?.Cast<X509Certificate>() ?? new X509Certificate[0]).FirstOrDefault();
                var cert = x == null ? null : x as X509Certificate2 ?? new X509Certificate2(x);
                // Passing true checks the signature only, so the certificate's validity period and
                // chain are not examined here, whereas the SII requires a valid signing
                // certificate.
                if (cert != null ? sx.CheckSignature(cert, true) : sx.CheckSignature()) return (true, cert);
            }
            catch (Exception) { }
        }
        return (false, null);
    }

    // Holder's RUT: SAN otherName 1.3.6.1.4.1.8321.1, else the subject's SERIALNUMBER.
    static string CertRut(X509Certificate2 cert)
    {
        foreach (var ext in cert.Extensions)
        {
            if (ext.Oid?.Value != "2.5.29.17") continue;
            try
            {
                var names = new AsnReader(ext.RawData, AsnEncodingRules.DER).ReadSequence();
                while (names.HasData)
                {
                    var tag = names.PeekTag();
                    if (tag.TagClass != TagClass.ContextSpecific || tag.TagValue != 0) { names.ReadEncodedValue(); continue; }
                    var other = names.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));
                    string oid = other.ReadObjectIdentifier();
                    var value = other.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0));
                    if (oid == "1.3.6.1.4.1.8321.1") return RutFull(value.ReadCharacterString((UniversalTagNumber)value.PeekTag().TagValue));
                }
            }
            catch (Exception) { }
        }
        foreach (var rdn in cert.SubjectName.EnumerateRelativeDistinguishedNames())
            if (rdn.GetSingleElementType().Value == "2.5.4.5") return RutFull(rdn.GetSingleElementValue());
        return null;
    }

    // Helpers
    static string CookieToken(string cookie)
    {
        if (cookie == null) return null;
        foreach (var kv in cookie.Split(';'))
        {
            int eq = kv.IndexOf('=');
            if (eq > 0 && kv.Substring(0, eq).Trim() == "TOKEN") return kv.Substring(eq + 1).Trim();
        }
        return null;
    }

    static XmlElement SoapOp(byte[] req)
    {
        var doc = new XmlDocument { XmlResolver = null };
        doc.Load(new MemoryStream(req));
        var body = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body")
                   ?? throw new Exception("SOAP Body missing");
        return body.ChildNodes.OfType<XmlElement>().FirstOrDefault() ?? throw new Exception("SOAP Body empty");
    }

    static XmlElement Child(XmlElement e, string name) => e?.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name);
    static string Desc(XmlElement e, string name) => e?.SelectSingleNode($".//*[local-name()='{name}']")?.InnerText.Trim();
    static string Esc(string s) => SecurityElement.Escape(s ?? "");
    static decimal? Monto(XmlElement e, string name) =>
        decimal.TryParse(Desc(e, name), NumberStyles.Any, CultureInfo.InvariantCulture, out var m) ? m : null;
    static string Num(string s) => (s ?? "").Trim().TrimStart('0');
    static string RutFull(string s) => (s ?? "").Replace(".", "").Trim().TrimStart('0').ToUpperInvariant();
    static string RutNum(string s) => RutFull(s).Split('-')[0];
    static string Field(Dictionary<string, (string File, byte[] Data)> f, string name) =>
        f.TryGetValue(name, out var v) && v.Data != null ? Encoding.Latin1.GetString(v.Data).Trim() : "";

    static bool LooksLikeXml(byte[] d)
    {
        if (d == null) return false;
        int i = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
        while (i < d.Length && char.IsWhiteSpace((char)d[i])) i++;
        return i < d.Length && d[i] == '<';
    }

    static byte[] ToLatin1(byte[] b)
    {
        int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
        try { return Encoding.Latin1.GetBytes(new UTF8Encoding(false, true).GetString(b, skip, b.Length - skip)); }
        catch (DecoderFallbackException) { return b; } // already ISO-8859-1
    }

    static Dictionary<string, (string File, byte[] Data)> Multipart(string ctype, byte[] body)
    {
        var parts = new Dictionary<string, (string File, byte[] Data)>(StringComparer.OrdinalIgnoreCase);
        var m = Regex.Match(ctype ?? "", "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
        if (!m.Success) return parts;
        byte[] delim = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value.Trim()), crlf2 = { 13, 10, 13, 10 };
        int pos = body.AsSpan().IndexOf(delim);
        while (pos >= 0)
        {
            int start = pos + delim.Length;
            int next = body.AsSpan(start).IndexOf(delim);
            if (next < 0) break;
            next += start;
            int he = body.AsSpan(start, next - start).IndexOf(crlf2);
            if (he < 0) break;
            string headers = Encoding.Latin1.GetString(body, start, he);
            int ds = start + he + 4, de = next;
            if (de - 2 >= ds && body[de - 2] == 13 && body[de - 1] == 10) de -= 2;
            var name = Regex.Match(headers, "(?<![A-Za-z])name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            var file = Regex.Match(headers, "filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (name.Success) parts[name.Groups[1].Value] = (file.Success ? file.Groups[1].Value : null, body[ds..de]);
            pos = next;
        }
        return parts;
    }

    static Reply Soap(string inner, string note) =>
        new Reply(200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(
            $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body>{inner}</soap:Body></soap:Envelope>"), note);

    static Reply Fault(string code, string text, string note) =>
        new Reply(500, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(
            $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body><soap:Fault><faultcode>{code}</faultcode><faultstring>{Esc(text)}</faultstring></soap:Fault></soap:Body></soap:Envelope>"), "fault: " + note);

    static Reply Text(int code, string text, string note) => new Reply(code, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text), note);
    static Reply Json(int code, object o, string note) => new Reply(code, "application/json", JsonSerializer.SerializeToUtf8Bytes(o), note);
}
