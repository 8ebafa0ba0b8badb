/*
 * Loads the unsent sale documents of one company, builds an envelope file for each with
 * EmpaquetadorDTE and the configured certificate, and mails each envelope to its recipients over
 * SMTP. Actualizar runs the steps in order. Consultar fills the shared datos list, Empaquetar sets
 * UriPaquete and EnvioDTEID on each entry, and Enviar reads those values to send the mail and
 * update the row. Rows that fail to load are marked envio_cli = 10 and rows that were mailed are
 * marked envio_cli = 1, so the envio_cli = '0' filter skips both on later runs.
 */
using Newtonsoft.Json;
using SIMPLE_API.AutoGeneradorDTE;
using SIMPLE_API.CertificadoX509;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Rentenor;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;
namespace PribeVo
{
    /// <summary>
    /// One instance serves the one company given to the constructor, and its entries last until the
    /// next Consultar call clears them.
    /// </summary>
    class MailCli
    {
        #region Variables
        /// <summary>
        /// Entries for the current run. Empaquetar and Enviar walk this same list, so Consultar
        /// must fill it before they run.
        /// </summary>
        private List<MailCliDatos> datos = new List<MailCliDatos>();
        private string rut;
        /// <summary>
        /// The company folder CorreosCli/&lt;rut&gt; under the configured root, handed to each
        /// MailCliDatos as its base folder.
        /// </summary>
        private Uri uriMailRut;
        private Suscriptor empresa;
        private X509 x509;
        private Uri uriEsquema;
        #endregion

