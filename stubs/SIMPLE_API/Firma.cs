// Stand-in helper written for this project: enveloped XMLDSig (rsa-sha1, c14n) as the SII expects, and ISO-8859-1 output.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace SIMPLE_API
{
    internal static class FirmaXml
    {
        public static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// Signs the element whose ID is referenced by uri ("#ID"), or the whole document for "",
        /// and appends the Signature to the document element.
        /// </summary>
        public static void Firmar(XmlDocument doc, string uri, X509Certificate2 certificado)
        {
            if (certificado == null) throw new ArgumentNullException(nameof(certificado), "Sin certificado para firmar.");
            RSA clave = certificado.GetRSAPrivateKey() ?? throw new InvalidOperationException("El certificado no tiene clave privada.");

            var firmado = new SignedXml(doc) { SigningKey = clave };
            firmado.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            firmado.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

            var referencia = new Reference(uri) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            if (uri == "") referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firmado.AddReference(referencia);

            var info = new KeyInfo();
            info.AddClause(new RSAKeyValue(clave));
            info.AddClause(new KeyInfoX509Data(certificado));
            firmado.KeyInfo = info;

            firmado.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(firmado.GetXml(), true));
        }

        /// <summary>The document as ISO-8859-1 bytes, with its declaration, written as it is.</summary>
        public static byte[] Bytes(XmlDocument doc)
        {
            var ajustes = new XmlWriterSettings { Encoding = Latin1, NewLineHandling = NewLineHandling.None, Indent = false };
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, ajustes))
                {
                    w.WriteStartDocument();
                    foreach (XmlNode n in doc.ChildNodes)
                        if (!(n is XmlDeclaration)) n.WriteTo(w);
                }
                return ms.ToArray();
            }
        }
    }
}
