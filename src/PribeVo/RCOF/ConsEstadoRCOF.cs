/*
 * Finds the RCOF rows of one company still marked as sent in its xmlrcof_ table, asks the SII for
 * each one's current state and writes the result back to that table. Actualizar runs ConsultarSQL,
 * which fills the shared datos list from the database, and then ConsultarSII, which walks that
 * list, maps each reply to a stored state code and issues one UPDATE per row. Rows that stay in
 * state '2' keep matching the selection query, so they are checked again on the next call. Rows
 * moved to '3', '4' or '5' drop out of it.
 */
#region USING
using Rentenor.MasterLogs;
using ChileSystems.DTE.WS.EstadoEnvio;
using SIMPLE_API;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PribeVo.Configuraciones;
using System.Data;
using Rentenor.Util;
using SIMPLE_API.CertificadoX509;
#endregion

namespace PribeVo.RCOF
{
    //Datos de las RCOF a consultar
    public class ConsEstadoRCOF_Datos
    {
        /// <summary>
        /// TrackID is kept as text from the database and only parsed to a number when the SII is
        /// queried, so a non-numeric value fails there for that row alone.
        /// </summary>
        public ConsEstadoRCOF_Datos(DateTime fechaContable, string secuenciaEnvio, string trackid)
        {
            FechaContable = fechaContable;
            SecuenciaEnvio = secuenciaEnvio;
            TrackID = trackid;
        }
        public DateTime FechaContable { get; internal set; }
        public string SecuenciaEnvio { get; internal set; }
        public string TrackID { get; internal set; }
    }

    //Consulta el estado de las RCOF
    public class ConsEstadoRCOF
    {

        /// <summary>
        /// rut is used both as the table-name suffix and, through int.Parse, as the numeric company
        /// id sent to the SII, so it must be digits only.
        /// </summary>
        private string rut;
        private Suscriptor empresa;
        private X509 x509;
        /// <summary>
        /// Filled by ConsultarSQL and read by ConsultarSII; it is cleared on each load, so a second
        /// call does not query the same RCOF twice.
        /// </summary>
        private List<ConsEstadoRCOF_Datos> datos = new List<ConsEstadoRCOF_Datos>();

        public ConsEstadoRCOF(string rut)
        {
            this.rut = rut;
            empresa = Conf.Datos.ObtenerEmpresa(rut);
            x509 = Conf.Datos.X509;
        }

        public async Task Actualizar()
        {

            // Companies that do not emit RCOF return at once, before any database or SII call.
            if (empresa.EmiteRCOF != "SI") return;

            // The two steps run in order on one pool thread, since ConsultarSII only iterates what
            // ConsultarSQL has just loaded.
            await Task.Run(() =>
            {
                ConsultarSQL();
                ConsultarSII();
            });

        }

        //Consulta por datos de los rcof's a consultar
        public void ConsultarSQL()
        {
            // Selects only rows whose estado_sii is '2', the sent state that ConsultarSII later
            // either keeps or replaces.
            string consulta = "SELECT fecha_contable, secuencia_envio, trackid FROM xmlrcof_" + rut + " WHERE estado_sii = '2'";
            DataTable tabla = new DataTable();
            try
            {
                MasterLog.Agregar("ConsEstadoRCOF: Consultando estado RCOF de la empresa " + rut + ".");
                string error;
                tabla = Conexion.ObtenerDatos(consulta, Conf.Datos.CnxRCOF, out error);

                MasterLog.Agregar( String.Format("ConsEstadoRCOF: Se obtuvieron ({0}) RCOF para consultar.", tabla.Rows.Count));
            }
            catch (Exception ex)
            {
                // If loading throws, tabla stays the empty table created above, so the loop below
                // adds nothing and datos ends empty.
                MasterLog.Agregar("Cons(76): " + ex.Message);
            }

            //Cargar las RCOF en memoria
            datos.Clear();
            foreach (DataRow row in tabla.Rows)
            {
                // Each row is converted on its own, so a bad date or missing field skips only that
                // row and the rest still load.
                try
                {
                    MasterLog.Agregar("ConsEstadoRCOF: Cargando RCOF a consultar en memoria de la empresa " + rut + ".");

                    // fecha_contable goes through its string form and Convert.ToDateTime, so it is
                    // parsed with the current culture.
                    var packRCOF = new ConsEstadoRCOF_Datos(Convert.ToDateTime(row["fecha_contable"].ToString()), row["secuencia_envio"].ToString(), row["trackid"].ToString());

                    datos.Add(packRCOF);

                    MasterLog.Agregar( String.Format("ConsEstadoRCOF: Carga exitosa de rcof '{0}' - secuencia de envio '{1}' de la empresa {2}.", row["fecha_contable"].ToString(), row["secuencia_envio"].ToString(), rut));
                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("ConsEstadoRCOF(66): Error al cargar rcof de la empresa '" + rut + "' en memoria. " +  ex.Message + ".");
                }
            }
        }


