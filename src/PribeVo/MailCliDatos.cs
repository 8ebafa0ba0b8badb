/*
 * Holds the data for e-mailing one DTE to its receiver. The constructor writes the XML bytes into
 * a per-day folder under the given root. It then parses the DTE for the sender and receiver, looks
 * up the receiver's mail address, and sets DatosOK from that address. Packaging code later fills
 * UriPaquete and EnvioDTEID. NombreArchivo and Codigo read state that the constructor and that
 * later step leave behind.
 */
using ChileSystems.DTE.Engine.Documento;
using ChileSystems.DTE.Engine.XML;
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;

namespace PribeVo
{
    public class MailCliDatos
    {
        //variables de la clase
        private byte[] dte;
        private string tipo_sii;
        private string numdoc;
        private string nombRemi;
        private string rutDvRemi;
        private string mailRemi;
        private string nombDest;
        private string mailDestCont;
        private string rutDvDest;
        private string envioDTEID;


        //paths
        private Uri uriDTE;
        private Uri uriPaquete;
        /// <summary>
        /// Per-day subfolder of the root passed to the constructor; the DTE XML is written here and
        /// packaging writes its envelope here too.
        /// </summary>
        private Uri uriMailRutFecha;
        private string hash;


        /// <summary>
        /// Stays false until Validar runs at the end of the constructor; it is true only when the
        /// receiver address passes every check.
        /// </summary>
        private bool datosOK = false; //valida si cumple con los datos para enviar

        //get y set 
        public byte[] Dte { get => dte; set => dte = value; }
        public string Tipo_sii { get => tipo_sii; set => tipo_sii = value; }
        public string Numdoc { get => numdoc; set => numdoc = value; }
        public Uri UriDTE { get => uriDTE; }
        public Uri UriPaquete { get => uriPaquete; set => uriPaquete = value; }
        public Uri UriMailRutFecha { get => uriMailRutFecha; set => uriMailRutFecha = value; }
        public string NombRemi { get => nombRemi; }
        public string RutDvRemi { get => rutDvRemi; }
        public string MailRemi { get => mailRemi; }

        public string NombDest { get => nombDest; }
        public string MailDestCont { get => mailDestCont; }
        public string RutDvDest { get => rutDvDest; }
        public string Hash { get => hash; }
        /// <summary>
        /// Takes the first run of 4 to 9 digits from the sender RUT, left-pads it to 9 with zeros
        /// and appends the hash. For example, "12345678-9" gives "012345678" followed by the hash.
        /// A null rutDvRemi makes Regex.Match throw.
        /// </summary>
        public string Codigo { get => "http://www.erpdocs.example/pdf/dte/" + System.Text.RegularExpressions.Regex.Match(rutDvRemi, @"\d{4,9}").ToString().PadLeft(9,'0') + hash; }
        public bool DatosOK { get => datosOK; set => datosOK = value; }
        public List<string> MailDestList { get => mailDestList; set => mailDestList = value; }
        public string EnvioDTEID { get => envioDTEID; set => envioDTEID = value; }


        //listado
        private List<string> mailDestList = new List<string>();



        //constructor
        public MailCliDatos(byte[] dte, string tipo_sii, string numdoc, Uri uriMailRut, string hash)
        {

            this.dte = dte;
            this.tipo_sii = tipo_sii;
            this.numdoc = numdoc;
            // variables utilizadas
            string fecha = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            // Uses a culture-invariant day-month-year name, so the folder name does not change
            // with machine settings. The trailing backslash makes LocalPath end in a separator, so
            // the next Path.Combine puts the file inside the folder.
            this.UriMailRutFecha = new Uri(Path.Combine(uriMailRut.LocalPath, fecha + "\\"));
            // The file name is "dte_<tipo_sii>_<numdoc>.xml", so the same document written twice
            // on one day overwrites the earlier file.
            this.uriDTE = new Uri(Path.Combine(UriMailRutFecha.LocalPath, "dte_" + tipo_sii + "_" + numdoc + ".xml"));
            this.hash = hash;
            // directorio para xml de DTE
            Directory.CreateDirectory(UriMailRutFecha.LocalPath);

            //escribir byte en archivo
            File.WriteAllBytes(uriDTE.LocalPath, dte);

            //carga los datos del dte y valida el correo del destinatario
            CargarDatos();
            // Must follow CargarDatos, because it reads the mailDestCont that CargarDatos sets.
            Validar();
        }

