/*
 * For one company RUT, finds sold DTEs not yet mailed, excluding types 39 and 41. Each one is
 * loaded to disk through MailComDatos and wrapped in an envelope by EmpaquetadorDTE using the
 * company certificate. It is then sent through MailClient, and the row is marked envio_com = 1.
 * Rows whose data fails validation are marked envio_com = 10 so they are not selected again. The
 * three steps share the datos list and must run in the order Consultar, Empaquetar, Enviar, which
 * Actualizar enforces. Suscriptor extends Empresa with two RCOF fields that default to "NO" and a
 * fixed early date.
 */
using ChileSystems.DTE.Engine.Documento;
using SIMPLE_API.AutoGeneradorDTE;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;
using SIMPLE_API.CertificadoX509;

namespace PribeVo
{
    [Serializable]
    public class Suscriptor : Empresa
    {
        private string _emiteRCOF = "NO";
        private DateTime fechaRCOF = new DateTime(1900, 1, 1);

        public string EmiteRCOF { get => _emiteRCOF; set => _emiteRCOF = value; }
        public DateTime FechaRCOF { get => fechaRCOF; set => fechaRCOF = value; }
    }

    public class MailCom
    {
        //variable de la clase
        private string rut = null;
        private Uri uriMailRut = null;
        private Suscriptor empresa = null;
        private X509 x509 = null;
        private Uri uriEsquema = null;
        /// <summary>
        /// Filled by Consultar, then read in turn by Empaquetar and Enviar.
        /// </summary>
        private List<MailComDatos> datos = new List<MailComDatos>();



        //constructor
        public MailCom(string rut)
        {
            this.rut = rut;
            // Company data, certificate and schema location are read from Conf.Datos once, when
            // the object is built.
            this.empresa = Conf.Datos.ObtenerEmpresa(rut);
            this.x509 = Conf.Datos.X509;
            this.uriEsquema = Conf.Datos.UriEsquemas;
            // variables utilizadas
            this.uriMailRut = new Uri(Path.Combine(Conf.uriRaiz.LocalPath, "CorreosCom", rut));
            // directorio para xml dte consultados
            Directory.CreateDirectory(uriMailRut.LocalPath);
        }

        //metodos publicos de la clase
        public async System.Threading.Tasks.Task<bool> Actualizar()
        {
            // The steps run in order; querying and packaging run off the calling (window) thread.
            // The method returns false if any send fails.
            await System.Threading.Tasks.Task.Run(() => { this.Consultar(); this.Empaquetar(); });
            return await this.Enviar();
        }

        //metodos privados de la clase

        /// <summary>
        /// consultar dte que faltan enviar
        /// </summary>
        private void Consultar()
        {

            // Selects rows whose estado_sii is '3' or '4' and whose envio_com is '0', leaving out
            // types 39 and 41; correo_com is passed on to MailComDatos.
            string sql = "SELECT tipo_sii, numdoc, dte_xml, dte_hash, correo_com FROM xmlventas_" + rut + " WHERE estado_sii in ('3','4') AND envio_com = '0' AND tipo_sii NOT IN (39,41)";
            DataTable dtOrigen = new DataTable();

            try
            {
                MasterLog.Agregar("MailCom: Consultando DTE a enviar por correo desde la empresa " + rut + ".", false);
                string log;
                dtOrigen = Conexion.ObtenerDatos(sql, Conf.Datos.CnxVentas, out log);
                MasterLog.Agregar($"MailCom: Se obtuvieron ({dtOrigen.Rows.Count}) dte para reenviar.", false);
            }
            catch (Exception ex)
            {
                // On failure dtOrigen stays an empty table, so the loop below adds nothing and
                // nothing is sent.
                MasterLog.Agregar("MailCom:(63): " + ex.Message, false);
            }

            // Cleared so a second Actualizar on the same instance does not resend items from the
            // previous run.
            datos.Clear();
            foreach (DataRow r in dtOrigen.Rows)
            {
                try
                {
                    MasterLog.Agregar("MailCom: Cargando DTE a memoria de la empresa " + rut + ".", false);
                    //cargar variables en clase para luego generar los sobres de dte
                    MailComDatos md = new MailComDatos((byte[])r["dte_xml"], r["tipo_sii"].ToString(), r["numdoc"].ToString(), uriMailRut, r["dte_hash"].ToString(), r["correo_com"].ToString());

                    // Setting envio_com to 10 moves the row out of the envio_com = '0' selection,
                    // so it is not retried.
                    if (!md.DatosOK)
                    {
                        string log = string.Empty;
                        string editar = "UPDATE  xmlventas_" + rut + " SET  envio_com = 10 WHERE tipo_sii = " + r["tipo_sii"].ToString() + " AND numdoc = " + r["numdoc"].ToString() + "";
                        Rentenor.Util.Conexion.EjecutarQuery(editar, Conf.Datos.CnxVentas, out log);
                        MasterLog.Agregar("MailCom(79): Error al cargar dte " + r["tipo_sii"].ToString() + "-" + r["numdoc"].ToString() + "-" + rut + " en memoria.", false);
                        continue;
                    }
                    datos.Add(md);
                    MasterLog.Agregar("MailCom: Carga y creacion exitosa de DTE " + r["tipo_sii"].ToString() + " - " + r["numdoc"].ToString() + " de la empresa " + rut + ".", false);
                }
                catch (Exception)
                {
                    // An exception here leaves envio_com unchanged, so the row is selected again
                    // on the next run.
                    MasterLog.Agregar("MailCom(79): Error al cargar dte " + r["tipo_sii"].ToString() + "-" + r["numdoc"].ToString() + "-" + rut + " en memoria.", false);
                }
            }
        }

