/*
 * For one company, selects accepted documents that still lack fecha_recepcion_sii, skipping types
 * 39 and 41. It asks the SII through ConsultorEstadoAcuse.LlamarServicio when each was received
 * and stores that date with a parameterized UPDATE. A document with no date, or whose call fails,
 * is logged and stays NULL, so a later run asks again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;

namespace PribeVo.ConsultorFechasDTE_SII
{
    /// <summary>
    /// Per-company job: asks the SII (consultarFechaRecepcionSii) when it received each accepted
    /// document that has no reception date yet, and records the date in fecha_recepcion_sii.
    /// </summary>
    public class ConsFechReceDTE_SII
    {
        private string rut;

        public ConsFechReceDTE_SII(string rut)
        {
            this.rut = rut;
        }

        public async Task Actualizar()
        {
            await Task.Run(() =>
            {
                // The check digit is looked up once, outside the per-document try, so a failure
                // here ends the whole run through the returned task.
                string dv = Conf.Datos.ObtenerEmpresa(rut).DV;
                string sql = "SELECT tipo_sii, numdoc FROM xmlventas_" + rut + " WHERE estado_sii IN (3,4) AND fecha_recepcion_sii IS NULL AND tipo_sii NOT IN (39,41)";
                MasterLog.Agregar("FechRece: Consultando fechas de recepción SII de la empresa " + rut + ".", false);
                DataTable tabla = Conexion.ObtenerDatos(sql, Conf.Datos.CnxVentas, out string error);
                foreach (DataRow fila in tabla.Rows)
                {
                    string tipo = fila["tipo_sii"].ToString();
                    string folio = fila["numdoc"].ToString();
                    try
                    {
                        string respuesta = ConsultorEstadoAcuse.LlamarServicio("consultarFechaRecepcionSii", rut, dv, tipo, folio);
                        // The reply's return element has no namespace, so Descendants matches it
                        // by bare name; casting a missing element gives null, so an absent element
                        // and an empty one both take the branch below.
                        string fecha = (string)XDocument.Parse(respuesta).Descendants("return").FirstOrDefault();
                        if (string.IsNullOrEmpty(fecha))
                        {
                            MasterLog.Agregar("FechRece: El SII no registra la recepción del DTE " + tipo + "-" + folio + ".", false);
                            continue;
                        }
                        var parametros = new List<SqlParameter>
                        {
                            new SqlParameter("@fecha", DateTime.ParseExact(fecha, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture)),
                            new SqlParameter("@tipo", int.Parse(tipo)),
                            new SqlParameter("@folio", int.Parse(folio))
                        };
                        Conexion.ObtenerValor("UPDATE xmlventas_" + rut + " SET fecha_recepcion_sii = @fecha WHERE tipo_sii = @tipo AND numdoc = @folio",
                            Conf.Datos.CnxVentas, parametros, CommandType.Text, out error);
                        MasterLog.Agregar("FechRece: DTE " + tipo + "-" + folio + " recibido por el SII el " + fecha + ".", false);
                    }
                    catch (Exception ex)
                    {
                        MasterLog.Agregar("FechRece: Error al consultar la fecha de recepción del DTE " + tipo + "-" + folio + ". " + ex.Message, false);
                    }
                }
            });
        }
    }
}
