/*
 * Reads and writes state records (EstadosModel) in the database through stored procedures. Each
 * method opens its own connection to the DB_CASH_OUT_RENVELIO target, runs one procedure and
 * closes the connection. The class keeps no fields, so the methods share no state and can be
 * called in any order. Create and Update send the same field set, turning nulls into DBNull. The
 * three read methods build models from the same column set.
 */
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CashOut.Data
{
    public class EstadosDataMapper
    {
        /// <summary>
        /// Inserts the item and returns the same instance with Id set from the Id column the
        /// procedure returns. If no row comes back, Id keeps whatever value it had.
        /// </summary>
        public EstadosModel Create(EstadosModel item)
        {
            using SqlConnection connection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
          
            connection.Open();
            var command = new SqlCommand("dbo.PA_INS_Estados", connection);
            command.CommandType = CommandType.StoredProcedure;
 
            // A parameter whose value is plain null is treated as not supplied, so DBNull.Value is
            // passed instead to send SQL NULL. The (object) cast gives both branches of the
            // conditional a common type.
            command.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            command.Parameters.AddWithValue("@TipoEstado", item.TipoEstado == null ? (object)DBNull.Value : item.TipoEstado);
            // Nullable value fields are unwrapped when set and sent as NULL when empty.
            command.Parameters.AddWithValue("@Estado", item.Estado.HasValue ? (object)item.Estado.Value : DBNull.Value);
            command.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro.HasValue ? (object)item.FechaRegistro.Value : DBNull.Value);
            command.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema.HasValue ? (object)item.IdUsuarioSistema.Value : DBNull.Value);
            command.Parameters.AddWithValue("@clase", item.clase == null ? (object)DBNull.Value : item.clase);
            // EsFinal and EsError are not nullable, so they are always sent with a real value.
            command.Parameters.AddWithValue("@EsFinal", item.EsFinal);
            command.Parameters.AddWithValue("@EsError", item.EsError);
 
            var result = command.ExecuteReader();
  
            // If the procedure returns several rows, each overwrites Id and the last one wins.
            while (result.Read())
            {
                // The value is converted through its text, so any numeric column type works: 42
                // becomes "42" and then 42. A NULL Id gives an empty string, and int.Parse throws
                // FormatException on it.
                item.Id = int.Parse(result["Id"].ToString());
            }
 
            // The using declaration also disposes the connection if an exception is thrown before
            // this point.
            connection.Close();
            return item;   
        }
 
        public void Update(EstadosModel item)
        {
            using SqlConnection connection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
   
            connection.Open();
            var command = new SqlCommand("dbo.PA_UPD_Estados", connection);
            command.CommandType = CommandType.StoredProcedure;
  
            command.Parameters.AddWithValue("@Id", item.Id);
            command.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            command.Parameters.AddWithValue("@TipoEstado", item.TipoEstado == null ? (object)DBNull.Value : item.TipoEstado);
            command.Parameters.AddWithValue("@Estado", item.Estado.HasValue ? (object)item.Estado.Value : DBNull.Value);
            command.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro.HasValue ? (object)item.FechaRegistro.Value : DBNull.Value);
            command.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema.HasValue ? (object)item.IdUsuarioSistema.Value : DBNull.Value);
            command.Parameters.AddWithValue("@clase", item.clase == null ? (object)DBNull.Value : item.clase);
            command.Parameters.AddWithValue("@EsFinal", item.EsFinal);
            command.Parameters.AddWithValue("@EsError", item.EsError);

            command.ExecuteNonQuery();
       
            connection.Close();
        }

        /// <summary>
        /// Returns one model per row, in the order the procedure yields them. The list is empty,
        /// never null, when there are no rows.
        /// </summary>
        public List<EstadosModel> GetAll()
        {
            using SqlConnection connection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);

            connection.Open();

            var command = new SqlCommand("dbo.PA_SEL_EstadosGetAll", connection);
            command.CommandType = CommandType.StoredProcedure;

            var result = command.ExecuteReader();

            List<EstadosModel> lista = new List<EstadosModel>();

            while (result.Read())
            {
                // Id, EsFinal and EsError are cast directly, so a NULL in any of those columns
                // throws InvalidCastException. The other columns map NULL to null.
                lista.Add(new EstadosModel
                {
                    Id = (int)result["Id"],
                    Nombre = result["Nombre"] == DBNull.Value ? null : (string)result["Nombre"],
                    TipoEstado = result["TipoEstado"] == DBNull.Value ? null : (string)result["TipoEstado"],
                    Estado = result["Estado"] != DBNull.Value ? (bool?)result["Estado"] : null,
                    FechaRegistro = result["FechaRegistro"] != DBNull.Value ? (DateTime?)result["FechaRegistro"] : null,
                    IdUsuarioSistema = result["IdUsuarioSistema"] != DBNull.Value ? (int?)result["IdUsuarioSistema"] : null,
                    clase = result["clase"] == DBNull.Value ? null : (string)result["clase"],
                    EsFinal = (bool)result["EsFinal"],
                    EsError = (bool)result["EsError"]
                });
            }

            connection.Close();


            return lista;
        }

        /// <summary>
        /// Returns the states whose type matches Tipo, as the procedure defines the match. Tipo is
        /// passed as-is, without the null-to-DBNull step used in Create.
        /// </summary>
        public List<EstadosModel> GetByTipo(string Tipo)
        {
            using SqlConnection connection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);

            connection.Open();

            var command = new SqlCommand("dbo.PA_SEL_EstadosGetByTipo", connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@Tipo", Tipo);

            var result = command.ExecuteReader();

            List<EstadosModel> lista = new List<EstadosModel>();

            while (result.Read())
            {
                // The column mapping is identical to GetAll, so a change to the columns must be
                // made in all three read methods.
                lista.Add(new EstadosModel
                {
                    Id = (int)result["Id"],
                    Nombre = result["Nombre"] == DBNull.Value ? null : (string)result["Nombre"],
                    TipoEstado = result["TipoEstado"] == DBNull.Value ? null : (string)result["TipoEstado"],
                    Estado = result["Estado"] != DBNull.Value ? (bool?)result["Estado"] : null,
                    FechaRegistro = result["FechaRegistro"] != DBNull.Value ? (DateTime?)result["FechaRegistro"] : null,
                    IdUsuarioSistema = result["IdUsuarioSistema"] != DBNull.Value ? (int?)result["IdUsuarioSistema"] : null,
                    clase = result["clase"] == DBNull.Value ? null : (string)result["clase"],
                    EsFinal = (bool)result["EsFinal"],
                    EsError = (bool)result["EsError"]
                });
            }

            connection.Close();


            return lista;
        }
        /// <summary>
        /// Returns null when no row matches the Id.
        /// </summary>
        public EstadosModel GetById(int Id)
        {
            using SqlConnection connection = new SqlConnection(new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO).CadenaConexion);
   
            connection.Open();
   
            var command = new SqlCommand("dbo.PA_SEL_EstadosGetById", connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@Id", Id);
  
            var result = command.ExecuteReader();

            EstadosModel model = null;
   
            // If more than one row comes back, only the last row read is kept.
            while (result.Read())
            {
                model = new EstadosModel
                {
                    Id = (int)result["Id"],
                    Nombre = result["Nombre"] == DBNull.Value ? null : (string)result["Nombre"],
                    TipoEstado = result["TipoEstado"] == DBNull.Value ? null : (string)result["TipoEstado"],
                    Estado = result["Estado"] != DBNull.Value ? (bool?)result["Estado"] : null,
                    FechaRegistro = result["FechaRegistro"] != DBNull.Value ? (DateTime?)result["FechaRegistro"] : null,
                    IdUsuarioSistema = result["IdUsuarioSistema"] != DBNull.Value ? (int?)result["IdUsuarioSistema"] : null,
                    clase = result["clase"] == DBNull.Value ? null : (string)result["clase"],
                    EsFinal = (bool)result["EsFinal"],
                    EsError = (bool)result["EsError"]
                };
            }

            connection.Close();

            // Callers must check for null before using the result.
            return model;
        }
 
 
    }
}
