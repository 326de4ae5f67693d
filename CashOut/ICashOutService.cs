/*
 * Declares the JSON web contract for orders of dispersion, their SAP-data rows, clients and client
 * movements, banks, states, notifications, system users and order consumptions, with one region
 * per entity. Each operation's WebInvoke fixes its HTTP verb. Most reads use a UriTemplate whose
 * query variables bind to the parameters by name. POST operations without a template are served at
 * their method name and take one argument as the JSON body. Most operations also list role names
 * in AuthorizeRole, and a few carry AllowAnonymous. Those attributes, like the contract-level one,
 * come from CashOut.Behaviours, and what they enforce is set by their own code.
 */
using CashOut.Behaviours;
using CashOut.Model;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CashOut
{
    /// <summary>
    /// Attached at contract level, so the behavior it installs covers every operation below,
    /// including those marked AllowAnonymous and those that declare no role list.
    /// </summary>
    [MyContractBehaviorAttribute]
    [ServiceContract]
    public interface ICashOutService
    {
        #region Bancos
        /// <summary>
        /// With no UriTemplate the POST is served at the path CreateBanco. Under the default Bare
        /// body style the request body is the BancosModel JSON itself, not an object with a banco
        /// member. The returned model is serialized back as JSON.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        BancosModel CreateBanco(BancosModel banco);

        /// <summary>
        /// A void return gives a response with no body, so a caller that needs the stored values
        /// has to read them again, for example through GetBancoById.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateBanco(BancosModel banco);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllBancos")]
        List<BancosModel> GetAllBancos();

        /// <summary>
        /// Id is taken from the query string and converted to int before the call, so a non-numeric
        /// value such as Id=abc fails binding and the operation is not invoked.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetBancoById?Id={Id}")]
        BancosModel GetBancoById(int Id);

        /// <summary>
        /// Codigo is passed through as text with no conversion, so the caller must URL-encode
        /// characters such as &amp; or +.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetBancoByCodigo?Codigo={Codigo}")]
        BancosModel GetBancoByCodigo(string Codigo);
        #endregion

        #region Clientes
        /// <summary>
        /// Attribute order differs from the other create operations but has no effect. The body is
        /// the bare ClientesModel JSON, handled as in CreateBanco.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        [AuthorizeRole(new[] { "Administrador" })]
        ClientesModel CreateCliente(ClientesModel cliente);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateCliente(ClientesModel cliente);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Juridica" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllClientes")]
        List<ClientesModel> GetAllClientes();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetClienteById?Id={Id}")]
        ClientesModel GetClienteById(int Id);

        /// <summary>
        /// Takes no parameter, unlike GetClienteById, so the URL does not select which client is
        /// summarised.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetResumenCliente")]
        ClientesModel GetResumenCliente();
        #endregion

        #region ClienteMovimientos
        /// <summary>
        /// Creates and updates of client movements follow the same Bare-body POST pattern as banks,
        /// and only "Administrador" is listed for them.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        ClientesMovimientosModel CreateClientesMovimiento(ClientesMovimientosModel clienteMovimiento);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateClientesMovimiento(ClientesMovimientosModel clienteMovimiento);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllClientesMovimientos")]
        List<ClientesMovimientosModel> GetAllClientesMovimientos();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetClientesMovimientoById?Id={Id}")]
        ClientesMovimientosModel GetClientesMovimientoById(int Id);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetClientesMovimientoByIdCliente?IdCliente={IdCliente}")]
        List<ClientesMovimientosModel> GetClientesMovimientoByIdCliente(int IdCliente);

        /// <summary>
        /// IdCliente is converted to int, but FechaIni and FechaFin arrive as raw strings with no
        /// date conversion at binding. Their accepted format is therefore whatever the implementing
        /// class parses. Example:
        /// GetClientesMovimientoByIdClienteAndDates?IdCliente=7&amp;FechaIni=...&amp;FechaFin=...
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetClientesMovimientoByIdClienteAndDates?IdCliente={IdCliente}&FechaIni={FechaIni}&FechaFin={FechaFin}")]
        List<ClientesMovimientosModel> GetClientesMovimientoByIdClienteAndDates(int IdCliente, string FechaIni, string FechaFin);
        #endregion

        #region DatosSAPs

        /// <summary>
        /// Writes of SAP-data rows list four roles, a wider set than the catalogue entities, whose
        /// writes are "Administrador" only.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador", "Operador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        DatosSAPModel CreateDatosSAP(DatosSAPModel datosSAP);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador", "Operador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateDatosSAP(DatosSAPModel datosSAP);

        /// <summary>
        /// Takes the DatosSAPCustomModel shape rather than DatosSAPModel and declares no role list.
        /// Its bool result reaches the caller as a JSON true or false.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        bool ActualizarEstadoDS(DatosSAPCustomModel datosSAPCustom);

        /// <summary>
        /// The Wrapped body style means the request must be a JSON object naming the parameter,
        /// such as {"Id": 42}. A bare 42 in the body would not bind to Id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Wrapped)]
        void DeleteDatosSAP(int Id);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllDatosSAPs")]
        List<DatosSAPModel> GetAllDatosSAPs();

        /// <summary>
        /// Both dates are plain strings, as in GetClientesMovimientoByIdClienteAndDates, so parsing
        /// and range checks happen after binding.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPDateRange?FechaIni={FechaIni}&FechaFin={FechaFin}")]
        List<DatosSAPModel> GetDatosSAPDateRange(string FechaIni, string FechaFin);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPById?Id={Id}")]
        DatosSAPModel GetDatosSAPById(int Id);

        /// <summary>
        /// IdOrden selects every SAP-data row of one order, so the result is a list even though a
        /// single id is given.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPByIdOrden?IdOrden={IdOrden}")]
        List<DatosSAPModel> GetDatosSAPByIdOrden(int IdOrden);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPByIdEstado?IdEstado={IdEstado}")]
        List<DatosSAPModel> GetDatosSAPByIdEstado(int IdEstado);

        /// <summary>
        /// EsFinal and EsError bind as booleans, so the query must carry values such as
        /// EsFinal=true&amp;EsError=false. The two date strings are passed through unconverted.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPByTipoEstado?EsFinal={EsFinal}&EsError={EsError}&FechaIni={FechaIni}&FechaFin={FechaFin}")]
        List<DatosSAPModel> GetDatosSAPByTipoEstado(bool EsFinal, bool EsError, string FechaIni, string FechaFin);

        /// <summary>
        /// The template path GetDatosSAPCustomByDatesAndClient differs from the method name, and
        /// clients must call the template path. The result uses the larger DatosSAPLargeModel
        /// shape.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPCustomByDatesAndClient?FechaIni={FechaIni}&FechaFin={FechaFin}&IdCliente={IdCliente}")]
        List<DatosSAPLargeModel> GetCustomByDatesAndClient(string FechaIni, string FechaFin, int IdCliente);

        /// <summary>
        /// Combines the two boolean flags, the date strings and IdCliente in one query, and is
        /// again served under a path that differs from the method name.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPCustomByTypeStatusDatesAndClient?EsFinal={EsFinal}&EsError={EsError}&FechaIni={FechaIni}&FechaFin={FechaFin}&IdCliente={IdCliente}")]
        List<DatosSAPLargeModel> GetCustomByTypeStatusDatesAndClient(bool EsFinal, bool EsError, string FechaIni, string FechaFin, int IdCliente);

        /// <summary>
        /// Served at GetDatosSAPCustomByStatus and filtered by a single IdEstado, returning the
        /// large model.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPCustomByStatus?IdEstado={IdEstado}")]
        List<DatosSAPLargeModel> GetCustomByStatus(int IdEstado);

        /// <summary>
        /// Filters by IdEstadoCumplimiento, a separate id from IdEstado, and is served at
        /// GetDatosSAPCustomByStatusCompliance.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetDatosSAPCustomByStatusCompliance?IdEstadoCumplimiento={IdEstadoCumplimiento}")]
        List<DatosSAPLargeModel> GetCustomByStatusCompliance(int IdEstadoCumplimiento);

        /// <summary>
        /// Returns one ResumenOrdenModel for the order rather than a list of rows.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetResumenOrden?IdOrden={IdOrden}")]
        ResumenOrdenModel GetResumenOrden(int IdOrden);

        /// <summary>
        /// The default JSON serializer writes a dictionary as an array of {"Key":...,"Value":...}
        /// objects, with each DateTime key in the "\/Date(milliseconds)\/" form. A two-day result
        /// is therefore a two-element array, not a JSON object keyed by date.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetCountDatosSapLastMonth?IdCliente={IdCliente}")]
        Dictionary<System.DateTime, int> GetCountDatosSapLastMonth(int IdCliente);

        /// <summary>
        /// The string result is written as a JSON string literal, so quotes and line breaks in the
        /// text arrive escaped.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPByOrden?IdOrden={IdOrden}")]
        string GetArchivoDatosSAPByOrden(int IdOrden);

        /// <summary>
        /// With JSON response format the byte array is serialized as a JSON array of numbers from 0
        /// to 255, one per byte. A 3-byte file becomes a three-element array, several times larger
        /// than the binary.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPByOrdenExcel?IdOrden={IdOrden}")]
        byte[] GetArchivoDatosSAPByOrdenExcel(int IdOrden);

        /// <summary>
        /// Takes no parameter and returns its workbook as a JSON number array, like
        /// GetArchivoDatosSAPByOrdenExcel.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPPendientesExcel")]
        byte[] GetArchivoDatosSAPPendientesExcel();

        /// <summary>
        /// Same parameterless export and encoding as GetArchivoDatosSAPPendientesExcel, under its
        /// own path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPErradosExcel")]
        byte[] GetArchivoDatosSAPErradosExcel();

        /// <summary>
        /// Parameterless export encoded the same way as the other Excel operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPTodosExcel")]
        byte[] GetArchivoDatosSAPTodosExcel();

        /// <summary>
        /// Last of the four parameterless Excel exports, and it uses the same byte-array encoding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPTerminadosExcel")]
        byte[] GetArchivoDatosSAPTerminadosExcel();

        /// <summary>
        /// Returns text per order, like GetArchivoDatosSAPByOrden, but is served at its own path
        /// GetArchivoDatosSAPAllByOrden.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetArchivoDatosSAPAllByOrden?IdOrden={IdOrden}")]
        string GetArchivoDatosSAPAllByOrden(int IdOrden);
        
        /// <summary>
        /// The CargaOperacion upload is the bare JSON body, and the int result is written as a JSON
        /// number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        int SetArchivoDatosSAPByOrden(CargaOperacion archivo);

        /// <summary>
        /// Accepts the same CargaOperacion shape as SetArchivoDatosSAPByOrden under a separate
        /// path, and also returns an int.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        int SetArchivoExcelDatosSAPByOrden(CargaOperacion archivo);

        /// <summary>
        /// Takes a CargaRespuesta body instead of CargaOperacion and returns an int like the other
        /// uploads.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        int SetArchivoRespuestaBanco(CargaRespuesta cargaRespuesta);

        #endregion

        #region Dispersion
        /// <summary>
        /// Marked AllowAnonymous. WrappedRequest means the body is an object keyed by the exact
        /// parameter name, such as {"idTransaccionTormeria": 15}, while the int response stays
        /// bare, for example 3.
        /// </summary>
        [OperationContract]
        [AllowAnonymous]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        int CrearDispersionDesdeTransaccionTormeria(int idTransaccionTormeria);

        /// <summary>
        /// Same anonymous wrapped-request shape as the operation above, so the body must be
        /// {"idTransaccion": n} with that exact member name.
        /// </summary>
        [OperationContract]
        [AllowAnonymous]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        int CrearDispersionDesdeDalvoVel(int idTransaccion);
        #endregion

        #region Estados
        /// <summary>
        /// Creating and updating states is limited to "Administrador", and the body is the bare
        /// EstadosModel.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        EstadosModel CreateEstado(EstadosModel estado);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateEstado(EstadosModel estado);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllEstados")]
        List<EstadosModel> GetAllEstados();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetEstadoById?Id={Id}")]
        EstadosModel GetEstadoById(int Id);

        /// <summary>
        /// Tipo is taken as free text from the query and is not converted.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetEstadosByTipo?Tipo={Tipo}")]
        List<EstadosModel> GetEstadosByTipo(string Tipo);
        #endregion

        #region Notificaciones
        /// <summary>
        /// None of the notification operations carries AuthorizeRole or AllowAnonymous, so only the
        /// contract-level attribute applies to them.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        NotificacionesModel CreateNotificaciones(NotificacionesModel notificacion);

        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateNotificaciones(NotificacionesModel notificacion);

        /// <summary>
        /// The method name NotificacionesGetAll differs from its template path
        /// GetAllNotificaciones, and callers use the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllNotificaciones")]
        List<NotificacionesModel> NotificacionesGetAll();

        /// <summary>
        /// Id is a long here, unlike the int ids elsewhere, so values above 2147483647 bind without
        /// overflow.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetNotificacionesById?Id={Id}")]
        NotificacionesModel GetNotificacionesById(long Id);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetNotificacionesByClientes?ClientId={ClientId}")]
        List<NotificacionesModel> GetNotificacionesByClientes(int ClientId);

        /// <summary>
        /// Returns the unread count for ClientId as a bare JSON number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUnreadCount?ClientId={ClientId}")]
        int GetUnreadCount(int ClientId);

        /// <summary>
        /// This is the only PUT in the contract. Its one input is ClientId in the query string, so
        /// no body is read, and a JSON true or false is returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", ResponseFormat = WebMessageFormat.Json, UriTemplate = "SetReadAllByClient?ClientId={ClientId}")]
        bool SetReadAllByClient(int ClientId);
        #endregion

        #region OrdenDispersion
        /// <summary>
        /// Create and update of orders of dispersion list four roles, the same set as SAP-data
        /// writes.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador", "Operador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        OrdenDispersionModel CreateOrdenDispersion(OrdenDispersionModel ordenDispersion);

        /// <summary>
        /// Takes and returns the OrdenDispersionExtent shape instead of OrdenDispersionModel.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador", "Operador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        OrdenDispersionExtent CreateOrdenDispersionWithCash(OrdenDispersionExtent ordenDispersion);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador", "Operador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateOrdenDispersion(OrdenDispersionModel ordenDispersion);

        /// <summary>
        /// WrappedRequest means the body is {"IdOrdenDispersion": 9}. Closing lists three roles and
        /// leaves out "Operador", which may create and update orders.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador", "Aprobador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        bool CerrarOrdenDispersion(int IdOrdenDispersion);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllOrdenDispersiones")]
        List<OrdenDispersionModel> GetAllOrdenDispersiones();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetOrdenDispersionById?Id={Id}")]
        OrdenDispersionModel GetOrdenDispersionById(int Id);

        /// <summary>
        /// Same id lookup as GetOrdenDispersionById, but it returns the OrdenDispersionExtent
        /// shape.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetOrdenDispersionExtById?Id={Id}")]
        OrdenDispersionExtent GetOrdenDispersionExtById(int Id);

        /// <summary>
        /// Looks up by the Referencia string instead of by id and returns the extended shape.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetOrdenDispersionByReferencia?Referencia={Referencia}")]
        OrdenDispersionExtent GetOrdenDispersionByReferencia(string Referencia);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetOrdenDispersionByIdCliente?IdCliente={IdCliente}")]
        List<OrdenDispersionModel> GetOrdenDispersionByIdCliente(int IdCliente);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetOrdenDispersionByIdEstado?IdEstado={IdEstado}")]
        List<OrdenDispersionModel> GetOrdenDispersionByIdEstado(int IdEstado);
        #endregion

        #region UsuarioSistema
        /// <summary>
        /// Creating and updating system users lists "Administrador" and "Coordinador", while
        /// listing every user is limited to "Administrador".
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        UsuarioSistemaModel CreateUsuarioSistema(UsuarioSistemaModel usuarioSistema);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador", "Coordinador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateUsuarioSistema(UsuarioSistemaModel usuarioSistema);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllUsuarioSistema")]
        List<UsuarioSistemaModel> GetAllUsuarioSistema();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsuarioSistemaByIdClient?IdCliente={IdCliente}")]
        List<UsuarioSistemaModel> GetUsuarioSistemaByIdClient(int IdCliente);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsuarioAdministradores")]
        List<UsuarioSistemaModel> GetUsuarioAdministradores();

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsuarioSistemaById?Id={Id}")]
        UsuarioSistemaModel GetUsuarioSistemaById(int Id);

        /// <summary>
        /// Token and Username are plain query strings, so reserved URL characters in them must be
        /// percent-encoded by the caller.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsuarioSistemaByToken?Token={Token}")]
        UsuarioSistemaModel GetUsuarioSistemaByToken(string Token);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetUsuarioSistemaByUsername?Username={Username}")]
        UsuarioSistemaModel GetUsuarioSistemaByUsername(string Username);

        /// <summary>
        /// UserName comes from the query string. PassWord is the only parameter missing from the
        /// template, and under the Bare body style it is read from the request body as a JSON
        /// string literal. Example: POST Login?UserName=u1 with a body such as "\"...\"".
        /// </summary>
        [OperationContract]
        [AllowAnonymous]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "Login?UserName={UserName}")]
        UsuarioSistemaModel Login(string UserName, string PassWord);

        [OperationContract]
        [AuthorizeRole(new[] { "Todos" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void ForgotPassUsuarioSistema(UsuarioSistemaModel usuarioSistema);
        #endregion

        #region ConsumosOrdenes
        /// <summary>
        /// Every consumption operation in this region lists only "Administrador".
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        ConsumosOrdenesModel CreateConsumosOrdenes(ConsumosOrdenesModel consumoOrden);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void UpdateConsumosOrdenes(ConsumosOrdenesModel consumoOrden);

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetAllConsumosOrdenes")]
        List<ConsumosOrdenesModel> ConsumosOrdenesGetAll();

        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetConsumosOrdenesById?Id={Id}")]
        ConsumosOrdenesModel GetConsumosOrdenesById(int Id);

        /// <summary>
        /// Returns every consumption recorded for one order of dispersion, as a list.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "GetConsumosOrdenesByOrdenDispersion?IdOrdenDispersion={IdOrdenDispersion}")]
        List<ConsumosOrdenesModel> GetConsumosOrdenesByOrdenDispersion(int IdOrdenDispersion);

        /// <summary>
        /// Marked AllowAnonymous. It takes a RespuestaPago body and returns the
        /// ClientesMovimientosModel produced from it.
        /// </summary>
        [OperationContract]
        [AllowAnonymous]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        ClientesMovimientosModel ReibirRecargaMerchant(RespuestaPago pago);

        /// <summary>
        /// Same anonymous pattern as ReibirRecargaMerchant, but the body is the RespuestaPagoLink
        /// shape.
        /// </summary>
        [OperationContract]
        [AllowAnonymous]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        ClientesMovimientosModel ReibirRecargaMerchantLink(RespuestaPagoLink pago);

        /// <summary>
        /// Although it is a GET, it runs the operation for IdOrden and returns a JSON true or
        /// false.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "SendEmailCierre?IdOrden={IdOrden}")]
        bool SendEmailCierre(int IdOrden);

        /// <summary>
        /// A GET with a void result, so the caller receives no body and no value to check.
        /// </summary>
        [OperationContract]
        [AuthorizeRole(new[] { "Administrador" })]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "ConsumirWebHookCliente?IdOrdenDispersion={IdOrdenDispersion}")]
        void ConsumirWebHookCliente(int IdOrdenDispersion);

        #endregion
    }
}
