/*
 * Nested classes map a SOAP reply for XmlSerializer: Envelope, then Body, then
 * listarEventosHistDocResponse, then return, which holds a numeric response code, a description
 * and the document's events. ConsultaEventosRequest is a plain holder for the inputs of such a
 * query, with no XML mapping.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Acuse
{
    [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class SoapEnvelope
    {
        [XmlElement(ElementName = "Body")]
        public SoapBody Body { get; set; }
    }

    public class SoapBody
    {
        /// <summary>
        /// Only this element carries the service namespace; its children set Namespace to empty so
        /// they are read as unqualified elements rather than in an inherited namespace.
        /// </summary>
        [XmlElement(ElementName = "listarEventosHistDocResponse", Namespace = "http://ws.registroreclamodte.diii.sdi.sii.cl")]
        public ListarEventosHistDocResponse ListarEventosHistDocResponse { get; set; }
    }

    public class ListarEventosHistDocResponse
    {
        [XmlElement(ElementName = "return", Namespace = "")]
        public ReturnData ReturnData { get; set; }
    }

    public class ReturnData
    {
        /// <summary>
        /// Declared int, so non-numeric codResp text makes deserialization fail.
        /// </summary>
        [XmlElement(ElementName = "codResp", Namespace = "")]
        public int CodResp { get; set; }
        [XmlElement(ElementName = "descResp", Namespace = "")]
        public string DescResp { get; set; }
        /// <summary>
        /// One Evento per listaEventosDoc element, in the order of the reply.
        /// </summary>
        [XmlElement(ElementName = "listaEventosDoc", Namespace = "")]
        public List<Evento> ListaEventosDoc { get; set; }
    }

    public class Evento
    {
        [XmlElement(ElementName = "codEvento", Namespace = "")]
        public string CodEvento { get; set; }
        [XmlElement(ElementName = "descEvento", Namespace = "")]
        public string DescEvento { get; set; }
        [XmlElement(ElementName = "rutResponsable", Namespace = "")]
        public string RutResponsable { get; set; }
        [XmlElement(ElementName = "dvResponsable", Namespace = "")]
        public string DvResponsable { get; set; }
        /// <summary>
        /// Kept as raw text; no date parsing happens here.
        /// </summary>
        [XmlElement(ElementName = "fechaEvento", Namespace = "")]
        public string FechaEvento { get; set; }
    }

    /// <summary>
    /// Ruts and check digits are strings, while TipoDTE and Folio are ints.
    /// </summary>
    public class ConsultaEventosRequest
    {

        public int IdContrato { get; set; }
        public int IdEmpresa { get; set; }
        public string RutReclamante { get; set; }
        public string DvReclamante { get; set; }
        public string RutEmisor { get; set; }
        public string DvEmisor { get; set; }
        public int TipoDTE { get; set; }
        public int Folio { get; set; }
    }
}
