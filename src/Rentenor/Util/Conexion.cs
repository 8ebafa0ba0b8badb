/*
 * Runs single SQL statements against SQL Server, opening a fresh SqlConnection for each call and
 * closing it before returning. Most operations come in two forms. One builds the connection string
 * from instance, database, user and password with its own Connect Timeout; the other takes a
 * complete connection string. Only SqlException is caught; its message goes to the out parameter
 * msj and, except in ValidarQuery, to MasterLog, while other exceptions reach the caller. Callers
 * tell an empty result from a failure only by checking msj or the return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Rentenor.Util
{
    internal static class Conexion
    {
        /// <summary>
        /// Returns the first column of the first row as text; a null result or DBNull converts to
        /// an empty string, which looks the same as a failed query unless msj is checked.
        /// </summary>
        internal static string ObtenerValor(string sql, string contraseña, string instancia, string bd, string usuario, out string msj)
        {
            string valor = string.Empty;
            msj = string.Empty;
            // An empty database name returns an empty string without trying to connect.
            if (bd == "")
            { return valor; }
            // Connect Timeout is in seconds; this form waits up to 45, while the matching
            // ObtenerDatos waits 5 and EjecutarQuery waits 35.
            SqlConnection _connection = new SqlConnection("Data Source=" + instancia + ";Initial Catalog="
                                                   + bd + ";Persist Security Info=True;User ID=" + usuario
                                                   + ";Password=" + contraseña + ";Connect Timeout=45");
            try
            {
                _connection.Open();
                SqlCommand query = new SqlCommand(sql, _connection);
                valor = Convert.ToString(query.ExecuteScalar());
                _connection.Close();
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar(string.Format("Conexiones: {0}", ex), false);
            }
            return valor;
        }

        /// <summary>
        /// Same scalar-as-text behavior as the overload above, but with a caller-supplied
        /// connection string and no empty-string check before connecting.
        /// </summary>
        internal static string ObtenerValor(string sql, string conexion, out string msj)
        {
            string valor = string.Empty;
            msj = string.Empty;
            SqlConnection _connection = new SqlConnection(conexion);
            try
            {
                _connection.Open();
                SqlCommand query = new SqlCommand(sql, _connection);
                valor = Convert.ToString(query.ExecuteScalar());
                _connection.Close();
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar(string.Format("Conexiones: {0}", ex), false);
            }
            return valor;
        }

        /// <summary>
        /// Fills a DataTable with the result rows. It returns null when bd is empty, but a
        /// DataTable rather than null when the query fails, so a null check alone does not detect
        /// failure.
        /// </summary>
        internal static DataTable ObtenerDatos(string sql, string contraseña, string instancia, string bd, string usuario, out string msj)
        {
            DataTable dt = new DataTable();
            msj = string.Empty;
            if (bd == "")
            { return null; }
            SqlConnection _connection = new SqlConnection("Data Source=" + instancia + ";Initial Catalog="
                                                   + bd + ";Persist Security Info=True;User ID=" + usuario
                                                   + ";Password=" + contraseña + ";Connect Timeout=5");
            try
            {
                _connection.Open();
                SqlDataAdapter adapter = new SqlDataAdapter(sql, _connection);
                adapter.Fill(dt);
                _connection.Close();
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar(string.Format("Conexiones: {0}", ex), false);
            }
            return dt;
        }

        /// <summary>
        /// Variant with a full connection string; unlike the other overloads it logs only the
        /// exception message, not the full exception.
        /// </summary>
        internal static DataTable ObtenerDatos(string sql, string conexion, out string msj)
        {
            DataTable dt = new DataTable();
            msj = string.Empty;
            SqlConnection _connection = new SqlConnection(conexion);
            try
            {
                _connection.Open();
                SqlDataAdapter adapter = new SqlDataAdapter(sql, _connection);
                adapter.Fill(dt);
                _connection.Close();
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar("Conexiones: " + ex.Message, false);
            }
            return dt;
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery finishes without a SqlException; an empty bd
        /// returns false and leaves msj empty.
        /// </summary>
        internal static bool EjecutarQuery(string sql, string contraseña, string instancia, string bd, string usuario, out string msj)
        {
            bool ejecutado = false;
            msj = string.Empty;
            if (bd == "")
            { return false; }
            SqlConnection _connection = new SqlConnection("Data Source=" + instancia + ";Initial Catalog="
                                                   + bd + ";Persist Security Info=True;User ID=" + usuario
                                                   + ";Password=" + contraseña + ";Connect Timeout=35");
            try
            {
                _connection.Open();
                SqlCommand query = new SqlCommand(sql, _connection);
                query.ExecuteNonQuery();
                _connection.Close();
                ejecutado = true;
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar(string.Format("Conexiones: {0}", ex), false);
            }
            return ejecutado;
        }

        /// <summary>
        /// Rejects an empty connection string and the literal "..." before connecting, returning
        /// false with an empty msj; a malformed string makes the SqlConnection constructor throw
        /// ArgumentException, which is not caught here.
        /// </summary>
        internal static bool EjecutarQuery(string sql, string conexion, out string msj)
        {
            bool ejecutado = false;
            msj = string.Empty;
            if (conexion == "" | conexion == "...")
            { return false; }
            SqlConnection _connection = null;
            try
            {
                _connection = new SqlConnection(conexion);
                _connection.Open();
                SqlCommand query = new SqlCommand(sql, _connection);
                query.ExecuteNonQuery();
                _connection.Close();
                ejecutado = true;
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
                Rentenor.MasterLogs.MasterLog.Agregar("Conexiones: " + ex.Message, false);
            }
            return ejecutado;
        }

        /// <summary>
        /// Same flow as EjecutarQuery but without logging, used as a yes/no probe. True means the
        /// connection opened and the statement ran; false covers the rejected strings and any
        /// SqlException, such as a missing table.
        /// </summary>
        internal static bool ValidarQuery(string sql, string conexion, out string msj)
        {
            bool valida = false;
            msj = string.Empty;
            if (conexion == "" | conexion == "...")
            { return false; }
            SqlConnection _connection = null;
            try
            {
                _connection = new SqlConnection(conexion);
                _connection.Open();
                SqlCommand query = new SqlCommand(sql, _connection);
                query.ExecuteNonQuery();
                _connection.Close();
                valida = true;
            }
            catch (SqlException ex)
            {
                _connection.Close();
                msj = ex.Message;
            }
            return valida;
        }

        /// <summary>
        /// Runs a command of the given CommandType, so sql may be a stored procedure name, with the
        /// supplied parameters. It returns ExecuteScalar's raw object, which is null when there is
        /// no row. msj stays null on success and carries the rejection or SQL error text otherwise.
        /// </summary>
        public static object ObtenerValor(string sql, string conexion, List<SqlParameter> parametros, CommandType tipo, out string msj)
        {
            msj = null;
            object valor = null;
            if (conexion == "" | conexion == "...")
            { msj = "Cadena de conexión no valida"; return valor; }
            SqlConnection _connection = null;
            try
            {
                try
                {
                    _connection = new SqlConnection(conexion);
                    _connection.Open();
                    SqlCommand query = new SqlCommand(sql, _connection);
                    query.CommandType = tipo;
                    foreach (SqlParameter item in parametros)
                    {
                        // Each SqlParameter is attached as is; ADO.NET lets a parameter belong to
                        // only one command's collection, so the list passed here should not be
                        // reused for another command.
                        query.Parameters.Add(item);
                    }
                    valor = query.ExecuteScalar();
                }
                catch (SqlException ex)
                {
                    msj = ex.Message;
                    _connection.Close();
                }
            }
            finally
            {
                // The finally closes the connection on every path, including exceptions that are
                // not SqlException and a null parameter list, both of which escape to the caller;
                // the null-conditional covers a SqlConnection constructor that threw.
                _connection?.Close();
            }
            return valor;
        }
    }
}
