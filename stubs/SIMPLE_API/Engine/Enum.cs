// Stand-in for ChileSystems.DTE.Engine.Enum, written for this project: the SII codes the program compares.
using System.Xml.Serialization;

namespace ChileSystems.DTE.Engine.Enum
{
    public class TipoDTE
    {
        /// <summary>SII document type codes (TipoDTE / TD / TpoDocRef).</summary>
        public enum DTEType
        {
            [XmlEnum("33")] _33 = 33,
            [XmlEnum("34")] _34 = 34,
            [XmlEnum("39")] _39 = 39,
            [XmlEnum("41")] _41 = 41,
            [XmlEnum("43")] _43 = 43,
            [XmlEnum("46")] _46 = 46,
            [XmlEnum("52")] _52 = 52,
            [XmlEnum("56")] _56 = 56,
            [XmlEnum("61")] _61 = 61,
            [XmlEnum("110")] _110 = 110,
            [XmlEnum("111")] _111 = 111,
            [XmlEnum("112")] _112 = 112,
        }
    }

    public class IndicadorFacturacionExencion
    {
        /// <summary>Detalle/IndExe. A line without IndExe (a taxed line) reads as 0.</summary>
        public enum IndicadorFacturacionExencionEnum
        {
            [XmlEnum("0")] _No_Afectas_o_Exenta = 0,
            [XmlEnum("1")] _Producto_o_Servicio_Exento = 1,
            [XmlEnum("2")] _Producto_o_Servicio_No_Facturable = 2,
            [XmlEnum("3")] _Garantia_Deposito_Envases = 3,
            [XmlEnum("4")] _Item_No_Venta = 4,
            [XmlEnum("5")] _Item_A_Rebajar = 5,
            [XmlEnum("6")] _Producto_o_Servicio_No_Facturable_Negativo = 6,
        }
    }
}
