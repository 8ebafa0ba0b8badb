// Stand-in helper written for this project: plain HTTP calls to the SII address in the UrlSII setting.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace SIMPLE_API.WS
{
    internal static class SiiHttp
    {
        /// <summary>UrlSII + path; UrlSII comes from the program's App.config.</summary>
        public static string Url(string ruta)
        {
            string baseUrl = ConfigurationManager.AppSettings["UrlSII"];
            if (string.IsNullOrWhiteSpace(baseUrl)) throw new ConfigurationErrorsException("Falta el ajuste UrlSII en la configuracion.");
            return baseUrl.TrimEnd('/') + "/" + ruta;
        }

        /// <summary>Sends the request; returns the HTTP status and the body (also for 4xx/5xx). Network failures throw.</summary>
        public static int Enviar(string ruta, string metodo, string tipo, byte[] cuerpo, string token, out string respuesta, Encoding codificacion = null)
        {
            var req = (HttpWebRequest)WebRequest.Create(Url(ruta));
            req.Method = metodo;
            req.Timeout = 60000;
            if (token != null) req.Headers.Add("Cookie", "TOKEN=" + token);
            if (cuerpo != null)
            {
                req.ContentType = tipo;
                if (tipo.StartsWith("text/xml")) req.Headers.Add("SOAPAction", "\"\"");
                req.ContentLength = cuerpo.Length;
                using (var s = req.GetRequestStream()) s.Write(cuerpo, 0, cuerpo.Length);
            }
            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r)
            {
                resp = r;
            }
            using (resp)
            using (var lector = new StreamReader(resp.GetResponseStream(), codificacion ?? Encoding.UTF8))
            {
                respuesta = lector.ReadToEnd();
                return (int)resp.StatusCode;
            }
        }

        /// <summary>SOAP 1.1 call; cuerpo is the Body's inner XML. Returns the HTTP status.</summary>
        public static int Soap(string ruta, string cuerpo, string token, out string respuesta)
        {
            string sobre = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>"
                + cuerpo + "</soapenv:Body></soapenv:Envelope>";
            return Enviar(ruta, "POST", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(sobre), token, out respuesta);
        }

        /// <summary>The text of the first element named nombre (any namespace) in the SOAP answer, parsed as the XML it escapes.</summary>
        public static XDocument Retorno(string soap, string nombre)
        {
            XElement e = XDocument.Parse(soap).Descendants().FirstOrDefault(x => x.Name.LocalName == nombre)
                ?? throw new InvalidDataException("Respuesta SII sin " + nombre + ": " + Corto(soap));
            return XDocument.Parse(e.Value.Trim());
        }

        public static string Valor(XDocument doc, string nombre)
        {
            return doc.Descendants().FirstOrDefault(x => x.Name.LocalName == nombre)?.Value.Trim();
        }

        public static string Escapar(string texto) => SecurityElement.Escape(texto);

        public static string Corto(string texto) => texto == null ? "" : (texto.Length > 300 ? texto.Substring(0, 300) + "..." : texto);

        /// <summary>multipart/form-data with the text fields and one file field "archivo".</summary>
        public static int Subir(string ruta, IEnumerable<KeyValuePair<string, string>> campos, string nombreArchivo, byte[] archivo, string token, out string respuesta)
        {
            string limite = "----SIMPLEAPI" + Guid.NewGuid().ToString("N");
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (var ms = new MemoryStream())
            {
                void Texto(string t) { byte[] b = latin1.GetBytes(t); ms.Write(b, 0, b.Length); }
                foreach (var c in campos)
                    Texto("--" + limite + "\r\nContent-Disposition: form-data; name=\"" + c.Key + "\"\r\n\r\n" + c.Value + "\r\n");
                Texto("--" + limite + "\r\nContent-Disposition: form-data; name=\"archivo\"; filename=\"" + nombreArchivo + "\"\r\nContent-Type: text/xml\r\n\r\n");
                ms.Write(archivo, 0, archivo.Length);
                Texto("\r\n--" + limite + "--\r\n");
                return Enviar(ruta, "POST", "multipart/form-data; boundary=" + limite, ms.ToArray(), token, out respuesta);
            }
        }

        /// <summary>"11111111-1" -> ("11111111", "1").</summary>
        public static void PartirRut(string rutDv, out string rut, out string dv)
        {
            string limpio = (rutDv ?? "").Replace(".", "").Trim();
            int guion = limpio.LastIndexOf('-');
            if (guion < 0) throw new ArgumentException("RUT sin digito verificador: " + rutDv);
            rut = limpio.Substring(0, guion);
            dv = limpio.Substring(guion + 1).ToUpperInvariant();
        }
    }
}
