/*
 * Helpers for an INI file read and written through the Windows profile API, with an encrypted
 * variant, plus static utilities. These turn a semicolon-separated file into XML, test SQL Server
 * connections, find a grid row and check e-mail addresses. ObtenerCorreoBD finds a contributor's
 * address. In production it reads the CONTRIBUYENTES table and falls back to a SIMPLE_API lookup
 * with the configured certificate. Otherwise it uses a configured destination address. Any result
 * that ValidarCorreo rejects is cleared.
 */
namespace Rentenor.Util
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using System.IO;
    using System.Data.SqlClient;
    using Rentenor.MasterLogs;
    using System.Windows.Forms;
    using PribeVo.Configuraciones;

    internal class ConfigIni
    {
        /// <summary>
        /// Defaults to config.ini in the application base directory; the ruta property can point it
        /// elsewhere.
        /// </summary>
        private string _ruta = System.AppDomain.CurrentDomain.BaseDirectory + "config.ini";

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string seccion, string llave, string defecto, string ruta);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        internal static extern int GetPrivateProfileString(string seccion, string llave, string defecto, System.Text.StringBuilder valor, int tamaño, string ruta);

        internal string ruta
        {
            get { return _ruta; }
            set { _ruta = value; }
        }

        internal string LeerIni(string Seccion, string Llave, string PorDefault = "")
        {
            // The buffer capacity of 255 bounds the value, and the profile API truncates longer
            // values to fit.
            System.Text.StringBuilder valor = new System.Text.StringBuilder(255);
            // When the section or key is missing, the API copies PorDefault into the buffer
            // instead.
            GetPrivateProfileString(Seccion, Llave, PorDefault, valor, valor.Capacity, ruta);
            return valor.ToString();
        }

        internal void GrabarIni(string Seccion, string Llave, string Valor)
        {
            WritePrivateProfileString(Seccion, Llave, Valor, ruta);
        }

        internal string LeerIniDec(string Seccion, string Llave, string PorDefault = "")
        {
            System.Text.StringBuilder valor = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Seccion, Llave, PorDefault, valor, valor.Capacity, ruta);
            // The '|' characters written by GrabarIniEnc are turned back into '=' before
            // decrypting, so both methods must keep this mapping in step.
            return SIMPLE_API.Security.Encrypt.RijndaelEncripter.DecryptStringAES(valor.ToString().Replace("|", "="), "CLAVE_CIFRADO_PLACEHOLDER");
        }

        internal void GrabarIniEnc(string Seccion, string Llave, string Valor)
        {
            // Any '=' in the ciphertext is stored as '|', and LeerIniDec reverses this.
            WritePrivateProfileString(Seccion, Llave, SIMPLE_API.Security.Encrypt.RijndaelEncripter.EncryptStringAES(Valor, "CLAVE_CIFRADO_PLACEHOLDER").Replace("=", "|"), ruta);
        }

    }
    internal static class Utiles
    {
        internal static XElement convXML(Uri csv)
        {
            XElement respuesta;
            try
            {
                // LocalPath turns a file URI into a plain file system path.
                string[] lineas = File.ReadAllLines(csv.LocalPath);

                // Only lines with exactly six ';'-separated fields are kept. "1;A;2;3;x@y;u"
                // becomes one contribuyentes element, a five-field line is skipped silently, and a
                // six-field header line would be kept as data.
                respuesta = new XElement("root",
                    from linea in lineas
                    where linea.Split(';').Length == 6
                    let campos = linea.Split(';')
                    select new XElement("contribuyentes",
                               new XElement("rut", campos[0]),
                               new XElement("razon", campos[1]),
                               new XElement("numres", campos[2]),
                               new XElement("fecres", campos[3]),
                               new XElement("correo", campos[4]),
                               new XElement("url", campos[5])));

            }
            catch (Exception ex)
            {
                // Read and parse errors propagate to the caller.
                throw ex;
            }
            return respuesta;
        }

        /// <summary>
        /// Returns true when valor equals one of the items.
        /// </summary>
        internal static bool Existe(string[] array, string valor)
        {
            bool bEncontrado = false;
            // The loop has no early exit, so every item is compared; an empty array yields false.
            foreach (string item in array)
            {
                if (valor == item) bEncontrado = true;
            }
            return bEncontrado;
        }

        public static bool ValidarConexion(string conexion)
        {
            bool bEstado = false;
            // Because \d* also matches no digits, "Connect Timeout=" is rewritten too; a string
            // without the setting is left unchanged.
            string regexConTimeout = @"Connect\s*?Timeout\s*?=\s*\d*";
            // For example, "...;Connect Timeout=30" becomes "...;Connect Timeout = 4", which caps
            // the wait for this check at four seconds.
            string connectionStringSustituida = System.Text.RegularExpressions.Regex.Replace(conexion, regexConTimeout, "Connect Timeout = 4", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            try
            {
                SqlConnection conBD = new SqlConnection(connectionStringSustituida);
                conBD.Open();
                conBD.Close();
                bEstado = true;
            }
            catch (Exception) { }

            return bEstado;
        }

        /// <summary>
        /// Unlike ValidarConexion, this uses the connection string's timeout as given.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> ValidarConexionAsync(string conexion)
        {
            bool respuesta = false;
            try
            {
                SqlConnection conBD = new SqlConnection(conexion);
                await conBD.OpenAsync();
                conBD.Close();
                respuesta = true;
            }
            catch (Exception) { }

            return respuesta;
        }

        internal static bool ObtenerIndex(ref DataGridView dgv, int columna, string campo, out int indice)
        {
            indice = -1;
            bool bExiste = false;
            // There is no break, so when several rows match, indice ends on the last one; with no
            // match it stays -1.
            foreach (DataGridViewRow item in dgv.Rows)
            {
                // A null cell gives null here, which matches only a null campo.
                if (item.Cells[columna].Value?.ToString() == campo) // Coincidencia de celda con campo
                {
                    indice = item.Index; 
                    bExiste = true;
                }
            }

            return bExiste;
        }

        internal static bool ValidarCorreo(string correo) //Valida correo de Usuario
        {
            // The domain needs no dot, so "a@b" passes, while an empty string fails.
            return System.Text.RegularExpressions.Regex.IsMatch(correo, @"^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$");
        }

        internal static string ObtenerCorreoBD(string rut_dv)
        {
            string correo = String.Empty;
            try
            {
                var query = $"SELECT TOP(1) correo FROM CONTRIBUYENTES WHERE rut = '" + (rut_dv ?? string.Empty).Replace("'", "''") + "'";
                string error = string.Empty;

                // Only the exact uppercase "SI" selects production; any other value uses the
                // configured destination account.
                if (Conf.Datos.Produccion == "SI") // Produccion=SI
                {
                    correo = Conexion.ObtenerValor(query, Conf.Datos.CnxContribuyentes, out error);
                    // An empty result from the table triggers the certificate-based lookup.
                    if (correo == String.Empty) correo = ObtenerCorreoSII(rut_dv);

                }
                else
                {
                    correo = Conf.Datos.CuentMailDest;
                }

                // This check covers every branch, so an invalid address from the table, the lookup
                // or the configuration all end as an empty string.
                if (!ValidarCorreo(correo)) correo = String.Empty;

            }
            catch (Exception) { MasterLog.Agregar("Utiles (193): Error al obtener correo electrónico de contribuyente."); }

            // Returns an empty string on any exception, which is only notified and not stored in
            // the logs table.
            return correo;
        }

        public static string ObtenerCorreoSII(string rut_dv)
        {
            string correo = String.Empty;
            try
            {
                // Without a loaded certificate the lookup is skipped and an empty string is
                // returned.
                if (Conf.Datos.X509.EsNulo) return string.Empty;
                SIMPLE_API.WS.Contribuyentes.RespuestaContribuyente respuesta = SIMPLE_API.WS.Contribuyentes.Contribuyentes.ObtenerCorreo(Conf.Datos.X509.Certificado, rut_dv);
                // Only the first address is taken; an empty list throws into the catch, which logs
                // the rut and returns an empty string.
                correo = respuesta.correos[0];
            }
            catch (Exception) { MasterLog.Agregar("MailSendet(190): Error al obtener el correo contribuyente del rut (" + rut_dv + ")"); }

            return correo;
        }
    }

}
