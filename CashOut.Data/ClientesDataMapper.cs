/*
 * Maps client records between ClientesModel and SQL Server stored procedures: one insert, one
 * update and three lookups. Each method opens its own connection from the DB_CASH_OUT_RENVELIO
 * connection string, runs one procedure and closes the connection. No state is kept between calls,
 * so the methods can be called in any order. Create and Update send model fields as parameters and
 * turn nulls into DBNull. The readers turn DBNull columns back into null on the model. Saldo,
 * TotalIngresos and TotalSalidas are only ever read here, never sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CashOut.Model;

namespace CashOut.Data
{
    /// <summary>
    /// Has no fields. Every method builds its connection and command locally, so an instance
    /// carries nothing from one call to the next.
    /// </summary>
    public class ClientesDataMapper
    {
        /// <summary>
        /// Inserts the client and returns the same instance it was given, with Id set from the
        /// procedure's result set. The caller's object is changed in place rather than copied. If
        /// the procedure returns no rows, Id keeps whatever value it had on entry.
        /// </summary>
        public ClientesModel Create(ClientesModel item)
        {
            using SqlConnection con = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            // The using declaration disposes the connection when the method exits, so it is
            // released even if ExecuteReader throws before the Close below is reached.
            con.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_INS_Clientes", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // Optional fields left null are sent as DBNull.Value, so the procedure stores SQL NULL.
            cmd.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            cmd.Parameters.AddWithValue("@Identificacion", item.Identificacion == null ? (object)DBNull.Value : item.Identificacion);
            cmd.Parameters.AddWithValue("@Estado", item.Estado == null ? (object)DBNull.Value : item.Estado);
            // Unlike the other fields, a null registration date is not sent as NULL. It is
            // replaced with DateTime.Now, the local clock of the machine running this code. A date
            // that is set is passed through unchanged.
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro == null ? DateTime.Now : item.FechaRegistro);
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema == null ? (object)DBNull.Value : item.IdUsuarioSistema);
            cmd.Parameters.AddWithValue("@Apodo", item.Apodo == null ? (object)DBNull.Value : item.Apodo);
            cmd.Parameters.AddWithValue("@EmailNotificacion", item.EmailNotificacion == null ? (object)DBNull.Value : item.EmailNotificacion);
            cmd.Parameters.AddWithValue("@CelularNotificacion", item.CelularNotificacion == null ? (object)DBNull.Value : item.CelularNotificacion);
            cmd.Parameters.AddWithValue("@UrlNotificacion", item.UrlNotificacion == null ? (object)DBNull.Value : item.UrlNotificacion);
            cmd.Parameters.AddWithValue("@idMerchant", item.idMerchant == null ? (object)DBNull.Value : item.idMerchant);
            cmd.Parameters.AddWithValue("@idTerminal", item.idTerminal == null ? (object)DBNull.Value : item.idTerminal);
            cmd.Parameters.AddWithValue("@idForm", item.idForm == null ? (object)DBNull.Value : item.idForm);
            // The insert procedure is run as a reader because the new key comes back in a result
            // set, in a column named Id.
            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // Id is parsed from the column's text form, so any column type whose ToString
                // gives an integer works, for example a decimal 17 becomes "17" and then 17. If
                // several rows come back, each overwrites the last and the final row's Id is kept.
                item.Id = int.Parse(dr["Id"].ToString());
            }
            con.Close();
            return item;
        }

        /// <summary>
        /// Updates the client identified by item.Id. Every field is sent on each call, so the
        /// procedure sees the full record. Nulls are sent as SQL NULL, as in Create.
        /// </summary>
        public void Update(ClientesModel item)
        {
            using SqlConnection con = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            con.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_Clientes", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // Id is sent on every call and selects the row the procedure changes.
            cmd.Parameters.AddWithValue("@Id", item.Id);
            cmd.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            cmd.Parameters.AddWithValue("@Identificacion", item.Identificacion == null ? (object)DBNull.Value : item.Identificacion);
            cmd.Parameters.AddWithValue("@Estado", item.Estado == null ? (object)DBNull.Value : item.Estado);
            // Unlike Create, no default date is substituted here, so a null date reaches the
            // procedure as SQL NULL.
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro == null ? (object)DBNull.Value : item.FechaRegistro);
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema == null ? (object)DBNull.Value : item.IdUsuarioSistema);
            cmd.Parameters.AddWithValue("@Apodo", item.Apodo == null ? (object)DBNull.Value : item.Apodo);
            cmd.Parameters.AddWithValue("@EmailNotificacion", item.EmailNotificacion == null ? (object)DBNull.Value : item.EmailNotificacion);
            cmd.Parameters.AddWithValue("@CelularNotificacion", item.CelularNotificacion == null ? (object)DBNull.Value : item.CelularNotificacion);
            cmd.Parameters.AddWithValue("@UrlNotificacion", item.UrlNotificacion == null ? (object)DBNull.Value : item.UrlNotificacion);
            cmd.Parameters.AddWithValue("@idMerchant", item.idMerchant == null ? (object)DBNull.Value : item.idMerchant);
            cmd.Parameters.AddWithValue("@idTerminal", item.idTerminal == null ? (object)DBNull.Value : item.idTerminal);
            cmd.Parameters.AddWithValue("@idForm", item.idForm == null ? (object)DBNull.Value : item.idForm);
            // The affected-row count is not read, so the method returns the same way whether or
            // not a row matched item.Id.
            cmd.ExecuteNonQuery();
            con.Close();
        }

        /// <summary>
        /// Returns one model per row, in the order the reader delivers them. The result is an empty
        /// list, never null, when the procedure returns nothing.
        /// </summary>
        public List<ClientesModel> GetAll()
        {
            using SqlConnection con = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            con.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesGetAll", con);
            cmd.CommandType = CommandType.StoredProcedure;
            SqlDataReader dr = cmd.ExecuteReader();
            List<ClientesModel> list = new List<ClientesModel>();
            while (dr.Read())
            {
                // Id is cast without a DBNull check, unlike every other column, so a NULL Id
                // throws InvalidCastException. Each nullable cast must match the column's SQL type
                // exactly, for example a bit column to bool? and a decimal column to decimal?,
                // because unboxing does not convert between types.
                list.Add(new ClientesModel{
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Identificacion = dr["Identificacion"] == DBNull.Value ? null : (string)dr["Identificacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    Saldo = dr["Saldo"] == DBNull.Value ? null : (decimal?)dr["Saldo"],
                    TotalIngresos = dr["TotalIngresos"] == DBNull.Value ? null : (decimal?)dr["TotalIngresos"],
                    TotalSalidas = dr["TotalSalidas"] == DBNull.Value ? null : (decimal?)dr["TotalSalidas"],
                    Apodo = dr["Apodo"] == DBNull.Value ? null : (string)dr["Apodo"],
                    EmailNotificacion = dr["EmailNotificacion"] == DBNull.Value ? null : (string)dr["EmailNotificacion"],
                    CelularNotificacion = dr["CelularNotificacion"] == DBNull.Value ? null : (string)dr["CelularNotificacion"],
                    UrlNotificacion = dr["UrlNotificacion"] == DBNull.Value ? null : (string)dr["UrlNotificacion"],
                    idMerchant = dr["idMerchant"] == DBNull.Value ? null : (string)dr["idMerchant"],
                    idTerminal = dr["idTerminal"] == DBNull.Value ? null : (string)dr["idTerminal"],
                    idForm = dr["idForm"] == DBNull.Value ? null : (string)dr["idForm"]
                });
            }
            con.Close();
            return list;
        }

        /// <summary>
        /// Returns null when no row matches. If several rows come back, each replaces the previous
        /// one, so the last row read is returned.
        /// </summary>
        public ClientesModel GetById(int Id)
        {
            using SqlConnection con = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            con.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesGetById", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Id", Id);
            SqlDataReader dr = cmd.ExecuteReader();
            ClientesModel ModelItem = null;
            while (dr.Read())
            {
                // Uses the same column mapping as GetAll and GetByIdUsuario, so a column change
                // must be made in all three readers.
                ModelItem = new ClientesModel{
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Identificacion = dr["Identificacion"] == DBNull.Value ? null : (string)dr["Identificacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    Saldo = dr["Saldo"] == DBNull.Value ? null : (decimal?)dr["Saldo"],
                    TotalIngresos = dr["TotalIngresos"] == DBNull.Value ? null : (decimal?)dr["TotalIngresos"],
                    TotalSalidas = dr["TotalSalidas"] == DBNull.Value ? null : (decimal?)dr["TotalSalidas"],
                    Apodo = dr["Apodo"] == DBNull.Value ? null : (string)dr["Apodo"],
                    EmailNotificacion = dr["EmailNotificacion"] == DBNull.Value ? null : (string)dr["EmailNotificacion"],
                    CelularNotificacion = dr["CelularNotificacion"] == DBNull.Value ? null : (string)dr["CelularNotificacion"],
                    UrlNotificacion = dr["UrlNotificacion"] == DBNull.Value ? null : (string)dr["UrlNotificacion"],
                    idMerchant = dr["idMerchant"] == DBNull.Value ? null : (string)dr["idMerchant"],
                    idTerminal = dr["idTerminal"] == DBNull.Value ? null : (string)dr["idTerminal"],
                    idForm = dr["idForm"] == DBNull.Value ? null : (string)dr["idForm"]
                };
            }
            con.Close();
            return ModelItem;
        }

        /// <summary>
        /// Looks the client up by the supplied user id rather than by the client's own Id. It
        /// returns null when nothing is found, and the last row when the procedure returns several.
        /// </summary>
        public ClientesModel GetByIdUsuario(int IdUsuario)
        {
            using SqlConnection con = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            con.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_ClientesGetByIdUsuario", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@IdUsuario", IdUsuario);
            SqlDataReader dr = cmd.ExecuteReader();
            ClientesModel ModelItem = null;
            while (dr.Read())
            {
                ModelItem = new ClientesModel{
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Identificacion = dr["Identificacion"] == DBNull.Value ? null : (string)dr["Identificacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    Saldo = dr["Saldo"] == DBNull.Value ? null : (decimal?)dr["Saldo"],
                    TotalIngresos = dr["TotalIngresos"] == DBNull.Value ? null : (decimal?)dr["TotalIngresos"],
                    TotalSalidas = dr["TotalSalidas"] == DBNull.Value ? null : (decimal?)dr["TotalSalidas"],
                    Apodo = dr["Apodo"] == DBNull.Value ? null : (string)dr["Apodo"],
                    EmailNotificacion = dr["EmailNotificacion"] == DBNull.Value ? null : (string)dr["EmailNotificacion"],
                    CelularNotificacion = dr["CelularNotificacion"] == DBNull.Value ? null : (string)dr["CelularNotificacion"],
                    UrlNotificacion = dr["UrlNotificacion"] == DBNull.Value ? null : (string)dr["UrlNotificacion"],
                    idMerchant = dr["idMerchant"] == DBNull.Value ? null : (string)dr["idMerchant"],
                    idTerminal = dr["idTerminal"] == DBNull.Value ? null : (string)dr["idTerminal"],
                    idForm = dr["idForm"] == DBNull.Value ? null : (string)dr["idForm"]
                };
            }
            con.Close();
            return ModelItem;
        }
    }
}
