/*
 * Checks the SII status of one company's pending sales documents and writes the outcome back to
 * its table. The constructor loads the company and certificate from Conf.Datos. Actualizar runs
 * ConsultarSQL and then ConsultarSII inside one Task.Run. ConsultarSQL refills the shared datos
 * list with up to 20 rows whose estado_sii is '2', excluding tipo_sii 39 and 41. ConsultarSII then
 * queries each entry by its track id and updates estado_sii and motivo_sii for that tipo_sii and
 * numdoc. ConsultarSII works on whatever ConsultarSQL last loaded, so the two must run in that
 * order.
 */
using static ChileSystems.DTE.WS.EstadoEnvio.EnumEstadoEnvio;
using SIMPLE_API.CertificadoX509;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;

namespace PribeVo
{
    public class ConsultorEnviosFacturas
    {
        //FUNCIONES DE CONSULTA Y ACTUALIZACIÓN

        //VARIABLES GLOBALES

        //Rut de la empresa
        private string rut;

        //tabla de envios por enviar de la empresa
        private List<ConsEnviosFacturasDatos> datos = new List<ConsEnviosFacturasDatos>();
        /// <summary>
        /// Only its DV is read, in ConsultarSII.
        /// </summary>
        private Suscriptor empresa;

        private X509 x509;

        /// <summary>
        /// Looks up the company by rut in the shared configuration before any query runs.
        /// </summary>
        public ConsultorEnviosFacturas(string rut)
        {
            this.rut = rut;
            empresa = Conf.Datos.ObtenerEmpresa(rut);

            //certificado
            x509 = Conf.Datos.X509;
        }

        //ACTUALIZA LOS DATOS DE LA EMPRESA
        public async Task Actualizar()
        {
            // Moves the blocking SQL and web calls off the caller's thread; both steps run in
            // sequence inside the same task.
            await Task.Run(() =>
            {
                //1...CONSULTA EN SQL LOS DTE CON ESTADO SII PENDIENTE
                ConsultarSQL();

                //2...CONSULTA AL SII EL ESTADO DE CADA UNO DE LOS DTE
                ConsultarSII();
            });
        }

        //OBTIENE LOS DTE CON ESTADO SII PENDIENTE
        public void ConsultarSQL()
        {
            // TOP(20) caps each batch. Rows that stay at '2' after ConsultarSII remain eligible,
            // so with 30 pending rows later calls keep selecting from the same set.
            string strSQL = "SELECT TOP(20) tipo_sii, numdoc, trackid FROM xmlventas_" + rut + " WHERE estado_sii = '2' AND tipo_sii NOT IN (39,41)";
            // Starts as an empty table, so if the query throws, the loop below has no rows and
            // datos ends up empty.
            DataTable dttDatos = new DataTable();
            string strErr;

            try
            {
                MasterLog.Agregar("Cons: Consultando estado DTE de la empresa " + rut + ".", false);
                dttDatos = Conexion.ObtenerDatos(strSQL, Conf.Datos.CnxVentas, out strErr);
                MasterLog.Agregar("Cons: Se obtuvieron (" + dttDatos.Rows.Count + ") dte para consultar.", false);
            }
            catch (Exception ex)
            {
                MasterLog.Agregar("Cons(76): " + ex.Message, false);
            }

            // Runs even after a failed query, so ConsultarSII never reprocesses entries from an
            // earlier call.
            datos.Clear();

            foreach (DataRow dtrDatos in dttDatos.Rows)
            {
                try
                {
                    MasterLog.Agregar("Cons: Cargando DTE a consultar en memoria de la empresa " + rut + ".", false);
                    // ToString turns a DBNull column into an empty string; an empty trackid then
                    // fails long.Parse in ConsultarSII and is only logged there.
                    ConsEnviosFacturasDatos obj = new ConsEnviosFacturasDatos(
                        dtrDatos["tipo_sii"].ToString(),
                        dtrDatos["numdoc"].ToString(),
                        dtrDatos["trackid"].ToString()
                    );
                    datos.Add(obj);
                    MasterLog.Agregar("Cons: Carga exitosa de DTE " + dtrDatos["tipo_sii"].ToString() + " - " + dtrDatos["numdoc"].ToString() + " de la empresa " + rut + ".", false);
                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("Cons(66): Error al cargar dte " + dtrDatos["tipo_sii"].ToString() + "-" + dtrDatos["numdoc"].ToString() + "-" + rut + " en memoria. " + ex.Message + ".", false);
                }
            }
        }

