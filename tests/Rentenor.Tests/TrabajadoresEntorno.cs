// Set-up for the tests of the per-company workers: envelopes uploaded to the SII stand-in, rows read back, mails the SMTP stand-in saved.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ChileSystems.DTE.WS.EnvioDTE;
using MimeKit;
using PribeVo;
using PribeVo.Configuraciones;
using SIMPLE_API.AutoGeneradorDTE;
using Xunit;

namespace Rentenor.Tests
{
    internal static partial class Entorno
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>The first row of a query on the facturas catalog, column by column.</summary>
        internal static object[] Fila(string sql, params object[] valores)
        {
            using (var cnx = new SqlConnection(Cnx()))
            {
                cnx.Open();
                var cmd = new SqlCommand(sql, cnx);
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read(), "sin filas: " + sql);
                    var fila = new object[r.FieldCount];
                    r.GetValues(fila);
                    return fila;
                }
            }
        }

        /// <summary>The document packaged by the company in a signed EnvioDTE, as the file's bytes.</summary>
        internal static byte[] Sobre(Suscriptor empresa, byte[] dte)
        {
            string carpeta = Path.Combine(Conf.uriRaiz.LocalPath, "Sobres") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(carpeta);
            string ruta = Path.Combine(carpeta, "dte.xml");
            File.WriteAllBytes(ruta, dte);
            var empaquetador = new EmpaquetadorDTE(empresa, Conf.Datos.X509.Certificado, new Uri(carpeta), null);
            return File.ReadAllBytes(empaquetador.EmpaquetarDTE(new Uri(ruta), "10000002-7").LocalPath);
        }

        /// <summary>Uploads the XML to the SII stand-in in the company's name and returns its track id.</summary>
        internal static long Subir(byte[] xml, Suscriptor empresa)
        {
            var doc = XDocument.Parse(Latin1.GetString(xml), LoadOptions.PreserveWhitespace);
            EnvioDTEResult r = EnvioDTE.EnviarXDocument(doc, "prueba.xml", empresa, Conf.Datos.X509, false, out string error, Conf.uriRaiz);
            Assert.True(r.TrackId > 0, error);
            return r.TrackId;
        }

        internal static byte[] Cambiar(byte[] xml, string de, string a)
        {
            string texto = Latin1.GetString(xml);
            Assert.Contains(de, texto);
            return Latin1.GetBytes(texto.Replace(de, a));
        }

        /// <summary>
        /// The attachments (name -> content as ISO-8859-1 text) of the message saved for that address
        /// whose attachments hold the text; null when there is none.
        /// </summary>
        internal static Dictionary<string, string> Correo(string destinatario, string texto)
        {
            if (!Directory.Exists(Correos)) return null;
            foreach (string archivo in Directory.GetFiles(Correos, "*_" + destinatario.Replace("@", "_") + ".eml"))
            {
                var adjuntos = new Dictionary<string, string>();
                foreach (MimePart parte in MimeMessage.Load(archivo).Attachments.OfType<MimePart>())
                    using (var ms = new MemoryStream())
                    {
                        parte.Content.DecodeTo(ms);
                        adjuntos[parte.FileName] = Latin1.GetString(ms.ToArray());
                    }
                if (adjuntos.Values.Any(a => a.Contains(texto))) return adjuntos;
            }
            return null;
        }
    }
}
