/*
 * Sends the pending RCOF documents of one company to the SII and records the outcome in its
 * xmlrcof_ table. Actualizar runs Consultar, which loads rows whose trackid is '-1' into the
 * shared datos list, then EnviarRCOF. EnviarRCOF decodes and parses each stored XML, sends it and
 * writes back the returned track id and a state. A row only leaves the '-1' selection once a send
 * returns a non-null result with a track id other than -1.
 */
#region USING
using Rentenor.MasterLogs;
using ChileSystems.DTE.WS.EnvioDTE;
using SIMPLE_API;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using PribeVo.Configuraciones;
using System.Data;
using Rentenor.Util;
using System.Xml.Linq;
using SIMPLE_API.CertificadoX509;
#endregion

namespace PribeVo.RCOF
{
    internal class EnviadorRCOF
    {

        private string rut;
        private Suscriptor empresa;
        private X509 x509;
        private List<EnviadorRCOF_Datos> datos = new List<EnviadorRCOF_Datos>();

        public EnviadorRCOF(string rut)
        {
            this.rut = rut;
            empresa = Conf.Datos.ObtenerEmpresa(rut);
            x509 = Conf.Datos.X509;
        }

        public async Task<bool> Actualizar()
        {
            // Returns false both when the company does not emit RCOF and after the work finishes.
            if (empresa.EmiteRCOF != "SI") return false;

            // Loading must finish before sending, since EnviarRCOF iterates datos as Consultar
            // left it.
            await Task.Run(() => {
                Consultar();
                EnviarRCOF();
            });

            return false;
        }

        private void Consultar()
        {
            string consulta = "SELECT rcof_xml, fecha_contable, secuencia_envio, nombre_archivo FROM xmlrcof_" + rut + " WHERE trackid = '-1'";
            DataTable tabla = new DataTable();
            try
            {
                MasterLog.Agregar("EnviadorRCOF: Consultando RCOF a enviar de la empresa " + rut + ".");
                string error;
                tabla = Conexion.ObtenerDatos(consulta, Conf.Datos.CnxRCOF, out error);

                MasterLog.Agregar( String.Format("EnviadorRCOF: Se obtuvieron ({0}) RCOF para enviar.", tabla.Rows.Count));
            }
            catch (Exception ex)
            {
                // On a failed query tabla stays empty, so nothing is loaded and nothing is sent.
                MasterLog.Agregar("EnviadorRCOF(54): " + ex.Message);
            }

            //Cargar las RCOF en memoria
            datos.Clear();
            foreach (DataRow row in tabla.Rows)
            {
                try
                {
                    MasterLog.Agregar("EnviadorRCOF(62): Cargando RCOF a memoria de la empresa " + rut + ".");

                    // rcof_xml must hold binary data for the byte[] cast, and secuencia_envio must
                    // parse as an int. A row failing either is logged and skipped.
                    var packRCOF = new EnviadorRCOF_Datos((byte[])row["rcof_xml"], Convert.ToDateTime(row["fecha_contable"]), int.Parse(row["secuencia_envio"].ToString()), row["nombre_archivo"].ToString());

                    datos.Add(packRCOF);

                    MasterLog.Agregar( String.Format("EnviadorRCOF(65): Carga exitosa de RCOF {0} - Secuencia de envio {1} de la empresa {2}.", packRCOF.FechaContable, packRCOF.SecuenciaEnvio, rut));
                }
                catch (Exception)
                {
                    MasterLog.Agregar("EnviadorRCOF(69): Error al cargar RCOF de la empresa '" + rut + "' en memoria.");
                }
            }
        }

        private void EnviarRCOF()
        {
            foreach (EnviadorRCOF_Datos d in datos)
            {
                try
                {
                    string error = string.Empty;

                    bool produccion = Conf.Datos.Produccion == "SI";

                	MasterLog.Agregar( String.Format("EnviadorRCOF: Realizando reenvio de RCOF ({0}) - Secuencia envio ({1}).", d.FechaContable, d.SecuenciaEnvio));

                    //Conversion de caracteres para decodificar los tildes
                    string xmlRCOF = Encoding.GetEncoding("ISO-8859-1").GetString(d.Rcof);

                    // PreserveWhitespace keeps the document's whitespace exactly as stored when it
                    // is handed to EnvioDTE.EnviarXDocument.
                    var xDoc = XDocument.Parse(xmlRCOF, LoadOptions.PreserveWhitespace);
                    EnvioDTEResult resultadoEnvio = EnvioDTE.EnviarXDocument
                        (xDoc, d.NombreArchivo, empresa, x509,
                        produccion, out error, Conf.uriRaiz);

                    // A null result logs empty values and is skipped by the check below.
                    MasterLog.Agregar( String.Format("EnviadorRCOF: Envio del RCOF ({0}) - Secuencia de envio ({1}), respuesta del SII {2}. Estado: {3}.", d.FechaContable, d.SecuenciaEnvio, resultadoEnvio?.TrackId, resultadoEnvio?.Glosa));

                    // A null result or track id -1 leaves the row untouched with trackid '-1', so
                    // Consultar picks it up again on the next run.
                    if (resultadoEnvio == null) continue;
                    if (resultadoEnvio.TrackId == -1) continue;

                    //Inicio Estado de envio
                    //Estado = '2' Enviado
                    //Estado = '5' Rechazo
                    string estado = "2";
                    // Any other negative track id is stored as rejected '5'. Zero or positive
                    // stays '2', the state ConsEstadoRCOF polls. Example: TrackId 12345 stores
                    // trackid '12345' and estado_sii 2.
                    if (resultadoEnvio.TrackId < 0) estado = "5";

                    string glosa = (resultadoEnvio.Glosa ?? string.Empty).Replace("'", "''");

                    // The track id is written first, in its own statement, and once stored the row
                    // no longer matches the '-1' selection whatever the second update does.
                    // fecha_contable is matched against the DateTime's default text form in the
                    // current culture.
                    string editar = string.Format("UPDATE  xmlrcof_{0} SET trackid = '{1}' WHERE fecha_contable = '{2}' AND secuencia_envio = {3}", rut, resultadoEnvio.TrackId, d.FechaContable, d.SecuenciaEnvio);
                    Conexion.EjecutarQuery(editar, Conf.Datos.CnxRCOF, out error);

                    string editar2 = string.Format("UPDATE  xmlrcof_{0} SET estado_sii = {1}, motivo_sii ='{2}' WHERE  fecha_contable = '{3}' AND secuencia_envio = {4}", rut, estado, glosa, d.FechaContable, d.SecuenciaEnvio);
                    Conexion.EjecutarQuery(editar2, Conf.Datos.CnxRCOF, out error);

                }
                catch (Exception ex)
                {
                    //Envio no procesado y será reintentado más adelante
                    MasterLog.Agregar(String.Format("EnviadorRCOF: Error al enviar rcof ({0}) - secuencia de envio ({1} empresa ({2}). {3}.", d.FechaContable, d.SecuenciaEnvio, rut, ex.Message));
                    continue;
                }
            }
        }
    }
}
