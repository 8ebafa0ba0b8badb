// Stand-in for ChileSystems.DTE.Engine.Documento, written for this project: the DTE read through the SII's XML element names.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ChileSystems.DTE.Engine.Enum;

namespace ChileSystems.DTE.Engine.Documento
{
    internal static class Sii
    {
        public const string Ns = "http://www.sii.cl/SiiDte";
    }

    [XmlRoot("DTE", Namespace = Sii.Ns)]
    [XmlType(Namespace = Sii.Ns)]
    public class DTE
    {
        [XmlElement("Documento")]
        public Documento Documento { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Documento
    {
        [XmlElement("Encabezado")]
        public Encabezado Encabezado { get; set; }

        [XmlElement("Detalle")]
        public List<Detalle> Detalles { get; set; } = new List<Detalle>();

        [XmlElement("Referencia")]
        public List<Referencia> Referencias { get; set; } = new List<Referencia>();

        [XmlElement("TED")]
        public TED TED { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Encabezado
    {
        [XmlElement("IdDoc")]
        public IdentificacionDTE IdentificacionDTE { get; set; }

        [XmlElement("Emisor")]
        public Emisor Emisor { get; set; }

        [XmlElement("Receptor")]
        public Receptor Receptor { get; set; }

        [XmlElement("Totales")]
        public Totales Totales { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class IdentificacionDTE
    {
        [XmlElement("TipoDTE")]
        public TipoDTE.DTEType TipoDTE { get; set; }

        [XmlElement("Folio")]
        public int Folio { get; set; }

        [XmlElement("FchEmis", DataType = "date")]
        public DateTime FechaEmision { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Emisor
    {
        [XmlElement("RUTEmisor")]
        public string Rut { get; set; }

        [XmlElement("RznSoc")]
        public string RazonSocial { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Receptor
    {
        [XmlElement("RUTRecep")]
        public string Rut { get; set; }

        [XmlElement("RznSocRecep")]
        public string RazonSocial { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Totales
    {
        [XmlElement("MntNeto")]
        public int MontoNeto { get; set; }

        [XmlElement("MntExe")]
        public int MontoExento { get; set; }

        [XmlElement("IVA")]
        public int IVA { get; set; }

        [XmlElement("MntTotal")]
        public int MontoTotal { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Detalle
    {
        [XmlElement("IndExe")]
        public IndicadorFacturacionExencion.IndicadorFacturacionExencionEnum IndicadorExento { get; set; }

        [XmlElement("MontoItem")]
        public int MontoItem { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class Referencia
    {
        /// <summary>TpoDocRef as written (a code such as 39, or SET).</summary>
        [XmlElement("TpoDocRef")]
        public string TpoDocRef { get; set; }

        /// <summary>The referenced type's name: 39 "BoletaElectronica", 41 "BoletaExentaElectronica".</summary>
        [XmlIgnore]
        public string TipoDocumento
        {
            get
            {
                switch ((TpoDocRef ?? "").Trim())
                {
                    case "39": return "BoletaElectronica";
                    case "41": return "BoletaExentaElectronica";
                    default: return (TpoDocRef ?? "").Trim();
                }
            }
        }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class TED
    {
        [XmlElement("DD")]
        public DatosBasicos DatosBasicos { get; set; }
    }

    [XmlType(Namespace = Sii.Ns)]
    public class DatosBasicos
    {
        [XmlElement("TD")]
        public TipoDTE.DTEType TipoDTE { get; set; }

        [XmlElement("F")]
        public int FolioDTE { get; set; }

        [XmlElement("FE", DataType = "date")]
        public DateTime FechaEmision { get; set; }
    }
}
