/*
 * Holds the program's settings (certificate location and password, seven SQL Server connection
 * strings, the subscriber list, outgoing-mail account and cycle time) and checks them as a whole.
 * Validar drives the check. It confirms and loads the certificate through CargarCertificado, tests
 * each connection string, probes one table per subscriber on the sales connection, opens a mail
 * session and parses the cycle time. It logs each outcome and stores the overall result in
 * DatosOK. Obtener and Establecer read and write any public property by name through reflection,
 * so callers can handle settings without naming the property in code.
 */
using SIMPLE_API.CertificadoX509;
using System;
using System.IO;
using System.Windows.Forms;
using Rentenor.Util;

namespace PribeVo.Configuraciones
{
    /// <summary>
    /// Marked serializable, so .NET serializers that honor the attribute accept this object
    /// together with its fields.
    /// </summary>
    [Serializable]
    public class ConfDatos : IConfDatos
    {
        #region Atributos

        private string nombInst = "...";
        private string urlCert = "...";
        private string claveCert = "...";
        private string cnxVentas = "...";
        private string cnxCompras = "...";
        private string cnxEnvios = "...";
        private string cnxRCOF = "...";
        private string cnxReciclaje = "...";
        private string cnxLogs = "...";
        private string cnxContribuyentes = "...";
        /// <summary>
        /// Result of the most recent Validar run; it stays false until Validar is called and can
        /// also be set directly through DatosOK.
        /// </summary>
        private bool datosOK;
        /// <summary>
        /// The Produccion setter keeps this in upper case, and the initializer is already upper
        /// case, so reads and writes agree.
        /// </summary>
        private string produccion = "NO";
        private Uri uriEsquemas = new Uri(System.IO.Path.Combine(Application.StartupPath, @"Esquemas\"));
        /// <summary>
        /// CargarCertificado replaces this only after X509Handler.ObtenerX509 returns; until then
        /// it is the instance built by the parameterless constructor.
        /// </summary>
        private X509 x509 = new X509();
        /// <summary>
        /// ObtenerEmpresa searches these subscribers and Validar probes them one by one; both
        /// iterate it with foreach, so the list must not be null.
        /// </summary>
        private System.Collections.Generic.List<Suscriptor> empresa = new System.Collections.Generic.List<Suscriptor>();
        private string servSali = "mail.proveedor.example";
        /// <summary>
        /// The port is kept as text and converted with int.Parse inside Validar, so a non-numeric
        /// value fails only the mail check, not the whole validation.
        /// </summary>
        private string puertSali = "26";
        /// <summary>
        /// Validar compares this to "SI" to turn on SSL for the mail client; any other value means
        /// no SSL.
        /// </summary>
        private string ssl = "NO";
        private string cuentMail = "dtepruebas@proveedor.example";
        private string claveMail = "...";
        private string cuentMailDest = "...";
        /// <summary>
        /// Cycle time in milliseconds, kept as text; Validar accepts it only when it parses to a
        /// number of at least 500, so the default 5000 passes.
        /// </summary>
        private string tiemCicl = "5000";

        private string teleCont = "...";
        private string mailCont = "...";
        private string nombCont = "...";

        #endregion Atributos

        #region Permanentes (siempre deben ser validados)

        public string UrlCert
        {
            get { return urlCert; }
            set { urlCert = value; }
        }

        public string ClaveCert
        {
            get { return claveCert; }
            set { claveCert = value; }
        }

        public string CnxVentas
        {
            get { return cnxVentas; }
            set { cnxVentas = value; }
        }

        public string CnxContribuyentes
        {
            get { return cnxContribuyentes; }
            set { cnxContribuyentes = value; }
        }

        /// <summary>
        /// Returns the same list instance held in the field, so items a caller adds or removes are
        /// seen by ObtenerEmpresa and Validar.
        /// </summary>
        public System.Collections.Generic.List<Suscriptor> Empresas
        {
            get { return empresa; }
            set { empresa = value; }
        }

        public X509 X509
        {
            get { return x509; }
            set { x509 = value; }
        }

        public string CnxLogs
        {
            get { return cnxLogs; }
            set { cnxLogs = value; }
        }

        #endregion Permanentes (siempre deben ser validados)

        /// <summary>
        /// Each read runs the full Validar, with its certificate load, database and mail round
        /// trips and logging, and overwrites DatosOK; read it once and keep the result instead of
        /// polling it.
        /// </summary>
        public bool DatosValidos
        {
            get { return Validar(); }
        }

        #region Correos

        /// <summary>
        /// Both getter and setter upper-case the value, so "si" and "SI" read back the same;
        /// assigning null throws inside ToUpper.
        /// </summary>
        public string Produccion
        {
            get { return produccion.ToUpper(); }
            set { produccion = value.ToUpper(); }
        }

        /// <summary>
        /// Built anew on every read from the executable's startup folder; the trailing backslash
        /// makes it a folder URI, so relative names resolved against it land inside Esquemas
        /// instead of replacing its last segment.
        /// </summary>
        public Uri UriEsquemas
        {
            get { return new Uri(System.IO.Path.Combine(Application.StartupPath, @"Esquemas\")); }
        }

        public string ServSali
        {
            get { return servSali; }
            set { servSali = value; }
        }

        public string PuertSali
        {
            get { return puertSali; }
            set { puertSali = value; }
        }

        /// <summary>
        /// Same upper-casing as Produccion, which lets Validar match the stored field against "SI"
        /// exactly even when the value was set as "si".
        /// </summary>
        public string Ssl
        {
            get { return ssl.ToUpper(); }
            set { ssl = value.ToUpper(); }
        }

        public string CuentMail
        {
            get { return cuentMail; }
            set { cuentMail = value; }
        }

        public string ClaveMail
        {
            get { return claveMail; }
            set { claveMail = value; }
        }

        public string CuentMailDest
        {
            get { return cuentMailDest; }
            set { cuentMailDest = value; }
        }

        public string TiemCicl
        {
            get { return tiemCicl; }
            set { tiemCicl = value; }
        }

        #endregion Correos

        public bool DatosOK
        {
            get { return datosOK; }
            set { datosOK = value; }
        }

        public string CnxCompras
        {
            get { return cnxCompras; }
            set { cnxCompras = value; }
        }

        public string TeleCont
        {
            get { return teleCont; }
            set { teleCont = value; }
        }

        public string MailCont
        {
            get { return mailCont; }
            set { mailCont = value; }
        }

        public string NombCont
        {
            get { return nombCont; }
            set { nombCont = value; }
        }

        public string CnxReciclaje
        {
            get { return cnxReciclaje; }
            set { cnxReciclaje = value; }
        }

        public string CnxEnvios
        {
            get { return cnxEnvios; }
            set { cnxEnvios = value; }
        }

        public string NombInst
        {
            get { return nombInst; }
            set { nombInst = value; }
        }

        public string CnxRCOF
        {
            get { return cnxRCOF; }
            set { cnxRCOF = value; }
        }

        /// <summary>
        /// Walks every public property and compares its name to nombre.ToString() with
        /// case-sensitive ordinal equality; on a match it returns the value's ToString(). An
        /// unknown name, a null nombre or a property whose value is null all yield an empty string,
        /// because the exceptions they raise are swallowed inside the loop. Asking for
        /// "DatosValidos" runs the whole Validar, and "Empresas" returns the list's type name
        /// rather than its contents.
        /// </summary>
        public string Obtener(object nombre)
        {
            string valor = string.Empty;
            foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
            {
                try
                {
                    if (prop.Name == nombre.ToString())
                        valor = prop.GetValue(this).ToString();
                }
                catch (Exception)
                { }
            }
            return valor;
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive comparison of Rut; it does not stop at the first
        /// hit, so with duplicate RUTs the last one in the list is returned, and null when none
        /// matches.
        /// </summary>
        public Suscriptor ObtenerEmpresa(string rut)
        {
            Suscriptor emp = null;
            foreach (Suscriptor e in empresa)
            {
                if (e.Rut == rut)
                    emp = e;
            }
            return emp;
        }

        /// <summary>
        /// Finds the public property whose name equals nombre.ToString() and assigns valor through
        /// reflection. A value of the wrong type, a read-only property such as DatosValidos or
        /// UriEsquemas, or an exception thrown inside a setter is caught and only reported through
        /// SoloNotificar, so the caller gets no signal that nothing was stored. An unknown name
        /// does nothing at all.
        /// </summary>
        public void Establecer(object nombre, object valor)
        {
            foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
            {
                try
                {
                    if (prop.Name == nombre.ToString())
                        prop.SetValue(this, valor, null);
                }
                catch (Exception ex)
                { Rentenor.MasterLogs.MasterLog.SoloNotificar("ConfDatos (170): " + ex.Message + " " + ex.StackTrace); }
            }
        }

        /// <summary>
        /// Loads the certificate from urlCert with claveCert into x509 and reports whether it
        /// worked; it does not try when either value is an empty string.
        /// </summary>
        internal bool CargarCertificado()
        {
            Rentenor.MasterLogs.MasterLog.Agregar("Cargando certificado", false);
            bool certificadoOk = true;

            string mensaje = string.Empty;
            // Both checks run before returning, so the log lists every missing item in one
            // message.
            if (urlCert == string.Empty)
            {
                mensaje += "Ruta de certificado no asignada \r\n";
                certificadoOk = false;
            }
            if (claveCert == string.Empty)
            {
                mensaje += "Clave de certificado no asignada \r\n";
                certificadoOk = false;
            }

            if (!certificadoOk)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la carga del certificado: \r\n " + mensaje, false);
                return certificadoOk;
            }

            try
            {
                // urlCert must form an absolute URI, such as a full file path like C:\certs\a.pfx;
                // a relative path makes the Uri constructor throw, which is caught below as a load
                // failure and leaves the previous x509 in place.
                x509 = new X509(X509Handler.ObtenerX509(new Uri(urlCert), claveCert));
            }
            catch (Exception ex)
            {
                certificadoOk = false;
                Rentenor.MasterLogs.MasterLog.Agregar("Conf(40): " + ex.Message + " \r\n " + ex.StackTrace, false);
            }
            if (certificadoOk)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Certificado cargado correctamente", false);
            }

            if (!certificadoOk)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la carga del certificado", false);
            }
            return certificadoOk;
        }

        /// <summary>
        /// Runs every check in sequence without stopping at the first failure, so one call logs the
        /// state of all settings. retorno starts true, and any failed or throwing check turns it
        /// false for the rest of the run. The result is also stored in DatosOK before returning.
        /// </summary>
        public bool Validar()
        {
            bool retorno = true;
            Rentenor.MasterLogs.MasterLog.Agregar("Iniciando validación de parámetros.", false);
            #region Validación de certificado

            try
            {
                // ComprobarX509 is consulted before CargarCertificado, and EsValidoAhora is read
                // only after a successful load, so the expiry test runs against the certificate
                // just loaded.
                if (X509Handler.ComprobarX509(urlCert, claveCert))
                {
                    if (CargarCertificado())
                    {
                        // verificar estado del certificado
                        if (x509.EsValidoAhora)
                        {
                            Rentenor.MasterLogs.MasterLog.Agregar("Certificado validado correctamente.", false);
                        }
                        else
                        {
                            Rentenor.MasterLogs.MasterLog.Agregar("Error al validar fecha de vencimiento. El certificado tiene como vencimiento "
                                    + x509.Expiracion.ToShortDateString() + ".", false);
                            retorno = false;
                        }
                    }
                    else
                    {
                        Rentenor.MasterLogs.MasterLog.Agregar("Error al cargar el certificado al sistema.", false);
                        retorno = false;
                    }
                }
                else
                {
                    Rentenor.MasterLogs.MasterLog.Agregar("Error de validación del certificado. Compruebe la ruta del certificado.", false);
                    retorno = false;
                }
            }
            catch (Exception ex)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error de validación del certificado.", false);
                Rentenor.MasterLogs.MasterLog.Agregar(string.Format("Conf: {0}.", ex), false);
                retorno = false;
            }

            #endregion Validación de certificado

            #region Validación de conexiones

            // Each of the seven connection strings is tested on its own through
            // Utiles.ValidarConexion; a failure only logs and clears retorno, so the later
            // connections are still tested.
            if (Utiles.ValidarConexion(cnxVentas))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión ventas OK.", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión ventas.", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxCompras))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión compras OK.", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión compras.", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxEnvios))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión envios OK.", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión envios.", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxRCOF))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión RCOF OK.", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión RCOF.", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxReciclaje))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión reciclaje OK.", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de reciclaje RCOF.", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxLogs))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión logs OK", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión logs", false);
                retorno = false;
            }

            if (Utiles.ValidarConexion(cnxContribuyentes))
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Cadena de conexión contribuyentes OK", false);
            }
            else
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error en la cadena de conexión contribuyentes ", false);
                retorno = false;
            }

            foreach (Suscriptor sub in empresa)
            {
                try
                {
                    string valido = string.Empty;
                    // The RUT goes inside a bracketed identifier, so any closing bracket is
                    // doubled to keep it part of the name: a RUT of ab]c gives SELECT COUNT(*)
                    // FROM [xmlcompras_ab]]c]. A null RUT leaves the suffix empty.
                    string query = @"SELECT COUNT(*) FROM [xmlcompras_" + (sub.Rut ?? string.Empty).Replace("]", "]]") + "]";
                    // ValidarQuery returns false on a SqlException, such as a missing table, and
                    // on the two connection-string values it rejects; any other exception is
                    // caught below and counted the same way.
                    if (Rentenor.Util.Conexion.ValidarQuery(query, cnxVentas, out valido))
                    {
                        Rentenor.MasterLogs.MasterLog.Agregar("Suscriptor (" + sub.Rut + ") validado correctamente", false);
                    }
                    else
                    {
                        Rentenor.MasterLogs.MasterLog.Agregar("Error de validación de suscriptor (" + sub.Rut + ") - " + sub.RazonSocial, false);
                        retorno = false;
                    }
                }
                catch (Exception)
                {
                    Rentenor.MasterLogs.MasterLog.Agregar("Error de validación de suscriptor (" + sub.Rut + ") - " + sub.RazonSocial, false);
                    retorno = false;
                }
            }
            #endregion Validación de conexiones

            #region Validaciones de correo

            try
            {
                // puertSali is parsed here, so a non-numeric port throws FormatException and is
                // logged as a mail failure; SSL is on only when the stored value equals "SI".
                MailClient mail = new MailClient(servSali, int.Parse(puertSali), ssl == "SI", cuentMail, claveMail);
                mail.Conectar();
                if (mail.Conectado)
                {
                    Rentenor.MasterLogs.MasterLog.Agregar("Cuenta de correo validada correctamente.", false);
                }
                else
                {
                    Rentenor.MasterLogs.MasterLog.Agregar("Error de validación de cuenta de correo.", false);
                    retorno = false;
                }
                mail.Dispose();
            }
            catch (Exception)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error de validación de cuenta de correo.", false);
                retorno = false;
            }

            //tiempo ciclo>=500
            try
            {
                Double d = 0;
                // TryParse uses the current culture. "5000" parses to 5000 and passes, "499"
                // parses but fails the >= 500 test, and text that is not a number takes the else
                // branch.
                if (Double.TryParse(tiemCicl, out d))
                {
                    if (d >= 500)
                    {
                        Rentenor.MasterLogs.MasterLog.Agregar("Tiempo entre ciclos validado correctamente.", false);
                    }
                    else
                    {
                        Rentenor.MasterLogs.MasterLog.Agregar("Error de validacion tiempo entre ciclos.", false);
                        retorno = false;
                    }
                }
                else
                {
                    Rentenor.MasterLogs.MasterLog.Agregar("Error de validacion tiempo entre ciclos. Este debe ser mayor a 500 milisegundos.", false);
                    retorno = false;
                }
            }
            catch (Exception)
            {
                Rentenor.MasterLogs.MasterLog.Agregar("Error de validacion tiempo entre ciclos.", false);
                retorno = false;
            }

            #endregion Validaciones de correo

            // Stored through the property, so DatosOK reflects the latest run, whichever caller
            // triggered it.
            DatosOK = retorno;
            return retorno;
        }
    }
}
