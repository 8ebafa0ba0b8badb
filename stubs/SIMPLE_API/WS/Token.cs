// Stand-in for SIMPLE_API's SII authentication, written for this project: seed, signed seed, token, cached in a file.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SIMPLE_API.WS.Autenticacion
{
    public static class Token
    {
        private static readonly TimeSpan Vigencia = TimeSpan.FromHours(1);
        private static readonly object Candado = new object();

        /// <summary>
        /// A token for the certificate's holder. The file rutaToken keeps token, time and certificate
        /// thumbprint; a cached token under one hour old for the same certificate is reused unless
        /// renovar is true. rutaToken may be null (no cache).
        /// </summary>
        public static string ObtenerToken(X509Certificate2 certificado, string rutaToken, bool renovar = false)
        {
            if (certificado == null) throw new ArgumentNullException(nameof(certificado), "Sin certificado para pedir token al SII.");
            lock (Candado)
            {
                if (!renovar && !string.IsNullOrEmpty(rutaToken) && File.Exists(rutaToken))
                {
                    try
                    {
                        string[] l = File.ReadAllLines(rutaToken);
                        DateTime cuando = DateTime.ParseExact(l[1], "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                        if (l[0].Length > 0 && l[2] == certificado.Thumbprint && DateTime.Now - cuando < Vigencia && cuando <= DateTime.Now)
                            return l[0];
                    }
                    catch (Exception) { /* unreadable cache: ask for a new token */ }
                }

                string token = Pedir(certificado);
                if (!string.IsNullOrEmpty(rutaToken))
                {
                    string carpeta = Path.GetDirectoryName(Path.GetFullPath(rutaToken));
                    if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
                    File.WriteAllLines(rutaToken, new[] { token, DateTime.Now.ToString("o", CultureInfo.InvariantCulture), certificado.Thumbprint });
                }
                return token;
            }
        }

        private static string Pedir(X509Certificate2 certificado)
        {
            SiiHttp.Soap("DTEWS/CrSeed.jws", "<getSeed/>", null, out string r1);
            var semillaXml = SiiHttp.Retorno(r1, "getSeedReturn");
            string semilla = SiiHttp.Valor(semillaXml, "SEMILLA");
            if (SiiHttp.Valor(semillaXml, "ESTADO") != "00" || string.IsNullOrEmpty(semilla))
                throw new InvalidOperationException("SII no entrego semilla: " + SiiHttp.Corto(semillaXml.ToString()));

            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<getToken><item><Semilla>" + SiiHttp.Escapar(semilla) + "</Semilla></item></getToken>");
            FirmaXml.Firmar(doc, "", certificado);

            SiiHttp.Soap("DTEWS/GetTokenFromSeed.jws", "<getToken><pszXml>" + SiiHttp.Escapar(doc.OuterXml) + "</pszXml></getToken>", null, out string r2);
            var tokenXml = SiiHttp.Retorno(r2, "getTokenReturn");
            string token = SiiHttp.Valor(tokenXml, "TOKEN");
            if (SiiHttp.Valor(tokenXml, "ESTADO") != "00" || string.IsNullOrEmpty(token))
                throw new InvalidOperationException("SII no entrego token: ESTADO " + SiiHttp.Valor(tokenXml, "ESTADO") + " " + SiiHttp.Valor(tokenXml, "GLOSA"));
            return token;
        }
    }
}
