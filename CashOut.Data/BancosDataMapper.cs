using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CashOut.Model;

namespace CashOut.Data
{
    /// <summary>
    /// Data mapper for bank records. Every method opens its own connection from
    /// Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO), runs one stored procedure and closes the
    /// connection before it returns, so no connection is shared between calls.
    /// </summary>
    public class BancosDataMapper
    {
        /// <summary>
        /// Inserts the bank and returns the same instance with Id filled in from the row the
        /// procedure returns. If the procedure returns no row, Id keeps whatever value it had on
        /// entry.
        /// </summary>
        public BancosModel Create(BancosModel item)
        {
            //Obtenemos la cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            //Abrimos la conexion a la base de datos
            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_INS_Bancos", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            // A null Nombre is sent as DBNull.Value, so the procedure receives SQL NULL.
            cmd.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            cmd.Parameters.AddWithValue("@Codigo", item.Codigo == null ? (object)DBNull.Value : item.Codigo);
            // Estado is nullable; when it has no value, DBNull.Value is sent here as well.
            cmd.Parameters.AddWithValue("@Estado", item.Estado.HasValue ? (object)item.Estado.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro);
            
            //System.Data.SqlClient.SqlDataReader().Reader = Lee filas de un flujo de datos hacia adelante solo en secuencia.
            //ExecuteReader(): Envia el CommandText a Connection y crea un SqlDataReader.
            SqlDataReader reader = cmd.ExecuteReader(); // Ejecutamos el procedimiento almacenado recuperando los datos y asignandolo a un objeto SqlDataReader (Reader)

            // If several rows come back, the loop keeps overwriting Id, so the last row read wins.
            // Parsing through ToString lets the Id column be any numeric type whose text fits in
            // an int.
            while (reader.Read()) //Read() = Avanza SqlDataReader a la proxima línea
            {
                //Establecemos el valor de la propiedad con el valor retornado por el procedimiento almacenado
                item.Id = int.Parse(reader["Id"].ToString());
            }

            //Cerramos la conexion     
            cn.Close();

            return item;
        }
        //Actualiza la informacion del registro selecionado
        //parametro:recibe toda la informacion del model.
        public void Update(BancosModel item)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            // Update needs item.Id to point at an existing row. The affected-row count from
            // ExecuteNonQuery is not checked, so an Id that matches nothing passes silently.
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion); 

            //Abrimos la conexion a la base de datos
            cn.Open();
            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_Bancos", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@Id", item.Id);
            cmd.Parameters.AddWithValue("@Nombre", item.Nombre == null ? (object)DBNull.Value : item.Nombre);
            cmd.Parameters.AddWithValue("@Codigo", item.Codigo == null ? (object)DBNull.Value : item.Codigo);
            cmd.Parameters.AddWithValue("@Estado", item.Estado.HasValue ? (object)item.Estado.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro);

            //sqlcommand().ExecureNonQuery():ejecuta instuccion transac-sql en lugar de una conexion;  insert, delete, update,set y create table. en estos caos el procesador de consultas de sql server saca el numero de filas afectadas por la intrucion transact-sql
            cmd.ExecuteNonQuery();
            cn.Close();
        }
        /// <summary>
        /// Returns an empty list, never null, when the procedure returns no rows.
        /// </summary>
        public List<BancosModel> GetAll()
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_BancosGetAll", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            SqlDataReader reader = cmd.ExecuteReader();

            List<BancosModel> lista = new List<BancosModel>();

            while (reader.Read()) //Read() = Avanza SqlDataReader a la proxima linea 
            {
                lista.Add(new BancosModel()
                {
                    Id = (int)reader["Id"],
                    Nombre = reader["Nombre"] == DBNull.Value ? null : (string)reader["Nombre"],
                    Codigo = (string)reader["Codigo"], 
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = (DateTime)reader["FechaRegistro"]
                });
            }
            // An exception from Read or from a cast skips this line; the using declaration still
            // closes the connection.
            cn.Close(); //Cerramos Conexion

            return lista;
        }
        /// <summary>
        /// Returns null when no row matches Id. If more than one row comes back, the last one read
        /// is returned.
        /// </summary>
        public BancosModel GetById(int Id)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_BancosGetById", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@Id", Id);

            SqlDataReader reader = cmd.ExecuteReader();

            BancosModel item = null; //La creamos en null, es decir un objeto sin valores 

            while (reader.Read()) //Avanza sqldatareader a la proxima linea
            {
                item = new BancosModel()
                {
                    Id = (int)reader["Id"],
                    Nombre = reader["Nombre"] == DBNull.Value ? null : (string)reader["Nombre"],
                    Codigo = (string)reader["Codigo"], 
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = (DateTime)reader["FechaRegistro"]
                };
            }
            cn.Close();

            return item;
        }
        /// <summary>
        /// Same contract as GetById, but looks the bank up by Codigo: null if nothing matches, last
        /// row if there are several.
        /// </summary>
        public BancosModel GetByCodigo(string Codigo)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_BancosGetByCodigo", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@Codigo", Codigo);

            SqlDataReader reader = cmd.ExecuteReader();

            BancosModel item = null; //La creamos en null, es decir un objeto sin valores 

            while (reader.Read()) //Avanza sqldatareader a la proxima linea
            {
                item = new BancosModel()
                {
                    Id = (int)reader["Id"],
                    Nombre = reader["Nombre"] == DBNull.Value ? null : (string)reader["Nombre"],
                    Codigo = (string)reader["Codigo"], 
                    Estado = reader["Estado"] == DBNull.Value ? null : (bool?)reader["Estado"],
                    FechaRegistro = (DateTime)reader["FechaRegistro"]
                };
            }
            cn.Close();

            return item;
        }
    }
}
