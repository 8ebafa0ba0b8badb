// Stand-in for Stimulsoft.Report, written for this project: StiReport writes a small plain PDF listing the report's data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Stimulsoft.Report
{
    public enum StiExportFormat
    {
        Pdf
    }

    /// <summary>
    /// Holds a template and the data registered for it; the "rendered" document is the report
    /// name, the template's page titles, and every table's rows as text lines.
    /// </summary>
    public class StiReport
    {
        private byte[] plantilla;
        private readonly List<DataSet> datos = new List<DataSet>();
        private List<string> lineas;

        public string ReportName { get; set; } = "Report";

        public void Load(byte[] bytes)
        {
            plantilla = bytes ?? throw new ArgumentNullException(nameof(bytes));
            lineas = null;
        }

        public void RegData(DataSet dataSet)
        {
            if (dataSet != null) datos.Add(dataSet);
            lineas = null;
        }

        /// <summary>
        /// The template's layout is never applied, and showProgress is ignored. The result is only
        /// the report name, the texts of the leaf Page elements and each table's rows as plain
        /// lines, unlike Stimulsoft, which renders the template's bands and components.
        /// </summary>
        public void Render(bool showProgress)
        {
            var l = new List<string> { ReportName ?? "", "" };
            foreach (string titulo in Titulos()) l.Add(titulo);
            foreach (DataSet ds in datos)
                foreach (DataTable t in ds.Tables)
                {
                    l.Add("");
                    l.Add("[" + t.TableName + "]");
                    l.Add(string.Join(" | ", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                    foreach (DataRow r in t.Rows)
                        l.Add(string.Join(" | ", r.ItemArray.Select(Texto)));
                }
            lineas = l;
        }

        /// <summary>
        /// The format argument is not read. The output is always this plain Helvetica text PDF, not
        /// an export of pages rendered from the template as Stimulsoft produces.
        /// </summary>
        public void ExportDocument(StiExportFormat format, Stream stream)
        {
            if (lineas == null) Render(false);
            byte[] pdf = Pdf.Escribir(lineas);
            stream.Write(pdf, 0, pdf.Length);
        }

        /// <summary>The text of the template's Page elements, when the template is XML.</summary>
        private IEnumerable<string> Titulos()
        {
            if (plantilla == null) return Enumerable.Empty<string>();
            try
            {
                string xml = Encoding.UTF8.GetString(plantilla).TrimStart('\uFEFF');
                return XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "Page" && !e.HasElements)
                    .Select(e => e.Value.Trim()).Where(v => v.Length > 0).ToList();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        private static string Texto(object valor)
        {
            if (valor == null || valor is DBNull) return "";
            if (valor is DateTime d) return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (valor is byte[] b) return "(" + b.Length + " bytes)";
            return Convert.ToString(valor, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A minimal PDF 1.4: Helvetica text lines on A4 pages, with a correct xref table.</summary>
    internal static class Pdf
    {
        private const int LineasPorPagina = 60;
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        public static byte[] Escribir(IList<string> lineas)
        {
            var paginas = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lineas.Count); i += LineasPorPagina)
                paginas.Add(lineas.Skip(i).Take(LineasPorPagina).ToList());

            // Objects: 1 catalog, 2 pages, 3 font, then a page and its content stream per page.
            var objetos = new List<byte[]>();
            string kids = string.Join(" ", paginas.Select((p, i) => (4 + 2 * i) + " 0 R"));
            objetos.Add(Latin1.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objetos.Add(Latin1.GetBytes("<< /Type /Pages /Kids [" + kids + "] /Count " + paginas.Count + " >>"));
            objetos.Add(Latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < paginas.Count; i++)
            {
                var sb = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                foreach (string linea in paginas[i]) sb.Append('(').Append(Escapar(linea)).Append(") Tj T*\n");
                sb.Append("ET");
                byte[] contenido = Latin1.GetBytes(sb.ToString());
                objetos.Add(Latin1.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>"));
                var flujo = new MemoryStream();
                byte[] cab = Latin1.GetBytes("<< /Length " + contenido.Length + " >>\nstream\n");
                flujo.Write(cab, 0, cab.Length);
                flujo.Write(contenido, 0, contenido.Length);
                byte[] fin = Latin1.GetBytes("\nendstream");
                flujo.Write(fin, 0, fin.Length);
                objetos.Add(flujo.ToArray());
            }

            var ms = new MemoryStream();
            void Poner(string t) { byte[] b = Latin1.GetBytes(t); ms.Write(b, 0, b.Length); }
            Poner("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");
            var posiciones = new List<long>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(ms.Position);
                Poner((i + 1) + " 0 obj\n");
                ms.Write(objetos[i], 0, objetos[i].Length);
                Poner("\nendobj\n");
            }
            long xref = ms.Position;
            Poner("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long p in posiciones) Poner(p.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            Poner("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }

        /// <summary>Latin-1 text for a PDF string: ( ) \ escaped, other characters replaced by '?'.</summary>
        private static string Escapar(string texto)
        {
            var sb = new StringBuilder();
            foreach (char c in texto ?? "")
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append(' ');
                else if (c > '\xFF') sb.Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
