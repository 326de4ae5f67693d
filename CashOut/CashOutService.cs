/*
 * Exposes the CashOut service operations, most of which create a business-layer object per call
 * and return its result unchanged. Several operations find the caller from the request token
 * through TokenValidationHandler and UsuarioSistemaBusiness.GetByToken, then stamp that user's Id,
 * IdCliente and the server time onto new orders and SAP rows. CreateDatosSAP requires the target
 * order to exist and be open, screens the recipient with a Sarlaft restrictive-list query and sets
 * the row's state from the outcome. The two dispersion-from-transaction operations read a gateway
 * transaction, log the merchant in from the Authorization header and check every document against
 * Compliance before writing. They then write a client movement, a pending order and one accepted
 * SAP row per transaction entry; errors reach callers as WebFaultException with an ExceptionInfo
 * code or the caught message.
 */
using CashOut.Behaviours;
using CashOut.Business;
using CashOut.Model;
using TelviVioUtils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using WcfBusSarlaftSolneNex.Cliente;
using WcfBusSarlaftSolneNex.Model;
using ExceptionInfo = CashOut.Business.ExceptionInfo;

namespace CashOut
{
    /// <summary>
    /// Keeps no fields: each operation constructs the business objects it needs and drops them when
    /// it returns, so nothing carries over between calls inside this class.
    /// </summary>
    public class CashOutService : ICashOutService
    {
        #region Bancos

        public BancosModel CreateBanco(BancosModel banco)
        {
            return new BancosBusiness().Create(banco);
        }

        public void UpdateBanco(BancosModel banco)
        {
            new BancosBusiness().Update(banco);
        }

        public List<BancosModel> GetAllBancos()
        {
            return new BancosBusiness().GetAll();
        }

        public BancosModel GetBancoById(int Id)
        {
            return new BancosBusiness().GetById(Id);
        }

        /// <summary>
        /// Looks a bank up by its Codigo string rather than by the numeric Id; the string reaches
        /// BancosBusiness unchanged, so any trimming or case handling happens there if anywhere.
        /// </summary>
        public BancosModel GetBancoByCodigo(string Codigo)
        {
            return new BancosBusiness().GetByCodigo(Codigo);
        }

        #endregion Bancos

        #region Cliente

        public ClientesModel CreateCliente(ClientesModel cliente)
        {
            return new ClientesBusiness().Create(cliente);
        }

        public void UpdateCliente(ClientesModel cliente)
        {
            new ClientesBusiness().Update(cliente);
        }

        public List<ClientesModel> GetAllClientes()
        {
            return new ClientesBusiness().GetAll();
        }

        public ClientesModel GetClienteById(int Id)
        {
            return new ClientesBusiness().GetById(Id);
        }

        /// <summary>
        /// Takes no client id and resolves the client from the request token instead, so a caller
        /// can only read the client linked to their own user. The boolean result of
        /// TryRetrieveToken is not checked; whatever token string it yields goes straight to
        /// GetByToken.
        /// </summary>
        public ClientesModel GetResumenCliente()
        {
            string userToken = "";
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = new UsuarioSistemaBusiness().GetByToken(userToken);
            // A user with no IdCliente falls back to 0 through GetValueOrDefault, so the lookup
            // asks for client 0 instead of throwing on the missing value.
            return new ClientesBusiness().GetById(UserLogResp.IdCliente.GetValueOrDefault(0));
        }

        #endregion Cliente

        #region ClientesMovimientos

        public ClientesMovimientosModel CreateClientesMovimiento(ClientesMovimientosModel clienteMovimiento)
        {
            return new ClientesMovimientosBusiness().Create(clienteMovimiento);
        }

        public void UpdateClientesMovimiento(ClientesMovimientosModel clienteMovimiento)
        {
            new ClientesMovimientosBusiness().Update(clienteMovimiento);
        }

        public List<ClientesMovimientosModel> GetAllClientesMovimientos()
        {
            return new ClientesMovimientosBusiness().GetAll();
        }

        public ClientesMovimientosModel GetClientesMovimientoById(int Id)
        {
            return new ClientesMovimientosBusiness().GetById(Id);
        }

        public List<ClientesMovimientosModel> GetClientesMovimientoByIdCliente(int IdCliente)
        {
            return new ClientesMovimientosBusiness().GetByClientes(IdCliente);
        }

        public List<ClientesMovimientosModel> GetClientesMovimientoByIdClienteAndDates(int IdCliente, string FechaIni, string FechaFin)
        {
            // Both dates are required. DateTime.Parse throws ArgumentNullException for null and
            // FormatException for text it cannot read, such as an empty string, and either
            // exception leaves this method unhandled.
            return new ClientesMovimientosBusiness().GetByClienteAndDates(IdCliente, DateTime.Parse(FechaIni), DateTime.Parse(FechaFin));
        }

        #endregion ClientesMovimientos

        #region Notificaciones

        public NotificacionesModel CreateNotificaciones(NotificacionesModel item)
        {
            return new NotificacionesBusiness().Create(item);
        }

        public void UpdateNotificaciones(NotificacionesModel item)
        {
            new NotificacionesBusiness().Update(item);
        }

        public List<NotificacionesModel> NotificacionesGetAll()
        {
            return new NotificacionesBusiness().GetAll();
        }

        public NotificacionesModel GetNotificacionesById(long Id)
        {
            return new NotificacionesBusiness().GetById(Id);
        }

        public List<NotificacionesModel> GetNotificacionesByClientes(int ClientId)
        {
            return new NotificacionesBusiness().GetByClientes(ClientId);
        }

        public int GetUnreadCount(int ClientId)
        {
            return new NotificacionesBusiness().GetUnreadCount(ClientId);
        }

        public bool SetReadAllByClient(int ClientId)
        {
            new NotificacionesBusiness().SetReadAllByClient(ClientId);
            // Reports true whenever SetReadAllByClient returns; a failure shows up as the
            // exception that method throws, never as false.
            return true;
        }



