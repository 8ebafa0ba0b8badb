// Stand-in for the SII boleta upload (ChileSystems.DTE.WS.EnvioBoleta, SIMPLE_API.WS.EnvioBoleta), written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using SIMPLE_API.AutoGeneradorDTE;
using SIMPLE_API.CertificadoX509;
using SIMPLE_API.WS;
using SIMPLE_API.WS.Autenticacion;
using SIMPLE_API.WS.EnvioBoleta;

namespace SIMPLE_API.WS.EnvioBoleta
{
    public static class EnumEstadoEnvioBoleta
    {
        public enum EstadoEnvioBoleta
        {
            [StringValue("Envio requiere atencion")] RequiereAtención = 0,
            [StringValue("Envio recibido por el SII")] EnvioRecibido = 1,
            RechazadoPorFormatoXmlDatosMalFormados = 2,
            RechazadoPorFormatoRequerimientoSinNodosDeEntrada = 3,
            RechazadoPorFormatoErrorInternoDeAplicacion = 4,
            [StringValue("Envio rechazado por error en esquema")] EnvioRechazadoPorErrorSchema = 5,
            [StringValue("Error en el archivo adjunto")] ErrorEnElArchivoAdjunto = 6,
            [StringValue("Envio rechazado")] EnvioRechazado = 7,
        }

        public static string GetStringValue(this EstadoEnvioBoleta estado) => StringValueAttribute.De(estado);
    }
}

namespace ChileSystems.DTE.WS.EnvioBoleta
{
    public class EnvioBoletaResult
    {
        public long trackid { get; set; } = -1;
        public string Glosa { get; set; }
        public EnumEstadoEnvioBoleta.EstadoEnvioBoleta enumEstadoEnvioBoleta { get; set; }
    }

    public class EnvioBoleta
    {
        /// <summary>
        /// Sends the EnvioBOLETA file to the SII's boleta service. trackid is -1 when nothing was
        /// received; log tells what happened. A 401 gets a fresh token and one retry.
        /// </summary>
        public static EnvioBoletaResult Enviar(Empresa empresa, string pathPaquete, X509 x509, bool produccion, out string log, string pathToken)
        {
            // In this stub produccion is never read, so the call goes to the same place either
            // way; the library uses it to choose between the SII's certification and production
            // servers.
            var resultado = new EnvioBoletaResult();
            try
            {
                byte[] archivo = File.ReadAllBytes(pathPaquete);
                SiiHttp.PartirRut(x509.Rut_DV, out string rutEnvia, out string dvEnvia);
                var campos = new Dictionary<string, string>
                {
                    { "rutSender", rutEnvia }, { "dvSender", dvEnvia },
                    { "rutCompany", empresa.Rut }, { "dvCompany", empresa.DV },
                };
                string nombre = Path.GetFileName(pathPaquete);
                const string ruta = "recursos/v1/boleta.electronica.envio";

                int http = SiiHttp.Subir(ruta, campos, nombre, archivo, Token.ObtenerToken(x509.Certificado, pathToken), out string json);
                if (http == 401)
                    http = SiiHttp.Subir(ruta, campos, nombre, archivo, Token.ObtenerToken(x509.Certificado, pathToken, true), out json);
                log = "HTTP " + http + " " + json;

                string estado = Campo(json, "estado");
                if (long.TryParse(Campo(json, "trackid"), out long track)) resultado.trackid = track;
                switch (estado)
                {
                    case "REC": case "EPR": case "RPR": case "RLV": case "SOK": case "FOK": case "CRT": case "PDR":
                        resultado.enumEstadoEnvioBoleta = EnumEstadoEnvioBoleta.EstadoEnvioBoleta.EnvioRecibido; break;
                    case "RSC":
                        resultado.enumEstadoEnvioBoleta = EnumEstadoEnvioBoleta.EstadoEnvioBoleta.EnvioRechazadoPorErrorSchema; break;
                    case "RFR": case "RCT":
                        resultado.enumEstadoEnvioBoleta = EnumEstadoEnvioBoleta.EstadoEnvioBoleta.EnvioRechazado; break;
                    default:
                        resultado.enumEstadoEnvioBoleta = http == 400
                            ? EnumEstadoEnvioBoleta.EstadoEnvioBoleta.ErrorEnElArchivoAdjunto
                            : EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RequiereAtención;
                        break;
                }
                if (http != 200 && estado != "RSC" && estado != "RFR" && estado != "RCT") resultado.trackid = -1;
                resultado.Glosa = resultado.enumEstadoEnvioBoleta.GetStringValue() + (estado == null ? "" : " (" + estado + ")");
            }
            catch (Exception ex)
            {
                resultado.trackid = -1;
                resultado.enumEstadoEnvioBoleta = EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RequiereAtención;
                resultado.Glosa = "Error al enviar al SII: " + ex.Message;
                log = resultado.Glosa;
            }
            return resultado;
        }

        /// <summary>A top-level JSON value (string or number) by name; null when absent.</summary>
        private static string Campo(string json, string nombre)
        {
            Match m = Regex.Match(json ?? "", "\"" + nombre + "\"\\s*:\\s*(\"(?<v>[^\"]*)\"|(?<v>-?\\d+))");
            return m.Success ? m.Groups["v"].Value : null;
        }
    }
}
