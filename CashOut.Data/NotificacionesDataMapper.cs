using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CashOut.Model;

namespace CashOut.Data
{
    /// <summary>
    /// Data mapper for client notifications. Each method opens its own connection from
    /// Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO) and closes it, on failure too (using
    /// declaration).
    /// </summary>
    public class NotificacionesDataMapper
    {
        /// <summary>
        /// Sends only the creation fields. IsRead, IsDeleted, CreatedAt and ReadAt are left to the
        /// procedure, so any values already set on the item are ignored here.
        /// </summary>
        public NotificacionesModel Create(NotificacionesModel item)
        {
            //Obtenemos la cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            //Abrimos la conexion a la base de datos
            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_INS_Notificaciones", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@ClientId", item.ClientId);
            cmd.Parameters.AddWithValue("@Tipo", item.Tipo == null ? (object)DBNull.Value : item.Tipo);
            // Titulo, like the fields around it, maps null to DBNull.Value.
            cmd.Parameters.AddWithValue("@Titulo", item.Titulo ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Mensaje", item.Mensaje == null ? (object)DBNull.Value : item.Mensaje);
            cmd.Parameters.AddWithValue("@Link", item.Link == null ? (object)DBNull.Value : item.Link);
            cmd.Parameters.AddWithValue("@Data", item.Data == null ? (object)DBNull.Value : item.Data);
            cmd.Parameters.AddWithValue("@Priority", item.Priority);

            //System.Data.SqlClient.SqlDataReader().Reader = Lee filas de un flujo de datos hacia adelante solo en secuencia.
            //ExecuteReader(): Envia el CommandText a Connection y crea un SqlDataReader.
            SqlDataReader reader = cmd.ExecuteReader(); // Ejecutamos el procedimiento almacenado recuperando los datos y asignandolo a un objeto SqlDataReader (Reader)

            while (reader.Read()) //Read() = Avanza SqlDataReader a la proxima línea
            {
                //Establecemos el valor de la propiedad con el valor retornado por el procedimiento almacenado
                item.Id = long.Parse(reader["Id"].ToString());

            }

            //Cerramos la conexion     
            cn.Close();

            return item;
        }

        //Actualiza la informacion del registro selecionado
        //parametro:recibe toda la informacion del model.
        public void Update(NotificacionesModel item)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            //Abrimos la conexion a la base de datos
            cn.Open();
            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_Notificaciones", cn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@Id", item.Id);
            cmd.Parameters.AddWithValue("@ClientId", item.ClientId);
            cmd.Parameters.AddWithValue("@Tipo", item.Tipo == null ? (object)DBNull.Value : item.Tipo);
            cmd.Parameters.AddWithValue("@Titulo", item.Titulo ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Mensaje", item.Mensaje == null ? (object)DBNull.Value : item.Mensaje);
            cmd.Parameters.AddWithValue("@Link", item.Link == null ? (object)DBNull.Value : item.Link);
            cmd.Parameters.AddWithValue("@Data", item.Data == null ? (object)DBNull.Value : item.Data);
            cmd.Parameters.AddWithValue("@IsRead", item.IsRead);
            cmd.Parameters.AddWithValue("@IsDeleted", item.IsDeleted);
            cmd.Parameters.AddWithValue("@CreatedAt", item.CreatedAt);
            // A null ReadAt clears the read time in the row.
            cmd.Parameters.AddWithValue("@ReadAt", item.ReadAt ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Priority", item.Priority);

            //sqlcommand().ExecureNonQuery():ejecuta instuccion transac-sql en lugar de una conexion;  insert, delete, update,set y create table. en estos caos el procesador de consultas de sql server saca el numero de filas afectadas por la intrucion transact-sql
            cmd.ExecuteNonQuery();
            cn.Close();
        }

        public List<NotificacionesModel> GetAll()
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_NotificacionesGetAll", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado


            SqlDataReader reader = cmd.ExecuteReader();

            List<NotificacionesModel> lista = new List<NotificacionesModel>();

            while (reader.Read()) //Read() = Avanza SqlDataReader a la proxima linea 
            {
                lista.Add(new NotificacionesModel()
                {
                    Id = (long)reader["Id"],
                    ClientId = (int)reader["ClientId"],
                    Tipo = reader["Tipo"] == DBNull.Value ? null : (string)reader["Tipo"],
                    Titulo = (string)reader["Titulo"],
                    Mensaje = reader["Mensaje"] == DBNull.Value ? null : (string)reader["Mensaje"],
                    Link = reader["Link"] == DBNull.Value ? null : (string)reader["Link"],
                    Data = reader["Data"] == DBNull.Value ? null : (string)reader["Data"],
                    IsRead = (bool)reader["IsRead"],
                    IsDeleted = (bool)reader["IsDeleted"],
                    CreatedAt = (DateTime)reader["CreatedAt"],
                    ReadAt = reader["ReadAt"] == DBNull.Value ? null : (DateTime?)reader["ReadAt"],
                    Priority = (int)reader["Priority"]
                });
            }
            cn.Close(); //Cerramos Conexion

            return lista;
        }

