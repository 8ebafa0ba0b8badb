/*
 * Fills two DataGridViews from the shared static Conf.Datos and writes their edits back.
 * ActualizarGrillaConf adds one row per Parametros entry with the value Obtener gives, and
 * ActualizarGrillaSusc adds one row per subscriber in Empresas. Guardar reads both grids at those
 * same column positions, applies them to Conf.Datos and persists them with Conf.Guardar. What is
 * shown and saved belongs to whichever instance Conf.Inicializar loaded last.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rentenor.MasterLogs;

namespace PribeVo.Configuraciones
{
    /// <summary>
    /// Moves the settings between Conf.Datos and the two configuration grids. Parameter rows follow
    /// the order of ConfDatos's attributes: column 0 holds the name that Obtener and Establecer take,
    /// column 1 its description and column 2 the value.
    /// </summary>
    internal static class ConfHandler
    {
        private static readonly string[,] Parametros =
        {
            { "NombInst", "Nombre instancia" },
            { "UrlCert", "Ruta certificado" },
            { "ClaveCert", "Clave certificado" },
            { "CnxVentas", "Conexión ventas" },
            { "CnxCompras", "Conexión compras" },
            { "CnxEnvios", "Conexión envios" },
            { "CnxRCOF", "Conexión RCOF" },
            { "CnxReciclaje", "Conexión reciclaje" },
            { "CnxLogs", "Conexión logs" },
            { "CnxContribuyentes", "Conexión contribuyentes" },
            { "Produccion", "Producción (SI | NO)" },
            { "ServSali", "Servidor correo salida" },
            { "PuertSali", "Puerto correo salida" },
            { "Ssl", "SSL (SI | NO)" },
            { "CuentMail", "Cuenta correo" },
            { "ClaveMail", "Clave correo" },
            { "CuentMailDest", "Correo destino pruebas" },
            { "TiemCicl", "Tiempo entre ciclos (ms)" },
            { "TeleCont", "Teléfono contacto" },
            { "MailCont", "Correo contacto" },
            { "NombCont", "Nombre contacto" }
        };

        internal static void FormatearGrilla(ref DataGridView dgv)
        {
            dgv.Columns[1].DefaultCellStyle.BackColor = SystemColors.Control;
            dgv.Columns[2].ReadOnly = false;
        }

        internal static void ActualizarGrillaConf(ref DataGridView dgv)
        {
            dgv.Rows.Clear();
            // GetLength(0) counts the 21 rows; Length would give 42, the number of strings.
            for (int i = 0; i < Parametros.GetLength(0); i++)
                dgv.Rows.Add(Parametros[i, 0], Parametros[i, 1], Conf.Datos.Obtener(Parametros[i, 0]));
        }

        internal static void ActualizarGrillaSusc(ref DataGridView dgv)
        {
            dgv.Rows.Clear();
            // Guardar reads cells 0 to 5 back in this order. The date is written with
            // ToShortDateString and parsed with DateTime.Parse, both under the current culture, so
            // the round trip depends on the culture not changing between filling and saving.
            foreach (Suscriptor s in Conf.Datos.Empresas)
                dgv.Rows.Add(s.Rut, s.DV, s.RazonSocial, s.NumeroResolucion, s.FechaResolucion.ToShortDateString(), s.EmiteRCOF);
        }

        /// <summary>
        /// Takes both grids into Conf.Datos and writes the instance's settings file. A subscriber row
        /// that does not parse stops the save, so nothing half-read is written.
        /// </summary>
        internal static void Guardar(ref DataGridView dgvParam, ref DataGridView dgvSusc)
        {
            try
            {
                // Subscribers go into a local list first, so a row that fails int.Parse or
                // DateTime.Parse throws before Conf.Datos is touched.
                var empresas = new System.Collections.Generic.List<Suscriptor>();
                foreach (DataGridViewRow fila in dgvSusc.Rows)
                {
                    // Skips the grid's blank entry row, whose empty cells would make int.Parse
                    // throw.
                    if (fila.IsNewRow) continue;
                    // Convert.ToString turns a null cell into an empty string, which int.Parse and
                    // DateTime.Parse reject and the text columns accept.
                    empresas.Add(new Suscriptor
                    {
                        Rut = Convert.ToString(fila.Cells[0].Value),
                        DV = Convert.ToString(fila.Cells[1].Value),
                        RazonSocial = Convert.ToString(fila.Cells[2].Value),
                        NumeroResolucion = int.Parse(Convert.ToString(fila.Cells[3].Value)),
                        FechaResolucion = DateTime.Parse(Convert.ToString(fila.Cells[4].Value)),
                        EmiteRCOF = Convert.ToString(fila.Cells[5].Value)
                    });
                }
                // Each parameter row hands its column-0 key and its value text to Establecer.
                foreach (DataGridViewRow fila in dgvParam.Rows)
                    Conf.Datos.Establecer(fila.Cells[0].Value, Convert.ToString(fila.Cells[2].Value));
                Conf.Datos.Empresas = empresas;
                Conf.Guardar();
                MasterLog.Agregar("Configuración de la instancia " + Conf.instancia + " guardada.", false);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the caller gets no result saying the save did
                // not happen.
                MasterLog.Agregar("ConfHandler: Error al guardar la configuración. " + ex.Message, false);
            }
        }
    }
}
