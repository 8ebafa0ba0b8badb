// Shared set-up for the tests: the stand-ins that test.sh starts on this machine, an instance configured
// against them, the companies' rows, and the main window driven as a user drives it.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PribeVo;
using PribeVo.Configuraciones;
using Rentenor.MasterLogs;
using SIMPLE_API.CertificadoX509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rentenor.Tests
{
    internal static partial class Entorno
    {
        /// <summary>
        /// The environment variable RENTENOR_DATOS sets this folder, and the temp folder is used
        /// when it is unset. Certificado and Correos are derived from it once, when the type is
        /// first used, so changing the variable later has no effect on them.
        /// </summary>
        internal static readonly string Datos = Environment.GetEnvironmentVariable("RENTENOR_DATOS") ?? Path.GetTempPath();
        internal static readonly string Certificado = Path.Combine(Datos, "certificado.pfx");
        internal static readonly string Correos = Path.Combine(Datos, "correos");
        internal const string ClaveCertificado = "1234";
        internal const string CuentaCorreo = "dtepruebas@proveedor.example";
        internal const string ClaveCorreo = "1234";
        internal const string CorreoPruebas = "receptor@cliente.example";

        /// <summary>
        /// Each part not passed keeps its default, so most calls reach the facturas catalog with
        /// the usual login. Passing any other clave gives a string whose login fails, which is how
        /// a single connection is made to break.
        /// </summary>
        internal static string Cnx(string catalogo = "facturas", string clave = "12345")
        {
            return "Data Source=127.0.0.1,14331;Initial Catalog=" + catalogo + ";Persist Security Info=True;User ID=sa;Password=" + clave + ";Connect Timeout= 45";
        }

        /// <summary>
        /// emiteRCOF defaults to "NO". A test passes "SI" for a company whose daily report must be
        /// generated.
        /// </summary>
        internal static Suscriptor Empresa(string rut, string dv, string emiteRCOF = "NO")
        {
            return new Suscriptor { Rut = rut, DV = dv, RazonSocial = "EMPRESA " + rut, NumeroResolucion = 80, FechaResolucion = new DateTime(2014, 8, 22), EmiteRCOF = emiteRCOF };
        }

        /// <summary>
        /// Starts instance n from an empty folder and points every setting at the stand-ins, with the
        /// test certificate loaded and the given subscribers.
        /// </summary>
        internal static void Configurar(int instancia, params Suscriptor[] empresas)
        {
            // The instance folder is deleted before Conf.Inicializar, so the instance starts from
            // nothing and does not reload settings an earlier test saved. Reversing the two steps
            // would delete what Inicializar just created.
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instancia" + instancia);
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
            Conf.Inicializar(instancia);
            ConfDatos d = Conf.Datos;
            d.UrlCert = Certificado;
            d.ClaveCert = ClaveCertificado;
            // All seven connections point at one catalog. That is why Sql and Fila, which always
            // use facturas, can read the rows any worker writes.
            d.CnxVentas = d.CnxCompras = d.CnxEnvios = d.CnxRCOF = d.CnxReciclaje = d.CnxLogs = d.CnxContribuyentes = Cnx();
            d.ServSali = "127.0.0.1";
            d.PuertSali = "2526";
            d.CuentMail = CuentaCorreo;
            d.ClaveMail = ClaveCorreo;
            d.CuentMailDest = CorreoPruebas;
            d.TiemCicl = "500";
            // The certificate is loaded from the same file and password stored in UrlCert and
            // ClaveCert. A missing file fails here, before any subscriber is set.
            d.X509 = new X509(X509Handler.ObtenerX509(new Uri(Certificado), ClaveCertificado));
            // With no empresas passed, the instance gets an empty list.
            d.Empresas = empresas.ToList();
        }

        /// <summary>
        /// Runs one statement on the stand-in with @p0, @p1... bound to the values, and returns the
        /// first column of the first row.
        /// </summary>
        internal static object Sql(string sql, params object[] valores)
        {
            return SqlEn("facturas", sql, valores);
        }

        internal static object SqlEn(string catalogo, string sql, params object[] valores)
        {
            // Each call opens its own connection and disposes it afterwards. Parameters are named
            // by position (@p0, @p1...), and a null value is bound as DBNull, so it reaches the
            // database as NULL. ExecuteScalar returns null for a statement with no result set,
            // such as INSERT or DELETE.
            using (var cnx = new SqlConnection(Cnx(catalogo)))
            {
                cnx.Open();
                var cmd = new SqlCommand(sql, cnx);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// A document in the SII's XML layout, unsigned, for emisor rut-dv.
        /// </summary>
        internal static byte[] Dte(string rutDv, int tipo, int folio, DateTime fecha, int neto, int exento, string receptor = "10000002-7", int tipoReferencia = 0)
        {
            // VAT is 19% of the net amount, rounded half away from zero. For example, neto 1000
            // gives 190 and neto 500 gives 95.
            int iva = (int)Math.Round(neto * 0.19, MidpointRounding.AwayFromZero);
            string f = fecha.ToString("yyyy-MM-dd");
            string lineas = (neto > 0 ? "<Detalle><NroLinDet>1</NroLinDet><NmbItem>Servicio</NmbItem><MontoItem>" + (tipo == 39 ? neto + iva : neto) + "</MontoItem></Detalle>" : "")
                + (exento > 0 ? "<Detalle><NroLinDet>2</NroLinDet><IndExe>1</IndExe><NmbItem>Exento</NmbItem><MontoItem>" + exento + "</MontoItem></Detalle>" : "");
            // MntTotal is neto + exento + iva. For example, neto 500 and exento 300 give 500 + 300
            // + 95 = 895. A Referencia is added only when tipoReferencia > 0, and it always points
            // at folio 1.
            string xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><DTE xmlns=\"http://www.sii.cl/SiiDte\" version=\"1.0\"><Documento ID=\"T" + tipo + "F" + folio + "\"><Encabezado>"
                + "<IdDoc><TipoDTE>" + tipo + "</TipoDTE><Folio>" + folio + "</Folio><FchEmis>" + f + "</FchEmis></IdDoc>"
                + "<Emisor><RUTEmisor>" + rutDv + "</RUTEmisor><RznSoc>EMPRESA EMISORA</RznSoc></Emisor>"
                + "<Receptor><RUTRecep>" + receptor + "</RUTRecep><RznSocRecep>EMPRESA RECEPTORA</RznSocRecep></Receptor>"
                + "<Totales><MntNeto>" + neto + "</MntNeto><MntExe>" + exento + "</MntExe><IVA>" + iva + "</IVA><MntTotal>" + (neto + exento + iva) + "</MntTotal></Totales>"
                + "</Encabezado>" + lineas
                + (tipoReferencia > 0 ? "<Referencia><NroLinRef>1</NroLinRef><TpoDocRef>" + tipoReferencia + "</TpoDocRef><FolioRef>1</FolioRef></Referencia>" : "")
                + "<TED version=\"1.0\"><DD><RE>" + rutDv + "</RE><TD>" + tipo + "</TD><F>" + folio + "</F><FE>" + f + "</FE></DD></TED></Documento></DTE>";
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(xml);
        }

        internal static void InsertarDte(string rut, int tipo, int folio, DateTime fecha, int estado, string trackid, byte[] xml, string correoCom = null)
        {
            // The table name is built from rut. The hash column is always the literal 'HASH', and
            // a null correoCom becomes NULL.
            Sql("INSERT INTO xmlventas_" + rut + " (tipo_sii, numdoc, fecha_emision, estado_sii, trackid, dte_xml, dte_hash, correo_com) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 'HASH', @p6)",
                tipo, folio, fecha, estado, trackid, xml, correoCom);
        }

        internal static void Vaciar(string rut)
        {
            // Both of the company's tables are emptied, so rows left by earlier tests do not enter
            // a range, a total or a state check.
            Sql("DELETE FROM xmlventas_" + rut);
            Sql("DELETE FROM xmlrcof_" + rut);
        }

        /// <summary>
        /// Collects every line the program logs while the returned list is alive.
        /// </summary>
        internal static List<string> Escuchar()
        {
            var lineas = new List<string>();
            // The lock guards the list because log lines can arrive from other threads. The
            // handler stays subscribed, and keeps the list reachable, until Silenciar clears the
            // event.
            MasterLog.Notificar += (s, e) => { lock (lineas) lineas.Add(e.Mensaje); };
            return lineas;
        }

        /// <summary>
        /// Drops every log listener, so a closed window or an earlier test no longer receives lines.
        /// </summary>
        internal static void Silenciar()
        {
            // This nulls the event's backing field by reflection. It removes every subscriber at
            // once, the program's own handlers included.
            typeof(MasterLog).GetField("Notificar", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        internal static FrmMenuPrincipal AbrirVentana()
        {
            // Listeners are dropped before the window is built, so lines from an earlier test's
            // handlers do not mix with the window's start-up lines.
            Silenciar();
            var ventana = new FrmMenuPrincipal();
            ventana.Show();
            // This processes the messages queued by Show before the test reads any control.
            Application.DoEvents();
            return ventana;
        }

        internal static void Cerrar(Form ventana)
        {
            ventana.Dispose();
            Silenciar();
        }

        internal static T Control<T>(Form ventana, string nombre)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with an
            // exception. A wrong T fails the cast.
            return (T)ventana.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ventana);
        }

        internal static object Invocar(object objeto, string metodo, params object[] argumentos)
        {
            return objeto.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(objeto, argumentos);
        }
    }
}