        /// <summary>
        /// Takes a long Id and returns null when no notification matches.
        /// </summary>
        public NotificacionesModel GetById(long Id)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_NotificacionesGetById", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@Id", Id);

            SqlDataReader reader = cmd.ExecuteReader();

            NotificacionesModel item = null; //La creamos en null, es decir un objeto sin valores 

            while (reader.Read()) //Avanza sqldatareader a la proxima linea
            {
                item = new NotificacionesModel()
                {
                    Id = (long)reader["Id"],
                    ClientId = (int)reader["ClientId"],
                    Tipo = reader["Tipo"] == DBNull.Value ? null : (string)reader["Tipo"],
                    Titulo = (string)reader["Titulo"],
                    Mensaje = reader["Mensaje"] == DBNull.Value ? null : (string)reader["Mensaje"],
                    Link = reader["Link"] == DBNull.Value ? null : (string)reader["Link"],
                    Data = reader["Data"] == DBNull.Value ? null : (string)reader["Data"],
                    IsRead = (bool)reader["IsRead"],
                    IsDeleted = (bool)reader["IsDeleted"],
                    CreatedAt = (DateTime)reader["CreatedAt"],
                    ReadAt = reader["ReadAt"] == DBNull.Value ? null : (DateTime?)reader["ReadAt"],
                    Priority = (int)reader["Priority"]
                };
            }
            cn.Close();

            return item;
        }

        /// <summary>
        /// Returns all notifications for one client, or an empty list. Nothing here filters on
        /// IsDeleted; any such filter depends on the procedure.
        /// </summary>
        public List<NotificacionesModel> GetByClientes(int ClientId)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_NotificacionesGetAllByClientes", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado
            cmd.Parameters.AddWithValue("@ClientId", ClientId);

            SqlDataReader reader = cmd.ExecuteReader();

            List<NotificacionesModel> lista = new List<NotificacionesModel>();

            while (reader.Read()) //Read() = Avanza SqlDataReader a la proxima linea 
            {
                lista.Add(new NotificacionesModel()
                {
                    Id = (long)reader["Id"],
                    ClientId = (int)reader["ClientId"],
                    Tipo = reader["Tipo"] == DBNull.Value ? null : (string)reader["Tipo"],
                    Titulo = (string)reader["Titulo"],
                    Mensaje = reader["Mensaje"] == DBNull.Value ? null : (string)reader["Mensaje"],
                    Link = reader["Link"] == DBNull.Value ? null : (string)reader["Link"],
                    Data = reader["Data"] == DBNull.Value ? null : (string)reader["Data"],
                    IsRead = (bool)reader["IsRead"],
                    IsDeleted = (bool)reader["IsDeleted"],
                    CreatedAt = (DateTime)reader["CreatedAt"],
                    ReadAt = reader["ReadAt"] == DBNull.Value ? null : (DateTime?)reader["ReadAt"],
                    Priority = (int)reader["Priority"]
                });
            }
            cn.Close(); //Cerramos Conexion

            return lista;
        }

        /// <summary>
        /// Returns 0 when the procedure returns no row. If it returns several rows, the last
        /// UnreadCount wins. The column must be int, or the cast throws.
        /// </summary>
        public int GetUnreadCount(int ClientId)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.GetUnreadCount", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            // The parameter here is @UserId, while the other notification procedures are keyed by
            // @ClientId.
            cmd.Parameters.AddWithValue("@UserId", ClientId);

            SqlDataReader reader = cmd.ExecuteReader();

            int unreadCount = 0;

            while (reader.Read()) //Avanza sqldatareader a la proxima linea
            {
                unreadCount = (int)reader["UnreadCount"];
            }
            cn.Close();

            return unreadCount;
        }

        /// <summary>
        /// The Id here is an int, although notification ids are long elsewhere, so ids above
        /// int.MaxValue cannot be passed.
        /// </summary>
        public void SetReadById(int Id)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_Notificaciones_ReadById", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@Id", Id);
            cmd.ExecuteNonQuery();
            cn.Close();
        }

        public void SetReadAllByClient(int Clientid)
        {
            //Obtenemos Cadena de conexion a la base de datos
            Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO); //Indicamos el parametro 2 para buscar la cadena de conexion en el archivo configuracion web/app.config
            using SqlConnection cn = new SqlConnection(conexion.CadenaConexion);

            cn.Open();

            //Ejecutamos el precedimiento almcenado
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_NotificacionesReadAllByCliente", cn);
            cmd.CommandType = CommandType.StoredProcedure; //establecemos el tipo de comando, se ejecutara un procedimiento almacenado

            cmd.Parameters.AddWithValue("@Clientid", Clientid);
            cmd.ExecuteNonQuery();
            cn.Close();
        }
    }
}
