// Stand-in for SIMPLE_API's envelope builders, written for this project: a signed EnvioDTE / EnvioBOLETA around one stored DTE.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SIMPLE_API.AutoGeneradorDTE
{
    /// <summary>The last envelope built: Paquete.SetDTE.Id.</summary>
    public class Sobre
    {
        public SetDTE SetDTE { get; } = new SetDTE();
    }

    public class SetDTE
    {
        public string Id { get; internal set; }
    }

    /// <summary>Builds an EnvioDTE (facturas, notas) for one DTE, signed, written into the folder.</summary>
    public class EmpaquetadorDTE
    {
        private readonly Empaquetador empaquetador;

        public EmpaquetadorDTE(Empresa empresa, X509Certificate2 certificado, Uri carpeta, Uri uriEsquema)
        {
            empaquetador = new Empaquetador("EnvioDTE", empresa, certificado, carpeta);
        }

        public Sobre Paquete => empaquetador.Paquete;

        /// <summary>Returns the Uri of the written envelope.</summary>
        public Uri EmpaquetarDTE(Uri dte, string rutReceptor) => empaquetador.Empaquetar(dte, rutReceptor);
    }

    /// <summary>Builds an EnvioBOLETA for one boleta, signed, written into the folder.</summary>
    public class EmpaquetadorBoletas
    {
        private readonly Empaquetador empaquetador;

        public EmpaquetadorBoletas(Empresa empresa, X509Certificate2 certificado, Uri carpeta, Uri uriEsquema)
        {
            empaquetador = new Empaquetador("EnvioBOLETA", empresa, certificado, carpeta);
        }

        public Sobre Paquete => empaquetador.Paquete;

        /// <summary>
        /// Returns the Uri of the written envelope. resultadoValidacionEsquemas: the written file
        /// parses again and holds a DTE with its Encabezado (no XSDs are at hand).
        /// </summary>
        public Uri EmpaquetarBoleta(Uri boleta, out bool resultadoValidacionEsquemas, string rutReceptor)
        {
            Uri salida = empaquetador.Empaquetar(boleta, rutReceptor);
            resultadoValidacionEsquemas = Empaquetador.Valido(salida);
            return salida;
        }
    }

    internal class Empaquetador
    {
        private const string Ns = "http://www.sii.cl/SiiDte";

        private readonly string raiz;
        private readonly Empresa empresa;
        private readonly X509Certificate2 certificado;
        private readonly Uri carpeta;

        public Sobre Paquete { get; } = new Sobre();

        public Empaquetador(string raiz, Empresa empresa, X509Certificate2 certificado, Uri carpeta)
        {
            this.raiz = raiz;
            this.empresa = empresa ?? throw new ArgumentNullException(nameof(empresa));
            this.certificado = certificado ?? throw new ArgumentNullException(nameof(certificado));
            this.carpeta = carpeta;
        }

        public Uri Empaquetar(Uri uriDte, string rutReceptor)
        {
            var dte = new XmlDocument { PreserveWhitespace = true };
            dte.Load(uriDte.LocalPath);
            if (dte.DocumentElement.LocalName != "DTE") throw new InvalidDataException("El archivo no contiene un DTE.");
            var ns = new XmlNamespaceManager(dte.NameTable);
            ns.AddNamespace("s", Ns);
            string tipo = dte.SelectSingleNode("//s:Encabezado/s:IdDoc/s:TipoDTE", ns)?.InnerText.Trim()
                ?? throw new InvalidDataException("El DTE no tiene Encabezado/IdDoc/TipoDTE.");
            string folio = dte.SelectSingleNode("//s:Encabezado/s:IdDoc/s:Folio", ns)?.InnerText.Trim() ?? "0";

            DateTime ahora = DateTime.Now;
            string id = "SetDoc" + tipo + "F" + folio + "T" + ahora.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);

            var doc = new XmlDocument { PreserveWhitespace = true };
            XmlElement sobre = doc.CreateElement(raiz, Ns);
            doc.AppendChild(sobre);
            // No xmlns:xsi / schemaLocation: a namespace declared here would enter the inclusive
            // canonical form of the inner DTE and break the DTE's own signature.
            sobre.SetAttribute("version", "1.0");

            XmlElement set = Hijo(sobre, "SetDTE", null);
            set.SetAttribute("ID", id);
            XmlElement caratula = Hijo(set, "Caratula", null);
            caratula.SetAttribute("version", "1.0");
            Hijo(caratula, "RutEmisor", empresa.Rut_DV);
            Hijo(caratula, "RutEnvia", CertificadoX509.X509.RutDe(certificado));
            Hijo(caratula, "RutReceptor", rutReceptor);
            Hijo(caratula, "FchResol", empresa.FechaResolucion.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Hijo(caratula, "NroResol", empresa.NumeroResolucion.ToString(CultureInfo.InvariantCulture));
            Hijo(caratula, "TmstFirmaEnv", ahora.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            XmlElement subTot = Hijo(caratula, "SubTotDTE", null);
            Hijo(subTot, "TpoDTE", tipo);
            Hijo(subTot, "NroDTE", "1");
            set.AppendChild(doc.ImportNode(dte.DocumentElement, true));

            FirmaXml.Firmar(doc, "#" + id, certificado);

            Directory.CreateDirectory(carpeta.LocalPath);
            string ruta = Path.Combine(carpeta.LocalPath, raiz + "_" + empresa.Rut_DV + "_" + tipo + "_" + folio + ".xml");
            File.WriteAllBytes(ruta, FirmaXml.Bytes(doc));
            Paquete.SetDTE.Id = id;
            return new Uri(ruta);
        }

        private static XmlElement Hijo(XmlElement padre, string nombre, string texto)
        {
            XmlElement e = padre.OwnerDocument.CreateElement(nombre, Ns);
            if (texto != null) e.InnerText = texto;
            padre.AppendChild(e);
            return e;
        }

        /// <summary>The written envelope parses again and holds at least one DTE with an Encabezado.</summary>
        public static bool Valido(Uri sobre)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(sobre.LocalPath);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", Ns);
                return doc.SelectNodes("/*/s:SetDTE/s:DTE/s:Documento/s:Encabezado", ns).Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
