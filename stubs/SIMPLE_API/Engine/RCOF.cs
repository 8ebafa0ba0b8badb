// Stand-in for ChileSystems.DTE.Engine.RCOF, written for this project: the SII's ConsumoFolios (RCOF) report, signed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using ChileSystems.DTE.Engine.Enum;

namespace ChileSystems.DTE.Engine.RCOF
{
    internal static class Sii
    {
        public const string Ns = "http://www.sii.cl/SiiDte";
    }

    [XmlRoot("ConsumoFolios", Namespace = Sii.Ns)]
    [XmlType(Namespace = Sii.Ns)]
    public class ConsumoFolios
    {
        [XmlAttribute("version")]
        public string Version { get; set; } = "1.0";

        [XmlElement("DocumentoConsumoFolios")]
        public DocumentoConsumoFolios DocumentoConsumoFolios { get; set; } = new DocumentoConsumoFolios();

        /// <summary>
        /// The report as ISO-8859-1 XML bytes, signed with an enveloped XMLDSig over
        /// DocumentoConsumoFolios (Reference "#ID"). rutaTemporal and the last argument are not used.
        /// </summary>
        public byte[] Firmar(X509Certificate2 certificado, string rutaTemporal, string extra)
        {
            var espacios = new XmlSerializerNamespaces();
            espacios.Add("", Sii.Ns);
            var doc = new XmlDocument { PreserveWhitespace = true };
            using (var sw = new StringWriter())
            {
                new XmlSerializer(typeof(ConsumoFolios)).Serialize(sw, this, espacios);
                doc.LoadXml(sw.ToString());
            }
            SIMPLE_API.FirmaXml.Firmar(doc, "#" + DocumentoConsumoFolios.Id, certificado);
            return SIMPLE_API.FirmaXml.Bytes(doc);
        }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class DocumentoConsumoFolios
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }

        [XmlElement("Caratula")]
        public Caratula Caratula { get; set; } = new Caratula();

        [XmlElement("Resumen")]
        public List<Resumen> Resumen { get; set; } = new List<Resumen>();
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Caratula
    {
        [XmlAttribute("version")]
        public string Version { get; set; } = "1.0";

        [XmlElement("RutEmisor")]
        public string RutEmisor { get; set; }

        [XmlElement("RutEnvia")]
        public string RutEnvia { get; set; }

        [XmlElement("FchResol", DataType = "date")]
        public DateTime FechaResolucion { get; set; }

        [XmlElement("NroResol")]
        public int NroResol { get; set; }

        [XmlElement("FchInicio", DataType = "date")]
        public DateTime FechaInicio { get; set; }

        [XmlElement("FchFinal", DataType = "date")]
        public DateTime FechaFinal { get; set; }

        [XmlElement("SecEnvio")]
        public string SecEnvio { get; set; }

        [XmlIgnore]
        public DateTime FechaEnvio { get; set; } = DateTime.Now;

        /// <summary>FechaEnvio as the SII writes it (yyyy-MM-ddTHH:mm:ss).</summary>
        [XmlElement("TmstFirmaEnv")]
        public string TmstFirmaEnv
        {
            get { return FechaEnvio.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture); }
            set { FechaEnvio = DateTime.Parse(value, CultureInfo.InvariantCulture); }
        }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Resumen
    {
        [XmlElement("TipoDocumento")]
        public TipoDTE.DTEType TipoDocumento { get; set; }

        [XmlElement("MntNeto")]
        public int MntNeto { get; set; }

        [XmlElement("MntIva")]
        public int MntIva { get; set; }

        [XmlElement("TasaIVA")]
        public double TasaIVA { get; set; }

        [XmlElement("MntExento")]
        public int MntExento { get; set; }

        [XmlElement("MntTotal")]
        public int MntTotal { get; set; }

        [XmlElement("FoliosEmitidos")]
        public int FoliosEmitidos { get; set; }

        [XmlElement("FoliosAnulados")]
        public int FoliosAnulados { get; set; }

        [XmlElement("FoliosUtilizados")]
        public int FoliosUtilizados { get; set; }

        [XmlElement("RangoUtilizados")]
        public List<RangoUtilizados> RangoUtilizados { get; set; } = new List<RangoUtilizados>();
    }

    [XmlType(Namespace = Sii.Ns)]
    public class RangoUtilizados
    {
        [XmlElement("Inicial")]
        public int Inicial { get; set; }

        [XmlElement("Final")]
        public int Final { get; set; }
    }
}
