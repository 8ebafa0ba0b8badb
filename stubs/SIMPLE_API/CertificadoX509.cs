// Stand-in for SIMPLE_API.CertificadoX509, written for this project: the company's .pfx certificate and its holder's RUT.
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;

namespace SIMPLE_API.CertificadoX509
{
    /// <summary>
    /// A loaded certificate. Written with XmlSerializer inside the settings, so everything is
    /// get-only or ignored and serializes as an empty element.
    /// </summary>
    public class X509
    {
        public X509() { }

        public X509(X509Certificate2 certificado)
        {
            Certificado = certificado;
        }

        [XmlIgnore]
        public X509Certificate2 Certificado { get; }

        public bool EsNulo => Certificado == null;

        public bool EsValidoAhora => !EsNulo && DateTime.Now >= Certificado.NotBefore && DateTime.Now <= Certificado.NotAfter;

        public DateTime Expiracion => EsNulo ? DateTime.MinValue : Certificado.NotAfter;

        /// <summary>
        /// The holder's RUT ("11111111-1"): the subjectAltName otherName 1.3.6.1.4.1.8321.1, else
        /// the subject's serialNumber (2.5.4.5); empty when neither is there.
        /// </summary>
        public string Rut_DV => EsNulo ? string.Empty : RutDe(Certificado);

        internal static string RutDe(X509Certificate2 cert)
        {
            string rut = null;
            foreach (X509Extension ext in cert.Extensions)
                if (ext.Oid.Value == "2.5.29.17")
                    rut = TextoTrasOid(ext.RawData, new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0xC1, 0x01, 0x01 });
            if (string.IsNullOrEmpty(rut))
                rut = TextoTrasOid(cert.SubjectName.RawData, new byte[] { 0x55, 0x04, 0x05 });
            return (rut ?? string.Empty).Replace(".", "").Trim().ToUpperInvariant();
        }

        /// <summary>Finds the DER OID and returns the first string value that follows it.</summary>
        private static string TextoTrasOid(byte[] der, byte[] oid)
        {
            for (int i = 0; i + oid.Length + 2 <= der.Length; i++)
            {
                if (der[i] != 0x06 || der[i + 1] != oid.Length) continue;
                bool igual = true;
                for (int k = 0; k < oid.Length && igual; k++) igual = der[i + 2 + k] == oid[k];
                if (!igual) continue;

                int p = i + 2 + oid.Length;
                while (p + 1 < der.Length)
                {
                    byte tag = der[p];
                    int largo = der[p + 1], cab = 2;
                    if ((largo & 0x80) != 0)
                    {
                        int n = largo & 0x7F; largo = 0;
                        for (int k = 0; k < n; k++) largo = (largo << 8) | der[p + 2 + k];
                        cab = 2 + n;
                    }
                    bool texto = tag == 0x16 || tag == 0x13 || tag == 0x0C || tag == 0x14;
                    if (texto) return Encoding.UTF8.GetString(der, p + cab, largo);
                    if ((tag & 0x20) == 0) break;   // a primitive value that is not text
                    p += cab;                        // step into the constructed wrapper
                }
            }
            return null;
        }
    }

    public static class X509Handler
    {
        /// <summary>True when the .pfx opens with the key and holds a private key; false on any problem.</summary>
        public static bool ComprobarX509(string path, string clave)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) return false;
                string ruta = path.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(path).LocalPath : path;
                using (var cert = new X509Certificate2(ruta, clave, X509KeyStorageFlags.Exportable))
                    return cert.HasPrivateKey;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Loads the .pfx with its private key (exportable).</summary>
        public static X509Certificate2 ObtenerX509(Uri ruta, string clave)
        {
            var cert = new X509Certificate2(ruta.LocalPath, clave, X509KeyStorageFlags.Exportable);
            if (!cert.HasPrivateKey) throw new InvalidOperationException("El certificado no contiene clave privada.");
            return cert;
        }
    }
}
