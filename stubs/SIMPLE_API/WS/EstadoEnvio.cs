// Stand-in for ChileSystems.DTE.WS.EstadoEnvio, written for this project: an upload's status from the SII (QueryEstUp).
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using SIMPLE_API.WS;
using SIMPLE_API.WS.Autenticacion;

namespace ChileSystems.DTE.WS.EstadoEnvio
{
    public static class EnumEstadoEnvio
    {
        /// <summary>
        /// The SII's upload states. Names for one SII state share a value (the first name is the
        /// invoice reader's, the second the RCOF reader's); the rest have values of their own.
        /// </summary>
        public enum EstadoEnvio
        {
            [StringValue("Estado desconocido")] Desconocido = 0,
            [StringValue("Error de cookie: sin token (001)")] ErrorCookie = 1,
            [StringValue("Token inactivo (002)")] TokenInactivo = 2,
            ErrorToken = 2,
            [StringValue("Token no existe (003)")] TokenNoExiste = 3,
            ErrorTokenNoExiste = 3,
            [StringValue("Envio rechazado por error en esquema (RSC)")] Rechazado = 4,
            ErrorRechazadoEsquema = 4,
            [StringValue("Esquema validado (SOK)")] SchemaValidado = 5,
            EnvioSchemaValidado = 5,
            [StringValue("Caratula OK (CRT)")] CaratulaOk = 6,
            EnvioCaratulaOk = 6,
            [StringValue("Envio rechazado por error en firma (RFR)")] ConFirmaError = 7,
            ErroRechazadoFirma = 7,
            [StringValue("Firma de envio validada (FOK)")] ConFirmaOk = 8,
            EnviFirmaOk = 8,
            [StringValue("Envio en proceso (PDR)")] EnvioProceso = 9,
            EnvioProcesando = 9,
            [StringValue("Envio rechazado por error en caratula (RCT)")] EstadoCaratulaError = 10,
            EnvioRechazadoCaratula = 10,
            [StringValue("Envio procesado (EPR)")] EstadoDTE_Sinerror = 11,
            EnvioProcesado = 11,
            ArchivoExcedeTamaño = 12,
            DETdePrimaRechazado = 13,
            DTEs_EnProceso = 14,
            ErrorClaveSII = 15,
            ErrorEndpointSID = 16,
            ErrorMostrarEstado = 17,
            [StringValue("Error en la consulta de estado: track id desconocido (-11)")] EstadoError = 18,
            EstadoEnvio_Error = 19,
            EstadoEnvio_Procesando = 20,
            EstadoEnvio_Recibido = 21,
            EsquemaInválido = 22,
            NombreSchemaInválido = 23,
            NumeroDTEInválido = 24,
            NumeroDTEs_Diferentes = 25,
            [StringValue("Usuario no autorizado para consultar el envio (-3)")] ErrorUsuarioNoAutorizado = 26,
            EnvioRecibidoOk = 27,
            EnvioRechazado = 28,
        }

        public static string GetStringValue(this EstadoEnvio estado) => StringValueAttribute.De(estado);
    }

    public class EstadoEnvioResult
    {
        public EnumEstadoEnvio.EstadoEnvio Estado { get; set; }
        public string Glosa { get; set; }
        public int CantidadAceptados { get; set; }
        public int CantidadReparos { get; set; }
        public int CantidadRechazados { get; set; }
    }

    public class EstadoEnvio
    {
        /// <summary>
        /// Asks the SII (QueryEstUp) for the state of an upload. respuesta gets the SII's answer
        /// (the RESPUESTA XML). A token error gets a fresh token and one retry. Network failures throw.
        /// </summary>
        public static EstadoEnvioResult GetEstado(int rut, string dv, long trackId, X509Certificate2 certificado, bool produccion, out string respuesta, string pathToken)
        {
            // In this stub produccion is never read, so the query goes to the same place either
            // way; the library uses it to choose between the SII's certification and production
            // servers.
            XDocument r = Consultar(rut, dv, trackId, Token.ObtenerToken(certificado, pathToken));
            string estado = SiiHttp.Valor(r, "ESTADO");
            if (estado == "001" || estado == "002" || estado == "003")
            {
                r = Consultar(rut, dv, trackId, Token.ObtenerToken(certificado, pathToken, true));
                estado = SiiHttp.Valor(r, "ESTADO");
            }
            respuesta = r.ToString();

            var resultado = new EstadoEnvioResult
            {
                Glosa = SiiHttp.Valor(r, "GLOSA") ?? "",
                CantidadAceptados = Numero(r, "ACEPTADOS"),
                CantidadReparos = Numero(r, "REPAROS"),
                CantidadRechazados = Numero(r, "RECHAZADOS"),
            };
            switch (estado)
            {
                case "001": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.ErrorCookie; break;
                case "002": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.TokenInactivo; break;
                case "003": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.TokenNoExiste; break;
                case "RSC": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.Rechazado; break;
                case "SOK": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.SchemaValidado; break;
                case "CRT": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.CaratulaOk; break;
                case "RFR": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.ConFirmaError; break;
                case "FOK": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.ConFirmaOk; break;
                case "PDR": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.EnvioProceso; break;
                case "RCT": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.EstadoCaratulaError; break;
                case "EPR":
                case "RPR":
                case "RLV": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.EstadoDTE_Sinerror; break;
                case "-11": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.EstadoError; break;
                case "-3": resultado.Estado = EnumEstadoEnvio.EstadoEnvio.ErrorUsuarioNoAutorizado; break;
                default: resultado.Estado = EnumEstadoEnvio.EstadoEnvio.Desconocido; break;
            }
            if (resultado.Glosa.Length == 0) resultado.Glosa = resultado.Estado.GetStringValue();
            return resultado;
        }

        private static XDocument Consultar(int rut, string dv, long trackId, string token)
        {
            string cuerpo = "<getEstUp><RutCompania>" + rut + "</RutCompania><DvCompania>" + SiiHttp.Escapar(dv)
                + "</DvCompania><TrackId>" + trackId + "</TrackId><Token>" + SiiHttp.Escapar(token) + "</Token></getEstUp>";
            int http = SiiHttp.Soap("DTEWS/QueryEstUp.jws", cuerpo, token, out string soap);
            if (http == 401) return XDocument.Parse("<RESPUESTA><ESTADO>002</ESTADO><GLOSA>HTTP 401</GLOSA></RESPUESTA>");
            return SiiHttp.Retorno(soap, "getEstUpReturn");
        }

        /// <summary>The sum of every count of that name (one per document type in the answer).</summary>
        private static int Numero(XDocument r, string nombre)
        {
            int suma = 0;
            foreach (XElement e in r.Descendants())
                if (e.Name.LocalName == nombre && int.TryParse(e.Value.Trim(), out int n)) suma += n;
            return suma;
        }
    }
}
