/*
 * Stores and reads disbursement records by running one stored procedure per method through
 * ADO.NET, with the connection string taken from Conexion. Create, Update and Delete write
 * records. The query methods return DatosSAPModel rows, wider DatosSAPLargeModel rows that add
 * joined names, or a per-day count dictionary. The class holds no fields, so its methods can be
 * called in any order. GetCustomForCompliance first calls CountCustomForCompliance against the
 * same procedure, and loads rows only if that count passes its limit.
 */
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
namespace CashOut.Data
{
	/// <summary>
	/// Data mapper for disbursement records. Each public method opens its own SqlConnection, runs
	/// one stored procedure and closes it. No connection or transaction is shared between calls, so
	/// a Create followed by an Update are separate units of work.
	/// </summary>
	public class DatosSAPDataMapper
	{
		/// <summary>
		/// Inserts one record through PA_INS_DatosSAP and returns it with Id taken from the
		/// procedure's result.
		/// </summary>
		public DatosSAPModel Create(DatosSAPModel item)
		{
			// Every method builds its Conexion with the same argument 2, so all of them use the
			// same connection string.
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			// Open must run before the command executes. If the server cannot be reached or the
			// login fails, it throws SqlException here, and the using declaration still disposes
			// the connection as the exception leaves the method. Nothing retries, so a transient
			// failure reaches the caller directly.
			sqlConnection.Open();
			// The command text is only the procedure name, qualified with dbo. With
			// CommandType.StoredProcedure set on the next line, the item's values travel only as
			// parameters and are never joined into SQL text.
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_INS_DatosSAP", sqlConnection);
			// With StoredProcedure, parameters are matched by their @ names, not by position. The
			// AddWithValue calls below can be reordered freely, but each name must match the
			// procedure's declaration exactly or the server rejects the call.
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// IdOrdenDispersion ties the record to its order. GetByOrdenDispersion,
			// GetByOrdenDispersionTipoEstado and GetByOrdenDocumento filter on this value, so it
			// decides which order listings the new record appears in.
			sqlCommand.Parameters.AddWithValue("@IdOrdenDispersion", item.IdOrdenDispersion);
			// Create turns a null NumeroCuenta or TipoCuenta into an empty string, so on insert
			// both parameters always carry a value. Update sends them as SQL NULL instead. A
			// record created with these blank is stored with an empty string rather than with
			// whatever default the procedure would apply.
			sqlCommand.Parameters.AddWithValue("@NumeroCuenta", (item.NumeroCuenta == null) ? "" : item.NumeroCuenta);
			sqlCommand.Parameters.AddWithValue("@TipoCuenta", (item.TipoCuenta == null) ? "" : item.TipoCuenta);
			// A null property is sent as DBNull.Value, so the procedure receives an explicit NULL.
			sqlCommand.Parameters.AddWithValue("@BancoReceptor", (item.BancoReceptor == null) ? (object)DBNull.Value : item.BancoReceptor);
			// This and the string fields that follow share one pattern. The (object) cast lets the
			// conditional return either DBNull.Value or the string, and AddWithValue types a
			// string as nvarchar sized from its length. An empty string is not null, so it is
			// stored as an empty string, not as NULL.
			sqlCommand.Parameters.AddWithValue("@TipoCuentaReceptor", (item.TipoCuentaReceptor == null) ? (object)DBNull.Value : item.TipoCuentaReceptor);
			// NumeroCuentaReceptor, IdentificacionReceptor and NombreDestinatario are only checked
			// for null here. No format or length check happens in this method, so any limit comes
			// from the procedure's parameter declarations.
			sqlCommand.Parameters.AddWithValue("@NumeroCuentaReceptor", (item.NumeroCuentaReceptor == null) ? (object)DBNull.Value : item.NumeroCuentaReceptor);
			sqlCommand.Parameters.AddWithValue("@IdentificacionReceptor", (item.IdentificacionReceptor == null) ? (object)DBNull.Value : item.IdentificacionReceptor);
			sqlCommand.Parameters.AddWithValue("@NombreDestinatario", (item.NombreDestinatario == null) ? (object)DBNull.Value : item.NombreDestinatario);
			sqlCommand.Parameters.AddWithValue("@Descripcion", (item.Descripcion == null) ? (object)DBNull.Value : item.Descripcion);
			// Valor is tested against null like the text fields, and every mapping block reads it
			// back with a string cast, so the amount is stored and returned as text. Number
			// formatting, such as the decimal separator, is whatever the caller put in the string.
			// Nothing here parses or checks it.
			sqlCommand.Parameters.AddWithValue("@Valor", (item.Valor == null) ? (object)DBNull.Value : item.Valor);
			// CorreoElectronico is passed as plain text with no format check on this side.
			sqlCommand.Parameters.AddWithValue("@CorreoElectronico", (item.CorreoElectronico == null) ? (object)DBNull.Value : item.CorreoElectronico);
			// IdEstado is sent without a null check, the same as IdOrdenDispersion. GetByEstados
			// and GetCustomByStatus filter on this column, so the value given at creation decides
			// which status listing the record first appears in.
			sqlCommand.Parameters.AddWithValue("@IdEstado", item.IdEstado);
			// Estado, FechaRegistro and IdUsuarioSistema are read back as nullable. Boxing an
			// empty nullable gives null, which the ?? turns into DBNull.Value, so SQL NULL.
			sqlCommand.Parameters.AddWithValue("@Estado", (object)item.Estado ?? DBNull.Value);
			// A set FechaRegistro goes out as a DateTime, which AddWithValue types as SQL
			// datetime, so the time of day is kept. The range queries further down send their
			// bounds as day-only text instead.
			sqlCommand.Parameters.AddWithValue("@FechaRegistro", (object)item.FechaRegistro ?? DBNull.Value);
			// A record created without a user keeps SQL NULL here, and the mapping blocks turn
			// that back into a null int? when it is read.
			sqlCommand.Parameters.AddWithValue("@IdUsuarioSistema", (object)item.IdUsuarioSistema ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@CausalRechazo", (item.CausalRechazo == null) ? (object)DBNull.Value : item.CausalRechazo);
			sqlCommand.Parameters.AddWithValue("@Observacion", (item.Observacion == null) ? (object)DBNull.Value : item.Observacion);
			// Boxing an empty int? yields null, so the ?? replaces it with DBNull.Value and the
			// column gets SQL NULL. A set value goes out as a boxed int. @IdEstadoCumplimiento
			// below works the same way.
			sqlCommand.Parameters.AddWithValue("@IdConsultaLaft", (object)item.IdConsultaLaft ?? DBNull.Value);
			// Referencia is stored as given. GetByReferencia later looks records up by this text
			// together with a client id. Create does not check whether the same Referencia already
			// exists.
			sqlCommand.Parameters.AddWithValue("@Referencia", (item.Referencia == null) ? (object)DBNull.Value : item.Referencia);
			sqlCommand.Parameters.AddWithValue("@IdEstadoCumplimiento", (object)item.IdEstadoCumplimiento ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@DocTipoReceptor", (item.DocTipoReceptor == null) ? (object)DBNull.Value : item.DocTipoReceptor);
			// ExecuteReader is used rather than ExecuteNonQuery because the new Id comes back as a
			// result row.
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			// Read moves to the next row and returns false once none remain. If the procedure
			// raises an error, SqlException can surface from ExecuteReader or while reading. In
			// that case item.Id is left as it was and the exception reaches the caller.
			while (sqlDataReader.Read())
			{
				// The key comes from the "Id" column of the result set. With several rows the last
				// one wins. With no rows the loop does not run, and item.Id keeps whatever the
				// caller put in it. The value goes through ToString and int.Parse, so any column
				// type whose text is an integer works.
				item.Id = int.Parse(sqlDataReader["Id"].ToString());
			}
			// On the normal path the connection is closed here. When an exception skips this line,
			// the using declaration closes it as the method exits, so the connection is released
			// on both paths.
			sqlConnection.Close();
			// The same instance passed in is returned with Id set, so the caller's reference
			// already sees the change.
			return item;
		}

		/// <summary>
		/// Sends every field of item to PA_UPD_DatosSAP in one call. A partly filled item passes
		/// its nulls along with the rest, so what the procedure does with each empty parameter
		/// applies to all of them at once.
		/// </summary>
		public void Update(DatosSAPModel item)
		{
			// A new Conexion and SqlConnection are made per call instead of being kept in a field.
			// Two calls on the same mapper instance therefore never share a connection or a
			// command.
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			// The update procedure gets 23 parameters: the 21 that Create sends, plus @Id and
			// @CausalInternaRechazo. A column added to both procedures has to be added to both
			// methods.
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_UPD_DatosSAP", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// @Id picks the row to change. Nothing is read back, so the caller's item is not
			// refreshed. Any value the procedure computes stays unseen until the record is loaded
			// again with GetById.
			sqlCommand.Parameters.AddWithValue("@Id", item.Id);
			// To change only a few fields, load the record with GetById, edit it and pass it here.
			// The untouched columns then go back with their stored values instead of as nulls.
			sqlCommand.Parameters.AddWithValue("@IdOrdenDispersion", item.IdOrdenDispersion);
			// Update sends a null NumeroCuenta or TipoCuenta as SQL NULL. Create sends an empty
			// string in the same case.
			sqlCommand.Parameters.AddWithValue("@NumeroCuenta", (item.NumeroCuenta == null) ? (object)DBNull.Value : item.NumeroCuenta);
			sqlCommand.Parameters.AddWithValue("@TipoCuenta", (item.TipoCuenta == null) ? (object)DBNull.Value : item.TipoCuenta);
			sqlCommand.Parameters.AddWithValue("@BancoReceptor", (item.BancoReceptor == null) ? (object)DBNull.Value : item.BancoReceptor);
			sqlCommand.Parameters.AddWithValue("@TipoCuentaReceptor", (item.TipoCuentaReceptor == null) ? (object)DBNull.Value : item.TipoCuentaReceptor);
			sqlCommand.Parameters.AddWithValue("@NumeroCuentaReceptor", (item.NumeroCuentaReceptor == null) ? (object)DBNull.Value : item.NumeroCuentaReceptor);
			sqlCommand.Parameters.AddWithValue("@IdentificacionReceptor", (item.IdentificacionReceptor == null) ? (object)DBNull.Value : item.IdentificacionReceptor);
			sqlCommand.Parameters.AddWithValue("@NombreDestinatario", (item.NombreDestinatario == null) ? (object)DBNull.Value : item.NombreDestinatario);
			sqlCommand.Parameters.AddWithValue("@Descripcion", (item.Descripcion == null) ? (object)DBNull.Value : item.Descripcion);
			sqlCommand.Parameters.AddWithValue("@Valor", (item.Valor == null) ? (object)DBNull.Value : item.Valor);
			sqlCommand.Parameters.AddWithValue("@CorreoElectronico", (item.CorreoElectronico == null) ? (object)DBNull.Value : item.CorreoElectronico);
			// Apart from @Id, IdOrdenDispersion and IdEstado are the only values here sent with no
			// null handling. Every other value maps null to DBNull.Value.
			sqlCommand.Parameters.AddWithValue("@IdEstado", item.IdEstado);
			// A set Estado is a boxed bool, which AddWithValue sends as bit: true as 1, false as
			// 0. An empty one goes out as SQL NULL.
			sqlCommand.Parameters.AddWithValue("@Estado", (object)item.Estado ?? DBNull.Value);
			// FechaRegistro is sent again on every update. A record loaded with GetById and passed
			// back carries its stored registration time. A freshly built item with no date sends
			// SQL NULL for it.
			sqlCommand.Parameters.AddWithValue("@FechaRegistro", (object)item.FechaRegistro ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@IdUsuarioSistema", (object)item.IdUsuarioSistema ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@CausalRechazo", (item.CausalRechazo == null) ? (object)DBNull.Value : item.CausalRechazo);
			sqlCommand.Parameters.AddWithValue("@Observacion", (item.Observacion == null) ? (object)DBNull.Value : item.Observacion);
			sqlCommand.Parameters.AddWithValue("@IdConsultaLaft", (object)item.IdConsultaLaft ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@Referencia", (item.Referencia == null) ? (object)DBNull.Value : item.Referencia);
			sqlCommand.Parameters.AddWithValue("@IdEstadoCumplimiento", (object)item.IdEstadoCumplimiento ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@DocTipoReceptor", (item.DocTipoReceptor == null) ? (object)DBNull.Value : item.DocTipoReceptor);
			// CausalInternaRechazo is sent only by Update. Create never passes it, so a new record
			// gets whatever the insert procedure assigns.
			sqlCommand.Parameters.AddWithValue("@CausalInternaRechazo", (item.CausalInternaRechazo == null) ? (object)DBNull.Value : item.CausalInternaRechazo);
			// The affected-row count is discarded, so an Id that matches no record completes
			// without error.
			sqlCommand.ExecuteNonQuery();
			// If the procedure raises an error, ExecuteNonQuery throws SqlException and this Close
			// is skipped. The using declaration then disposes the connection before the exception
			// reaches the caller.
			sqlConnection.Close();
		}

		/// <summary>
		/// Removes the record whose key is Id. A database error, such as a violated constraint,
		/// comes out of ExecuteNonQuery as SqlException and reaches the caller unchanged.
		/// </summary>
		public void Delete(int Id)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_DEL_DatosSAPById", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// Id is a non-nullable int, so this parameter is always sent. A zero or negative value
			// reaches the procedure unchanged, with no check on this side.
			sqlCommand.Parameters.AddWithValue("@Id", Id);
			// The affected-row count is not read, so deleting an Id that does not exist raises
			// nothing.
			sqlCommand.ExecuteNonQuery();
			sqlConnection.Close();
		}

		/// <summary>
		/// Returns an empty list, never null, when no rows come back. The same holds for every
		/// list-returning method below.
		/// </summary>
		public List<DatosSAPModel> GetAll()
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			// No parameters are sent, so the rows are whatever the procedure selects. All of them
			// are held in the returned list at once, with no paging.
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAll", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			// Each row becomes a new DatosSAPModel filled from 22 named columns. A result set with
			// fewer names fails on the first row, before anything is added to the list.
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				// Each field is copied by column name, so every procedure mapped this way must
				// return all of these columns with these exact names. A missing name makes the
				// reader indexer throw IndexOutOfRangeException. Id, IdOrdenDispersion and
				// IdEstado are cast without a DBNull check, so a NULL in any of them throws
				// InvalidCastException. Every other column may be NULL and becomes null. Valor is
				// read as text, so the amount column must be a character type. The same block is
				// repeated in each query method below, so a change to the columns has to be made
				// in every copy.
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			// The list is handed over with no reference kept here, so the caller may sort or
			// change it without affecting later calls.
			return list;
		}

		/// <summary>
		/// Loads one record by key in the base shape, without the joined client, bank and state
		/// names that the GetCustom methods add.
		/// </summary>
		public DatosSAPModel GetById(int Id)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetById", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Parameters.AddWithValue("@Id", Id);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			DatosSAPModel result = null;
			while (sqlDataReader.Read())
			{
				// The loop keeps only the last row read, so if the procedure returns several, the
				// earlier ones are dropped. With none, the method returns null.
				result = new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				};
			}
			sqlConnection.Close();
			return result;
		}

