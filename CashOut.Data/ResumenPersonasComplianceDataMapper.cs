/*
 * Reads rows of the VW_SEL_GetResumenPersonas view into ResumenPersonasCompliance objects using
 * SQL text rather than stored procedures. The three methods differ only in how they filter: by
 * Origen, by ID, or by any set of column equalities. All three repeat the same column mapping.
 * Each call opens and closes its own connection and keeps no state. ID, TipoPersona, FechaRegistro
 * and EstadoEntrega are cast without a DBNull check, so those columns must be non-null in every
 * returned row. The other columns map NULL to null.
 */
using CashOut.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CashOut.Model;

namespace CashOut.Data
{
    /// <summary>
    /// Has no fields; every method builds its own connection and command.
    /// </summary>
    public class ResumenPersonasComplianceDataMapper
    {
        /// <summary>
        /// A null or empty NombreCliente applies no filter and returns every row of the view. Any
        /// other value is compared for equality with the Origen column. The result is an empty
        /// list, never null, when nothing matches.
        /// </summary>
        public List<ResumenPersonasCompliance> GetResumenPersonas(string NombreCliente = "")
        {
            using SqlConnection con = new SqlConnection(new Conexion(1).CadenaConexion);
            con.Open();
            string query = "SELECT * FROM VW_SEL_GetResumenPersonas";
            // The WHERE clause here and the parameter below are added under the same test. If the
            // two tests ever differ, the query either refers to an undeclared @NombreCliente and
            // fails, or carries a parameter it never uses.
            if (!string.IsNullOrEmpty(NombreCliente))
            {
                query += " WHERE Origen = @NombreCliente";
            }
            SqlCommand cmd = new SqlCommand(query, con);
            cmd.CommandType = CommandType.Text;
            if (!string.IsNullOrEmpty(NombreCliente))
            {
                cmd.Parameters.AddWithValue("@NombreCliente", NombreCliente);
            }
            SqlDataReader dr = cmd.ExecuteReader();
            List<ResumenPersonasCompliance> list = new List<ResumenPersonasCompliance>();
            while (dr.Read())
            {
                // EstadoEntrega is unboxed straight to bool, so the column must be a non-null bit.
                // The four direct casts throw InvalidCastException on NULL.
                list.Add(new ResumenPersonasCompliance{
                    ID = (int)dr["ID"],
                    TipoPersona = (string)dr["TipoPersona"],
                    FechaRegistro = (DateTime)dr["FechaRegistro"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (string)dr["Estado"],
                    TipoServicio = dr["TipoServicio"] == DBNull.Value ? null : (string)dr["TipoServicio"],
                    NombreComercio = dr["NombreComercio"] == DBNull.Value ? null : (string)dr["NombreComercio"],
                    Documento = dr["Documento"] == DBNull.Value ? null : (string)dr["Documento"],
                    Email = dr["Email"] == DBNull.Value ? null : (string)dr["Email"],
                    Celular = dr["Celular"] == DBNull.Value ? null : (string)dr["Celular"],
                    TelefonoSecundario = dr["TelefonoSecundario"] == DBNull.Value ? null : (string)dr["TelefonoSecundario"],
                    Direccion = dr["Direccion"] == DBNull.Value ? null : (string)dr["Direccion"],
                    Ciudad = dr["Ciudad"] == DBNull.Value ? null : (string)dr["Ciudad"],
                    Codigo = dr["Codigo"] == DBNull.Value ? null : (string)dr["Codigo"],
                    FechaAsignacion = dr["FechaAsignacion"] == DBNull.Value ? null : (DateTime?)dr["FechaAsignacion"],
                    FechaConfirmacionBanco = dr["FechaConfirmacionBanco"] == DBNull.Value ? null : (DateTime?)dr["FechaConfirmacionBanco"],
                    RespuestaBanco = dr["RespuestaBanco"] == DBNull.Value ? null : (string)dr["RespuestaBanco"],
                    Origen = dr["Origen"] == DBNull.Value ? null : (string)dr["Origen"],
                    MotivoRechazo = dr["MotivoRechazo"] == DBNull.Value ? null : (string)dr["MotivoRechazo"],
                    RepLegal = dr["RepLegal"] == DBNull.Value ? null : (string)dr["RepLegal"],
                    FechaRespuesta = dr["FechaRespuesta"] == DBNull.Value ? null : (DateTime?)dr["FechaRespuesta"],
                    EstadoEntrega = (bool)dr["EstadoEntrega"],
                    Banco = dr["Banco"] == DBNull.Value ? null : (string)dr["Banco"],
                    CodBanco = dr["CodBanco"] == DBNull.Value ? null : (string)dr["CodBanco"],
                    NumeroCuenta = dr["NumeroCuenta"] == DBNull.Value ? null : (string)dr["NumeroCuenta"],
                    TipoCuenta = dr["TipoCuenta"] == DBNull.Value ? null : (string)dr["TipoCuenta"]
                });
            }
            con.Close();
            return list;
        }

        /// <summary>
        /// Returns null when no row has this ID. If the view returns several rows, each replaces
        /// the previous one and the last row read is returned.
        /// </summary>
        public ResumenPersonasCompliance GetResumenPersonaById(int IdPersona)
        {
            using SqlConnection con = new SqlConnection(new Conexion(1).CadenaConexion);
            con.Open();
            // The id is an int, so its text is an optional minus sign followed by digits. For
            // example, 42 yields "SELECT * FROM VW_SEL_GetResumenPersonas where ID = 42". The
            // value is written into the query text rather than bound as a parameter.
            SqlCommand cmd = new SqlCommand("SELECT * FROM VW_SEL_GetResumenPersonas where ID = " + IdPersona.ToString(), con);
            cmd.CommandType = CommandType.Text;
            SqlDataReader dr = cmd.ExecuteReader();
            ResumenPersonasCompliance ModelItem = null;
            while (dr.Read())
            {
                // Uses the same mapping as the other two methods, so a column change in the view
                // must be made in all three.
                ModelItem = new ResumenPersonasCompliance{
                    ID = (int)dr["ID"],
                    TipoPersona = (string)dr["TipoPersona"],
                    FechaRegistro = (DateTime)dr["FechaRegistro"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (string)dr["Estado"],
                    TipoServicio = dr["TipoServicio"] == DBNull.Value ? null : (string)dr["TipoServicio"],
                    NombreComercio = dr["NombreComercio"] == DBNull.Value ? null : (string)dr["NombreComercio"],
                    Documento = dr["Documento"] == DBNull.Value ? null : (string)dr["Documento"],
                    Email = dr["Email"] == DBNull.Value ? null : (string)dr["Email"],
                    Celular = dr["Celular"] == DBNull.Value ? null : (string)dr["Celular"],
                    TelefonoSecundario = dr["TelefonoSecundario"] == DBNull.Value ? null : (string)dr["TelefonoSecundario"],
                    Direccion = dr["Direccion"] == DBNull.Value ? null : (string)dr["Direccion"],
                    Ciudad = dr["Ciudad"] == DBNull.Value ? null : (string)dr["Ciudad"],
                    Codigo = dr["Codigo"] == DBNull.Value ? null : (string)dr["Codigo"],
                    FechaAsignacion = dr["FechaAsignacion"] == DBNull.Value ? null : (DateTime?)dr["FechaAsignacion"],
                    FechaConfirmacionBanco = dr["FechaConfirmacionBanco"] == DBNull.Value ? null : (DateTime?)dr["FechaConfirmacionBanco"],
                    RespuestaBanco = dr["RespuestaBanco"] == DBNull.Value ? null : (string)dr["RespuestaBanco"],
                    Origen = dr["Origen"] == DBNull.Value ? null : (string)dr["Origen"],
                    MotivoRechazo = dr["MotivoRechazo"] == DBNull.Value ? null : (string)dr["MotivoRechazo"],
                    RepLegal = dr["RepLegal"] == DBNull.Value ? null : (string)dr["RepLegal"],
                    FechaRespuesta = dr["FechaRespuesta"] == DBNull.Value ? null : (DateTime?)dr["FechaRespuesta"],
                    EstadoEntrega = (bool)dr["EstadoEntrega"],
                    Banco = dr["Banco"] == DBNull.Value ? null : (string)dr["Banco"],
                    CodBanco = dr["CodBanco"] == DBNull.Value ? null : (string)dr["CodBanco"],
                    NumeroCuenta = dr["NumeroCuenta"] == DBNull.Value ? null : (string)dr["NumeroCuenta"],
                    TipoCuenta = dr["TipoCuenta"] == DBNull.Value ? null : (string)dr["TipoCuenta"]
                };
            }
            con.Close();
            return ModelItem;
        }
        
        public List<ResumenPersonasCompliance> GetResumenPersonaByQuery(Dictionary<string, string> query)
        {
            using SqlConnection con = new SqlConnection(new Conexion(1).CadenaConexion);
            con.Open();
            // "1 = 1" is always true, so every filter added in the loop can start with AND,
            // whether or not it is the first.
            string sqlQuery = "SELECT * FROM VW_SEL_GetResumenPersonas where 1 = 1 ";
            // The command is created without text or a connection so parameters can be added while
            // the SQL is still being built. Both are set once the loop ends, before execution.
            SqlCommand cmd = new SqlCommand();
            int index = 0;
            foreach (var item in query)
            {
                // The index is post-incremented, so names run @p0, @p1 and onward in the
                // dictionary's enumeration order, each used exactly once. Pairing is by name, so
                // that order does not change the result.
                string paramName = "@p" + index++;
                // The key becomes a bracketed identifier with any ']' doubled, so "a]b" is written
                // as [a]]b]. A key that is not a column of the view makes ExecuteReader throw a
                // SqlException.
                sqlQuery += " AND [" + item.Key.Replace("]", "]]") + "] = " + paramName;
                // A null value is sent as an empty string. In SQL, = '' matches only empty
                // strings, not NULL columns.
                cmd.Parameters.AddWithValue(paramName, item.Value ?? "");
            }
            cmd.CommandText = sqlQuery;
            cmd.Connection = con;
            cmd.CommandType = CommandType.Text;
            // The query runs only after the loop, so the text and the parameter list are complete
            // before execution.
            SqlDataReader dr = cmd.ExecuteReader();
            List<ResumenPersonasCompliance> list = new List<ResumenPersonasCompliance>();
            while (dr.Read())
            {
                list.Add(new ResumenPersonasCompliance{
                    ID = (int)dr["ID"],
                    TipoPersona = (string)dr["TipoPersona"],
                    FechaRegistro = (DateTime)dr["FechaRegistro"],
                    Estado = dr["Estado"] == DBNull.Value ? null : (string)dr["Estado"],
                    TipoServicio = dr["TipoServicio"] == DBNull.Value ? null : (string)dr["TipoServicio"],
                    NombreComercio = dr["NombreComercio"] == DBNull.Value ? null : (string)dr["NombreComercio"],
                    Documento = dr["Documento"] == DBNull.Value ? null : (string)dr["Documento"],
                    Email = dr["Email"] == DBNull.Value ? null : (string)dr["Email"],
                    Celular = dr["Celular"] == DBNull.Value ? null : (string)dr["Celular"],
                    TelefonoSecundario = dr["TelefonoSecundario"] == DBNull.Value ? null : (string)dr["TelefonoSecundario"],
                    Direccion = dr["Direccion"] == DBNull.Value ? null : (string)dr["Direccion"],
                    Ciudad = dr["Ciudad"] == DBNull.Value ? null : (string)dr["Ciudad"],
                    Codigo = dr["Codigo"] == DBNull.Value ? null : (string)dr["Codigo"],
                    FechaAsignacion = dr["FechaAsignacion"] == DBNull.Value ? null : (DateTime?)dr["FechaAsignacion"],
                    FechaConfirmacionBanco = dr["FechaConfirmacionBanco"] == DBNull.Value ? null : (DateTime?)dr["FechaConfirmacionBanco"],
                    RespuestaBanco = dr["RespuestaBanco"] == DBNull.Value ? null : (string)dr["RespuestaBanco"],
                    Origen = dr["Origen"] == DBNull.Value ? null : (string)dr["Origen"],
                    MotivoRechazo = dr["MotivoRechazo"] == DBNull.Value ? null : (string)dr["MotivoRechazo"],
                    RepLegal = dr["RepLegal"] == DBNull.Value ? null : (string)dr["RepLegal"],
                    FechaRespuesta = dr["FechaRespuesta"] == DBNull.Value ? null : (DateTime?)dr["FechaRespuesta"],
                    EstadoEntrega = (bool)dr["EstadoEntrega"],
                    Banco = dr["Banco"] == DBNull.Value ? null : (string)dr["Banco"],
                    CodBanco = dr["CodBanco"] == DBNull.Value ? null : (string)dr["CodBanco"],
                    NumeroCuenta = dr["NumeroCuenta"] == DBNull.Value ? null : (string)dr["NumeroCuenta"],
                    TipoCuenta = dr["TipoCuenta"] == DBNull.Value ? null : (string)dr["TipoCuenta"]
                });
            }
            con.Close();
            return list;
        }
    }
}
