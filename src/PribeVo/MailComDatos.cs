/*
 * Prepares one document for mailing. It writes the XML bytes to a dated folder, reads the sender
 * and receiver from the XML, builds the recipient list, and renders a PDF with Stimulsoft from a
 * layout and data kept in the sender's own database. The constructor runs the steps in a fixed
 * order: CargarDatos fills the names, mailDestList and the connection string conexion, GenerarPDF
 * uses conexion, and Validar sets DatosOK last. Errors while loading or rendering are logged and
 * swallowed, so the object is created anyway. DatosOK reflects only whether recipients were found,
 * and Pdf is null when rendering failed.
 */
using ChileSystems.DTE.Engine.Documento;
using ChileSystems.DTE.Engine.XML;
using SIMPLE_API;
using SIMPLE_API.Security.Encrypt;
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;
namespace PribeVo
{
    public class MailComDatos
    {
        #region Variables
        /// <summary>
        /// Filled by CargarDatos with trimmed addresses that passed validation. It is empty when
        /// none did or when loading failed early.
        /// </summary>
        private List<string> mailDestList = new List<string>();
        private string nombRemi;
        private string rutDvRemi;
        private string rutRemi;
        private string mailRemi;
        private string nombDest;
        /// <summary>
        /// The raw recipient text passed to the constructor, with addresses separated by ';'. It is
        /// the source of mailDestList in production.
        /// </summary>
        private string mailDestCont;
        private string rutDvDest;
        private string envioDTEID;
        /// <summary>
        /// Connection string to the sender's own database, built in CargarDatos. It stays null if
        /// loading fails first.
        /// </summary>
        private string conexion;
        private byte[] pdf;
        private string nombrePdf;
        private byte[] dte;
        private string tipo_sii;
        private string numdoc;
        private Uri uriDTE;
        private Uri uriPaquete;
        private Uri uriMailRutFecha;
        private string hash;
        private bool datosOK;
        #endregion

        #region Propiedades
        public byte[] Dte
        {
            get { return dte; }
            set { dte = value; }
        }
        public string Tipo_sii
        {
            get { return tipo_sii; }
            set { tipo_sii = value; }
        }
        public string Numdoc
        {
            get { return numdoc; }
            set { numdoc = value; }
        }
        public Uri UriDTE
        {
            get { return uriDTE; }
        }
        public Uri UriPaquete
        {
            get { return uriPaquete; }
            set { uriPaquete = value; }
        }
        public Uri UriMailRutFecha
        {
            get { return uriMailRutFecha; }
            set { uriMailRutFecha = value; }
        }
        public string NombRemi
        {
            get { return nombRemi; }
        }
        public string RutDvRemi
        {
            get { return rutDvRemi; }
        }
        public string MailRemi
        {
            get { return mailRemi; }
        }
        public string NombDest
        {
            get { return nombDest; }
        }
        public string MailDestCont
        {
            get { return mailDestCont; }
        }
        public string RutDvDest
        {
            get { return rutDvDest; }
        }
        public string Hash
        {
            get { return hash; }
        }
        public string Codigo
        {
            // Takes the first run of 4 to 9 digits in rutDvRemi, pads it to 9 characters with
            // zeros and appends hash. For example, 76123456-7 gives 076123456 followed by the
            // hash. A null rutDvRemi makes Regex.Match throw.
            get { return "http://www.dte-portal.example/pdf/dte/" + Regex.Match(rutDvRemi, @"\d{4,9}").ToString().PadLeft(9, '0') + hash; }
        }
        public bool DatosOK
        {
            get { return datosOK; }
            set { datosOK = value; }
        }
        public List<string> MailDestList
        {
            get { return mailDestList; }
            set { mailDestList = value; }
        }
        public string EnvioDTEID
        {
            get { return envioDTEID; }
            set { envioDTEID = value; }
        }
        public byte[] Pdf { get => pdf; set => pdf = value; }
        public string RutRemi { get => rutRemi; set => rutRemi = value; }
        public string NombrePdf { get => nombrePdf; set => nombrePdf = value; }
        #endregion

