// Stand-in for SIMPLE_API.WS.Contribuyentes, written for this project: a taxpayer's exchange mail from the SII's published list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SIMPLE_API.WS.Autenticacion;

namespace SIMPLE_API.WS.Contribuyentes
{
    public class RespuestaContribuyente
    {
        public List<string> correos { get; set; } = new List<string>();
    }

    public static class Contribuyentes
    {
        /// <summary>
        /// Downloads the SII's taxpayer list (rut;razon;numres;fecres;correo;url) and returns the
        /// mail of rutDv ("10000002-7"); an empty list when it is not there. The token is cached in
        /// the temp folder (tknContribuyentes.dat).
        /// </summary>
        public static RespuestaContribuyente ObtenerCorreo(X509Certificate2 certificado, string rutDv)
        {
            string rutaToken = Path.Combine(Path.GetTempPath(), "SIMPLE_API", "tknContribuyentes.dat");
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            const string ruta = "cvc_cgi/dte/ce_empresas_dwnld";

            int http = SiiHttp.Enviar(ruta, "GET", null, null, Token.ObtenerToken(certificado, rutaToken), out string csv, latin1);
            if (http == 401)
                http = SiiHttp.Enviar(ruta, "GET", null, null, Token.ObtenerToken(certificado, rutaToken, true), out csv, latin1);
            if (http != 200) throw new InvalidOperationException("SII: HTTP " + http + " al descargar contribuyentes.");

            var respuesta = new RespuestaContribuyente();
            string buscado = Normalizar(rutDv);
            foreach (string linea in csv.Split('\n'))
            {
                string[] campos = linea.TrimEnd('\r').Split(';');
                if (campos.Length >= 5 && Normalizar(campos[0]) == buscado && campos[4].Trim().Length > 0)
                    respuesta.correos.Add(campos[4].Trim());
            }
            return respuesta;
        }

        private static string Normalizar(string rut) => (rut ?? "").Replace(".", "").Trim().TrimStart('0').ToUpperInvariant();
    }
}