        #endregion Notificaciones

        #region DatosSAP

        public DatosSAPModel CreateDatosSAP(DatosSAPModel datosSAP)
        {
            string userToken = "";
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = new UsuarioSistemaBusiness().GetByToken(userToken);
            ClienteSarlaft sarlaft = new ClienteSarlaft("");
            EstadosBusiness eb = new EstadosBusiness();
            OrdenDispersionBusiness ob = new OrdenDispersionBusiness();

            // The order must exist and still be in the state named Abierta. Both checks run before
            // the Sarlaft query, so a rejected request never reaches the restrictive-list service
            // and produces no row.
            OrdenDispersionModel odm = ob.GetById(datosSAP.IdOrdenDispersion);

            if (odm == null)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("005", "La orden de dispersion enviada no existe"),
                                    HttpStatusCode.BadRequest);
            }

            // Looks up Abierta across all states, not only the Dispersion type that
            // CreateOrdenDispersion filters by; if no state has that name, FirstOrDefault returns
            // null and the Id access throws NullReferenceException.
            if (odm.IdEstado != eb.GetAll().Where(x => (x.Nombre == "Abierta")).FirstOrDefault().Id)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("006", "La orden de dispersion enviada no se encuentra abierta"),
                                    HttpStatusCode.BadRequest);
            }

            // The Sarlaft query and the state choice share one try block: any exception, from the
            // remote query or from a state lookup, sends the row to En revisión with the exception
            // text in Observacion instead of failing the request.
            try
            {
                // Matches at level EXACTA on the recipient's identification and name; idPadre 0
                // and origen CashOut are fixed for every call.
                ConsultaModel consultaResp = sarlaft.ConsultarSarlaft(new ConsultaRequest
                {
                    identificacion = datosSAP.IdentificacionReceptor,
                    idPadre = 0,
                    level = "EXACTA",
                    nombres = datosSAP.NombreDestinatario,
                    origen = "CashOut"
                });

                // Any hit holds the row for review and records the consultation Id both in
                // Observacion and in IdConsultaLaft; a query with Id 815 yields an observation
                // ending "IdConsulta = 815". Zero hits set the state named Aceptado.
                if (consultaResp.totalElements > 0)
                {
                    datosSAP.IdEstado = eb.GetAll().Where(x => x.Nombre == "En revisión").FirstOrDefault().Id;
                    datosSAP.Observacion = "La persona ingresada posee registros en listas restrctivas: IdConsulta = " + consultaResp.Id;
                    datosSAP.IdConsultaLaft = consultaResp.Id;
                }
                else
                {
                    datosSAP.IdEstado = eb.GetAll().Where(x => (x.Nombre == "Aceptado")).FirstOrDefault().Id;
                }
            }
            catch (Exception ex)
            {
                // IdConsultaLaft keeps whatever the caller sent, since no consultation Id exists
                // when the query fails.
                datosSAP.IdEstado = eb.GetAll().Where(x => x.Nombre == "En revisión").FirstOrDefault().Id;
                datosSAP.Observacion = "No fue posible consultar las listas restrictivas: " + ex.Message;
            }

            // These fields overwrite whatever the request carried, so the creating user comes from
            // the token, the registration time from the server clock, and Estado is always true on
            // a new row.
            datosSAP.IdUsuarioSistema = UserLogResp.Id;
            datosSAP.FechaRegistro = DateTime.Now;
            datosSAP.Estado = true;
            return new DatosSAPBusiness().Create(datosSAP);
        }

        /// <summary>
        /// Saves the row, then asks ValidarDatosOrden about the whole order by IdOrdenDispersion.
        /// Only when it returns true is the client webhook called for that order. Within this class
        /// the webhook runs only from here and from ConsumirWebHookCliente, never from
        /// CreateDatosSAP.
        /// </summary>
        public void UpdateDatosSAP(DatosSAPModel datosSAP)
        {
            DatosSAPBusiness datosSAPBusiness = new DatosSAPBusiness();
            datosSAPBusiness.Update(datosSAP);
            if (datosSAPBusiness.ValidarDatosOrden(datosSAP.IdOrdenDispersion))
            {
                datosSAPBusiness.ConsumirWebHookCliente(datosSAP.IdOrdenDispersion);
            }

        }

        public bool ActualizarEstadoDS(DatosSAPCustomModel item)
        {
            return new DatosSAPBusiness().ActualizarEstadoDS(item);
        }

        public void DeleteDatosSAP(int Id)
        {
            new DatosSAPBusiness().Delete(Id);
        }

        public List<DatosSAPModel> GetAllDatosSAPs()
        {
            return new DatosSAPBusiness().GetAll();
        }

        public List<DatosSAPModel> GetDatosSAPDateRange(string FechaIni, string FechaFin)
        {
            // Null or empty text becomes a null bound handed to the business layer; any other text
            // must parse with DateTime.Parse, or a FormatException escapes. Each bound is handled
            // on its own, so one can be null while the other is set.
            DateTime? dIni = string.IsNullOrEmpty(FechaIni) ? (DateTime?)null : DateTime.Parse(FechaIni);
            DateTime? dFin = string.IsNullOrEmpty(FechaFin) ? (DateTime?)null : DateTime.Parse(FechaFin);
            return new DatosSAPBusiness().GetDatosSAPDateRange(dIni, dFin);
        }

        public DatosSAPModel GetDatosSAPById(int Id)
        {
            return new DatosSAPBusiness().GetById(Id);
        }

        public List<DatosSAPModel> GetDatosSAPByIdOrden(int IdOrden)
        {
            return new DatosSAPBusiness().GetByOrdenDispersion(IdOrden);
        }

        public List<DatosSAPModel> GetDatosSAPByIdEstado(int IdEstado)
        {
            return new DatosSAPBusiness().GetByEstados(IdEstado);
        }

        public List<DatosSAPModel> GetDatosSAPByTipoEstado(bool EsFinal, bool EsError, string FechaIni, string FechaFin)
        {
            // Same null-for-empty date handling as GetDatosSAPDateRange, combined with the EsFinal
            // and EsError flags passed through unchanged.
            DateTime? dIni = string.IsNullOrEmpty(FechaIni) ? (DateTime?)null : DateTime.Parse(FechaIni);
            DateTime? dFin = string.IsNullOrEmpty(FechaFin) ? (DateTime?)null : DateTime.Parse(FechaFin);
            return new DatosSAPBusiness().GetByTipoEstado(EsFinal, EsError, dIni, dFin);
        }

        public List<DatosSAPLargeModel> GetCustomByDatesAndClient(string FechaIni, string FechaFin, int IdCliente)
        {
            var datosSAPBusiness = new DatosSAPBusiness();

            // Unlike the range queries above, both dates are mandatory here: empty or null text
            // throws from DateTime.Parse.
            var FechaFinDate = DateTime.Parse(FechaFin);
            var FechaIniDate = DateTime.Parse(FechaIni);

            // IdCliente 0 becomes null before the business call, so 0 cannot be used to ask for a
            // client whose Id is 0.
            int? IdClienteInt = IdCliente != 0 ? IdCliente : (int?)null;

            return datosSAPBusiness.GetCustomByDatesAndClient(FechaIniDate, FechaFinDate, IdClienteInt);
        }

        public List<DatosSAPLargeModel> GetCustomByTypeStatusDatesAndClient(bool EsFinal, bool EsError, string FechaIni, string FechaFin, int IdCliente)
        {
            var datosSAPBusiness = new DatosSAPBusiness();





            // Same mandatory dates and IdCliente-0-to-null rule as GetCustomByDatesAndClient, with
            // the EsFinal and EsError flags added.
            var FechaIniDate = DateTime.Parse(FechaIni);
            var FechaFinDate = DateTime.Parse(FechaFin);

            int? IdClienteInt = IdCliente != 0 ? IdCliente : (int?)null;


            return datosSAPBusiness.GetCustomByTypeStatusDatesAndClient(EsFinal, EsError, FechaIniDate, FechaFinDate, IdClienteInt);
        }

        public List<DatosSAPLargeModel> GetCustomByStatus(int IdEstado)
        {
            return new DatosSAPBusiness().GetCustomByStatus(IdEstado);
        }

        public List<DatosSAPLargeModel> GetCustomByStatusCompliance(int IdEstadoCumplimiento)
        {
            return new DatosSAPBusiness().GetCustomByStatusCompliance(IdEstadoCumplimiento);
        }

        public ResumenOrdenModel GetResumenOrden(int IdOrden)
        {
            try
            {
                // Builds the summary from four lookups: the order, its client, its state and all
                // of its SAP rows. The whole body is inside the try, so any failure in these
                // lookups becomes the fault below.
                ResumenOrdenModel modelo = new ResumenOrdenModel();
                OrdenDispersionModel orden = new OrdenDispersionBusiness().GetById(IdOrden);
                ClientesModel cliente = new ClientesBusiness().GetById(orden.IdCliente.Value);
                EstadosModel estado = new EstadosBusiness().GetById(orden.IdEstado);
                List<DatosSAPModel> detallesOrden = new DatosSAPBusiness().GetByOrdenDispersion(IdOrden);

                modelo.IdOrden = IdOrden;
                modelo.Estado = estado.Nombre;
                // Rows with IdEstado 7 count into TotalCorrectos and ValorDispersado, every other
                // row into TotalIncorrectos and ValorSinDispersar, so the two counts always add up
                // to TotalRegistros. An order without rows yields zero for every count and sum.
                modelo.TotalCorrectos = detallesOrden.Where(e => e.IdEstado == 7).Count();
                modelo.TotalIncorrectos = detallesOrden.Where(e => e.IdEstado != 7).Count();
                modelo.TotalRegistros = detallesOrden.Count();
                // Valor is stored as text, so each amount is trimmed and parsed to decimal before
                // summing; Convert.ToInt64 then rounds the total to the nearest integer, ties to
                // even. Rows valued "0000000012500.0" and "000000000300.5" sum to 12800.5 and
                // become 12800.
                modelo.ValorDispersado = Convert.ToInt64(detallesOrden.Where(e => e.IdEstado == 7).Sum(x => decimal.Parse(x.Valor.Trim())));
                modelo.ValorSinDispersar = Convert.ToInt64(detallesOrden.Where(e => e.IdEstado != 7).Sum(x => decimal.Parse(x.Valor.Trim())));
                // TotalFondosComercio is the client's current Saldo, not a figure derived from
                // this order; a null Saldo throws InvalidOperationException from .Value.
                modelo.TotalFondosComercio = cliente.Saldo.Value;

                return modelo;
            }
            catch (Exception e)
            {
                // A missing order, client or state, a null Saldo or a Valor that does not parse
                // all end here as a 400 fault carrying only the exception message.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }

        public Dictionary<DateTime, int> GetCountDatosSapLastMonth(int IdCliente)
        {
            return new DatosSAPBusiness().GetCountDatosSapLastMonth(IdCliente);
        }

        /// <summary>
        /// The single-order export comes back as a string, while the Excel variants below return
        /// byte arrays; which rows each one holds is decided in DatosSAPBusiness.
        /// </summary>
        public string GetArchivoDatosSAPByOrden(int IdOrden)
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPByOrden(IdOrden);
        }

        public byte[] GetArchivoDatosSAPByOrdenExcel(int IdOrden)
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPByOrdenExcel(IdOrden);
        }

        public byte[] GetArchivoDatosSAPPendientesExcel()
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPPendientesExcel();
        }

        public byte[] GetArchivoDatosSAPErradosExcel()
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPErradosExcel();
        }

        public byte[] GetArchivoDatosSAPTodosExcel()
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPTodosExcel();
        }

        public byte[] GetArchivoDatosSAPTerminadosExcel()
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPTerminadosExcel();
        }


        public string GetArchivoDatosSAPAllByOrden(int IdOrden)
        {
            return new DatosSAPBusiness().GetArchivoDatosSAPAllByOrden(IdOrden);
        }

        /// <summary>
        /// Both loaders take a CargaOperacion and return the integer produced by DatosSAPBusiness;
        /// the plain and Excel forms go to different business methods.
        /// </summary>
        public int SetArchivoDatosSAPByOrden(CargaOperacion archivo)
        {
            return new DatosSAPBusiness().SetArchivoDatosSAPByOrden(archivo);
        }

        public int SetArchivoExcelDatosSAPByOrden(CargaOperacion archivo)
        {
            return new DatosSAPBusiness().SetArchivoExcelDatosSAPByOrden(archivo);
        }


        /// <summary>
        /// Bank response files go through their own CargaRespuesta type and business method,
        /// separate from the operation loaders above.
        /// </summary>
        public int SetArchivoRespuestaBanco(CargaRespuesta cargaRespuesta)
        {
            return new DatosSAPBusiness().SetArchivoRespuestaBanco(cargaRespuesta);
        }


        #endregion

        #region Estados

        public EstadosModel CreateEstado(EstadosModel estado)
        {
            return new EstadosBusiness().Create(estado);
        }

        public void UpdateEstado(EstadosModel estado)
        {
            new EstadosBusiness().Update(estado);
        }

        public List<EstadosModel> GetAllEstados()
        {
            return new EstadosBusiness().GetAll();
        }

        public EstadosModel GetEstadoById(int Id)
        {
            return new EstadosBusiness().GetById(Id);
        }

        /// <summary>
        /// CreateOrdenDispersion and CreateOrdenDispersionWithCash find their starting state
        /// through GetByTipo("Dispersion") and the name Abierta, so renaming that type or state
        /// makes their FirstOrDefault return null and the Id access throw.
        /// </summary>
        public List<EstadosModel> GetEstadosByTipo(string Tipo)
        {
            return new EstadosBusiness().GetByTipo(Tipo);
        }

        #endregion

        #region OrdenDispersion

        public OrdenDispersionModel CreateOrdenDispersion(OrdenDispersionModel ordenDispersion)
        {
            string userToken = "";
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = new UsuarioSistemaBusiness().GetByToken(userToken);

            // Only users linked to a client may open orders; everyone else gets fault 002 with
            // HTTP 400 before anything is written.
            if (!UserLogResp.IdCliente.HasValue)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("002", "Usuario no valido para la creación de dispersiones. por favor verifique su usuario y contraseña."),
                                    HttpStatusCode.BadRequest);
            }
            // Client, user, state and registration time are all set here, overriding the request
            // body. Every new order starts in the Abierta state of type Dispersion, which
            // CreateDatosSAP later requires before it accepts rows for the order.
            ordenDispersion.IdCliente = UserLogResp.IdCliente;
            ordenDispersion.IdUsuarioSistema = UserLogResp.Id;
            ordenDispersion.IdEstado = new EstadosBusiness().GetByTipo("Dispersion").Where(x => x.Nombre == "Abierta").FirstOrDefault().Id;
            ordenDispersion.FechaRegistro = DateTime.Now;
            return new OrdenDispersionBusiness().Create(ordenDispersion);
        }

        public OrdenDispersionExtent CreateOrdenDispersionWithCash(OrdenDispersionExtent ordenDispersion)
        {
            string userToken = "";
            EstadosBusiness estadosBusiness = new EstadosBusiness();
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = new UsuarioSistemaBusiness().GetByToken(userToken);

            // Same client requirement and fault as CreateOrdenDispersion; the checks and field
            // stamping match it, plus Estado = true and handing the resolved user to
            // CreateWithCash.
            if (!UserLogResp.IdCliente.HasValue)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("002", "Usuario no valido para la creación de dispersiones. por favor verifique su usuario y contraseña."),
                                    HttpStatusCode.BadRequest);
            }
            ordenDispersion.IdCliente = UserLogResp.IdCliente;
            ordenDispersion.IdUsuarioSistema = UserLogResp.Id;
            ordenDispersion.IdEstado = estadosBusiness.GetByTipo("Dispersion").Where(x => x.Nombre == "Abierta").FirstOrDefault().Id;
            ordenDispersion.FechaRegistro = DateTime.Now;
            ordenDispersion.Estado = true;
            return new OrdenDispersionBusiness().CreateWithCash(ordenDispersion, UserLogResp);
        }

        public void UpdateOrdenDispersion(OrdenDispersionModel ordenDispersion)
        {
            new OrdenDispersionBusiness().Update(ordenDispersion);
        }

        /// <summary>
        /// The only operation in this class carrying AuthorizeRole, which lists Administrador and
        /// Aprobador.
        /// </summary>
        [AuthorizeRole(new string[] { "Administrador", "Aprobador" })]
        public bool CerrarOrdenDispersion(int IdOrdenDispersion)
        {
            return new OrdenDispersionBusiness().Cerrar(IdOrdenDispersion);
        }

        public List<OrdenDispersionModel> GetAllOrdenDispersiones()
        {
            return new OrdenDispersionBusiness().GetAll();
        }

        public OrdenDispersionModel GetOrdenDispersionById(int Id)
        {
            return new OrdenDispersionBusiness().GetById(Id);
        }

        public OrdenDispersionExtent GetOrdenDispersionExtById(int Id)
        {
            return new OrdenDispersionBusiness().GetExtById(Id);
        }
        public OrdenDispersionExtent GetOrdenDispersionByReferencia(string Referencia)
        {
            string userToken = "";
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = new UsuarioSistemaBusiness().GetByToken(userToken);
            // The lookup by reference is scoped to the caller's own client; IdCliente.Value throws
            // InvalidOperationException when the user has no client.
            return new OrdenDispersionBusiness().GetExtByReferencia(Referencia, UserLogResp.IdCliente.Value);
        }

        public List<OrdenDispersionModel> GetOrdenDispersionByIdCliente(int IdCliente)
        {
            return new OrdenDispersionBusiness().GetByClientes(IdCliente);
        }

        public List<OrdenDispersionModel> GetOrdenDispersionByIdEstado(int IdEstado)
        {
            return new OrdenDispersionBusiness().GetByEstados(IdEstado);

        }
        #endregion

        #region UsuarioSistemas

        public UsuarioSistemaModel CreateUsuarioSistema(UsuarioSistemaModel usuarioSistema)
        {
            return new UsuarioSistemaBusiness().Create(usuarioSistema);
        }

        public void UpdateUsuarioSistema(UsuarioSistemaModel usuarioSistema)
        {
            new UsuarioSistemaBusiness().Update(usuarioSistema);
        }
        public void ForgotPassUsuarioSistema(UsuarioSistemaModel usuarioSistema)
        {
            UsuarioSistemaBusiness bus = new UsuarioSistemaBusiness();
            string userToken = "";
            TokenValidationHandler.TryRetrieveToken(out userToken);
            UsuarioSistemaModel UserLogResp = bus.GetByToken(userToken);
            //Solo el mismo usuario, o un perfil que puede actualizar usuarios, cambia la contraseña
            if (UserLogResp == null || (UserLogResp.Id != usuarioSistema.Id && UserLogResp.Perfil != "Administrador" && UserLogResp.Perfil != "Coordinador"))
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("004", "No tiene permisos para cambiar la contraseña de otro usuario"), HttpStatusCode.Forbidden);
            }
            // The stored record is reloaded and only Password is copied from the request, so any
            // other field the caller sends is ignored by this update.
            UsuarioSistemaModel user = bus.GetById(usuarioSistema.Id);
            user.Password = usuarioSistema.Password;
            bus.Update(user);
        }

        public List<UsuarioSistemaModel> GetAllUsuarioSistema()
        {
            return new UsuarioSistemaBusiness().GetAll();
        }

        public List<UsuarioSistemaModel> GetUsuarioSistemaByIdClient(int IdCliente)
        {
            return new UsuarioSistemaBusiness().GetByIdCliente(IdCliente);
        }

        public List<UsuarioSistemaModel> GetUsuarioAdministradores()
        {
            return new UsuarioSistemaBusiness().GetAdmins();
        }

        public UsuarioSistemaModel GetUsuarioSistemaById(int Id)
        {
            return new UsuarioSistemaBusiness().GetById(Id);
        }

        public UsuarioSistemaModel GetUsuarioSistemaByToken(string Token)
        {
            return new UsuarioSistemaBusiness().GetByToken(Token);
        }

        public UsuarioSistemaModel GetUsuarioSistemaByUsername(string Username)
        {
            return new UsuarioSistemaBusiness().GetByUsername(Username);
        }

        public UsuarioSistemaModel Login(string UserName, string PassWord)
        {
            // PassWord reaches UsuarioSistemaBusiness.Login unchanged; the dispersion operations
            // below call it with the CreateMD5 hash of the password taken from the Authorization
            // header.
            return new UsuarioSistemaBusiness().Login(UserName, PassWord);
        }

        #endregion UsuarioSistemas

        #region Dispersión Desde Otros Sistemas 

        public int CrearDispersionDesdeTransaccionTormeria(int idTransaccionTormeria)
        {
            DatosSAPBusiness datosSAPBusiness = new DatosSAPBusiness();
            OrdenDispersionBusiness ordenDispersionBusiness = new OrdenDispersionBusiness();
            ClientesMovimientosBusiness clientesMovimientosBusiness = new ClientesMovimientosBusiness();
            ResumenPersonasComplianceBusiness resumenPersonasComplianceBusiness = new ResumenPersonasComplianceBusiness();

            //Obtengo la transaccion 
            TransaccionMerchant transaccionMerchant = new ClientePasarella().GetTransaccionMerchant(idTransaccionTormeria);

            // Both early faults use code 001 and name this method as the third ExceptionInfo
            // argument; only the message tells them apart. They run before the credentials are
            // read.
            if (transaccionMerchant == null)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "La transaccion indicada no existe", "CrearDispersionDesdeTransaccionTormeria"),
                                    HttpStatusCode.BadRequest);
            }

            if (transaccionMerchant.idstatus.nombre != "Exitosa")
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "La transaccion indicada no se encuenta en estado Exitosa.", "CrearDispersionDesdeTransaccionTormeria"),
                                  HttpStatusCode.BadRequest);
            }

            //Valido las credenciales del comercio
            string authorizationHeader = WebOperationContext.Current.IncomingRequest.Headers["Authorization"];
            // The header is expected as a scheme, a space, then base64 of user:password; "Basic
            // dTpw" decodes to "u:p", giving user "u" and password "p". A missing header or one
            // without a space throws here instead of producing an ExceptionInfo fault.
            byte[] data = Convert.FromBase64String(authorizationHeader.Split(' ')[1]);
            string[] userCredentials = System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Split(':');
            // The returned user supplies IdCliente and Id for the movement, the order and every
            // SAP row, so all of them belong to whoever authenticated, not to a client named in
            // the transaction.
            UsuarioSistemaModel UserInfo = Login(userCredentials[0], Criptography.CreateMD5(userCredentials[1]));

            //Aca valido que sean tarifas pasarella sasi lo hagan por postman, lo que hago es enviar dispersiones a quien no le corresponde
            if (transaccionMerchant.AdditionalData.Message.tormeria)
            {
                // One order per merchant transaction: a repeat call for the same id is refused
                // here, before any write. When the flag above is false the method returns 0 and
                // nothing is created.
                if (ordenDispersionBusiness.GetByIdTransaccionMerchant(idTransaccionTormeria) != null)
                {
                    throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "Ya existe una orden de dispersion para la trasaccion " + idTransaccionTormeria, "CrearDispersionDesdeTransaccionTormeria"),
                                     HttpStatusCode.BadRequest);
                }

                // Every document is checked before the first write, so a missing Compliance
                // summary aborts with no movement or order created. After it passes, a client
                // movement for the full transaction amount is recorded, then the order.
                ValidarResumenesCompliance(transaccionMerchant.AdditionalData.Message.transacciones, "CrearDispersionDesdeTransaccionTormeria");

                //Movimiento en clientes movimientos
                clientesMovimientosBusiness.Create(new ClientesMovimientosModel()
                {
                    Estado = true,
                    FechaMovimiento = DateTime.Now,
                    FechaRegistro = DateTime.Now,
                    IdCliente = UserInfo.IdCliente,
                    IdUsuarioSistema = UserInfo.Id,
                    Valor = transaccionMerchant.amount,
                    Observacion = "Movimiento generado por transaccion merchant: " + transaccionMerchant.id,
                    Id = 0
                });

                //Crear orden dispersion
                OrdenDispersionModel orden = ordenDispersionBusiness.Create(new OrdenDispersionModel()
                {
                    Estado = true,
                    FechaRegistro = DateTime.Now,
                    IdCliente = UserInfo.IdCliente,
                    IdUsuarioSistema = UserInfo.Id,
                    IdTransaccionMerchant = int.Parse(transaccionMerchant.id),
                    IdEstado = new EstadosBusiness().GetAll().Where(z => z.Nombre == "Pendiente").FirstOrDefault().Id
                });

                //Iterar por cada una de las transacciones

                string noCuenta = System.Configuration.ConfigurationManager.AppSettings.Get("NoCuentaOrigen");
                // The origin account number and type come from the NoCuentaOrigen and
                // TipoCuentaOrigen app settings, read once and copied onto every row. The order
                // created above starts Pendiente and stores int.Parse of the transaction id, which
                // the duplicate check looks up.
                string tipoCuenta = System.Configuration.ConfigurationManager.AppSettings.Get("TipoCuentaOrigen");

                // Each entry yields one SAP row tied to the new order; the recipient's bank,
                // account, name and email come from the Compliance summary for the entry's NIT,
                // not from the transaction itself.
                foreach (TransaccionesCO transaccion in transaccionMerchant.AdditionalData.Message.transacciones)
                {
                    //Parametros para consultar
                    Dictionary<string, string> queryParams = new Dictionary<string, string>();
                    queryParams.Add("Documento", transaccion.NIT);

                    // Relies on ValidarResumenesCompliance having already required a summary for
                    // this NIT; if several summaries match, the first one is used.
                    ResumenPersonasCompliance resumenPC = resumenPersonasComplianceBusiness.GetResumenPersonaByQuery(queryParams).FirstOrDefault();

                    DatosSAPModel dispersion = new DatosSAPModel();
                    dispersion.IdOrdenDispersion = orden.Id;
                    dispersion.NumeroCuenta = noCuenta;
                    dispersion.TipoCuenta = tipoCuenta;

                    //Datos del receptor (info persona dispersion)
                    dispersion.BancoReceptor = resumenPC.CodBanco;
                    // Ahorros maps to receiver account type 21 and any other value, including
                    // null, to 20.
                    dispersion.TipoCuentaReceptor = resumenPC.TipoCuenta == "Ahorros" ? "21" : "20";
                    dispersion.NumeroCuentaReceptor = resumenPC.NumeroCuenta;
                    dispersion.IdentificacionReceptor = transaccion.NIT;
                    dispersion.NombreDestinatario = resumenPC.NombreComercio;
                    dispersion.Descripcion = resumenPC.Documento;
                    // The value text is valor plus ".0", left-padded with zeros to 15 characters:
                    // 12500 becomes "12500.0" and then "0000000012500.0". PadLeft never truncates,
                    // so longer text stays as is. GetResumenOrden parses this text back with
                    // decimal.Parse.
                    dispersion.Valor = (transaccion.valor.ToString() + ".0").PadLeft(15, '0');
                    dispersion.CorreoElectronico = resumenPC.Email;
                    dispersion.FechaRegistro = DateTime.Now;
                    dispersion.Estado = true;
                    // Rows start in the state named Aceptado without the Sarlaft screening that
                    // CreateDatosSAP applies.
                    dispersion.IdEstado = new EstadosBusiness().GetAll().Where(z => z.Nombre == "Aceptado").FirstOrDefault().Id;
                    dispersion.IdUsuarioSistema = UserInfo.Id;
                    dispersion.CausalRechazo = "";

                    datosSAPBusiness.Create(dispersion);
                }

                return 1;
            }

            //Fin validación

            return 0;//Devuelvo 0 por si las tarifas son asignadas a otra pasarella
        }


        /// <summary>
        /// Follows the same steps as CrearDispersionDesdeTransaccionTormeria, except that the gate
        /// is AdditionalData.Message2.dispersion instead of Message.tormeria, and the duplicate and
        /// Compliance faults name CrearDispersionDesdeDalvoVel. Validation and row creation still
        /// read Message.transacciones.
        /// </summary>
        public int CrearDispersionDesdeDalvoVel(int idTransaccion)
        {
            DatosSAPBusiness datosSAPBusiness = new DatosSAPBusiness();
            OrdenDispersionBusiness ordenDispersionBusiness = new OrdenDispersionBusiness();
            ClientesMovimientosBusiness clientesMovimientosBusiness = new ClientesMovimientosBusiness();
            ResumenPersonasComplianceBusiness resumenPersonasComplianceBusiness = new ResumenPersonasComplianceBusiness();

            //Obtengo la transaccion 
            TransaccionMerchant transaccionMerchant = new ClientePasarella().GetTransaccionMerchant(idTransaccion);

            if (transaccionMerchant == null)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "La transaccion indicada no existe", "CrearDispersionDesdeTransaccionTormeria"),
                                    HttpStatusCode.BadRequest);
            }

            if (transaccionMerchant.idstatus.nombre != "Exitosa")
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "La transaccion indicada no se encuenta en estado Exitosa.", "CrearDispersionDesdeTransaccionTormeria"),
                                  HttpStatusCode.BadRequest);
            }

            //Valido las credenciales del comercio
            string authorizationHeader = WebOperationContext.Current.IncomingRequest.Headers["Authorization"];
            // Same Authorization parsing as the other dispersion entry point: scheme, space,
            // base64 of user:password, with the password hashed by CreateMD5 before Login.
            byte[] data = Convert.FromBase64String(authorizationHeader.Split(' ')[1]);
            string[] userCredentials = System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Split(':');
            UsuarioSistemaModel UserInfo = Login(userCredentials[0], Criptography.CreateMD5(userCredentials[1]));

            //Aca valido que sean tarifas pasarella sasi lo hagan por postman, lo que hago es enviar dispersiones a quien no le corresponde
            if (transaccionMerchant.AdditionalData.Message2.dispersion)
            {
                // A repeat call for an id that already has an order is refused before any write.
                if (ordenDispersionBusiness.GetByIdTransaccionMerchant(idTransaccion) != null)
                {
                    throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "Ya existe una orden de dispersion para la trasaccion " + idTransaccion, "CrearDispersionDesdeDalvoVel"),
                                     HttpStatusCode.BadRequest);
                }

                // All documents are checked before the movement and the order are written, as in
                // the other entry point.
                ValidarResumenesCompliance(transaccionMerchant.AdditionalData.Message.transacciones, "CrearDispersionDesdeDalvoVel");

                //Movimiento en clientes movimientos
                clientesMovimientosBusiness.Create(new ClientesMovimientosModel()
                {
                    Estado = true,
                    FechaMovimiento = DateTime.Now,
                    FechaRegistro = DateTime.Now,
                    IdCliente = UserInfo.IdCliente,
                    IdUsuarioSistema = UserInfo.Id,
                    Valor = transaccionMerchant.amount,
                    Observacion = "Movimiento generado por transaccion merchant: " + transaccionMerchant.id,
                    Id = 0
                });

                //Crear orden dispersion
                OrdenDispersionModel orden = ordenDispersionBusiness.Create(new OrdenDispersionModel()
                {
                    Estado = true,
                    FechaRegistro = DateTime.Now,
                    IdCliente = UserInfo.IdCliente,
                    IdUsuarioSistema = UserInfo.Id,
                    IdTransaccionMerchant = int.Parse(transaccionMerchant.id),
                    IdEstado = new EstadosBusiness().GetAll().Where(z => z.Nombre == "Pendiente").FirstOrDefault().Id
                });

                //Iterar por cada una de las transacciones

                string noCuenta = System.Configuration.ConfigurationManager.AppSettings.Get("NoCuentaOrigen");
                // The origin account fields again come from NoCuentaOrigen and TipoCuentaOrigen
                // and are shared by every row of this order.
                string tipoCuenta = System.Configuration.ConfigurationManager.AppSettings.Get("TipoCuentaOrigen");

                foreach (TransaccionesCO transaccion in transaccionMerchant.AdditionalData.Message.transacciones)
                {
                    //Parametros para consultar
                    Dictionary<string, string> queryParams = new Dictionary<string, string>();
                    queryParams.Add("Documento", transaccion.NIT);

                    // The summary found earlier by ValidarResumenesCompliance is fetched again
                    // here; the first match is used.
                    ResumenPersonasCompliance resumenPC = resumenPersonasComplianceBusiness.GetResumenPersonaByQuery(queryParams).FirstOrDefault();

                    DatosSAPModel dispersion = new DatosSAPModel();
                    dispersion.IdOrdenDispersion = orden.Id;
                    dispersion.NumeroCuenta = noCuenta;
                    dispersion.TipoCuenta = tipoCuenta;

                    //Datos del receptor (info persona dispersion)
                    dispersion.BancoReceptor = resumenPC.CodBanco;
                    dispersion.TipoCuentaReceptor = resumenPC.TipoCuenta == "Ahorros" ? "21" : "20";
                    dispersion.NumeroCuentaReceptor = resumenPC.NumeroCuenta;
                    dispersion.IdentificacionReceptor = transaccion.NIT;
                    dispersion.NombreDestinatario = resumenPC.NombreComercio;
                    dispersion.Descripcion = resumenPC.Documento;
                    // Same 15-character zero-padded value format as the other entry point, so 300
                    // becomes "0000000000300.0".
                    dispersion.Valor = (transaccion.valor.ToString() + ".0").PadLeft(15, '0');
                    dispersion.CorreoElectronico = resumenPC.Email;
                    dispersion.FechaRegistro = DateTime.Now;
                    dispersion.Estado = true;
                    dispersion.IdEstado = new EstadosBusiness().GetAll().Where(z => z.Nombre == "Aceptado").FirstOrDefault().Id;
                    dispersion.IdUsuarioSistema = UserInfo.Id;
                    dispersion.CausalRechazo = "";

                    datosSAPBusiness.Create(dispersion);
                }

                return 1;
            }

            //Fin validación

            return 0;//Devuelvo 0 por si las tarifas son asignadas a otra pasarella
        }


        /// <summary>
        /// Antes de registrar el movimiento y la orden, cada documento de las transacciones debe
        /// tener su resumen en Compliance, de donde salen los datos bancarios de la dispersión.
        /// </summary>
        private static void ValidarResumenesCompliance(List<TransaccionesCO> transacciones, string metodo)
        {
            // Issues one Compliance query per transaction, with the NIT under the Documento key,
            // and stops at the first document lacking a summary, naming it and the calling method
            // in fault 001. An empty list passes without any query.
            ResumenPersonasComplianceBusiness resumenPersonasComplianceBusiness = new ResumenPersonasComplianceBusiness();
            foreach (TransaccionesCO transaccion in transacciones)
            {
                Dictionary<string, string> queryParams = new Dictionary<string, string>();
                queryParams.Add("Documento", transaccion.NIT);
                if (resumenPersonasComplianceBusiness.GetResumenPersonaByQuery(queryParams).FirstOrDefault() == null)
                {
                    throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "El documento " + transaccion.NIT + " no tiene registro en Compliance", metodo),
                                     HttpStatusCode.BadRequest);
                }
            }
        }

        #endregion Dispersión Desde Otros Sistemas

        public ConsumosOrdenesModel CreateConsumosOrdenes(ConsumosOrdenesModel item)
        {
            return new ConsumosOrdenesBusiness().Create(item);
        }

        public void UpdateConsumosOrdenes(ConsumosOrdenesModel item)
        {
            new ConsumosOrdenesBusiness().Update(item);
        }

        public List<ConsumosOrdenesModel> ConsumosOrdenesGetAll()
        {
            return new ConsumosOrdenesBusiness().GetAll();
        }

        public ConsumosOrdenesModel GetConsumosOrdenesById(int Id)
        {
            return new ConsumosOrdenesBusiness().GetById(Id);
        }

        public List<ConsumosOrdenesModel> GetConsumosOrdenesByOrdenDispersion(int IdOrdenDispersion)
        {
            return new ConsumosOrdenesBusiness().GetByOrdenDispersion(IdOrdenDispersion);
        }


        #region Utils

        public ClientesMovimientosModel ReibirRecargaMerchant(RespuestaPago pago)
        {
            try
            {
                if (pago.idstatus.nombre == "Exitosa")
                {
                    // The client id is the text of externalorder before the first underscore:
                    // "42_9001" gives client 42. Text without an underscore is parsed whole;
                    // non-numeric text throws FormatException.
                    int idClientePasarella = int.Parse(pago.externalorder.Split('_')[0]);
                    ClientesBusiness clientesBusiness = new ClientesBusiness();
                    ClientesModel cliente = clientesBusiness.GetById(idClientePasarella);
                    ClientesMovimientosBusiness clientesMovimientosBusiness = new ClientesMovimientosBusiness();

                    // The movement records the payment amount for that client with
                    // IdUsuarioSistema fixed at 1, and puts the payment method name and payment id
                    // into Observacion. Any status other than Exitosa returns null with nothing
                    // written.
                    return clientesMovimientosBusiness.Create(new ClientesMovimientosModel()
                    {
                        IdCliente = cliente.Id,
                        IdUsuarioSistema = 1,
                        Valor = pago.amount,
                        FechaRegistro = DateTime.Now,
                        Estado = true,
                        FechaMovimiento = DateTime.Now,
                        Observacion = "Recarga mediante merchant: " + pago.paymentmethod.nombre + " Idtransaccion: " + pago.id
                    });
                }

                return null;
            }
            catch (Exception e)
            {
                // A bad externalorder or a client that cannot be found both end here as a 400
                // fault holding only the exception message.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }

        public ClientesMovimientosModel ReibirRecargaMerchantLink(RespuestaPagoLink pago)
        {
            try
            {
                if (pago.idstatus.nombre == "Exitosa")
                {
                    // Unlike ReibirRecargaMerchant, the client comes from
                    // additionaldata.Message.idCliente, and skipped payments do not return null: a
                    // payment not flagged recargaCashOut, or not Exitosa, gets an unsaved model
                    // whose only content is an explanatory Observacion.
                    if (!pago.additionaldata.Message.recargaCashOut)
                    {
                        return new ClientesMovimientosModel()
                        {
                            Observacion = "El pago no esta marcado como recarga"
                        };
                    }

                    int idClientePasarella = pago.additionaldata.Message.idCliente;
                    ClientesBusiness clientesBusiness = new ClientesBusiness();
                    ClientesModel cliente = clientesBusiness.GetById(idClientePasarella);
                    ClientesMovimientosBusiness clientesMovimientosBusiness = new ClientesMovimientosBusiness();

                    return clientesMovimientosBusiness.Create(new ClientesMovimientosModel()
                    {
                        IdCliente = cliente.Id,
                        IdUsuarioSistema = 1,                     
                        Valor = pago.amount,
                        FechaRegistro = DateTime.Now,
                        Estado = true,
                        FechaMovimiento = DateTime.Now,
                        Observacion = "Recarga mediante merchant: " + pago.paymentmethod.nombre + " Idtransaccion: " + pago.id
                    });
                }

                return new ClientesMovimientosModel()
                {
                    Observacion = "Transaccion no exitosa"
                };
            }
            catch (Exception e)
            {
                // Errors from the client lookup or from Create end as a 400 fault with the
                // exception message.
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }


        public bool SendEmailCierre(int IdOrden)
        {
            try
            {
                // Returns EnviarMailCierre's result; any exception from sending the closing email
                // becomes a 400 fault with the message text.
                return new OrdenDispersionBusiness().EnviarMailCierre(IdOrden);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }

        public void ConsumirWebHookCliente(int IdOrdenDispersion)
        {
            try
            {
                // Calls the client webhook for the order without the ValidarDatosOrden check that
                // UpdateDatosSAP applies first.
                new DatosSAPBusiness().ConsumirWebHookCliente(IdOrdenDispersion);
            }
            catch (Exception e)
            {
                throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
            }
        }


        #endregion Utils
    }
}
