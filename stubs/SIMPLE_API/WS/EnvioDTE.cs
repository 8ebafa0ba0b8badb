// Stand-in for ChileSystems.DTE.WS.EnvioDTE, written for this project: uploads an envelope (EnvioDTE, ConsumoFolios) to the SII.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using SIMPLE_API.AutoGeneradorDTE;
using SIMPLE_API.CertificadoX509;
using SIMPLE_API.WS;
using SIMPLE_API.WS.Autenticacion;

namespace ChileSystems.DTE.WS.EnvioDTE
{
    public class EnvioDTEResult
    {
        public long TrackId { get; set; } = -1;
        public string Glosa { get; set; }
    }

    public class EnvioDTE
    {
        /// <summary>
        /// Uploads the document as it is (ISO-8859-1) to DTEUpload. The token is cached in
        /// uriRaiz's folder (tknFacturas.dat). TrackId is -1 when the SII gave none; error then
        /// says why.
        /// </summary>
        public static EnvioDTEResult EnviarXDocument(XDocument documento, string nombreArchivo, Empresa empresa, X509 x509, bool produccion, out string error, Uri uriRaiz)
        {
            // In this stub produccion is never read, so the call goes to the same place either
            // way; the library uses it to choose between the SII's certification and production
            // servers.
            error = string.Empty;
            var resultado = new EnvioDTEResult();
            try
            {
                string rutaToken = Path.Combine(uriRaiz.LocalPath, "tknFacturas.dat");
                byte[] archivo = Bytes(documento);
                SiiHttp.PartirRut(x509.Rut_DV, out string rutEnvia, out string dvEnvia);
                var campos = new Dictionary<string, string>
                {
                    { "rutSender", rutEnvia }, { "dvSender", dvEnvia },
                    { "rutCompany", empresa.Rut }, { "dvCompany", empresa.DV },
                };

                XDocument r = Subir(campos, nombreArchivo, archivo, Token.ObtenerToken(x509.Certificado, rutaToken));
                if (SiiHttp.Valor(r, "STATUS") == "5")
                    r = Subir(campos, nombreArchivo, archivo, Token.ObtenerToken(x509.Certificado, rutaToken, true));

                string status = SiiHttp.Valor(r, "STATUS");
                if (status == "0" && long.TryParse(SiiHttp.Valor(r, "TRACKID"), out long track))
                {
                    resultado.TrackId = track;
                    resultado.Glosa = "Envio recibido por el SII (STATUS 0)";
                }
                else
                {
                    resultado.Glosa = "Envio no recibido por el SII: STATUS " + status + " " + Status(status);
                    error = resultado.Glosa;
                }
            }
            catch (Exception ex)
            {
                resultado.TrackId = -1;
                resultado.Glosa = "Error al enviar al SII: " + ex.Message;
                error = resultado.Glosa;
            }
            return resultado;
        }

        private static XDocument Subir(Dictionary<string, string> campos, string nombre, byte[] archivo, string token)
        {
            int http = SiiHttp.Subir("cgi_dte/UPL/DTEUpload", campos, nombre, archivo, token, out string texto);
            if (http == 401) return XDocument.Parse("<RECEPCIONDTE><STATUS>5</STATUS></RECEPCIONDTE>");
            if (http != 200) throw new InvalidOperationException("HTTP " + http + " " + SiiHttp.Corto(texto));
            return XDocument.Parse(texto);
        }

        private static string Status(string status)
        {
            switch (status)
            {
                case "1": return "(el remitente no tiene permiso para enviar)";
                case "2": return "(error en el tamano del archivo)";
                case "3": return "(archivo cortado)";
                case "5": return "(no esta autenticado)";
                case "6": return "(empresa no autorizada a enviar archivos)";
                case "7": return "(esquema invalido)";
                case "8": return "(firma del documento)";
                case "9": return "(sistema bloqueado)";
                default: return "(error interno)";
            }
        }

        private static byte[] Bytes(XDocument documento)
        {
            var ajustes = new XmlWriterSettings { Encoding = SIMPLE_API.FirmaXml.Latin1, NewLineHandling = NewLineHandling.None };
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, ajustes))
                {
                    w.WriteStartDocument();
                    foreach (XNode n in documento.Nodes()) n.WriteTo(w);
                }
                return ms.ToArray();
            }
        }
    }
}
