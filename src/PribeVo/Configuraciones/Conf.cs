using System;
using System.IO;
using System.Xml.Serialization;
using Rentenor.MasterLogs;
using SIMPLE_API.Security.Encrypt;

namespace PribeVo.Configuraciones
{
    /// <summary>
    /// Settings of the running instance. Each instance (0 to 9) keeps its ConfDatos in its own
    /// folder beside the program, written as XML and encrypted with RijndaelEncripter.
    /// </summary>
    internal static class Conf
    {
        private const string ClaveCifrado = "CLAVE_CIFRADO_PLACEHOLDER";
        private const string NombreArchivo = "Configuracion.dat";

        internal static int instancia = 0;
        internal static ConfDatos Datos = new ConfDatos();
        internal static Uri uriRaiz = UriInstancia(0);

        /// <summary>
        /// Loads instance n's settings file, or new defaults when it has none, and validates them.
        /// </summary>
        internal static bool Inicializar(int numero)
        {
            instancia = numero;
            uriRaiz = UriInstancia(numero);
            Directory.CreateDirectory(uriRaiz.LocalPath);
            Datos = new ConfDatos();
            string archivo = Path.Combine(uriRaiz.LocalPath, NombreArchivo);
            if (File.Exists(archivo))
            {
                try
                {
                    string xml = RijndaelEncripter.DecryptStringAES(File.ReadAllText(archivo), ClaveCifrado);
                    using (StringReader lector = new StringReader(xml))
                        Datos = (ConfDatos)new XmlSerializer(typeof(ConfDatos)).Deserialize(lector);
                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("Conf: Error al leer la configuración de la instancia " + numero + ". " + ex.Message, false);
                }
            }
            return Datos.Validar();
        }

        /// <summary>
        /// Writes the current settings into the instance's encrypted file.
        /// </summary>
        internal static void Guardar()
        {
            Directory.CreateDirectory(uriRaiz.LocalPath);
            using (StringWriter escritor = new StringWriter())
            {
                new XmlSerializer(typeof(ConfDatos)).Serialize(escritor, Datos);
                File.WriteAllText(Path.Combine(uriRaiz.LocalPath, NombreArchivo), RijndaelEncripter.EncryptStringAES(escritor.ToString(), ClaveCifrado));
            }
        }

        private static Uri UriInstancia(int numero)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instancia" + numero) + Path.DirectorySeparatorChar);
        }
    }
}