        //metodos privados de la clase
        private bool Validar()
        {
            // Starts as true; any failing check below turns it false, and every check runs.
            bool respuesta = true;                  // variable que se retorna con el resultado
            // A null or empty address leaves DatosOK false, so Consultar in MailCli marks the row
            // envio_cli = 10 instead of sending.
            if (mailDestCont == null) respuesta = false;
            if (mailDestCont == string.Empty) respuesta = false;
            if (!Utiles.ValidarCorreo(mailDestCont)) respuesta = false;
            this.datosOK = respuesta;
            return respuesta;
        }

        private void CargarDatos()
        {
            try
            {
                // The stored bytes are decoded as ISO-8859-1 before XML deserialization, so
                // accented text is read as Latin-1.
                string xml = Encoding.GetEncoding("ISO-8859-1").GetString(dte);
                DTE documento = XmlHandler.DeserializeFromString<DTE>(xml);


                this.nombRemi = documento.Documento.Encabezado.Emisor.RazonSocial;
                this.rutDvRemi = documento.Documento.Encabezado.Emisor.Rut;
                // The sender address comes from configuration, not from the DTE.
                this.mailRemi = Conf.Datos.CuentMail;

                this.nombDest = documento.Documento.Encabezado.Receptor.RazonSocial;
                this.rutDvDest = documento.Documento.Encabezado.Receptor.Rut;

                //MAIL INTERCAMBIO
                string rutSql = (rutDvDest ?? string.Empty).Replace("'", "''");
                // Apostrophes in the RUT were doubled just above, so the value stays inside the
                // SQL string literal. ISNULL turns a null column into an empty string.
                string sqlContribuyente = @"SELECT TOP(1) isnull([MAIL INTERCAMBIO], '') FROM contribuyentes1 WHERE [RUT] = '" + rutSql + @"'";
                string log = string.Empty;

                // Starts empty so the fallback checks below can test for an empty string.
                this.mailDestCont = string.Empty;
                // In production the address is looked up in contribuyentes1, then in
                // contribuyentes2, then through Utiles.ObtenerCorreoSII. In any other mode every
                // mail goes to the configured test address.
                if (Conf.Datos.Produccion == "SI")
                {
                    // Lookup exceptions are swallowed and leave whatever value was already
                    // assigned, so the SII fallback below still runs when the value is empty.
                    try
                    {
                        this.mailDestCont = Conexion.ObtenerValor(sqlContribuyente, Conf.Datos.CnxContribuyentes, out log);
                        if (this.mailDestCont == string.Empty)
                        {
                            sqlContribuyente = @"SELECT TOP(1) isnull([MAIL INTERCAMBIO], '') FROM contribuyentes2 WHERE [RUT] = '" + rutSql + @"'";
                            this.mailDestCont = Conexion.ObtenerValor(sqlContribuyente, Conf.Datos.CnxContribuyentes, out log);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (this.mailDestCont == string.Empty)
                        this.mailDestCont = Utiles.ObtenerCorreoSII(rutDvDest);
                }
                else
                {
                    this.mailDestCont = Conf.Datos.CuentMailDest;
                }

                // Only a trimmed, valid address enters MailDestList; Validar separately checks the
                // untrimmed mailDestCont.
                if (Utiles.ValidarCorreo(this.mailDestCont.Trim()))
                    this.MailDestList.Add(this.mailDestCont.Trim());
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is only logged, so some fields may stay null;
                // Validar then decides DatosOK.
                MasterLog.Agregar("MailCliComDatos(68): Error al cargar datos del cotribuyente. " + ex.Message + ".", false);
            }
        }

        /// <summary>
        /// Returns the envelope's file name, or an empty string when UriPaquete is still null
        /// because the exception is swallowed.
        /// </summary>
        public string NombreArchivo()
        {
            string respuesta = string.Empty;
            try
            {
                respuesta = Path.GetFileName(this.UriPaquete.LocalPath);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (respuesta == null)
                    respuesta = string.Empty;
            }

            return respuesta;
        }

    }
}
