/*
 * Runs one company's acknowledgement check on a worker thread. It reads pending rows from that
 * company's xmlventas_<rut> table, asks the SII claims service about each one, and writes the
 * latest event back with a parameterized UPDATE. LlamarServicio builds the SOAP request, sends the
 * session token as a cookie, and is also used by ConsFechReceDTE_SII; LeerRespuesta maps the reply
 * onto the Acuse types. Each document has its own try, so one failed call is logged, the loop
 * moves on and that row stays NULL for a later cycle. The connection string and the token file
 * both come from Conf, so they follow the instance Conf last loaded.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;
using SIMPLE_API.WS.Autenticacion;

namespace PribeVo
{
    /// <summary>
    /// Per-company job: for each accepted document whose acknowledgement is still pending, asks the
    /// SII's registro de reclamos (listarEventosHistDoc) for the receiver's event and records it in
    /// estado_acuse and motivo_acuse. A document with no event yet stays pending for the next cycle.
    /// </summary>
    public class ConsultorEstadoAcuse
    {
        private string rut;
        private string dv;

        public ConsultorEstadoAcuse(string rut, string dv)
        {
            this.rut = rut;
            this.dv = dv;
        }

        public async Task Actualizar()
        {
            await Task.Run(() =>
            {
                // Only the types the SII's claims registry covers: facturas 33, 34 and 43.
                string sql = "SELECT tipo_sii, numdoc FROM xmlventas_" + rut + " WHERE estado_sii IN (3,4) AND estado_acuse IS NULL AND tipo_sii IN (33,34,43)";
                MasterLog.Agregar("Acuse: Consultando acuse de recibo de la empresa " + rut + ".", false);
                DataTable tabla = Conexion.ObtenerDatos(sql, Conf.Datos.CnxVentas, out string error);
                foreach (DataRow fila in tabla.Rows)
                {
                    string tipo = fila["tipo_sii"].ToString();
                    string folio = fila["numdoc"].ToString();
                    try
                    {
                        // A network error, a reply that does not deserialize, or a reply missing
                        // one of the nested elements LeerRespuesta reads all throw into the catch
                        // below.
                        Acuse.ReturnData respuesta = LeerRespuesta(LlamarServicio("listarEventosHistDoc", rut, dv, tipo, folio));
                        // The history runs oldest first: the last event is the receiver's latest.
                        Acuse.Evento evento = respuesta.ListaEventosDoc?.LastOrDefault();
                        // The event is null both when the list element is absent and when it is
                        // empty; the row keeps estado_acuse NULL and is selected again on the next
                        // run.
                        if (evento == null)
                        {
                            MasterLog.Agregar("Acuse: DTE " + tipo + "-" + folio + " sin eventos. " + respuesta.DescResp, false);
                            continue;
                        }
                        // tipo and folio were read as text and are parsed back to int for the
                        // WHERE clause; motivo holds the event description followed by its date in
                        // brackets.
                        var parametros = new List<SqlParameter>
                        {
                            new SqlParameter("@estado", evento.CodEvento),
                            new SqlParameter("@motivo", evento.DescEvento + " (" + evento.FechaEvento + ")"),
                            new SqlParameter("@tipo", int.Parse(tipo)),
                            new SqlParameter("@folio", int.Parse(folio))
                        };
                        Conexion.ObtenerValor("UPDATE xmlventas_" + rut + " SET estado_acuse = @estado, motivo_acuse = @motivo WHERE tipo_sii = @tipo AND numdoc = @folio",
                            Conf.Datos.CnxVentas, parametros, CommandType.Text, out error);
                        MasterLog.Agregar("Acuse: DTE " + tipo + "-" + folio + " " + evento.CodEvento + " " + evento.DescEvento + ".", false);
                    }
                    catch (Exception ex)
                    {
                        MasterLog.Agregar("Acuse: Error al consultar acuse del DTE " + tipo + "-" + folio + ". " + ex.Message, false);
                    }
                }
            });
        }

        private static Acuse.ReturnData LeerRespuesta(string xml)
        {
            using (StringReader lector = new StringReader(xml))
                return ((Acuse.SoapEnvelope)new XmlSerializer(typeof(Acuse.SoapEnvelope)).Deserialize(lector)).Body.ListarEventosHistDocResponse.ReturnData;
        }

        /// <summary>
        /// Calls one operation of the SII's registroreclamodte service for a document and returns
        /// the SOAP reply. A refused call is tried once more with a new token.
        /// </summary>
        internal static string LlamarServicio(string operacion, string rut, string dv, string tipo, string folio)
        {
            string sobre = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.registroreclamodte.diii.sdi.sii.cl\"><soapenv:Body>"
                + "<ws:" + operacion + "><rutEmisor>" + rut + "</rutEmisor><dvEmisor>" + dv + "</dvEmisor><tipoDoc>" + tipo + "</tipoDoc><folio>" + folio + "</folio></ws:" + operacion + ">"
                + "</soapenv:Body></soapenv:Envelope>";
            // The UrlSII setting is joined without a separator, so it has to end with a slash.
            string url = ConfigurationManager.AppSettings["UrlSII"] + "WSREGISTRORECLAMODTE/registroreclamodteservice";
            // Conf.uriRaiz's LocalPath already ends with a directory separator, so this names
            // tknReclamos.dat inside the instance folder.
            string rutaToken = Conf.uriRaiz.LocalPath + "tknReclamos.dat";
            // This makes at most two calls. A WebException on attempt 0 is swallowed by the
            // filter, and the loop repeats with intento 1, which passes true to ObtenerToken. On
            // attempt 1 the filter is false, so the exception reaches the caller.
            for (int intento = 0; ; intento++)
            {
                using (WebClient cliente = new WebClient { Encoding = Encoding.UTF8 })
                {
                    cliente.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    cliente.Headers["SOAPAction"] = "\"\"";
                    cliente.Headers[HttpRequestHeader.Cookie] = "TOKEN=" + Token.ObtenerToken(Conf.Datos.X509.Certificado, rutaToken, intento > 0);
                    try
                    {
                        return cliente.UploadString(url, sobre);
                    }
                    catch (WebException) when (intento == 0)
                    {
                    }
                }
            }
        }
    }
}
