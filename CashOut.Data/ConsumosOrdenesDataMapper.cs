/*
 * Saves and reads call records tied to a dispersion order through stored procedures: an order id,
 * a target URL, request and response text, and a date. Every method builds its own SqlConnection
 * from Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO), runs one procedure and disposes the
 * connection through the using declaration, even when an exception is thrown. No state is shared
 * between calls and they need no set order. Create fills in the generated ID, Update writes the
 * whole row back by ID, and the three readers map NULL text columns back to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CashOut.Model;

namespace CashOut.Data
{
    public class ConsumosOrdenesDataMapper
    {
        /// <summary>
        /// Mutates and returns the caller's own instance instead of building a new one, so the
        /// caller's reference sees the new ID.
        /// </summary>
        public ConsumosOrdenesModel Create(ConsumosOrdenesModel item)
        {
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);
            cn.Open();

            SqlCommand cmd = new SqlCommand("dbo.PA_INS_ConsumosOrdenes", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@IdOrdenDispersion", item.IdOrdenDispersion);
            // Null strings are turned into DBNull.Value before they are sent, so the procedure
            // receives SQL NULL.
            cmd.Parameters.AddWithValue("@ToUrl", item.ToUrl == null ? (object)DBNull.Value : item.ToUrl);
            cmd.Parameters.AddWithValue("@Request", item.Request == null ? (object)DBNull.Value : item.Request);
            cmd.Parameters.AddWithValue("@Response", item.Response == null ? (object)DBNull.Value : item.Response);
            cmd.Parameters.AddWithValue("@FechaConsumo", item.FechaConsumo);

            SqlDataReader reader = cmd.ExecuteReader();

            // The ID comes from the result set of PA_INS_ConsumosOrdenes. With several rows the
            // last one wins, and with none item.ID keeps whatever it held before. The value is
            // parsed from its text, so a decimal 42 becomes 42, but a bigint above int.MaxValue
            // makes int.Parse throw OverflowException.
            while (reader.Read())
            {
                item.ID = int.Parse(reader["ID"].ToString());
            }

            // This Close only runs on success; the using declaration closes the connection when an
            // exception skips it.
            cn.Close();

            return item;
        }

        /// <summary>
        /// Overwrites every column of the row matching item.ID, so the caller must pass a fully
        /// loaded model or the other fields are replaced.
        /// </summary>
        public void Update(ConsumosOrdenesModel item)
        {
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);
            cn.Open();

            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_ConsumosOrdenes", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@ID", item.ID);
            cmd.Parameters.AddWithValue("@IdOrdenDispersion", item.IdOrdenDispersion);
            cmd.Parameters.AddWithValue("@ToUrl", item.ToUrl == null ? (object)DBNull.Value : item.ToUrl);
            cmd.Parameters.AddWithValue("@Request", item.Request == null ? (object)DBNull.Value : item.Request);
            cmd.Parameters.AddWithValue("@Response", item.Response == null ? (object)DBNull.Value : item.Response);
            cmd.Parameters.AddWithValue("@FechaConsumo", item.FechaConsumo);

            // The affected-row count is discarded, so an ID that matches no row completes without
            // any error here.
            cmd.ExecuteNonQuery();
            cn.Close();
        }

        public List<ConsumosOrdenesModel> GetAll()
        {
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ConsumosOrdenesGetAll", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            SqlDataReader reader = cmd.ExecuteReader();

            List<ConsumosOrdenesModel> lista = new List<ConsumosOrdenesModel>();

            // Only ToUrl, Request and Response are checked for DBNull. A NULL in ID,
            // IdOrdenDispersion or FechaConsumo makes the cast throw InvalidCastException, and the
            // call fails without returning a partial list.
            while (reader.Read())
            {
                lista.Add(new ConsumosOrdenesModel()
                {
                    ID = (int)reader["ID"],
                    IdOrdenDispersion = (int)reader["IdOrdenDispersion"],
                    ToUrl = reader["ToUrl"] == DBNull.Value ? null : (string)reader["ToUrl"],
                    Request = reader["Request"] == DBNull.Value ? null : (string)reader["Request"],
                    Response = reader["Response"] == DBNull.Value ? null : (string)reader["Response"],
                    FechaConsumo = (DateTime)reader["FechaConsumo"]
                });
            }
            cn.Close();

            // With no rows this is an empty list, never null.
            return lista;
        }

        public ConsumosOrdenesModel GetById(int ID)
        {
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ConsumosOrdenesGetById", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@ID", ID);

            SqlDataReader reader = cmd.ExecuteReader();

            // Stays null when no row matches ID, so callers must check for null. If the procedure
            // returned several rows, the last one read would be returned.
            ConsumosOrdenesModel item = null;

            while (reader.Read())
            {
                item = new ConsumosOrdenesModel()
                {
                    ID = (int)reader["ID"],
                    IdOrdenDispersion = (int)reader["IdOrdenDispersion"],
                    ToUrl = reader["ToUrl"] == DBNull.Value ? null : (string)reader["ToUrl"],
                    Request = reader["Request"] == DBNull.Value ? null : (string)reader["Request"],
                    Response = reader["Response"] == DBNull.Value ? null : (string)reader["Response"],
                    FechaConsumo = (DateTime)reader["FechaConsumo"]
                };
            }
            cn.Close();

            return item;
        }

        /// <summary>
        /// Uses the same column mapping as GetAll, filtered by the order id. An order with no
        /// records gives an empty list, not null.
        /// </summary>
        public List<ConsumosOrdenesModel> GetByOrdenDispersion(int IdOrdenDispersion)
        {
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ConsumosOrdenesGetAllByOrdenDispersion", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@IdOrdenDispersion", IdOrdenDispersion);

            SqlDataReader reader = cmd.ExecuteReader();

            List<ConsumosOrdenesModel> lista = new List<ConsumosOrdenesModel>();

            while (reader.Read())
            {
                lista.Add(new ConsumosOrdenesModel()
                {
                    ID = (int)reader["ID"],
                    IdOrdenDispersion = (int)reader["IdOrdenDispersion"],
                    ToUrl = reader["ToUrl"] == DBNull.Value ? null : (string)reader["ToUrl"],
                    Request = reader["Request"] == DBNull.Value ? null : (string)reader["Request"],
                    Response = reader["Response"] == DBNull.Value ? null : (string)reader["Response"],
                    FechaConsumo = (DateTime)reader["FechaConsumo"]
                });
            }
            cn.Close();

            return lista;
        }
    }
}
