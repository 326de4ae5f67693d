/*
 * Reads and writes dispersion orders (OrdenDispersionModel) through SQL Server stored procedures.
 * Create inserts one order and then rereads it through GetById. Update overwrites every column of
 * the order. The Get methods turn result rows into models, each with its own copy of the same
 * column mapping. CreateWithCash runs three steps in one transaction: the order insert, a
 * lookup-then-insert for each DatosSAPModel in the order, and, for Aprobador or Coordinador users,
 * an update that moves the order to the Pendiente status of type Dispersion. The insert paths fill
 * defaults for missing values, while the update paths send missing values as database NULL.
 */
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace CashOut.Data
{
    /// <summary>
    /// Each method opens its own connection from the DB_CASH_OUT_RENVELIO connection string and
    /// runs one or more stored procedures on it. Only CreateWithCash groups its work in a
    /// transaction.
    /// </summary>
    public class OrdenDispersionDataMapper
    {
        // Agrega la Referencia de la orden. 
        public OrdenDispersionModel Create(OrdenDispersionModel item)
        {
            // Inserts the order row, copies the new key into item.Id and returns a fresh copy of
            // the row read back from the database, not the object passed in.
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_INS_OrdenDispersion", cn) { CommandType = CommandType.StoredProcedure };
            // Nullable values are turned into DBNull.Value explicitly, because AddWithValue with a
            // plain null leaves the parameter unsent and the procedure would fail for a missing
            // argument.
            cmd.Parameters.AddWithValue("@IdCliente", item.IdCliente == null ? (object)DBNull.Value : item.IdCliente);
            // An IdEstado of 0, the int default, is sent as 10. Any other value is passed through
            // unchanged.
            cmd.Parameters.AddWithValue("@IdEstado", item.IdEstado == 0 ? 10 : item.IdEstado);
            cmd.Parameters.AddWithValue("@Estado", item.Estado == null ? true : item.Estado);
            // A missing FechaRegistro is replaced by the local clock of the machine running this
            // code, not by the database server's time.
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro == null ? DateTime.Now : item.FechaRegistro);
            // A missing IdUsuarioSistema is sent as 1 on insert. Update and the detail insert in
            // CreateWithCash send DBNull instead.
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema == null ? 1 : item.IdUsuarioSistema);
            cmd.Parameters.AddWithValue("@IdTransaccionMerchant", item.IdTransaccionMerchant == null ? (object)DBNull.Value : item.IdTransaccionMerchant);
            // The model property notificacion_wh feeds the parameter and column named
            // notificada_wh. The same pairing appears in every method of this class.
            cmd.Parameters.AddWithValue("@notificada_wh", item.notificacion_wh);
            // Insercion de Referencia
            cmd.Parameters.AddWithValue("@Referencia", item.Referencia ?? (object)DBNull.Value);  //Ubicado de esta manera para validar que cuando la referencia sea nula se inserte como nula sin hacer validaciones.
            // The procedure is expected to return the new key in a column named Id.
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The loop keeps the Id of the last row returned. If no row comes back, item.Id
                // keeps its incoming value, and GetById then looks up that value.
                item.Id = int.Parse(reader["Id"].ToString());
            }
            cn.Close();
            // The reread goes through GetById on a second connection after this one is closed, so
            // the returned object carries exactly what the database stored.
            return GetById(item.Id);
        }

        //Método para crear una orden de dispersión WithCash ( validar estándar por acogida o desacogida )
        public OrdenDispersionExtent CreateWithCash(OrdenDispersionExtent ordenDispersion, UsuarioSistemaModel user)
        {
            // conn and transaction are declared outside the try block so that the catch and
            // finally blocks can still reach them. Either may be null if the failure happened
            // before it was created.
            SqlConnection conn = null;
            SqlTransaction transaction = null;
            try
            {
                var conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
                conn = new SqlConnection(conexion.CadenaConexion);
                conn.Open();
                // Each command below is built with this transaction. SqlClient rejects a command
                // on a connection with a pending local transaction unless the command is enlisted
                // in it.
                transaction = conn.BeginTransaction();
                // The header insert matches Create, with the same defaults for IdEstado, Estado,
                // FechaRegistro and IdUsuarioSistema. Those defaults only go into the parameters
                // and are never written back to ordenDispersion.
                SqlCommand cmd = new SqlCommand("dbo.PA_INS_OrdenDispersion", conn, transaction) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@IdCliente", ordenDispersion.IdCliente == null ? (object)DBNull.Value : ordenDispersion.IdCliente);
                cmd.Parameters.AddWithValue("@IdEstado", ordenDispersion.IdEstado == 0 ? 10 : ordenDispersion.IdEstado);
                cmd.Parameters.AddWithValue("@Estado", ordenDispersion.Estado == null ? true : ordenDispersion.Estado);
                cmd.Parameters.AddWithValue("@FechaRegistro", ordenDispersion.FechaRegistro == null ? DateTime.Now : ordenDispersion.FechaRegistro);
                cmd.Parameters.AddWithValue("@IdUsuarioSistema", ordenDispersion.IdUsuarioSistema == null ? 1 : ordenDispersion.IdUsuarioSistema);
                cmd.Parameters.AddWithValue("@IdTransaccionMerchant", ordenDispersion.IdTransaccionMerchant == null ? (object)DBNull.Value : ordenDispersion.IdTransaccionMerchant);
                cmd.Parameters.AddWithValue("@notificada_wh", ordenDispersion.notificacion_wh);
                cmd.Parameters.AddWithValue("@Referencia", ordenDispersion.Referencia ?? (object)DBNull.Value);  //Ubicado de esta manera para validar que cuando la referencia sea nula se inserte como nula sin hacer validaciones.
                // Only one data reader may be open on this connection at a time, which is why
                // every reader in this method is closed before the next command runs.
                SqlDataReader reader = cmd.ExecuteReader();
                // Only the first row is read. If the procedure returns no row, reading the Id
                // column throws, and the catch block rolls back the transaction.
                reader.Read();
                ordenDispersion.Id = int.Parse(reader["Id"].ToString());
                reader.Close(); // Se cierra el lector antes de iniciar el siguiente comando.

                // A null datosSAPs list throws here and rolls back the order insert. An empty list
                // commits an order with no detail rows.
                foreach (DatosSAPModel datosSAP in ordenDispersion.datosSAPs)
                {
                    // The lookup filters on the order's IdCliente, not on any client value in the
                    // detail, and it runs inside the transaction.
                    var cmdValidation = new SqlCommand("dbo.PA_SEL_DatosSAPGetByReferencia", conn, transaction) { CommandType = CommandType.StoredProcedure };
                    cmdValidation.Parameters.AddWithValue("@Referencia", datosSAP.Referencia);
                    cmdValidation.Parameters.AddWithValue("@IdCliente", ordenDispersion.IdCliente);
                    SqlDataReader readerValidation = cmdValidation.ExecuteReader();
                    // Only whether a row exists matters. The returned data is never read.
                    bool existeRegistro = readerValidation.Read();
                    readerValidation.Close(); // Se cierra el lector antes de iniciar el siguiente comando.
                    // A detail whose Referencia is already found for this client is skipped
                    // without an error. Its Id and IdOrdenDispersion stay as the caller left them.
                    if (!existeRegistro)
                    {
                        // The key from the header insert links each new detail row to this order.
                        datosSAP.IdOrdenDispersion = ordenDispersion.Id;
                        var datosSAPCmd = new SqlCommand("dbo.PA_INS_DatosSAP", conn, transaction) { CommandType = CommandType.StoredProcedure };
                        datosSAPCmd.Parameters.AddWithValue("@IdOrdenDispersion", datosSAP.IdOrdenDispersion);
                        // NumeroCuenta and TipoCuenta are sent as empty strings when missing.
                        // Every other nullable detail field is sent as DBNull.
                        datosSAPCmd.Parameters.AddWithValue("@NumeroCuenta", datosSAP.NumeroCuenta == null ? "" : datosSAP.NumeroCuenta);
                        datosSAPCmd.Parameters.AddWithValue("@TipoCuenta", datosSAP.TipoCuenta == null ? "" : datosSAP.TipoCuenta);//Se ajusta estructura del sap faltaba dar valor.
                        datosSAPCmd.Parameters.AddWithValue("@BancoReceptor", datosSAP.BancoReceptor == null ? (object)DBNull.Value : datosSAP.BancoReceptor);
                        datosSAPCmd.Parameters.AddWithValue("@TipoCuentaReceptor", datosSAP.TipoCuentaReceptor == null ? (object)DBNull.Value : datosSAP.TipoCuentaReceptor);
                        datosSAPCmd.Parameters.AddWithValue("@NumeroCuentaReceptor", datosSAP.NumeroCuentaReceptor == null ? (object)DBNull.Value : datosSAP.NumeroCuentaReceptor);
                        datosSAPCmd.Parameters.AddWithValue("@IdentificacionReceptor", datosSAP.IdentificacionReceptor == null ? (object)DBNull.Value : datosSAP.IdentificacionReceptor);
                        datosSAPCmd.Parameters.AddWithValue("@NombreDestinatario", datosSAP.NombreDestinatario == null ? (object)DBNull.Value : datosSAP.NombreDestinatario);
                        datosSAPCmd.Parameters.AddWithValue("@Descripcion", datosSAP.Descripcion == null ? (object)DBNull.Value : datosSAP.Descripcion);
                        datosSAPCmd.Parameters.AddWithValue("@Valor", datosSAP.Valor == null ? (object)DBNull.Value : datosSAP.Valor);
                        datosSAPCmd.Parameters.AddWithValue("@CorreoElectronico", datosSAP.CorreoElectronico == null ? (object)DBNull.Value : datosSAP.CorreoElectronico);
                        // The detail IdEstado is sent as given, with no default substituted for 0.
                        datosSAPCmd.Parameters.AddWithValue("@IdEstado", datosSAP.IdEstado);
                        datosSAPCmd.Parameters.AddWithValue("@Estado", datosSAP.Estado == null ? true : datosSAP.Estado);
                        datosSAPCmd.Parameters.AddWithValue("@FechaRegistro", datosSAP.FechaRegistro == null ? DateTime.Now : datosSAP.FechaRegistro);
                        // The detail rows take their user from the order, not from the detail.
                        // Unlike the header insert, a missing value here stays NULL.
                        datosSAPCmd.Parameters.AddWithValue("@IdUsuarioSistema", ordenDispersion.IdUsuarioSistema == null ? (object)DBNull.Value : ordenDispersion.IdUsuarioSistema);
                        datosSAPCmd.Parameters.AddWithValue("@CausalRechazo", datosSAP.CausalRechazo == null ? (object)DBNull.Value : datosSAP.CausalRechazo);
                        datosSAPCmd.Parameters.AddWithValue("@Observacion", datosSAP.Observacion == null ? (object)DBNull.Value : datosSAP.Observacion);
                        datosSAPCmd.Parameters.AddWithValue("@IdConsultaLaft", datosSAP.IdConsultaLaft == null ? (object)DBNull.Value : datosSAP.IdConsultaLaft);
                        datosSAPCmd.Parameters.AddWithValue("@Referencia", datosSAP.Referencia == null ? (object)DBNull.Value : datosSAP.Referencia);
                        datosSAPCmd.Parameters.AddWithValue("@DocTipoReceptor", datosSAP.DocTipoReceptor == null ? (object)DBNull.Value : datosSAP.DocTipoReceptor);
                        SqlDataReader readerDatosSAP = datosSAPCmd.ExecuteReader();
                        readerDatosSAP.Read();
                        // The generated key is written back into the caller's DatosSAPModel, so
                        // the returned order carries the new Ids of the inserted details.
                        datosSAP.Id = int.Parse(readerDatosSAP["Id"].ToString());
                        readerDatosSAP.Close(); // Se cierra el lector antes de iniciar el siguiente comando.
                    }
                    
                }
                // Accion disponible para actualizar la orden de dispersión si es usuario Aprobador
                if (user.Perfil == "Aprobador" || user.Perfil == "Coordinador")
                { 
                    // The status Id is looked up by type Dispersion and name Pendiente. If no such
                    // status exists, FirstOrDefault yields null, reading .Id throws, and
                    // everything is rolled back. The profile test above is an exact,
                    // case-sensitive string comparison. Other profiles keep the status from the
                    // insert.
                    ordenDispersion.IdEstado = (new EstadosDataMapper().GetByTipo("Dispersion").Where(x => x.Nombre == "Pendiente").FirstOrDefault()).Id;
                    // This update sends Estado, FechaRegistro and IdUsuarioSistema from the
                    // in-memory object. Because the insert defaults were never copied back, null
                    // values here go out as DBNull.
                    var ordenCmd = new SqlCommand("dbo.PA_UPD_OrdenDispersion", conn, transaction) { CommandType = CommandType.StoredProcedure };
                    ordenCmd.Parameters.AddWithValue("@Id", ordenDispersion.Id);
                    ordenCmd.Parameters.AddWithValue("@IdCliente", ordenDispersion.IdCliente == null ? (object)DBNull.Value : ordenDispersion.IdCliente);
                    ordenCmd.Parameters.AddWithValue("@IdEstado", ordenDispersion.IdEstado);
                    ordenCmd.Parameters.AddWithValue("@Estado", ordenDispersion.Estado == null ? (object)DBNull.Value : ordenDispersion.Estado);
                    ordenCmd.Parameters.AddWithValue("@FechaRegistro", ordenDispersion.FechaRegistro == null ? (object)DBNull.Value : ordenDispersion.FechaRegistro);
                    ordenCmd.Parameters.AddWithValue("@IdUsuarioSistema", ordenDispersion.IdUsuarioSistema == null ? (object)DBNull.Value : ordenDispersion.IdUsuarioSistema);
                    ordenCmd.Parameters.AddWithValue("@IdTransaccionMerchant", ordenDispersion.IdTransaccionMerchant == null ? (object)DBNull.Value : ordenDispersion.IdTransaccionMerchant);
                    ordenCmd.Parameters.AddWithValue("@notificada_wh", ordenDispersion.notificacion_wh);
                    ordenCmd.Parameters.AddWithValue("@Referencia", ordenDispersion.Referencia ?? (object)DBNull.Value);  //Ubicado de esta manera para validar que cuando la referencia sea nula se inserte como nula sin hacer validaciones.
                    ordenCmd.ExecuteNonQuery();
                
                }
               
                // Commit runs only after the header, all new details and the optional status
                // update have succeeded, so a failure at any step leaves none of them stored.
                transaction.Commit();

                // The same instance that was passed in is returned, now holding its new Id, the
                // detail Ids and, for approving profiles, the Pendiente status.
                return ordenDispersion;
            }
            catch (Exception ex)
            {
                // The null-conditional covers failures before BeginTransaction, such as a failed
                // Open.
                transaction?.Rollback();
                // The exception goes back to the caller after the rollback, so callers still see
                // the failure.
                throw ex;
            }
            finally
            {
                // Runs on both success and failure. conn is null only if building the connection
                // string or the SqlConnection threw.
                conn?.Close();
            }
        }

        /// <summary>
        /// Overwrites every column of the row whose key is item.Id. Unlike Create, it applies no
        /// defaults: IdEstado 0 is sent as 0, and null Estado, FechaRegistro or IdUsuarioSistema
        /// become NULL. The number of affected rows is not checked, so an unknown Id passes
        /// silently.
        /// </summary>
        public void Update(OrdenDispersionModel item)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_UPD_OrdenDispersion", cn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@Id", item.Id);
            cmd.Parameters.AddWithValue("@IdCliente", item.IdCliente == null ? (object)DBNull.Value : item.IdCliente);
            cmd.Parameters.AddWithValue("@IdEstado", item.IdEstado);
            cmd.Parameters.AddWithValue("@Estado", item.Estado == null ? (object)DBNull.Value : item.Estado);
            cmd.Parameters.AddWithValue("@FechaRegistro", item.FechaRegistro == null ? (object)DBNull.Value : item.FechaRegistro);
            cmd.Parameters.AddWithValue("@IdUsuarioSistema", item.IdUsuarioSistema == null ? (object)DBNull.Value : item.IdUsuarioSistema);
            cmd.Parameters.AddWithValue("@IdTransaccionMerchant", item.IdTransaccionMerchant == null ? (object)DBNull.Value : item.IdTransaccionMerchant);
            cmd.Parameters.AddWithValue("@notificada_wh", item.notificacion_wh);
            cmd.Parameters.AddWithValue("@Referencia", item.Referencia ?? (object)DBNull.Value);  //Ubicado de esta manera para validar que cuando la referencia sea nula se inserte como nula sin hacer validaciones.
            cmd.ExecuteNonQuery();
            cn.Close();
        }

        /// <summary>
        /// Returns one model per row. The list is empty, not null, when the procedure returns no
        /// rows.
        /// </summary>
        public List<OrdenDispersionModel> GetAll()
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetAll", cn) { CommandType = CommandType.StoredProcedure };
            SqlDataReader dr = cmd.ExecuteReader();
            var listOrdenDispersion = new List<OrdenDispersionModel>();
            while (dr.Read())
            {
                // NULL in a nullable column maps to null and NULL in notificada_wh maps to false.
                // Id and IdEstado are cast directly, so NULL in either throws. The same mapping is
                // repeated in the other readers below, so a new column must be added to each of
                // them.
                listOrdenDispersion.Add(
                new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                }
                );
            }
            cn.Close();
            return listOrdenDispersion;
        }

        /// <summary>
        /// Returns null when no row matches. If several rows come back, the last one read wins.
        /// </summary>
        public OrdenDispersionModel GetById(int Id)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetById", cn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@Id", Id);
            SqlDataReader dr = cmd.ExecuteReader();
            OrdenDispersionModel orden = null;
            while (dr.Read())
            {
                orden = new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                };
            }
            cn.Close();
            return orden;
        }

        /// <summary>
        /// Uses the same lookup rule as GetById, keyed on Referencia and IdCliente together, with
        /// null when nothing matches and the last row when several do.
        /// </summary>
        public OrdenDispersionModel GetByReferencia(string Referencia, int IdCliente)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetByReferencia", cn) { CommandType = CommandType.StoredProcedure };
            // Referencia is passed as given. A null string here is not converted to DBNull.
            cmd.Parameters.AddWithValue("@Referencia", Referencia);
            cmd.Parameters.AddWithValue("@IdCliente", IdCliente);
            SqlDataReader dr = cmd.ExecuteReader();
            OrdenDispersionModel orden = null;
            while (dr.Read())
            {
                orden = new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                };
            }
            cn.Close();
            return orden;
        }

        /// <summary>
        /// Returns the order for a merchant transaction Id, or null when none matches. Later rows
        /// overwrite earlier ones.
        /// </summary>
        public OrdenDispersionModel GetByIdTransaccionMerchant(int IdTransaccionMerchant)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetByIdTransaccionMerchant", cn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@IdTransaccionMerchant", IdTransaccionMerchant);
            SqlDataReader dr = cmd.ExecuteReader();
            OrdenDispersionModel orden = null;
            while (dr.Read())
            {
                orden = new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                };
            }
            cn.Close();
            return orden;
        }

        /// <summary>
        /// Lists every order of one client. An unknown client yields an empty list.
        /// </summary>
        public List<OrdenDispersionModel> GetByClientes(int IdCliente)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetAllByClientes", cn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@IdCliente", IdCliente);
            SqlDataReader dr = cmd.ExecuteReader();
            var listOrdenDispersion = new List<OrdenDispersionModel>();
            while (dr.Read())
            {
                listOrdenDispersion.Add(
                new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                }
                );
            }
            cn.Close();
            return listOrdenDispersion;
        }

        /// <summary>
        /// Lists the orders whose status Id equals IdEstado. A status with no orders yields an
        /// empty list.
        /// </summary>
        public List<OrdenDispersionModel> GetByEstados(int IdEstado)
        {
            var cnx = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
            using SqlConnection cn = new SqlConnection(cnx.CadenaConexion);
            cn.Open();
            SqlCommand cmd = new SqlCommand("dbo.PA_SEL_OrdenDispersionGetAllByEstados", cn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@IdEstado", IdEstado);
            SqlDataReader dr = cmd.ExecuteReader();
            var listOrdenDispersion = new List<OrdenDispersionModel>();
            while (dr.Read())
            {
                listOrdenDispersion.Add(
                new OrdenDispersionModel
                {
                    Id = (int)dr["Id"],
                    IdCliente = dr["IdCliente"] == DBNull.Value ? null : (int?)dr["IdCliente"],
                    IdEstado = (int)dr["IdEstado"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (bool?)dr["Estado"],
                    FechaRegistro = dr["FechaRegistro"] == DBNull.Value ? null : (DateTime?)dr["FechaRegistro"],
                    IdUsuarioSistema = dr["IdUsuarioSistema"] == DBNull.Value ? null : (int?)dr["IdUsuarioSistema"],
                    IdTransaccionMerchant = dr["IdTransaccionMerchant"] == DBNull.Value ? null : (int?)dr["IdTransaccionMerchant"],
                    notificacion_wh = dr["notificada_wh"] == DBNull.Value ? false : (bool)dr["notificada_wh"],
                    Referencia = dr["Referencia"] == DBNull.Value ? null : (string)dr["Referencia"]
                }
                );
            }
            cn.Close();
            return listOrdenDispersion;
        }
    }
}
