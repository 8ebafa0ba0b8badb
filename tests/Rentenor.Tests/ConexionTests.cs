// SQL helpers (Rentenor.Util.Conexion): value, table, update and parameterized calls on the SQL Server stand-in, and their error paths.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Rentenor.Util;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// Each test works on the database at Entorno.Cnx() and reuses one msj variable, so every
    /// assertion on msj reads what the call just before it left there.
    /// </summary>
    public class ConexionTests
    {
        [Fact]
        public void LeeValorYTablaEjecutaYPasaParametros()
        {
            string cnx = Entorno.Cnx(), msj;
            // The finally block puts instance 3 back to 0 with a NULL date, so the seeded row is
            // unchanged for other tests.
            try
            {
                // On success EjecutarQuery returns true and sets msj to "". The parameterized
                // overload instead leaves it null.
                Assert.True(Conexion.EjecutarQuery("UPDATE rentenorStatus SET ConsultasGeneralesDetener = 2 WHERE instancia = 3", cnx, out msj));
                Assert.Equal("", msj);
                // Without parameters ObtenerValor returns a string, so the 2 just written comes
                // back as "2".
                Assert.Equal("2", Conexion.ObtenerValor("SELECT ConsultasGeneralesDetener FROM rentenorStatus WHERE instancia = 3", cnx, out msj));
                DataTable tabla = Conexion.ObtenerDatos("SELECT instancia, ConsultasGeneralesDetener FROM rentenorStatus WHERE instancia IN (2, 3) ORDER BY instancia", cnx, out msj);
                // Each row becomes "instancia:valor". Instance 2 is expected to read 0, which
                // shows the UPDATE touched only instance 3.
                Assert.Equal(new[] { "2:0", "3:2" }, tabla.Rows.Cast<DataRow>().Select(f => f[0] + ":" + f[1]));

                var fecha = new DateTime(2026, 1, 2, 3, 4, 5);
                var parametros = new List<SqlParameter> { new SqlParameter("@fecha", fecha), new SqlParameter("@instancia", 3) };
                // The UPDATE and SELECT run as one batch. The scalar comes from the SELECT and is
                // returned as an object, so it is converted to compare with 2. One @instancia
                // parameter serves both statements.
                object valor = Conexion.ObtenerValor("UPDATE rentenorStatus SET consultasGeneralesFecha = @fecha WHERE instancia = @instancia; "
                    + "SELECT ConsultasGeneralesDetener FROM rentenorStatus WHERE instancia = @instancia", cnx, parametros, CommandType.Text, out msj);
                Assert.Equal(2, Convert.ToInt32(valor));
                Assert.Null(msj);
                // The date is read back through Entorno.Sql rather than Conexion, and it must
                // match to the second.
                Assert.Equal(fecha, Convert.ToDateTime(Entorno.Sql("SELECT consultasGeneralesFecha FROM rentenorStatus WHERE instancia = 3")));
            }
            finally { Entorno.Sql("UPDATE rentenorStatus SET ConsultasGeneralesDetener = 0, consultasGeneralesFecha = NULL WHERE instancia = 3"); }
        }

        [Fact]
        public void UnErrorSqlQuedaEnMsjYUnaConexionSinAsignarNoSeIntenta()
        {
            string cnx = Entorno.Cnx(), msj;
            var lineas = Entorno.Escuchar();
            try
            {
                const string mala = "SELECT x FROM tabla_inexistente";
                // Each helper fails its own way: ObtenerValor returns "", ObtenerDatos returns an
                // empty table, EjecutarQuery returns false and the parameterized overload returns
                // null. In every case msj carries the server text naming the table.
                Assert.Equal("", Conexion.ObtenerValor(mala, cnx, out msj));
                Assert.Contains("tabla_inexistente", msj);
                Assert.Equal(0, Conexion.ObtenerDatos(mala, cnx, out msj).Rows.Count);
                Assert.Contains("tabla_inexistente", msj);
                Assert.False(Conexion.EjecutarQuery("UPDATE tabla_inexistente SET x = 1", cnx, out msj));
                Assert.Contains("tabla_inexistente", msj);
                Assert.Null(Conexion.ObtenerValor(mala, cnx, new List<SqlParameter>(), CommandType.Text, out msj));
                Assert.Contains("tabla_inexistente", msj);
                // Three "Conexiones: " lines are expected from the four failures above.
                Assert.Equal(3, lineas.Count(l => l.Contains("Conexiones: ")));

                // With "..." as the connection string, EjecutarQuery returns false and leaves msj
                // empty. The UPDATE has no WHERE, so it would change every row if it ran.
                Assert.False(Conexion.EjecutarQuery("UPDATE rentenorStatus SET ConsultasGeneralesDetener = 1", "...", out msj));
                Assert.Equal("", msj);
                Assert.Null(Conexion.ObtenerValor("SELECT 1", "...", new List<SqlParameter>(), CommandType.Text, out msj));
                Assert.NotEmpty(msj);
            }
            finally { Entorno.Silenciar(); }
        }
    }
}