        #region Constructores
        /// <summary>
        /// Reads the company, certificate and schema location from Conf and creates the company
        /// mail folder; CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public MailCli(string rut)
        {
            this.rut = rut;

            empresa = Conf.Datos.ObtenerEmpresa(rut);
            x509 = Conf.Datos.X509;
            uriEsquema = Conf.Datos.UriEsquemas;

            uriMailRut = new Uri(Path.Combine(Conf.uriRaiz.LocalPath, @"CorreosCli", rut));
            Directory.CreateDirectory(uriMailRut.LocalPath);
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Consultar and Empaquetar block, and Empaquetar sleeps before each entry, so both run on
        /// a pool thread before Enviar awaits the sends. The result is false when any send fails,
        /// and true when all succeed or when nothing was loaded.
        /// </summary>
        public async Task<bool> Actualizar()
        {
            await Task.Run(() => { Consultar(); Empaquetar(); });
            return await Enviar();
        }
        private void Consultar()
        {
            // Only rows with estado_sii 3 or 4 and envio_cli 0 are picked, and types 39 and 41 are
            // left out of this mailing.
            string query = "SELECT tipo_sii, numdoc, dte_xml, dte_hash FROM xmlventas_" + rut + " WHERE estado_sii in ('3','4') AND envio_cli = '0' AND tipo_sii NOT IN (39,41)";
            DataTable tabla = new DataTable();

            // If the query throws, the error is logged and tabla stays an empty DataTable, so the
            // loop below adds nothing.
            try
            {
                MasterLog.Agregar("MailCli: Consultando DTE a enviar por correo desde la empresa " + rut + ".", false);
                string error;
                tabla = Conexion.ObtenerDatos(query, Conf.Datos.CnxVentas, out error);
                MasterLog.Agregar(string.Format("MailCli: Se obtuvieron ({0}) dte para reenviar.", tabla.Rows.Count), false);
            }
            catch (Exception ex)
            {
                MasterLog.Agregar("MailCli:(63): " + ex.Message, false);
            }

            // Cleared on every call so that a second Actualizar does not resend entries from an
            // earlier run.
            datos.Clear();
            foreach (DataRow r in tabla.Rows)
            {
                try
                {
                    MasterLog.Agregar("MailCli: Cargando DTE a memoria de la empresa " + rut + ".", false);
                    // The cast to byte[] throws when dte_xml is DBNull or of another type. The row
                    // then goes to the catch below without being marked, and it is selected again
                    // on the next run.
                    MailCliDatos tmpDatos = new MailCliDatos((byte[])r["dte_xml"], r["tipo_sii"].ToString(), r["numdoc"].ToString(), uriMailRut, r["dte_hash"].ToString());
                    // An entry the loader flags as not usable is marked envio_cli = 10 and left
                    // out of datos, so it is neither packed nor retried.
                    if (!tmpDatos.DatosOK)
                    {
                        string er = string.Empty;
                        string queryM = "UPDATE  xmlventas_" + rut + " SET  envio_cli = 10 WHERE tipo_sii = " + r["tipo_sii"].ToString() + " AND numdoc = " + r["numdoc"].ToString();
                        Conexion.EjecutarQuery(queryM, Conf.Datos.CnxVentas, out er);
                        MasterLog.Agregar("MailCli(79): Error al cargar dte " + r["tipo_sii"].ToString() + "-" + r["numdoc"].ToString() + "-" + rut + " en memoria.", false);
                        continue;
                    }
                    datos.Add(tmpDatos);
                    MasterLog.Agregar("MailCli: Carga y creacion exitosa de DTE " + r["tipo_sii"].ToString() + " - " + r["numdoc"].ToString() + " de la empresa " + rut + ".", false);
                }
                catch (Exception)
                {
                    // Rows that throw while loading keep envio_cli = 0 and come back in the next
                    // query.
                    MasterLog.Agregar("MailCli(79): Error al cargar dte " + r["tipo_sii"].ToString() + "-" + r["numdoc"].ToString() + "-" + rut + " en memoria.", false);
                }
            }
        }
        private void Empaquetar()
        {
            foreach (MailCliDatos m in datos)
            {
                try
                {
                    // Waits 1500 ms before each envelope, so 20 entries take at least 30 s.
                    Thread.Sleep(1500);
                    MasterLog.Agregar("MailCli: Generando sóbre DTE (" + Path.GetFileName(m.UriDTE.LocalPath) + ").", false);
                    // A new packer is created for each entry, and it writes into that entry's
                    // dated folder.
                    var gen = new EmpaquetadorDTE(empresa, x509.Certificado, m.UriMailRutFecha, uriEsquema);
                    m.UriPaquete = gen.EmpaquetarDTE(m.UriDTE, m.RutDvDest);
                    // The envelope's SetDTE Id is stored on the entry so that Enviar can save it
                    // in the row after a successful send.
                    m.EnvioDTEID = gen.Paquete.SetDTE.Id;
                    MasterLog.Agregar("MailCli: Sóbre generado correctamente (" + Path.GetFileName(m.UriPaquete.LocalPath) + ").", false);
                }
                catch (Exception ex)
                {
                    // A failed entry stays in datos, and Enviar still tries to mail it.
                    MasterLog.Agregar("MailCli: Error al generar el sóbre (" + Path.GetFileName(m.UriDTE.LocalPath) + "). " + ex.Message + ".", false);
                }
            }
        }
        private async Task<bool> Enviar()
        {
            // Starts true and only ever turns false. The loop goes on after a failure, so the
            // other entries are still sent.
            bool respuesta = true;
            foreach (MailCliDatos m in datos)
            {
                try
                {
                    // The only attachment is the envelope path. MailClient skips paths that do not
                    // exist and sends the mail anyway.
                    Mail miEmail = new Mail()
                    {
                        Remitente = m.NombRemi,
                        MailRemi = Conf.Datos.CuentMail,
                        Destinatario = m.RutDvDest,
                        MailDest = m.MailDestList,
                        Asunto = "Envio de documento electrónico",
                        Html = MailComTemplate.ObtenerHTML(m.Tipo_sii, m.Numdoc, m.NombRemi, m.NombDest, m.Codigo),
                        Adjunto = new System.Collections.Generic.List<string>() { m.UriPaquete.LocalPath }
                    };

                    string servSali = Conf.Datos.ServSali;
                    // int.Parse throws on a port value that is not a number. The catch below then
                    // counts every entry as failed.
                    int puertSali = int.Parse(Conf.Datos.PuertSali);
                    // SSL is on only for the exact value "SI".
                    bool ssl = Conf.Datos.Ssl == "SI";
                    string cuentMail = Conf.Datos.CuentMail;
                    string claveMail = Conf.Datos.ClaveMail;

                    bool enviado = false;
                    // Each message gets its own client. MailClient.Enviar connects, and leaving
                    // the using block disconnects through Dispose.
                    using (var cliente = new MailClient(servSali, puertSali, ssl, cuentMail, claveMail))
                        enviado = await cliente.Enviar(miEmail);

                    // MailClient.Enviar returns false instead of throwing when sending fails. The
                    // row then keeps envio_cli = 0 and is tried again on the next run.
                    if (enviado)
                    {
                        string log = string.Empty;
                        // Saves the recipient text with single quotes doubled (O'Hara becomes
                        // O''Hara), or an empty value when it is null, together with the envelope
                        // id and file name.
                        string sql = "UPDATE  xmlventas_" + rut + " SET  envio_cli = 1, correo_cli = '" + (m.MailDestCont ?? string.Empty).Replace("'", "''") + "', envioDTEID_cliente = '" + m.EnvioDTEID + "', nmbEnvioCliente = '" + m.NombreArchivo() + "' WHERE tipo_sii = " + m.Tipo_sii + " AND numdoc = " + m.Numdoc;
                        Conexion.EjecutarQuery(sql, Conf.Datos.CnxVentas, out log);
                        MasterLog.Agregar("MailCli: Mail enviado correctamente a " + String.Join("; ", m.MailDestList.ToArray()) + ".", false);
                    }
                    else respuesta = false;
                }
                catch (Exception ex)
                {
                    // UriPaquete is null when no envelope was made, so the null-conditional is
                    // used here; Path.GetFileName(null) returns null and the message still
                    // concatenates.
                    MasterLog.Agregar("MailCli: Error al enviar correo (" + Path.GetFileName(m.UriPaquete?.LocalPath) + "). " + ex.Message + ".", false);
                    respuesta = false;
                }
            }
            return respuesta;
        }
        #endregion
    }
}