        private void ConsultarSII()
        {
            // Only the exact text "SI" selects production; any other value, including "si", does
            // not.
            bool esProduccion = Conf.Datos.Produccion == "SI";
            // Token file path under Conf.uriRaiz, handed to GetEstado with the other inputs.
            string pathToken = Conf.uriRaiz.LocalPath + "tknFacturas.dat";
            X509Certificate2 certificado_X509 = Conf.Datos.X509.Certificado;
            string dv = empresa.DV;
            foreach (ConsEnviosFacturasDatos sobre in datos)
            {
                try
                {
                    ChileSystems.DTE.WS.EstadoEnvio.EstadoEnvioResult estadoEnvio;
                    string respuestaResult;
                    // Throws on a blank or non-numeric track id; the catch below logs it and that
                    // DTE keeps its row unchanged.
                    long trackID = long.Parse(sobre.Trackid);

                    MasterLog.Agregar("Cons: Realizando consulta de estado al SII del DTE " + sobre.Tipo_sii + " - " + sobre.Numdoc + ".", false);

                    // Sends the company rut as an int, the company DV, the track id and the
                    // certificate; respuestaResult is filled by GetEstado.
                    estadoEnvio = ChileSystems.DTE.WS.EstadoEnvio.EstadoEnvio.GetEstado(int.Parse(rut), dv, trackID, certificado_X509, esProduccion, out respuestaResult, pathToken);

                    // "2" is the pending value ConsultarSQL selects on. Only the Rechazado,
                    // ConFirmaError, EstadoCaratulaError and EstadoDTE_Sinerror cases change it;
                    // every other case leaves the row pending.
                    string estadoSQL = "2";
                    string complemento = "";

                    //estadoEnvio = Estado de la consulta
                    //en base a esto mostramos: 
                    //a)Un mensaje de ok de Envio.
                    //b)Un mensaje de Error, segun el que llegue
                    switch (estadoEnvio.Estado)
                    {
                        // These cases, like default, only log the enum's string value and leave
                        // estadoSQL at "2".
                        case EstadoEnvio.ArchivoExcedeTamaño:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.DETdePrimaRechazado:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.DTEs_EnProceso:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.ErrorClaveSII:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.ErrorEndpointSID:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.ErrorMostrarEstado:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoError:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoEnvio_Error:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoEnvio_Procesando:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoEnvio_Recibido:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EsquemaInválido:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.NombreSchemaInválido:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.NumeroDTEInválido:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.NumeroDTEs_Diferentes:
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        // Desconocido logs nothing, but motivo_sii is still updated below.
                        case EstadoEnvio.Desconocido:                         // 0
                            break;
                        case EstadoEnvio.ErrorCookie:                         // 1
                            MasterLog.Agregar("Cons: Error de cookie consulta estado " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.TokenInactivo:                       // 2
                            MasterLog.Agregar("Cons: Error de Token inactivo. Consulta estado " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.TokenNoExiste:                       // 3
                            MasterLog.Agregar("Cons: Error de Token no existe. Consulta estado " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        // Rejections by schema, signature or cover map to estado "5".
                        case EstadoEnvio.Rechazado:                           // 4
                            estadoSQL = "5";
                            MasterLog.Agregar("Cons: El envio fue rechazado por esquema. DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.SchemaValidado:                      // 5
                            MasterLog.Agregar("Cons: Envio. Schema Validado. " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.CaratulaOk:                          // 6
                            MasterLog.Agregar("Cons: Envio. Caratula OK. " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.ConFirmaError:                       // 7
                            estadoSQL = "5";
                            MasterLog.Agregar("Cons: Envio. Rechazado por error en firma. DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.ConFirmaOk:                          // 8
                            MasterLog.Agregar("Cons: Envio. Firma OK. " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EnvioProceso:                        // 9
                            MasterLog.Agregar("Cons: Envio. Envio en proceso. " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoCaratulaError:                 // 10
                            estadoSQL = "5";
                            MasterLog.Agregar("Cons: Envio. Envio rechazado por error en caratula. DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                        case EstadoEnvio.EstadoDTE_Sinerror:                  // 11
                            // Each count is compared to exactly 1, and the checks run in order, so
                            // the last true one wins. With CantidadAceptados 1 and CantidadReparos
                            // 1 the result is "4". If no count equals 1, for example 2 accepted,
                            // estadoSQL stays "2" and complemento stays empty.
                            if (estadoEnvio.CantidadAceptados == 1)
                            {
                                estadoSQL = "3";
                                complemento = "DTE aceptado sin reparos.";
                                MasterLog.Agregar("Cons: El DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + " fue aceptado sin reparos", false);
                            }
                            if (estadoEnvio.CantidadReparos == 1)
                            {
                                estadoSQL = "4";
                                complemento = "DTE aceptado con reparos.";
                                MasterLog.Agregar("Cons: El DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + " fue aceptado con reparos", false);
                            }
                            if (estadoEnvio.CantidadRechazados == 1)
                            {
                                estadoSQL = "5";
                                complemento = "DTE rechazado.";
                                MasterLog.Agregar("Cons: El DTE " + sobre.Tipo_sii + "-" + sobre.Numdoc + " fue rechazado", false);
                            }
                            break;
                        default:
                            // Any state not listed above is logged with its string value and stays
                            // pending.
                            MasterLog.Agregar("Cons:" + estadoEnvio.Estado.GetStringValue() + ". " + sobre.Tipo_sii + "-" + sobre.Numdoc + ".", false);
                            break;
                    }

                    // A null Glosa becomes empty, and each single quote is doubled so the text
                    // cannot close the SQL literal. For example, it's becomes it''s.
                    string glosa = (estadoEnvio.Glosa ?? "").Replace("'", "''");

                    // For a pending result only motivo_sii changes, so the row stays at '2' and
                    // ConsultarSQL can pick it up again.
                    if (estadoSQL == "2")
                    {
                        // motivo_sii is written as glosa, then " | ", then complemento; for a
                        // pending row complemento is empty, giving "glosa | ".
                        Conexion.EjecutarQuery("UPDATE  xmlventas_" + rut + " SET motivo_sii='" + glosa + " | " + complemento + "' WHERE tipo_sii=" + sobre.Tipo_sii + " AND numdoc = " + sobre.Numdoc, Conf.Datos.CnxVentas, out string respuesta);
                    }
                    else
                    {
                        // estadoSQL is inserted unquoted and can only be "3", "4" or "5" at this
                        // point.
                        Conexion.EjecutarQuery("UPDATE  xmlventas_" + rut + " SET estado_sii = " + estadoSQL + ", motivo_sii='" + glosa + " | " + complemento + "' WHERE tipo_sii=" + sobre.Tipo_sii + " AND numdoc = " + sobre.Numdoc, Conf.Datos.CnxVentas, out string respuesta);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one DTE is logged and the loop continues with the next; no
                    // update is made for the failed one.
                    MasterLog.Agregar("Reenvio: Error al consultar estado SII del dte " + sobre.Tipo_sii + "-" + sobre.Numdoc + ". " + ex.Message, false);
                }
            }
        }
    }

    /// <summary>
    /// Holds one pending row as the text read from the table; numeric parsing happens only in
    /// ConsultarSII.
    /// </summary>
    public class ConsEnviosFacturasDatos
    {
        public ConsEnviosFacturasDatos(string tipo_sii, string numdoc, string trackid)
        {
            this.tipo_sii = tipo_sii;
            this.numdoc = numdoc;
            this.trackid = trackid;
        }

        //ACCESORS - MUTTATOR

        //variable TipoSII
        private string tipo_sii;

        public string Tipo_sii
        {
            get { return tipo_sii; }
            set { tipo_sii = value; }
        }

        //variable documento
        private string numdoc;

        public string Numdoc
        {
            get { return numdoc; }
            set { numdoc = value; }
        }

        //variable trackid
        private string trackid;

        public string Trackid
        {
            get { return trackid; }
            set { trackid = value; }
        }
    }
}
