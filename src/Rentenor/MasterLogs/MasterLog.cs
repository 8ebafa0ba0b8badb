/*
 * Formats log messages to a fixed 80-character width, prefixes them with the instance and a
 * timestamp, and hands them to subscribers of a static event. Agregar always notifies first and
 * can then insert the message into the rentenorLogs table. If that insert reports error text,
 * Agregar raises the event again with it. A private helper appends a line to a text file named
 * after the current day.
 */
namespace Rentenor.MasterLogs
{
    using System;
    using System.Linq;
    using PribeVo.Configuraciones;
    using System.IO;
    using System.Globalization;

    #region Modelo
    /// <summary>
    /// Event payload that carries the formatted log line.
    /// </summary>
    internal class MasterLogArgs : EventArgs
    {
        string _Mensaje;
        internal string Mensaje
        { 
            get { return _Mensaje; }
            set { _Mensaje = value; }
        }
    }
    #endregion

    internal static class MasterLog
    {
        internal delegate void NotificacionHandler(Object sender, MasterLogArgs e);

        internal static event NotificacionHandler Notificar;

        /// <summary>
        /// Notifica un mensaje y, si se indica, lo registra en la tabla rentenorLogs
        /// </summary>
        static internal void Agregar(string msj, bool enviarSQL = false)
        {
            // Notifying before the insert means the message reaches subscribers even when the
            // database write fails.
            SoloNotificar(msj);
            if (enviarSQL)
            {
                // Single quotes are doubled so the message stays inside the SQL string literal;
                // for example, it's becomes it''s.
                string msjSQL = $"INSERT INTO rentenorLogs (codigo, mensaje) values ('500', 'Rentenor Contribuyente({Conf.instancia}): {msj.Replace("'", "''")}')";
                // msj is reused as the out parameter, so after this call it holds the error text,
                // not the original message.
                Util.Conexion.EjecutarQuery(msjSQL, Conf.Datos.CnxLogs, out msj);
                if (msj != string.Empty) SoloNotificar(msj);
            }
        }


        // Solo Agrega el Mensaje en el Log
        static internal void SoloNotificar(string msj)
        {
            const int Longitud = 80;
            // A 100-char message becomes its first 77 chars plus "..." for 80 in total, and a
            // 10-char one gets 70 trailing spaces. Messages of 77 to 79 chars are also cut to 77
            // plus "...".
            if (msj.Length >= Longitud - 3) { msj = msj.Substring(0, Longitud - 3) + "..."; }
            else { msj = msj.PadRight(Longitud, ' '); }
            Notificar?.Invoke(new object(), new MasterLogArgs() { Mensaje = $"Instancia({Conf.instancia}): {msj} {DateTime.Now} \r\n" });
        }

        static private void ActualizarLogs(string msj)
        {
            try
            {
                // InvariantCulture fixes the dd-MM-yyyy digits and separators whatever the machine
                // locale is.
                string nombreArchivo = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture) + ".txt";
                string ubicacion = Path.Combine(Conf.uriRaiz.AbsolutePath, nombreArchivo);

                using (var stream = new FileStream(ubicacion, FileMode.Append, FileAccess.Write))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(msj);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed write is reported through the event instead of being thrown to the
                // caller.
                Notificar?.Invoke(new object(), new MasterLogArgs() { Mensaje = $"Instancia({Conf.instancia}): {ex} - {DateTime.Now} \r\n" });
            }
        }
    }
}