        //Consultar por el estado actual del RCOF
        private void ConsultarSII()
        {

            // Production mode, certificate and token file path are read once and shared by every
            // query in the loop.
            bool produccion = Conf.Datos.Produccion == "SI";
            var certificado = Conf.Datos.X509.Certificado;
            string rutaToken = Conf.uriRaiz.LocalPath + "tknFacturas.dat";
            string dv = empresa.DV;

            foreach (ConsEstadoRCOF_Datos d in datos)
            {
                try
                {
                    string error = string.Empty;
                    EstadoEnvioResult resultadoEnvio;
                    // Parsing happens inside the try, so a trackid that is not a number aborts
                    // only this row, which keeps estado_sii '2' and is retried later.
                    long trackId = long.Parse(d.TrackID);

                    MasterLog.Agregar(String.Format("Cons: Realizando consulta de estado al SII del RCOF '{0}' - secuencia de envio '{1}'.", d.FechaContable, d.SecuenciaEnvio));
                    // The company id is sent as the number parsed from rut, with DV passed
                    // separately.
                    resultadoEnvio = EstadoEnvio.GetEstado(int.Parse(rut), dv, trackId, certificado, produccion, out error, rutaToken);



                    // State starts as '2', so any reply not mapped below, including token and
                    // cookie errors and intermediate steps, leaves the row pending.
                    string estadoRCOF = "2"; //Envio

                    string razonRCOF = "";

                    // Only the unauthorized-user, schema, signature, cover and rejected cases set
                    // '5', and only EnvioProcesado sets '3' or '4'. Every other case only logs.
                    switch (resultadoEnvio.Estado)
                    {
                        case EnumEstadoEnvio.EstadoEnvio.ErrorUsuarioNoAutorizado:
                            estadoRCOF = "5";
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF:{0}. {1}-{2}-{3}.", resultadoEnvio.Estado.GetStringValue(), rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioRecibidoOk:
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.ErrorCookie:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Error de cookie consulta estado {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.ErrorToken:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Error de Token inactivo. Consulta estado {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.ErrorTokenNoExiste:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Error de Token no existe. Consulta estado {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.ErrorRechazadoEsquema:
                            estadoRCOF = "5";
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: El envio fue rechazado por esquema. RCOF {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioSchemaValidado:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Schema Validado. {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioCaratulaOk:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Caratula OK. {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.ErroRechazadoFirma:
                            estadoRCOF = "5";
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Rechazado por error en firma. RCOF {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnviFirmaOk:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Firma OK. {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioProcesando:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Envio en proceso. {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioRechazadoCaratula:
                            estadoRCOF = "5";
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: Envio. Envio rechazado por error en caratula. RCOF {0}-{1}-{2}.", rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioProcesado: // Despachado
                            // Processed replies start as accepted without objections. A reparos
                            // count of exactly 1 gives '4', and a rejected count of exactly 1 then
                            // overrides to '5'. Example: reparos 1 and rechazados 1 ends as '5'
                            // with reason 'RCOF rechazado.'; reparos 0 and rechazados 0 stays '3'.
                            estadoRCOF = "3";
                            razonRCOF = "RCOF aceptado sin reparos.";

                            if (resultadoEnvio.CantidadReparos == 1)
                            {
                                estadoRCOF = "4";
                                razonRCOF = "RCOF aceptado con reparos.";

                                MasterLog.Agregar(String.Format("ConsEstadoRCOF: El RCOF {0}-{1}-{2} fue aceptado con reparos", rut, d.FechaContable, d.SecuenciaEnvio));
                            }

                            if (resultadoEnvio.CantidadRechazados == 1)
                            {
                                estadoRCOF = "5";
                                razonRCOF = "RCOF rechazado.";

                                MasterLog.Agregar(String.Format("ConsEstadoRCOF: El RCOF {0}-{1}-{2} fue rechazado", rut, d.FechaContable, d.SecuenciaEnvio));
                            }

                            break;
                        case EnumEstadoEnvio.EstadoEnvio.EnvioRechazado:
                            estadoRCOF = "5";

                            razonRCOF = "RCOF rechazado.";

                            MasterLog.Agregar(String.Format("ConsEstadoRCOF: El RCOF {0}-{1}-{2} fue rechazado", rut, d.FechaContable, d.SecuenciaEnvio));

                            break;
                        default:
                            MasterLog.Agregar(String.Format("ConsEstadoRCOF:{0}. {1}-{2}-{3}.", resultadoEnvio.Estado.GetStringValue(), rut, d.FechaContable, d.SecuenciaEnvio));
                            break;
                    }

                    string editar;
                    // A null Glosa becomes empty, and each single quote is doubled so the text
                    // fits inside the SQL string literal, for example a'b becomes a''b.
                    string glosa = (resultadoEnvio.Glosa ?? string.Empty).Replace("'", "''");


                    // While the row is still pending only motivo_sii is rewritten, so estado_sii
                    // stays '2' and the row is selected again on the next run.
                    if (estadoRCOF == "2")
                    {
                        // motivo_sii is the SII text, then ' | ', then the reason, so with no
                        // reason it ends in ' | '. fecha_contable is matched against
                        // ToShortDateString, whose format follows the current culture, and
                        // secuencia_envio is inserted unquoted.
                        editar = "UPDATE  xmlrcof_" + rut + " SET motivo_sii='" + glosa + " | " + razonRCOF + "' WHERE fecha_contable= '" +
                                             d.FechaContable.ToShortDateString() + "' AND secuencia_envio = " + d.SecuenciaEnvio + ".";
                    }
                    else
                    {
                        // Any other state also writes estado_sii, which takes the row out of the
                        // selection made by ConsultarSQL.
                        editar = "UPDATE  xmlrcof_" + rut + " SET estado_sii = " + estadoRCOF + ", motivo_sii='" + glosa + " | " + razonRCOF + "' WHERE fecha_contable= '" +
                                             d.FechaContable.ToShortDateString() + "' AND secuencia_envio = " + d.SecuenciaEnvio + ".";
                    }

                    if (estadoRCOF == "3")
                    {
                        MasterLog.Agregar(String.Format("ConsEstadoRCOF: El RCOF {0}-{1}-{2} fue aceptado sin reparos", rut, d.FechaContable, d.SecuenciaEnvio));
                    }

                    Conexion.EjecutarQuery(editar, Conf.Datos.CnxRCOF, out error);
                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("ConsEstadoRCOF: Error al consultar estado SII del RCOF empresa '" + rut + "'. " + ex.Message + ".");
                }
            }
        }
    }
}
