/*
 * Reads and writes client movement rows through stored procedures, mapping each row to and from
 * ClientesMovimientosModel. Each method builds a Conexion for the same database, opens its own
 * SqlConnection, runs one procedure and closes it. The using declaration also closes the
 * connection if a call throws. Create and Update send the model's fields as parameters, turning
 * nulls into DBNull.Value, and the read methods map each result row with a field-by-field rule
 * that turns DBNull back into null. No state is kept between calls, so the methods can be called
 * in any order.
 */
using CashOut.Model;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System;

namespace CashOut.Data
{
    public class ClientesMovimientosDataMapper
    {
        /// <summary>
        /// Inserts the movement and returns the same instance with Id filled from the procedure's
        /// result set, so the caller's object is modified in place.
        /// </summary>
        public ClientesMovimientosModel Create(ClientesMovimientosModel item)
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_INS_ClientesMovimientos", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@IdCliente", (object)item.IdCliente ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Valor", (object)item.Valor ?? DBNull.Value);
            // A missing date is replaced with DateTime.Now, the local clock of the process, so
            // every inserted row carries a movement date. The ternary yields a DateTime?, which
            // AddWithValue receives boxed as a plain DateTime.
            cmd.Parameters.AddWithValue("@FechaMovimiento", item.FechaMovimiento.HasValue == false ? DateTime.Now : item.FechaMovimiento);
            cmd.Parameters.AddWithValue("@Estado", (object)item.Estado ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro.HasValue == false ? DateTime.Now : item.FechaRegistro);
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", (object)item.IdUsuarioSistema ?? DBNull.Value);
            // A null Observacion is stored as an empty string rather than SQL NULL; Update does
            // the same.
            cmd.Parameters.AddWithValue("@Observacion", item.Observacion ?? "");

            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Id is read as text and parsed, so any column whose text is a whole number works.
                // A NULL Id gives an empty string, and int.Parse then throws FormatException. With
                // no rows, item.Id keeps the value it came in with; with several rows, the last
                // one wins.
                item.Id = int.Parse(reader["Id"].ToString());
            }
            connection.Close();
            return item;
        }

        /// <summary>
        /// Unlike Create, null dates are sent as SQL NULL here, so no time is filled in on
        /// update.
        /// </summary>
        public void Update(ClientesMovimientosModel item)
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_ClientesMovimientos", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Id", item.Id);
            cmd.Parameters.AddWithValue("@IdCliente", (object)item.IdCliente ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Valor", (object)item.Valor ?? DBNull.Value);
            // A null date is sent as DBNull.Value, so the procedure receives SQL NULL.
            cmd.Parameters.AddWithValue("@FechaMovimiento", (object)item.FechaMovimiento ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Estado", (object)item.Estado ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@FechaRegistro", (object)item.FechaRegistro ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", (object)item.IdUsuarioSistema ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Observacion", item.Observacion ?? "");

            // The affected-row count is discarded, so an Id that matches no row finishes without
            // error.
            cmd.ExecuteNonQuery();
            connection.Close();
        }

        /// <summary>
        /// Returns every row the procedure yields, or an empty list when there are none; it never
        /// returns null.
        /// </summary>
        public List<ClientesMovimientosModel> GetAll()
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesMovimientosGetAll", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            SqlDataReader reader = cmd.ExecuteReader();
            List<ClientesMovimientosModel> lstClientesMovimientos = new List<ClientesMovimientosModel>();

            while (reader.Read())
            {
                // Unboxing needs the exact CLR type, so Id must be a non-NULL int column, Valor a
                // decimal, Estado a bit and both dates date/time types. Any other SQL type, or a
                // NULL Id, throws InvalidCastException. The other columns map DBNull to null.
                lstClientesMovimientos.Add(new ClientesMovimientosModel
                {
                    Id = (int)reader["Id"],
                    IdCliente = reader["IdCliente"] == DBNull.Value ? null : (int?)reader["IdCliente"],
                    Valor = reader["Valor"] == DBNull.Value ? null : (decimal?)reader["Valor"],
                    FechaMovimiento = reader["FechaMovimiento"] == DBNull.Value ? null : (DateTime?)reader["FechaMovimiento"],
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = reader["FechaRegistro"] == DBNull.Value ? null : (DateTime?)reader["FechaRegistro"],
                    IdUsuarioSistema = reader["IdUsuarioSistema"] == DBNull.Value ? null : (int?)reader["IdUsuarioSistema"],
                    Observacion = reader["Observacion"] == DBNull.Value ? null : (string)reader["Observacion"]
                });

            }
            connection.Close();
            return lstClientesMovimientos;
        }

        /// <summary>
        /// Returns null when no row matches. If the procedure returns several rows, each one
        /// overwrites m, so the last row read is kept.
        /// </summary>
        public ClientesMovimientosModel GetById(int Id)
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesMovimientosGetById", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Id", Id);
            SqlDataReader reader = cmd.ExecuteReader();
            ClientesMovimientosModel m = null;

            while (reader.Read())
            {
                m = new ClientesMovimientosModel
                {
                    Id = (int)reader["Id"],
                    IdCliente = reader["IdCliente"] == DBNull.Value ? null : (int?)reader["IdCliente"],
                    Valor = reader["Valor"] == DBNull.Value ? null : (decimal?)reader["Valor"],
                    FechaMovimiento = reader["FechaMovimiento"] == DBNull.Value ? null : (DateTime?)reader["FechaMovimiento"],
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = reader["FechaRegistro"] == DBNull.Value ? null : (DateTime?)reader["FechaRegistro"],
                    IdUsuarioSistema = reader["IdUsuarioSistema"] == DBNull.Value ? null : (int?)reader["IdUsuarioSistema"],
                    Observacion = reader["Observacion"] == DBNull.Value ? null : (string)reader["Observacion"]
                };
            }
            connection.Close();
            return m;
        }

        /// <summary>
        /// Uses the same row mapping as GetAll, limited to the rows the procedure returns for
        /// IdCliente. It returns an empty list when the client has none.
        /// </summary>
        public List<ClientesMovimientosModel> GetByClientes(int IdCliente)
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesMovimientosGetAllByClientes", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@IdCliente", IdCliente);

            SqlDataReader reader = cmd.ExecuteReader();
            List<ClientesMovimientosModel> lstClientesMovimientos = new List<ClientesMovimientosModel>();

            while (reader.Read())
            {
                lstClientesMovimientos.Add(new ClientesMovimientosModel
                {
                    Id = (int)reader["Id"],
                    IdCliente = reader["IdCliente"] == DBNull.Value ? null : (int?)reader["IdCliente"],
                    Valor = reader["Valor"] == DBNull.Value ? null : (decimal?)reader["Valor"],
                    FechaMovimiento = reader["FechaMovimiento"] == DBNull.Value ? null : (DateTime?)reader["FechaMovimiento"],
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = reader["FechaRegistro"] == DBNull.Value ? null : (DateTime?)reader["FechaRegistro"],
                    IdUsuarioSistema = reader["IdUsuarioSistema"] == DBNull.Value ? null : (int?)reader["IdUsuarioSistema"],
                    Observacion = reader["Observacion"] == DBNull.Value ? null : (string)reader["Observacion"]
                });

            }
            connection.Close();
            return lstClientesMovimientos;
        }

        /// <summary>
        /// Returns the client's movements between the two days, with the same row mapping as
        /// GetAll. Whether each bound is inclusive is decided inside the procedure.
        /// </summary>
        public List<ClientesMovimientosModel> GetByClienteAndDates(int IdCliente, DateTime fechaIni, DateTime fechaFin)
        {
            Conexion cnn = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection connection = new SqlConnection(cnn.CadenaConexion);
            connection.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesMovimientosGetByClienteAndDates", connection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@IdCliente", IdCliente);
            // Both dates are sent as yyyy-MM-dd text, which drops the time of day, so a fechaFin
            // at 18:30 reaches the procedure as only its day. The procedure must convert the
            // strings itself.
            cmd.Parameters.AddWithValue("@StartDate", fechaIni.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("@EndDate", fechaFin.ToString("yyyy-MM-dd"));
            SqlDataReader reader = cmd.ExecuteReader();
            List<ClientesMovimientosModel> lstClientesMovimientos = new List<ClientesMovimientosModel>();

            while (reader.Read())
            {
                lstClientesMovimientos.Add(new ClientesMovimientosModel
                {
                    Id = (int)reader["Id"],
                    IdCliente = reader["IdCliente"] == DBNull.Value ? null : (int?)reader["IdCliente"],
                    Valor = reader["Valor"] == DBNull.Value ? null : (decimal?)reader["Valor"],
                    FechaMovimiento = reader["FechaMovimiento"] == DBNull.Value ? null : (DateTime?)reader["FechaMovimiento"],
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = reader["FechaRegistro"] == DBNull.Value ? null : (DateTime?)reader["FechaRegistro"],
                    IdUsuarioSistema = reader["IdUsuarioSistema"] == DBNull.Value ? null : (int?)reader["IdUsuarioSistema"],
                    Observacion = reader["Observacion"] == DBNull.Value ? null : (string)reader["Observacion"]
                });

            }
            connection.Close();
            return lstClientesMovimientos;
        }

    }
}