		/// <summary>
		/// Looks up a single record by the Referencia text stored at Create time, plus a client id.
		/// Create sends no client id itself, so the client match does not rest on a value this
		/// class writes.
		/// </summary>
		public DatosSAPModel GetByReferencia(string Referencia, int IdCliente)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetByReferencia", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// A null Referencia leaves the parameter unset rather than sending SQL NULL.
			sqlCommand.Parameters.AddWithValue("@Referencia", Referencia);
			sqlCommand.Parameters.AddWithValue("@IdCliente", IdCliente);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			DatosSAPModel result = null;
			while (sqlDataReader.Read())
			{
				// Same last-row rule as GetById. A null result means no record with this
				// Referencia for this IdCliente.
				result = new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				};
			}
			sqlConnection.Close();
			return result;
		}

		/// <summary>
		/// Records that belong to one disbursement order. An order with none gives an empty list.
		/// </summary>
		public List<DatosSAPModel> GetByOrdenDispersion(int IdOrdenDispersion)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAllByOrdenDispersion", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Parameters.AddWithValue("@IdOrdenDispersion", IdOrdenDispersion);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

        /// <summary>
        /// Returns per-day transaction counts for one client. Which days make up the last month is
        /// decided entirely by the procedure, and no missing day is filled in here.
        /// </summary>
        public Dictionary<DateTime, int> GetCountDatosSapLastMonth(int IdCliente)
        {
			// Unlike the record queries, this method reads only two columns per row, a date and a
			// count, instead of the full record shape.
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);

			sqlConnection.Open();

			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_Count_DatosSapLastMonth", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// Only IdCliente is passed and no date bounds are sent, so callers cannot ask this
			// method for any other period.
			sqlCommand.Parameters.AddWithValue("@IdCliente", IdCliente);

            // When the procedure yields no rows, the loop does not run and an empty dictionary is
            // returned, which a caller sees as no activity in the period.
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

			// The dictionary uses DateTime's default equality, which compares ticks. Midnight and
			// noon on the same calendar day are two different keys, so only a date-only column
			// gives one key per day.
			Dictionary<DateTime, int> countByDay = new Dictionary<DateTime, int>();

            while (sqlDataReader.Read())
            {
				// "Date" must come back as a date or datetime column and "TransactionCount" as a
				// SQL int. A string or bigint makes these unboxing casts throw.
				DateTime transactionDate = (DateTime)sqlDataReader["Date"];
				int count = (int)sqlDataReader["TransactionCount"];

				// Dictionary.Add throws ArgumentException if the procedure returns the same Date
				// twice, so it must return one row per distinct value. Keys are stored as read,
				// including any time part. Days with no transactions are absent rather than zero.
				countByDay.Add(transactionDate, count);
			}

			sqlConnection.Close();
			// Dictionary enumeration order is not defined by the type. Callers that list or chart
			// the days should sort the keys by date rather than rely on the order in which rows
			// arrived.
			return countByDay;
		}

		/// <summary>
		/// esFinal goes to the procedure as a bit. Which statuses count as final is decided there,
		/// not here.
		/// </summary>
		public List<DatosSAPModel> GetByOrdenDispersionTipoEstado(int IdOrdenDispersion, bool esFinal)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAllByOrdenDispersionTipoEstado", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// Both the order id and the final flag are always sent. GetByOrdenDispersion is the
			// call for every status of an order.
			sqlCommand.Parameters.AddWithValue("@IdOrdenDispersion", IdOrdenDispersion);
			sqlCommand.Parameters.AddWithValue("@EsFinal", esFinal);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Lists records with one status id in the base shape. GetCustomByStatus takes the same
		/// kind of input and also returns the joined names.
		/// </summary>
		public List<DatosSAPModel> GetByEstados(int IdEstado)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAllByEstados", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Parameters.AddWithValue("@IdEstado", IdEstado);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Both arguments default to null, so calling with no dates or with only a start date
		/// compiles. Which rows an omitted bound admits depends on the procedure's parameter
		/// defaults.
		/// </summary>
		public List<DatosSAPModel> GetByDateRange(DateTime? FechaIni = null, DateTime? FechaFin = null)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetByDateRange", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// Dates are sent as "yyyy-MM-dd" strings, so 08:00 and 23:59 on the same day give the
			// same parameter, and the procedure sees whole days only. A null bound is a plain
			// null, which leaves the parameter unset, so the procedure default decides how an open
			// range is treated.
			sqlCommand.Parameters.AddWithValue("@FechaInicial", FechaIni.HasValue ? FechaIni.Value.ToString("yyyy-MM-dd") : null);
			// The text is built with ToString under the current culture, so its year, month and
			// day follow that culture's calendar.
			sqlCommand.Parameters.AddWithValue("@FechaFinal", FechaFin.HasValue ? FechaFin.Value.ToString("yyyy-MM-dd") : null);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// EsFinal and EsError are always sent, so neither filter can be left out. How the two
		/// combine with the optional dates is up to the procedure.
		/// </summary>
		public List<DatosSAPModel> GetByTipoEstado(bool EsFinal, bool EsError, DateTime? FechaIni = null, DateTime? FechaFin = null)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAllByTypeEstado", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			sqlCommand.Parameters.AddWithValue("@EsFinal", EsFinal);
			sqlCommand.Parameters.AddWithValue("@EsError", EsError);
			// The optional dates follow the same rules as in GetByDateRange: day-only yyyy-MM-dd
			// text, and a null bound leaves its parameter unset.
			sqlCommand.Parameters.AddWithValue("@FechaInicial", FechaIni.HasValue ? FechaIni.Value.ToString("yyyy-MM-dd") : null);
			sqlCommand.Parameters.AddWithValue("@FechaFinal", FechaFin.HasValue ? FechaFin.Value.ToString("yyyy-MM-dd") : null);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Lists records of one order that match a document string. IdOrden is a plain int and is
		/// always sent, so the order filter cannot be left out.
		/// </summary>
		public List<DatosSAPModel> GetByOrdenDocumento(int IdOrden, string Documento)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetAllByOrdenDocumento", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// The order id is sent under the name @IdOrdenDispersion, which is the name the
			// procedure expects.
			sqlCommand.Parameters.AddWithValue("@IdOrdenDispersion", IdOrden);
			// A null Documento is a plain null, so @Documento is left unset and the procedure
			// default applies.
			sqlCommand.Parameters.AddWithValue("@Documento", Documento);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPModel> list = new List<DatosSAPModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"]))
				});
			}

			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Joined records for a date range, with IdCliente optional and isCliente passed through as
		/// a flag.
		/// </summary>
		public List<DatosSAPLargeModel> GetCustomByDatesAndClient(DateTime FechaIni, DateTime FechaFin, int? IdCliente, bool isCliente)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			// This procedure returns the joined shape, so each row needs 29 columns: the 22 base
			// ones, IdCliente, and six name columns from NombreEstado to EstadoCumplimiento. The
			// same holds for the other GetCustom methods, and GetCustomForCompliance reads one
			// more.
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPCustomQuery", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// Both bounds are required here and always go out as day-only "yyyy-MM-dd" text. Any
			// time of day on FechaIni or FechaFin is dropped.
			sqlCommand.Parameters.AddWithValue("@FechaInicio", FechaIni.ToString("yyyy-MM-dd"));
			// Example: FechaIni at 09:00 and FechaFin at 17:00 on the same day both go out as that
			// day's text, so both parameters carry the same value. Whether the end day itself is
			// included depends on the procedure's comparison.
			sqlCommand.Parameters.AddWithValue("@FechaFin", FechaFin.ToString("yyyy-MM-dd"));
			// Boxing a null int? yields null, so ?? turns a missing client into DBNull.Value and
			// the procedure receives SQL NULL. A plain null would instead leave the parameter
			// unset. isCliente is a non-nullable bool, so @IsClient always carries a bit value.
			sqlCommand.Parameters.AddWithValue("@IdCliente", (object)IdCliente ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@IsClient ", isCliente);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPLargeModel> list = new List<DatosSAPLargeModel>();
			while (sqlDataReader.Read())
			{
				// DatosSAPLargeModel adds the joined columns from IdCliente onward. IdCliente is
				// cast without a DBNull check, so every row these procedures return must have a
				// client.
				list.Add(new DatosSAPLargeModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"])),
					IdCliente = (int)sqlDataReader["IdCliente"],
					NombreEstado = ((sqlDataReader["NombreEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreEstado"])),
					ClaseEstado = ((sqlDataReader["ClaseEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["ClaseEstado"])),
					Usuario = ((sqlDataReader["Usuario"] == DBNull.Value) ? null : ((string)sqlDataReader["Usuario"])),
					Cliente = ((sqlDataReader["Cliente"] == DBNull.Value) ? null : ((string)sqlDataReader["Cliente"])),
					NombreBanco = ((sqlDataReader["NombreBanco"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreBanco"])),
					EstadoCumplimiento = ((sqlDataReader["EstadoCumplimiento"] == DBNull.Value) ? null : ((string)sqlDataReader["EstadoCumplimiento"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Like GetCustomByDatesAndClient but filtered by EsFinal and EsError. Both date bounds are
		/// required and go out as day-only text. A null IdCliente is sent as SQL NULL.
		/// </summary>
		public List<DatosSAPLargeModel> GetCustomByTypeStatusDatesAndClient(bool EsFinal, bool EsError, DateTime FechaIni, DateTime FechaFin, int? IdCliente)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPGetByTypeStatusAndClient", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// EsFinal and EsError are non-nullable bools here, unlike the optional client, so
			// neither status filter can be switched off through this method.
			sqlCommand.Parameters.AddWithValue("@EsFinal", EsFinal);
			sqlCommand.Parameters.AddWithValue("@EsError", EsError);
			sqlCommand.Parameters.AddWithValue("@FechaInicio", FechaIni.ToString("yyyy-MM-dd"));
			sqlCommand.Parameters.AddWithValue("@FechaFin", FechaFin.ToString("yyyy-MM-dd"));
			sqlCommand.Parameters.AddWithValue("@IdCliente", (object)IdCliente ?? DBNull.Value);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPLargeModel> list = new List<DatosSAPLargeModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPLargeModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"])),
					IdCliente = (int)sqlDataReader["IdCliente"],
					NombreEstado = ((sqlDataReader["NombreEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreEstado"])),
					ClaseEstado = ((sqlDataReader["ClaseEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["ClaseEstado"])),
					Usuario = ((sqlDataReader["Usuario"] == DBNull.Value) ? null : ((string)sqlDataReader["Usuario"])),
					Cliente = ((sqlDataReader["Cliente"] == DBNull.Value) ? null : ((string)sqlDataReader["Cliente"])),
					NombreBanco = ((sqlDataReader["NombreBanco"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreBanco"])),
					EstadoCumplimiento = ((sqlDataReader["EstadoCumplimiento"] == DBNull.Value) ? null : ((string)sqlDataReader["EstadoCumplimiento"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// All joined records in one status, including the client, bank, state and compliance
		/// names.
		/// </summary>
		public List<DatosSAPLargeModel> GetCustomByStatus(int IdEstado)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPCustomByStatus", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// IdEstado is a plain int, so a status must always be given. There is no form of this
			// call that spans every status.
			sqlCommand.Parameters.AddWithValue("@IdEstado", IdEstado);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPLargeModel> list = new List<DatosSAPLargeModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPLargeModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"])),
					IdCliente = (int)sqlDataReader["IdCliente"],
					NombreEstado = ((sqlDataReader["NombreEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreEstado"])),
					ClaseEstado = ((sqlDataReader["ClaseEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["ClaseEstado"])),
					Usuario = ((sqlDataReader["Usuario"] == DBNull.Value) ? null : ((string)sqlDataReader["Usuario"])),
					Cliente = ((sqlDataReader["Cliente"] == DBNull.Value) ? null : ((string)sqlDataReader["Cliente"])),
					NombreBanco = ((sqlDataReader["NombreBanco"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreBanco"])),
					EstadoCumplimiento = ((sqlDataReader["EstadoCumplimiento"] == DBNull.Value) ? null : ((string)sqlDataReader["EstadoCumplimiento"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// All joined records in one compliance state. The same column rules apply as for
		/// GetCustomByStatus.
		/// </summary>
		public List<DatosSAPLargeModel> GetCustomByStatusCompliance(int IdEstadoCumplimiento)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPCustomByStatusCompliance", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// IdEstadoCumplimiento is required here. GetCustomForCompliance takes it as int? for
			// callers that need the compliance state to be optional.
			sqlCommand.Parameters.AddWithValue("@IdEstadoCumplimiento", IdEstadoCumplimiento);
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			List<DatosSAPLargeModel> list = new List<DatosSAPLargeModel>();
			while (sqlDataReader.Read())
			{
				list.Add(new DatosSAPLargeModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = ((sqlDataReader["NumeroCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuenta"])),
					TipoCuenta = ((sqlDataReader["TipoCuenta"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuenta"])),
					BancoReceptor = ((sqlDataReader["BancoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["BancoReceptor"])),
					TipoCuentaReceptor = ((sqlDataReader["TipoCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["TipoCuentaReceptor"])),
					NumeroCuentaReceptor = ((sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["NumeroCuentaReceptor"])),
					IdentificacionReceptor = ((sqlDataReader["IdentificacionReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["IdentificacionReceptor"])),
					NombreDestinatario = ((sqlDataReader["NombreDestinatario"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreDestinatario"])),
					Descripcion = ((sqlDataReader["Descripcion"] == DBNull.Value) ? null : ((string)sqlDataReader["Descripcion"])),
					Valor = ((sqlDataReader["Valor"] == DBNull.Value) ? null : ((string)sqlDataReader["Valor"])),
					CorreoElectronico = ((sqlDataReader["CorreoElectronico"] == DBNull.Value) ? null : ((string)sqlDataReader["CorreoElectronico"])),
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = ((sqlDataReader["Estado"] == DBNull.Value) ? null : (bool?)sqlDataReader["Estado"]),
					FechaRegistro = ((sqlDataReader["FechaRegistro"] == DBNull.Value) ? null : (DateTime?)sqlDataReader["FechaRegistro"]),
					IdUsuarioSistema = ((sqlDataReader["IdUsuarioSistema"] == DBNull.Value) ? null : (int?)sqlDataReader["IdUsuarioSistema"]),
					CausalRechazo = ((sqlDataReader["CausalRechazo"] == DBNull.Value) ? null : ((string)sqlDataReader["CausalRechazo"])),
					Observacion = ((sqlDataReader["Observacion"] == DBNull.Value) ? null : ((string)sqlDataReader["Observacion"])),
					IdConsultaLaft = ((sqlDataReader["IdConsultaLaft"] == DBNull.Value) ? null : (int?)sqlDataReader["IdConsultaLaft"]),
					Referencia = ((sqlDataReader["Referencia"] == DBNull.Value) ? null : ((string)sqlDataReader["Referencia"])),
					IdEstadoCumplimiento = ((sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value) ? null : (int?)sqlDataReader["IdEstadoCumplimiento"]),
					DocTipoReceptor = ((sqlDataReader["DocTipoReceptor"] == DBNull.Value) ? null : ((string)sqlDataReader["DocTipoReceptor"])),
					IdCliente = (int)sqlDataReader["IdCliente"],
					NombreEstado = ((sqlDataReader["NombreEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreEstado"])),
					ClaseEstado = ((sqlDataReader["ClaseEstado"] == DBNull.Value) ? null : ((string)sqlDataReader["ClaseEstado"])),
					Usuario = ((sqlDataReader["Usuario"] == DBNull.Value) ? null : ((string)sqlDataReader["Usuario"])),
					Cliente = ((sqlDataReader["Cliente"] == DBNull.Value) ? null : ((string)sqlDataReader["Cliente"])),
					NombreBanco = ((sqlDataReader["NombreBanco"] == DBNull.Value) ? null : ((string)sqlDataReader["NombreBanco"])),
					EstadoCumplimiento = ((sqlDataReader["EstadoCumplimiento"] == DBNull.Value) ? null : ((string)sqlDataReader["EstadoCumplimiento"]))
				});
			}
			sqlConnection.Close();
			return list;
		}

		/// <summary>
		/// Loads compliance records that match the optional filters. It first checks the match
		/// count and refuses when more than 1000 rows would come back. Each null filter is passed
		/// as described at its parameter below.
		/// </summary>
		public List<DatosSAPLargeModel> GetCustomForCompliance(int? IdEstadoCumplimiento, DateTime? FechaIni, DateTime? FechaFin, int? IdCliente, string tipoDocumento, string numDocumento, string Nombres)
		{
			// Limitar perfil: evitar cargas masivas
			int total = CountCustomForCompliance(IdEstadoCumplimiento, FechaIni, FechaFin, IdCliente, tipoDocumento, numDocumento, Nombres);
			// Exactly 1000 matching rows still load, and 1001 throws. The count comes from a
			// separate call on its own connection. Rows written between that call and the data
			// query below are returned without having been counted.
			if (total > 1000)
			{
				// This is a plain Exception carrying the count in its message. A caller that wants
				// to show this message apart from other failures has to catch Exception.
				throw new Exception($"La consulta solicita demasiados registros ({total}). Ajusta los filtros.");
			}
			// 1️⃣ Definir la conexión
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);

			// 2️⃣ Abrir la conexión
			sqlConnection.Open();

			// 3️⃣ Definir el comando SQL
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPCustomForCompliance", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;

			// 4️⃣ Pasar los parámetros opcionales
			sqlCommand.Parameters.AddWithValue("@IdEstadoCumplimiento", IdEstadoCumplimiento);
			// Only the date part is sent, as text. A value of 23:59 on some day becomes that day's
			// "yyyy-MM-dd", so the time of day never narrows the range. A null date is passed as
			// plain null and leaves the parameter unset.
			sqlCommand.Parameters.AddWithValue("@FechaIni", FechaIni.HasValue ? FechaIni.Value.ToString("yyyy-MM-dd") : null);
			sqlCommand.Parameters.AddWithValue("@FechaFin", FechaFin.HasValue ? FechaFin.Value.ToString("yyyy-MM-dd") : null);
			// IdCliente uses ?? DBNull.Value, so a missing client arrives as SQL NULL. A missing
			// IdEstadoCumplimiento or date above is a plain null and leaves its parameter unset.
			// The two kinds of absence differ only where the procedure's defaults are not NULL.
			sqlCommand.Parameters.AddWithValue("@IdCliente", (object)IdCliente ?? DBNull.Value);
			// A null string filter becomes DBNull.Value and reaches the procedure as SQL NULL. Any
			// other value, whitespace included, is sent as given.
			sqlCommand.Parameters.AddWithValue("@TipoDoc", tipoDocumento ?? (object)DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@NumDocumento", numDocumento ?? (object)DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@Nombres", Nombres ?? (object)DBNull.Value);

			// 5️⃣ Ejecutar la consulta
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

			// 6️⃣ Crear la lista para guardar los resultados
			List<DatosSAPLargeModel> datosList = new List<DatosSAPLargeModel>();

			// 7️⃣ Leer los resultados y mapearlos a la clase DatosSAPLargeModel
			while (sqlDataReader.Read())
			{
				// Unlike the other DatosSAPLargeModel mappings, this one also reads
				// CausalInternaRechazo. PA_SEL_DatosSAPCustomForCompliance must therefore return
				// that column, or the reader indexer throws on the first row.
				datosList.Add(new DatosSAPLargeModel
				{
					Id = (int)sqlDataReader["Id"],
					IdOrdenDispersion = (int)sqlDataReader["IdOrdenDispersion"],
					NumeroCuenta = sqlDataReader["NumeroCuenta"] == DBNull.Value ? null : (string)sqlDataReader["NumeroCuenta"],
					TipoCuenta = sqlDataReader["TipoCuenta"] == DBNull.Value ? null : (string)sqlDataReader["TipoCuenta"],
					BancoReceptor = sqlDataReader["BancoReceptor"] == DBNull.Value ? null : (string)sqlDataReader["BancoReceptor"],
					TipoCuentaReceptor = sqlDataReader["TipoCuentaReceptor"] == DBNull.Value ? null : (string)sqlDataReader["TipoCuentaReceptor"],
					NumeroCuentaReceptor = sqlDataReader["NumeroCuentaReceptor"] == DBNull.Value ? null : (string)sqlDataReader["NumeroCuentaReceptor"],
					IdentificacionReceptor = sqlDataReader["IdentificacionReceptor"] == DBNull.Value ? null : (string)sqlDataReader["IdentificacionReceptor"],
					NombreDestinatario = sqlDataReader["NombreDestinatario"] == DBNull.Value ? null : (string)sqlDataReader["NombreDestinatario"],
					Descripcion = sqlDataReader["Descripcion"] == DBNull.Value ? null : (string)sqlDataReader["Descripcion"],
					Valor = sqlDataReader["Valor"] == DBNull.Value ? null : (string)sqlDataReader["Valor"],
					CorreoElectronico = sqlDataReader["CorreoElectronico"] == DBNull.Value ? null : (string)sqlDataReader["CorreoElectronico"],
					IdEstado = (int)sqlDataReader["IdEstado"],
					Estado = sqlDataReader["Estado"] == DBNull.Value ? null : (bool?)sqlDataReader["Estado"],
					FechaRegistro = sqlDataReader["FechaRegistro"] == DBNull.Value ? null : (DateTime?)sqlDataReader["FechaRegistro"],
					IdUsuarioSistema = sqlDataReader["IdUsuarioSistema"] == DBNull.Value ? null : (int?)sqlDataReader["IdUsuarioSistema"],
					CausalRechazo = sqlDataReader["CausalRechazo"] == DBNull.Value ? null : (string)sqlDataReader["CausalRechazo"],
					Observacion = sqlDataReader["Observacion"] == DBNull.Value ? null : (string)sqlDataReader["Observacion"],
					IdConsultaLaft = sqlDataReader["IdConsultaLaft"] == DBNull.Value ? null : (int?)sqlDataReader["IdConsultaLaft"],
					Referencia = sqlDataReader["Referencia"] == DBNull.Value ? null : (string)sqlDataReader["Referencia"],
					IdEstadoCumplimiento = sqlDataReader["IdEstadoCumplimiento"] == DBNull.Value ? null : (int?)sqlDataReader["IdEstadoCumplimiento"],
					DocTipoReceptor = sqlDataReader["DocTipoReceptor"] == DBNull.Value ? null : (string)sqlDataReader["DocTipoReceptor"],
					IdCliente = (int)sqlDataReader["IdCliente"],
					NombreEstado = sqlDataReader["NombreEstado"] == DBNull.Value ? null : (string)sqlDataReader["NombreEstado"],
					ClaseEstado = sqlDataReader["ClaseEstado"] == DBNull.Value ? null : (string)sqlDataReader["ClaseEstado"],
					Usuario = sqlDataReader["Usuario"] == DBNull.Value ? null : (string)sqlDataReader["Usuario"],
					Cliente = sqlDataReader["Cliente"] == DBNull.Value ? null : (string)sqlDataReader["Cliente"],
					NombreBanco = sqlDataReader["NombreBanco"] == DBNull.Value ? null : (string)sqlDataReader["NombreBanco"],
					EstadoCumplimiento = sqlDataReader["EstadoCumplimiento"] == DBNull.Value ? null : (string)sqlDataReader["EstadoCumplimiento"],
					CausalInternaRechazo = sqlDataReader["CausalInternaRechazo"] == DBNull.Value ? null : (string)sqlDataReader["CausalInternaRechazo"]
				});
			}

			// 8️⃣ Cerrar la conexión
			sqlConnection.Close();

			// 9️⃣ Retornar la lista
			return datosList;
		}
		private int CountCustomForCompliance(int? IdEstadoCumplimiento, DateTime? FechaIni, DateTime? FechaFin, int? IdCliente, string tipoDocumento, string numDocumento, string Nombres)
		{
			Conexion conexion = new Conexion(TipoConexiones.DB_CASH_OUT_RENVELIO);
			using SqlConnection sqlConnection = new SqlConnection(conexion.CadenaConexion);
			sqlConnection.Open();
			SqlCommand sqlCommand = new SqlCommand("dbo.PA_SEL_DatosSAPCustomForCompliance", sqlConnection);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// As in the data call, a null IdEstadoCumplimiento boxes to a plain null and leaves
			// the parameter unset, while null client and text filters below go out as SQL NULL.
			// Both calls build this same mix, so the count and the rows see the same inputs.
			sqlCommand.Parameters.AddWithValue("@IdEstadoCumplimiento", IdEstadoCumplimiento);
			sqlCommand.Parameters.AddWithValue("@FechaIni", FechaIni.HasValue ? FechaIni.Value.ToString("yyyy-MM-dd") : null);
			sqlCommand.Parameters.AddWithValue("@FechaFin", FechaFin.HasValue ? FechaFin.Value.ToString("yyyy-MM-dd") : null);
			sqlCommand.Parameters.AddWithValue("@IdCliente", (object)IdCliente ?? DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@TipoDoc", tipoDocumento ?? (object)DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@NumDocumento", numDocumento ?? (object)DBNull.Value);
			sqlCommand.Parameters.AddWithValue("@Nombres", Nombres ?? (object)DBNull.Value);
			// Parámetro adicional para conteo
			sqlCommand.Parameters.AddWithValue("@Contar", "S");
			// Returns 0 when the procedure yields no rows, and the last row's value when it yields
			// several. "Cantidad" must come back as a SQL int, since a bigint fails the unboxing
			// cast.
			SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
			// The data call in GetCustomForCompliance does not send @Contar, so the procedure uses
			// its own default there. Here "S" is sent, and the loop reads a Cantidad column
			// instead of record columns.
			int count = 0;
			while (sqlDataReader.Read())
			{
				count = (int)sqlDataReader["Cantidad"];
			}
			sqlConnection.Close();
			// A count of 0 passes the limit check in GetCustomForCompliance. The data query then
			// still runs and returns an empty list, so a search with no matches costs two round
			// trips to the server.
			return count;
		}
	}
}