        /// <summary>
        /// empaquetar dte para enviar por email
        /// </summary>
        private void Empaquetar()
        {
            //generar paquetes de dtes de los dtes
            foreach (MailComDatos d in datos)
            {
                try
                {
                    // Waits 1.5 seconds before each envelope, so 10 DTEs add about 15 seconds to
                    // packaging.
                    System.Threading.Thread.Sleep(1500);
                    MasterLog.Agregar("MailCom: Generando sóbre DTE (" + Path.GetFileName(d.UriDTE.LocalPath) + ").", false);
                    EmpaquetadorDTE empa = new EmpaquetadorDTE(empresa, x509.Certificado, d.UriMailRutFecha, uriEsquema);
                    // UriPaquete and EnvioDTEID are set only on success; after a failure
                    // UriPaquete stays null and the item still goes on to Enviar.
                    d.UriPaquete = empa.EmpaquetarDTE(d.UriDTE, d.RutDvDest);
                    d.EnvioDTEID = empa.Paquete.SetDTE.Id;
                    MasterLog.Agregar("MailCom: Sóbre generado correctamente (" + Path.GetFileName(d.UriPaquete.LocalPath) + ").", false);
                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("MailCom: Error al generar el sóbre (" + Path.GetFileName(d.UriDTE.LocalPath) + "). " + ex.Message + ".", false);
                    continue;
                }
            }
        }

        /// <summary>
        /// Builds a new MailClient for each DTE; a failure on one item sets the result to false and
        /// moves on to the next.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Enviar()
        {
            bool respuesta = true;
            foreach (MailComDatos d in datos)
            {
                try
                {
                    //rutas de archivos adjuntos
                    var miEmail = new Mail
                    {
                        Remitente = d.NombRemi,
                        MailRemi = Conf.Datos.CuentMail,
                        Destinatario = d.RutDvDest,
                        MailDest = d.MailDestList,
                        Asunto = "Envio de documento electrónico",
                        Html = MailComTemplate.ObtenerHTML(d.Tipo_sii, d.Numdoc, d.NombRemi, d.NombDest, d.Codigo),
                        Adjunto = new List<string> { d.UriPaquete.LocalPath, },
                        AdjuntoObj = d.Pdf,
                        AdjuntoNomb = d.NombrePdf
                    };

                    string servSali = Conf.Datos.ServSali;
                    // A port value that int.Parse cannot read throws inside the try, so every item
                    // fails and is logged.
                    int puertSali = int.Parse(Conf.Datos.PuertSali);
                    bool ssl = Conf.Datos.Ssl == "SI";
                    string cuentMail = Conf.Datos.CuentMail;
                    string claveMail = Conf.Datos.ClaveMail;

                    bool enviado = false;
                    using (var cliente = new MailClient(servSali, puertSali, ssl, cuentMail, claveMail))
                    {
                        enviado = await cliente.Enviar(miEmail);
                    }

                    // When enviado is false, envio_com stays 0, so the DTE is tried again next
                    // run, and the overall result is false.
                    if (enviado)
                    {
                        string log = string.Empty;

                        //actualizar en base de datos que fue enviado
                        string sql = "UPDATE  xmlventas_" + rut + " SET  envio_com = 1 WHERE tipo_sii = " + d.Tipo_sii + " AND numdoc = " + d.Numdoc + "";
                        Conexion.EjecutarQuery(sql, Conf.Datos.CnxVentas, out log);
                        MasterLog.Agregar("MailCom: Mail enviado correctamente a " + String.Join("; ", d.MailDestList.ToArray()) + ".", false);
                    }
                    else respuesta = false;
                }
                catch (Exception ex)
                {
                    // The null-conditional access covers items whose packaging failed, where
                    // UriPaquete is null; Path.GetFileName(null) returns null.
                    MasterLog.Agregar("MailCom: Error al enviar correo (" + Path.GetFileName(d.UriPaquete?.LocalPath) + "). " + ex.Message + ".", false);
                    respuesta = false;
                    continue;
                }
            }

            return respuesta;
        }

    }
}