        #region Constructores
        /// <summary>
        /// Writes dte to
        /// &lt;uriMailRut&gt;/&lt;day-month-year&gt;/dte_&lt;tipo_sii&gt;_&lt;numdoc&gt;.xml,
        /// replacing any file of the same type and number written on the same day.
        /// </summary>
        public MailComDatos(byte[] dte, string tipo_sii, string numdoc, Uri uriMailRut, string hash, string mailDestCom)
        {
            this.dte = dte;
            this.tipo_sii = tipo_sii;
            this.numdoc = numdoc;

            var fecha = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            // The trailing backslash keeps the folder path ending in a separator before the file
            // name is combined with it.
            UriMailRutFecha = new Uri(Path.Combine(uriMailRut.LocalPath, fecha + @"\"));
            uriDTE = new Uri(Path.Combine(UriMailRutFecha.LocalPath, "dte_" + tipo_sii + "_" + numdoc + ".xml"));

            this.hash = hash;

            this.mailDestCont = mailDestCom;

            Directory.CreateDirectory(UriMailRutFecha.LocalPath);
            File.WriteAllBytes(uriDTE.LocalPath, dte);

            // The order matters. GenerarPDF needs conexion and rutRemi from CargarDatos, and
            // Validar reads the list that CargarDatos fills.
            CargarDatos();
            GenerarPDF();
            Validar();
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Valida que tenga los datos necesario para el envío mail.
        /// </summary>
        private bool Validar()
        {
            // Only the recipient count is checked. A missing PDF or missing names do not change
            // DatosOK.
            bool respuesta = true;
            if (MailDestList.Count == 0) respuesta = false;

            datosOK = respuesta;

            return respuesta;
        }
        /// <summary>
        /// Recupera los datos necesarios para el envío de mail.
        /// </summary>
        private void CargarDatos()
        {
            try
            {
                // The XML bytes are decoded as ISO-8859-1 before they are deserialized into the
                // DTE type.
                string xml = Encoding.GetEncoding("ISO-8859-1").GetString(dte);
                ChileSystems.DTE.Engine.Documento.DTE documento = XmlHandler.DeserializeFromString<ChileSystems.DTE.Engine.Documento.DTE>(xml);

                nombRemi = documento.Documento.Encabezado.Emisor.RazonSocial;
                rutDvRemi = documento.Documento.Encabezado.Emisor.Rut;
                // The sender address comes from configuration, not from the XML.
                mailRemi = Conf.Datos.CuentMail;

                // rutRemi keeps only the Numero part of the parsed rutDvRemi. It is later put into
                // the queries and the catalog name.
                rutRemi = new AyuRut(rutDvRemi).Numero.ToString();

                nombDest = documento.Documento.Encabezado.Receptor.RazonSocial;
                rutDvDest = documento.Documento.Encabezado.Receptor.Rut;

                string error = string.Empty;
                // In production the recipients are the addresses in mailDestCont. Otherwise they
                // come from the configured CuentMailDest list. Each part is trimmed and kept only
                // when Utiles.ValidarCorreo accepts it. A null mailDestCont throws here, which
                // leaves conexion unset.
                if (Conf.Datos.Produccion == "SI")
                {
                    foreach (var correo in mailDestCont.Split(';'))
                    {
                        if (Utiles.ValidarCorreo(correo.Trim())) MailDestList.Add(correo.Trim());
                    }
                }
                else
                {
                    foreach (var correo in Conf.Datos.CuentMailDest.Split(';'))
                    {
                        if (Utiles.ValidarCorreo(correo.Trim())) MailDestList.Add(correo.Trim());
                    }
                }

                string query = "SELECT identificador FROM rentenorConf WHERE rut = " + rutRemi;
                // The two values read for the sender are decrypted with Encrypter.Descifrar. The
                // first becomes the Data Source and the second the password.
                string usu = Encrypter.Descifrar(Conexion.ObtenerValor(query, Conf.Datos.CnxVentas, out error));

                query = "SELECT clave FROM rentenorConf WHERE rut = " + rutRemi;
                string clav = Encrypter.Descifrar(Conexion.ObtenerValor(query, Conf.Datos.CnxVentas, out error));

                conexion = "Data Source = " + usu + "; "
                + "Initial Catalog = PELDAREX_" + rutRemi + "; "
                + "Persist Security Info = True; "
                + "User ID = sa; "
                + "Password = " + clav + "; "
                + "Connect Timeout = 10";
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining assignments. GenerarPDF then fails on the unset
                // connection string and logs its own error.
                MasterLog.Agregar("MailComDatos(68): Error al cargar datos del cotribuyente. " + ex.Message + ".", false);
            }
        }
        /// <summary>
        /// Genera los PDF referentes a cada DTE.
        /// </summary>
        private void GenerarPDF()
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                // This connection is never opened here. SqlDataAdapter.Fill opens it for the query
                // and closes it again.
                SqlConnection sqlCon = new SqlConnection(conexion);
                DataSet ds1 = new DataSet();
                byte[] archivo;

                //se busca primero la versión del archivo en la tabla de cada cliente
                string sqlFormato = "Select nombre_archivo as nombre,archivo FROM VenFormatos WHERE nombre_archivo= @nombre";
                SqlDataAdapter sqlDa = new SqlDataAdapter(sqlFormato, sqlCon);
                // The layout is looked up by name, for example DocVen33-1 when Tipo_sii is "33".
                sqlDa.SelectCommand.Parameters.AddWithValue("@nombre", "DocVen" + Tipo_sii + "-1");
                sqlDa.Fill(ds1, "Archivos");

                // Without a stored layout no PDF is made. The catch below logs the error and
                // leaves Pdf null.
                if (!(ds1.Tables[0].Rows.Count > 0))
                {
                    throw new Exception("Sin formato definido.");
                }

                // When several layouts share the name, only the first row is used.
                archivo = (byte[])ds1.Tables[0].Rows[0]["archivo"];
                StiReport sr = new StiReport();

                sr.Load(archivo);

                ds1 = new DataSet();

                using (SqlConnection cnx = new SqlConnection(conexion))
                {
                    cnx.Open();

                    SqlDataAdapter sqlDABD = new SqlDataAdapter("", cnx);
                    ds1.DataSetName = "Datos";

                    // A "0" is put in front of rutRemi, so 76123456 becomes the argument
                    // 076123456.
                    sqlDABD.SelectCommand.CommandText = "sp_Registro_Sel 0" + rutRemi;
                    sqlDABD.Fill(ds1, "empresa");

                    sqlDABD.SelectCommand.CommandText = "sp_VenPlantillaDocumentosWeb " + Tipo_sii + ", " + Numdoc;
                    sqlDABD.Fill(ds1, "Datos");

                    // The tables are named by position. The first procedure must return one table
                    // and the second at least four. With fewer tables an index exception goes to
                    // the catch and no PDF is made.
                    ds1.Tables[0].TableName = "Datos Empresa";
                    ds1.Tables[1].TableName = "Encabezado";
                    ds1.Tables[2].TableName = "Detalle";
                    ds1.Tables[3].TableName = "Datos Cliente";
                    ds1.Tables[4].TableName = "Documentos Referencia";

                }

                if (sr != null)
                {
                    sr.RegData(ds1);
                    sr.ReportName = "DTE-" + Tipo_sii + "-" + Numdoc;
                    sr.Render(false);
                    // Renders without a progress window and writes the PDF into ms, whose bytes
                    // become Pdf.
                    sr.ExportDocument(StiExportFormat.Pdf, ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    Pdf = ms.ToArray();
                    nombrePdf = "DTE-" + Tipo_sii + "-" + Numdoc + ".pdf";
                }
            }
            catch (Exception ex)
            {
                // Resets both PDF fields, so a partly finished run leaves no stale values.
                MasterLog.Agregar("MailComDatos: Error al generar el PDF del DTE " + Tipo_sii + "-" + Numdoc + ". " + ex.Message + ".", false);
                Pdf = null;
                nombrePdf = null;
            }
        }
        #endregion
    }
}
