/*
 * Reads and writes system user records in SQL Server through stored procedures, converting between
 * table rows and UsuarioSistemaModel objects. Each public method builds its own connection from
 * Conexion with TipoConexiones.DB_CASH_OUT_RENVELIO, opens it, runs one procedure and closes it.
 * No state is kept between calls, so the methods can be called in any order. On the way in, null
 * model properties become DBNull parameters. On the way out, DBNull columns become null
 * properties, and the single-record lookups return null when the procedure yields no row.
 */
using CashOut.Data;
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CashOut.Data
{
    /// <summary>
    /// Has no fields. Every method creates a fresh connection and command, so separate calls share
    /// nothing.
    /// </summary>
    public class UsuarioSistemaDataMapper
    {
       
        /// <summary>
        /// Inserts a user through PA_INS_UsuarioSistema and returns the same instance it was given,
        /// with Id overwritten from the "Id" column of the procedure's result set. TokenSession is
        /// not sent on insert.
        /// </summary>
        public UsuarioSistemaModel Create(UsuarioSistemaModel item)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            // The connection must be open before ExecuteReader. The using declaration disposes it
            // when the method exits, including when an exception is thrown.
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_INS_UsuarioSistema", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;

            // SqlClient treats a parameter whose Value is null as not supplied, so DBNull.Value is
            // passed instead to send SQL NULL explicitly.
            objSqlCommand.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            objSqlCommand.Parameters.AddWithValue("@Username", item.Username == null ? (object)DBNull.Value : item.Username);
            objSqlCommand.Parameters.AddWithValue("@Password", item.Password == null ? (object)DBNull.Value : item.Password);
            // A missing date is replaced with the local clock (DateTime.Now, not UTC) rather than
            // NULL. Update does not do this and sends NULL.
            objSqlCommand.Parameters.AddWithValue("@FechaUltimoIngreso", !item.FechaUltimoIngreso.HasValue ? DateTime.Now : item.FechaUltimoIngreso.Value);
            objSqlCommand.Parameters.AddWithValue("@FechaCreacion", !item.FechaCreacion.HasValue ? DateTime.Now : item.FechaCreacion.Value);
            objSqlCommand.Parameters.AddWithValue("@Estado", item.Estado == null ? (object)DBNull.Value : item.Estado);
            // Boxing a null int? yields a null object, so ?? selects DBNull.Value. A present
            // value, such as 7, is boxed and sent as 7.
            objSqlCommand.Parameters.AddWithValue("@IdCliente", (object)item.IdCliente ?? DBNull.Value);
            objSqlCommand.Parameters.AddWithValue("@Perfil", item.Perfil == null ? (object)DBNull.Value : item.Perfil);
            // Only the "Id" column is read. If the procedure returns several rows, the last one
            // wins. If it returns none, item.Id keeps whatever value the caller set.
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            while (dr.Read())
            {
                // Converting through ToString and int.Parse accepts any column type whose text is
                // an integer, so a numeric 42 becomes "42" and then 42. A DBNull Id gives an empty
                // string, and int.Parse throws FormatException.
                item.Id = int.Parse(dr["Id"].ToString());
            }
            // Closes the connection before returning. The using declaration would also dispose it
            // at the end of the method.
            objConnection.Close();
            return item;

        }
        /// <summary>
        /// Sends every model field, including Id, to PA_UPD_UsuarioSistema and reads no result.
        /// Whether any row matched the Id is not reported back to the caller.
        /// </summary>
        public void Update(UsuarioSistemaModel item)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_UPD_UsuarioSistema", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;

            // Id is passed as a plain int with no null check. It is the only parameter here that
            // always carries a value.
            objSqlCommand.Parameters.AddWithValue("@Id", item.Id);
            objSqlCommand.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            objSqlCommand.Parameters.AddWithValue("@Username", item.Username == null ? (object)DBNull.Value : item.Username);
            objSqlCommand.Parameters.AddWithValue("@Password", item.Password == null ? (object)DBNull.Value : item.Password);
            // Unlike Create, null dates are sent as NULL here and not filled with DateTime.Now. A
            // caller that wants the stored dates kept must load them onto the model first.
            objSqlCommand.Parameters.AddWithValue("@FechaUltimoIngreso", item.FechaUltimoIngreso == null ? (object)DBNull.Value : item.FechaUltimoIngreso);
            objSqlCommand.Parameters.AddWithValue("@FechaCreacion", item.FechaCreacion == null ? (object)DBNull.Value : item.FechaCreacion);
            objSqlCommand.Parameters.AddWithValue("@Estado", item.Estado == null ? (object)DBNull.Value : item.Estado);
            // The model's TokenSession property travels in the parameter named @Token. This is the
            // only write path in the class that sends the token.
            objSqlCommand.Parameters.AddWithValue("@Token", item.TokenSession == null ? (object)DBNull.Value : item.TokenSession);
            objSqlCommand.Parameters.AddWithValue("@IdCliente", item.IdCliente == null ? (object)DBNull.Value : item.IdCliente);
            objSqlCommand.Parameters.AddWithValue("@Perfil", item.Perfil == null ? (object)DBNull.Value : item.Perfil);

            // The affected-row count returned by ExecuteNonQuery is discarded.
            objSqlCommand.ExecuteNonQuery();
            objConnection.Close();
            
        }

        

        /// <summary>
        /// Returns one model per row of PA_SEL_UsuarioSistemaGetAll, or an empty list when there
        /// are no rows. The method never returns null.
        /// </summary>
        public List<UsuarioSistemaModel> GetAll()
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetAll", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            // The reader is consumed fully before the connection is closed below.
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            List<UsuarioSistemaModel> lista = new List<UsuarioSistemaModel>();
            while (dr.Read())
            {
                // Every column except Id is tested for DBNull before casting. A NULL Id throws
                // InvalidCastException. The casts are unboxing conversions, so column types must
                // match exactly; a smallint IdCliente, for example, would also throw instead of
                // widening to int.
                lista.Add(new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                });

            }
            objConnection.Close();
            return lista;
        }
        /// <summary>
        /// Uses the same row-to-model mapping as GetAll. Which users are returned is decided
        /// entirely by PA_SEL_UsuarioSistemaGetAdmins, since no filter is applied here.
        /// </summary>
        public List<UsuarioSistemaModel> GetAdmins()
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetAdmins", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            // An empty result yields an empty list rather than null.
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            List<UsuarioSistemaModel> lista = new List<UsuarioSistemaModel>();
            while (dr.Read())
            {
                lista.Add(new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                });

            }
            objConnection.Close();
            return lista;
        }
        /// <summary>
        /// Returns the users the procedure associates with the given client id, possibly an empty
        /// list. The argument is always sent as an int value, never NULL.
        /// </summary>
        public List<UsuarioSistemaModel> GetByIdCliente(int IdCliente)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetByIdCliente", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            // The argument name matches the procedure parameter @IdCliente one to one.
            objSqlCommand.Parameters.AddWithValue("@IdCliente", IdCliente);
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            List<UsuarioSistemaModel> lista = new List<UsuarioSistemaModel>();
            while (dr.Read())
            {
                lista.Add(new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                });

            }
            objConnection.Close();
            return lista;
        }
        /// <summary>
        /// Looks up one user by Id. Returns null when no row comes back.
        /// </summary>
        public UsuarioSistemaModel GetById(int Id)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetById", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            objSqlCommand.Parameters.AddWithValue("@Id", Id);
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            // Starts as null so that a missing row is reported as a null result rather than an
            // empty model.
            UsuarioSistemaModel item = null;
            // Each row replaces item, so if the procedure returned several rows only the last
            // would be returned.
            while (dr.Read())
            {
                item = new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                };

            }
            objConnection.Close();
            return item;
        }
        /// <summary>
        /// Looks up one user by login name. Returns null when there is no match, and the last row
        /// when there are several.
        /// </summary>
        public UsuarioSistemaModel GetByUsername(string UserName)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetByUsername", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            // The C# argument UserName is sent as @Usuario, not @Username. A null UserName leaves
            // Value null, which SqlClient treats as a parameter that was not supplied.
            objSqlCommand.Parameters.AddWithValue("@Usuario", UserName);
            // The reader yields zero or more rows, and the loop below keeps the last one.
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            UsuarioSistemaModel item = null;
            while (dr.Read())
            {
                item = new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                };

            }
            objConnection.Close();
            return item;

        }
        /// <summary>
        /// Sends both strings as given to PA_SEL_UsuarioSistemaGetByUserAndPass, so any matching
        /// rule lives in the procedure. Returns null when no row matches.
        /// </summary>
        public UsuarioSistemaModel GetByUserAndPassWord(string UserName, string PassWord)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetByUserAndPass", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            objSqlCommand.Parameters.AddWithValue("@Usuario", UserName);
            // PassWord is passed through unchanged. No transformation of it happens in this
            // method.
            objSqlCommand.Parameters.AddWithValue("@Password", PassWord);
            // Rows are mapped exactly as in the other lookups, including the Password column, so
            // the returned model carries whatever value the row holds.
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            UsuarioSistemaModel item = null;
            while (dr.Read())
            {
                item = new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                };

            }
            objConnection.Close();
            return item;

        }
        public UsuarioSistemaModel GetByToken(string Token)
        {
            using SqlConnection objConnection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
            objConnection.Open();
            SqlCommand objSqlCommand = new SqlCommand("dbo.PA_SEL_UsuarioSistemaGetByToken", objConnection);
            objSqlCommand.CommandType = CommandType.StoredProcedure;
            // A null Token leaves the parameter Value null, with the same not-supplied behaviour
            // described for GetByUsername.
            objSqlCommand.Parameters.AddWithValue("@Token", Token);
            SqlDataReader dr = objSqlCommand.ExecuteReader();
            UsuarioSistemaModel item = null;
            // As in the other single-record lookups, a later row overwrites an earlier one.
            while (dr.Read())
            {
                item = new UsuarioSistemaModel()
                {
                    Id = (int)dr["Id"],
                    Nombre = dr["Nombre"] == DBNull.Value ? null : (string)dr["Nombre"],
                    Username = dr["Username"] == DBNull.Value ? null : (string)dr["Username"],
                    Password = dr["Password"] == DBNull.Value ? null : (string)dr["Password"],
                    FechaUltimoIngreso = dr["FechaUltimoIngreso"] == DBNull.Value ? null : (DateTime?)dr["FechaUltimoIngreso"],
                    FechaCreacion = dr["FechaCreacion"] == DBNull.Value ? null : (DateTime?)dr["FechaCreacion"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    TokenSession = dr["TokenSession"] == DBNull.Value ? null : (string)dr["TokenSession"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    Perfil = dr["Perfil"] == DBNull.Value ? null : (string)dr["Perfil"]

                };

            }
            // The connection is closed before the possibly null item is returned, so the caller
            // receives a plain object with no open database resources.
            objConnection.Close();
            return item;

        }



    }
}
