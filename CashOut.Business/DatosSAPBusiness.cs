/*
 * Manages the payment records of a dispersion order. It imports them from a bank payment file
 * (fixed-width text or a spreadsheet) into a new order in state "Pendiente", and exports them as
 * fixed-width text, comma-joined text or an xlsx workbook. It applies bank response files, which
 * mark records as successful or rejected, post one negative client movement for the applied total
 * and set the order to "Procesada". Status changes go through ActualizarEstadoDS, then
 * ValidarDatosOrden, then a webhook POST to the client's UrlNotificacion, and every webhook
 * attempt is stored through ConsumosOrdenesDataMapper. Most methods log any exception by message
 * and rethrow it as a WebFaultException with code "001" and status 500. States are matched by
 * their Nombre against the Estados table, though a few filters use the fixed ids 3 and 7.
 */
using CashOut.Data;
using CashOut.Model;
using GemBox.Spreadsheet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using System.Web.UI;

namespace CashOut.Business
{
    /// <summary>
    /// The class holds no fields. Every method creates the data mappers it needs, so an instance
    /// keeps no state between calls and methods can be called in any order.
    /// </summary>
    public class DatosSAPBusiness
    {
        /// <summary>
        /// Returns whatever the data mapper's Create returns. Any failure is logged under the label
        /// "DatosSAPCreate" and rethrown as a 500 fault, so callers see only the exception message
        /// and not its type.
        /// </summary>
        public DatosSAPModel Create(DatosSAPModel item)
        {
            try
            {
                return new DatosSAPDataMapper().Create(item);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPCreate", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Same wrapping as Create: the mapper's exception is logged and replaced by a 500 fault
        /// carrying its message.
        /// </summary>
        public void Update(DatosSAPModel item)
        {
            try
            {
                new DatosSAPDataMapper().Update(item);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPUpdate", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Sets the state and observation of one record and returns true, or throws; it never
        /// returns false. It works only when the AppSettings key Ambiente equals "Desarrollo". Any
        /// other value, including a missing key, throws with the environment in the message. The
        /// record's order must still be in state "Pendiente". After saving, ValidarDatosOrden
        /// decides whether the order is complete and, if so, the client webhook is called.
        /// </summary>
        public bool ActualizarEstadoDS(DatosSAPCustomModel item)
        {
            try
            {
                string ambiente = ConfigurationManager.AppSettings.Get("Ambiente");
                if (ambiente == "Desarrollo")
                {
                    DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                    OrdenDispersionDataMapper dispersionDataMapper = new OrdenDispersionDataMapper();
                    EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
                    // A null result is treated as an unknown record id and reported as a
                    // nonexistent transaction.
                    DatosSAPModel datosSAP = dataMapper.GetById(item.IdDatoSap);
                   
                    if (datosSAP == null)
                    {
                        throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "La transaccion enviada no existe"), HttpStatusCode.InternalServerError);
                    }

                    // The order and its state are used without null checks. A missing one raises
                    // an exception that the generic catch below logs and rewraps as a 500.
                    OrdenDispersionModel orden = dispersionDataMapper.GetById(datosSAP.IdOrdenDispersion);

                    EstadosModel estado = estadosDataMapper.GetById(orden.IdEstado);
                    // The check is by state name, so an order in any state other than exactly
                    // "Pendiente", such as "Procesada", rejects the update and leaves the record
                    // untouched.
                    if (estado.Nombre != "Pendiente")
                    {
                        throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "No es posible actualizar, la orden esta en estado " + estado.Nombre), HttpStatusCode.InternalServerError);
                    }
                    // item.Estado is stored directly as a state id and is not checked against the
                    // Estados table here.
                    datosSAP.IdEstado = item.Estado;
                    datosSAP.Observacion = item.observacion;
                    dataMapper.Update(datosSAP);

                    // This must run after the Update above so the new record state is counted.
                    // ValidarDatosOrden can itself set the order to "Procesada", so this call
                    // writes data as well as testing it.
                    if(ValidarDatosOrden(orden.Id))
                    {
                        // ConsumirWebHookCliente catches and records its own send failures, so a
                        // failed notification does not change the true result of this method.
                        ConsumirWebHookCliente(orden.Id);
                    }


                    return true;
                }
                else
                {
                    throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "No es posible consumir este servicio en ambiente de " + ambiente), HttpStatusCode.InternalServerError);
                }              
            }
            catch (WebFaultException<ExceptionInfo> wfe)
            {
                throw wfe;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "ActualizarEstadoDS", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Returns true when the order has no records in the list fetched with false, which the
        /// code treats as unprocessed. It also returns true when every record in that list has
        /// state "En Proceso". Only the first case sets the order to "Procesada". Example:
        /// unprocessed states {En Proceso, En Proceso} are filtered to 0 records, so it returns
        /// true without touching the order. {En Proceso, Aceptado} leaves one record, so it returns
        /// false.
        /// </summary>
        public bool ValidarDatosOrden(int IdOrdenDispersion)
        {
            try
            {
                DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                List<DatosSAPModel> datosSapSinProcesar = dataMapper.GetByOrdenDispersionTipoEstado(IdOrdenDispersion, false);
                EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
                // All states are loaded once so that names can be mapped to ids. If a name is
                // missing, Find returns null and .Id throws, which the catch turns into a 500.
                List<EstadosModel> estadosProceso = estadosDataMapper.GetAll();

                if (datosSapSinProcesar.Count == 0)
                {
                    OrdenDispersionDataMapper dispersionDataMapper = new OrdenDispersionDataMapper();
                    OrdenDispersionModel orden = dispersionDataMapper.GetById(IdOrdenDispersion);
                    // The order is updated only in the empty-list branch. It is reloaded by id
                    // here because the caller's copy is not passed in.
                    orden.IdEstado = estadosProceso.Find(_ => _.Nombre == "Procesada").Id;
                    dispersionDataMapper.Update(orden);

                    return true;
                }
                else
                {
                    int idEstadoEP = estadosProceso.Find(_ => _.Nombre == "En Proceso").Id;
                    // Only records not already "En Proceso" count as still pending for this
                    // decision.
                    datosSapSinProcesar = datosSapSinProcesar.Where(x => x.IdEstado != idEstadoEP).ToList();

                    if(datosSapSinProcesar.Count == 0)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "ValidarDatosOrden", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Sends the order, extended with all of its records, as JSON by POST to the client's
        /// UrlNotificacion. On success it sets notificacion_wh on the order, saves it, and stores
        /// the request and response body. Any failure inside the try, including a missing URL, is
        /// stored the same way with the exception message as the response and then logged, and is
        /// not rethrown. The loading steps before the try are outside it, so their failures reach
        /// the caller.
        /// </summary>
        public void ConsumirWebHookCliente(int IdOrdenDispersion)
        {


            OrdenDispersionDataMapper dataMapper = new OrdenDispersionDataMapper();
            OrdenDispersionModel orden = dataMapper.GetById(IdOrdenDispersion);
            OrdenDispersionExtent ordenExtent = new OrdenDispersionExtent(orden);

            DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
            ordenExtent.datosSAPs = datosSAPDataMapper.GetByOrdenDispersion(IdOrdenDispersion);

            ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
            ClientesModel cliente = clientesDataMapper.GetById((int)ordenExtent.IdCliente);

            // The JSON is built once, before the try, so the exact text sent is also the text
            // stored on both the success and failure paths.
            string json = JsonConvert.SerializeObject(ordenExtent);
        

            try
            {
                if (string.IsNullOrEmpty(cliente.UrlNotificacion))
                {
                    Logger.Log("DatosSAPBusiness", "ConsumirWebHookCliente", "El cliente indicado no tiene URL de notificación configurada. Cliente: " + cliente.Nombre);
                    // This fault is caught by the catch below in the same method. A client without
                    // a URL therefore ends with a stored consumption entry and a log line, not an
                    // error to the caller.
                    throw new WebFaultException<string>("El cliente indicado no tiene URL de notificación configurada.", HttpStatusCode.BadRequest);
                }

                var httpRequest = WebRequest.CreateHttp(cliente.UrlNotificacion);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=utf-8";
                var data = Encoding.UTF8.GetBytes(json);
                // ContentLength must be the UTF-8 byte count, not the string length. The two
                // differ when the JSON contains non-ASCII characters such as accented names.
                httpRequest.ContentLength = data.Length;
                using (var stream = httpRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                string responseText = "";
                // HttpWebRequest.GetResponse throws a WebException for non-success HTTP statuses.
                // Those cases take the catch path and store the exception message instead of the
                // response body.
                using (var response = (HttpWebResponse)httpRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    responseText = new StreamReader(responseStream).ReadToEnd();
                    Console.WriteLine(responseText);

                }
                // The flag is set and saved only after a response body has been read.
                ordenExtent.notificacion_wh = true;
                dataMapper.Update(ordenExtent);

                ConsumosOrdenesModel consumo = new ConsumosOrdenesModel();
                consumo.IdOrdenDispersion = IdOrdenDispersion;
                consumo.Request = json;
                consumo.Response = responseText;
                consumo.ToUrl = cliente.UrlNotificacion;
                consumo.FechaConsumo = DateTime.Now;
                ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
                consumosOrdenesDataMapper.Create(consumo);

            }
            catch (Exception ex)
            {
                // The failure record has the same shape as the success record, with Response set
                // to the exception message, so both outcomes can be queried per order in one
                // place.
                ConsumosOrdenesModel consumo = new ConsumosOrdenesModel();
                consumo.IdOrdenDispersion = IdOrdenDispersion;
                consumo.Request = json;
                consumo.Response = ex.Message;
                consumo.ToUrl = cliente.UrlNotificacion;
                consumo.FechaConsumo = DateTime.Now;
                ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
                consumosOrdenesDataMapper.Create(consumo);
                Logger.Log("DatosSAPBusiness", "ConsumirWebHookCliente", ex.Message);
            }
           
        }


        /// <summary>
        /// Sends a summary of an order to the client's URL: the order's state name, the number and
        /// sum of records with IdEstado 7 and of all other records, and the client's Saldo as
        /// TotalFondosComercio. It loads data through the business classes, so load failures arrive
        /// as 500 faults and are not caught here. Like ConsumirWebHookCliente, it stores each
        /// attempt and does not rethrow, but it never sets notificacion_wh.
        /// </summary>
        public void ConsumirWebHookResumen(int IdOrden)
        {


            ResumenOrdenModel datos = new ResumenOrdenModel();
            OrdenDispersionModel orden = new OrdenDispersionBusiness().GetById(IdOrden);
            ClientesModel cliente = new ClientesBusiness().GetById((int)orden.IdCliente);
            EstadosModel estadoOrd = new EstadosBusiness().GetById(orden.IdEstado);

            List<DatosSAPModel> datosSapsFinales = new DatosSAPBusiness().GetByOrdenDispersion(IdOrden);

           
            datos.IdOrden = IdOrden;
            datos.Estado = estadoOrd.Nombre;
            // Example: records with IdEstado 7, 7 and 5 and Valor " 100.50", "200" and "30" give
            // TotalCorrectos 2, TotalIncorrectos 1 and TotalRegistros 3.
            datos.TotalCorrectos = datosSapsFinales.Where(e => e.IdEstado == 7).Count();
            datos.TotalIncorrectos = datosSapsFinales.Where(e => e.IdEstado != 7).Count();
            datos.TotalRegistros = datosSapsFinales.Count();
            // Values are trimmed and parsed as decimals, and the sum is converted with
            // Convert.ToInt64, which rounds half to even. In the example, 300.50 becomes 300 and
            // the other group gives 30.
            datos.ValorDispersado = Convert.ToInt64(datosSapsFinales.Where(e => e.IdEstado == 7).Sum(x => decimal.Parse(x.Valor.Trim())));
            datos.ValorSinDispersar = Convert.ToInt64(datosSapsFinales.Where(e => e.IdEstado != 7).Sum(x => decimal.Parse(x.Valor.Trim())));
            datos.TotalFondosComercio = (decimal)cliente.Saldo;

            string json = JsonConvert.SerializeObject(datos);


            try
            {
                // With an empty URL the log entry is written and execution continues. CreateHttp
                // then throws, and the catch stores that failure as the response.
                if (string.IsNullOrEmpty(cliente.UrlNotificacion))
                {
                    Logger.Log("DatosSAPBusiness", "ConsumirWebHookCliente", "El cliente indicado no tiene URL de notificación configurada. Cliente: " + cliente.Nombre);
                }

                var httpRequest = WebRequest.CreateHttp(cliente.UrlNotificacion);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=utf-8";
                var data = Encoding.UTF8.GetBytes(json);
                httpRequest.ContentLength = data.Length;
                using (var stream = httpRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                string responseText = "";
                using (var response = (HttpWebResponse)httpRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    responseText = new StreamReader(responseStream).ReadToEnd();
                    Console.WriteLine(responseText);

                }
              

                ConsumosOrdenesModel consumo = new ConsumosOrdenesModel();
                consumo.IdOrdenDispersion = IdOrden;
                consumo.Request = json;
                consumo.Response = responseText;
                consumo.ToUrl = cliente.UrlNotificacion;
                consumo.FechaConsumo = DateTime.Now;
                ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
                consumosOrdenesDataMapper.Create(consumo);
            }
            catch (Exception ex)
            {
                // The failure path mirrors the success path, so every attempt leaves a consumption
                // record tied to the order id.
                ConsumosOrdenesModel consumo = new ConsumosOrdenesModel();
                consumo.IdOrdenDispersion = IdOrden;
                consumo.Request = json;
                consumo.Response = ex.Message;
                consumo.ToUrl = cliente.UrlNotificacion;
                consumo.FechaConsumo = DateTime.Now;
                ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
                consumosOrdenesDataMapper.Create(consumo);
                Logger.Log("DatosSAPBusiness", "ConsumirWebHookCliente", ex.Message);
            }

        }

        /// <summary>
        /// The deletion itself is up to the mapper; this method only adds the logging and the 500
        /// wrapping.
        /// </summary>
        public void Delete(int Id)
        {
            try
            {
                new DatosSAPDataMapper().Delete(Id);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPDelete", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Returns every record without filtering. The Excel export of all records builds on the
        /// same mapper call.
        /// </summary>
        public List<DatosSAPModel> GetAll()
        {
            try
            {
                return new DatosSAPDataMapper().GetAll();
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPGetAll", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Unlike ActualizarEstadoDS, this does not turn an unknown id into an error; the caller
        /// gets whatever the mapper returns.
        /// </summary>
        public DatosSAPModel GetById(int Id)
        {
            try
            {
                return new DatosSAPDataMapper().GetById(Id);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPGetById", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Returns all records of the order in every state. The export methods below narrow this
        /// list themselves when they need to.
        /// </summary>
        public List<DatosSAPModel> GetByOrdenDispersion(int IdOrdenDispersion)
        {
            try
            {
                return new DatosSAPDataMapper().GetByOrdenDispersion(IdOrdenDispersion);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPGetByOrdenDispersion", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        public List<DatosSAPModel> GetByEstados(int IdEstado)
        {
            try
            {
                return new DatosSAPDataMapper().GetByEstados(IdEstado);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "DatosSAPGetByEstado", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Both bounds may be null and are passed through unchanged. How an open bound filters is
        /// decided by the mapper. The log label reuses "GetByTipoEstado".
        /// </summary>
        public List<DatosSAPModel> GetDatosSAPDateRange(DateTime? FechaIni = null, DateTime? FechaFin = null)
        {
            try
            {
                return new DatosSAPDataMapper().GetByDateRange(FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetByTipoEstado", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// EsFinal and EsError are passed straight to the mapper. The Excel exports below use the
        /// pairs (false,false), (true,true) and (true,false) of this same filter.
        /// </summary>
        public List<DatosSAPModel> GetByTipoEstado(bool EsFinal, bool EsError, DateTime? FechaIni = null, DateTime? FechaFin = null)
        {
            try
            {
                return new DatosSAPDataMapper().GetByTipoEstado(EsFinal, EsError, FechaIni, FechaFin);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetByTipoEstado", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// The client id and a separate flag saying whether it has a value are both passed, so the
        /// mapper receives the null case explicitly.
        /// </summary>
        public List<DatosSAPLargeModel> GetCustomByDatesAndClient(DateTime FechaIni, DateTime FechaFin, int? IdCliente)
        {
            try
            {
                return new DatosSAPDataMapper().GetCustomByDatesAndClient(FechaIni, FechaFin, IdCliente, IdCliente.HasValue);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetCustomByDatesAndClient", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Unlike GetCustomByDatesAndClient, the nullable client id is passed without a HasValue
        /// flag.
        /// </summary>
        public List<DatosSAPLargeModel> GetCustomByTypeStatusDatesAndClient(bool EsFinal, bool EsError, DateTime FechaIni, DateTime FechaFin, int? IdCliente)
        {
            try
            {
                return new DatosSAPDataMapper().GetCustomByTypeStatusDatesAndClient(EsFinal, EsError, FechaIni, FechaFin, IdCliente);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetCustomByDatesAndClient", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Same wrapping; the log label here, and in the next method, reuses
        /// "GetCustomByDatesAndClient".
        /// </summary>
        public List<DatosSAPLargeModel> GetCustomByStatus(int IdEstado)
        {
            try
            {
                return new DatosSAPDataMapper().GetCustomByStatus(IdEstado);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetCustomByDatesAndClient", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        public List<DatosSAPLargeModel> GetCustomByStatusCompliance(int IdEstadoCumplimiento)
        {
            try
            {
                return new DatosSAPDataMapper().GetCustomByStatusCompliance(IdEstadoCumplimiento);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetCustomByDatesAndClient", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Builds the fixed-width text for the order's records with IdEstado 3, one line per
        /// record. Each line has six spaces, then fields right-padded to 16, 2, 6, 2, 16, 12, 22
        /// and 80 characters, then the amount in cents as 15 digits, then the email padded to 60
        /// only when it is not empty. The offsets 6, 22, 24, 30, 32, 48, 60, 82, 162 and 177 are
        /// the ones SetArchivoDatosSAPByOrden reads. PadRight never truncates, so each value must
        /// fit its width or every later field shifts.
        /// </summary>
        public string GetArchivoDatosSAPByOrden(int IdOrdenDispersion)
        {
            try
            {
                List<DatosSAPModel> datosSAP = new DatosSAPDataMapper().GetByOrdenDispersion(IdOrdenDispersion)
                    .Where(x => x.IdEstado == 3).ToList();

                StringBuilder sb = new StringBuilder();

                foreach (DatosSAPModel data in datosSAP)
                {
                    string linea = "      ";
                    linea += data.NumeroCuenta.PadRight(16);
                    linea += data.TipoCuenta.PadRight(2);
                    linea += data.BancoReceptor.PadRight(6);
                    linea += data.TipoCuentaReceptor.PadRight(2);
                    linea += data.NumeroCuentaReceptor.PadRight(16);
                    linea += data.IdentificacionReceptor.PadRight(12);
                    linea += data.NombreDestinatario.PadRight(22);
                    linea += data.Descripcion.PadRight(80);
                    // The amount is written in cents with no decimal point. Example: Valor
                    // "1234.5" becomes 123450, written as "000000000123450".
                    linea += string.Format("{0:000000000000000}", decimal.Parse(data.Valor) * 100);
                    // An empty email adds nothing, so such a line ends right after the 15-digit
                    // amount.
                    linea += data.CorreoElectronico != "" ? data.CorreoElectronico.PadRight(60) : "";
                    sb.AppendLine(linea);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPByOrden", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Unlike the other methods, there is no try/catch here, so data-layer exceptions reach the
        /// caller unchanged and unlogged.
        /// </summary>
        public Dictionary<DateTime, int> GetCountDatosSapLastMonth(int IdCliente)
        {
            return new CashOut.Data.DatosSAPDataMapper().GetCountDatosSapLastMonth(IdCliente);


        }
        /// <summary>
        /// Uses the same IdEstado 3 filter as the fixed-width export but returns xlsx bytes built
        /// by GenerarArchivoDatosSAP.
        /// </summary>
        public byte[] GetArchivoDatosSAPByOrdenExcel(int IdOrdenDispersion)
        {
            try
            {
                List<DatosSAPModel> datosSAP = new DatosSAPDataMapper().GetByOrdenDispersion(IdOrdenDispersion)
                    .Where(x => x.IdEstado == 3).ToList();


                return this.GenerarArchivoDatosSAP(datosSAP);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPByOrdenExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Records from GetByTipoEstado(false, false), sorted so that higher order ids come first
        /// before the workbook is written.
        /// </summary>
        public byte[] GetArchivoDatosSAPPendientesExcel()
        {
            try
            {
                DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                List<DatosSAPModel> datosSAP = dataMapper.GetByTipoEstado(false, false);
                datosSAP = datosSAP.OrderByDescending(c => c.IdOrdenDispersion).ToList();

                return this.GenerarArchivoDatosSAP(datosSAP);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPPendientesExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Same as the pending export but with the filter (true, true).
        /// </summary>
        public byte[] GetArchivoDatosSAPErradosExcel()
        {
            try
            {
                DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                List<DatosSAPModel> datosSAP = dataMapper.GetByTipoEstado(true, true);
                datosSAP = datosSAP.OrderByDescending(c => c.IdOrdenDispersion).ToList();

                return this.GenerarArchivoDatosSAP(datosSAP);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPErradosExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Same export with the filter (true, false). The next method reuses this method's log
        /// label.
        /// </summary>
        public byte[] GetArchivoDatosSAPTerminadosExcel()
        {
            try
            {
                DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                List<DatosSAPModel> datosSAP = dataMapper.GetByTipoEstado(true, false);
                datosSAP = datosSAP.OrderByDescending(c => c.IdOrdenDispersion).ToList();

                return this.GenerarArchivoDatosSAP(datosSAP);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPTerminadosExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// Exports every record, with higher order ids first.
        /// </summary>
        public byte[] GetArchivoDatosSAPTodosExcel()
        {
            try
            {
                DatosSAPDataMapper dataMapper = new DatosSAPDataMapper();
                List<DatosSAPModel> datosSAP = dataMapper.GetAll();
                datosSAP = datosSAP.OrderByDescending(c => c.IdOrdenDispersion).ToList();

                return this.GenerarArchivoDatosSAP(datosSAP);
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPTerminadosExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Writes one worksheet: headers in row 1 and one row per record from row 2, in list order.
        /// Codes are replaced with names. Account type "20" shows as CORRIENTE and any other value
        /// as AHORROS, banks are looked up by code, and state and client names come from lists
        /// loaded once. The order and bank are looked up per record, so the query count grows with
        /// the number of records. The package goes through a temp file to get its bytes.
        /// </summary>
        private byte[] GenerarArchivoDatosSAP(List<DatosSAPModel> datos)
        {
            try
            {
                DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan javaSpan = DateTime.Now.ToUniversalTime() - Jan1st1970;
                // The temp file name is the current UTC time in milliseconds since the Unix epoch,
                // with an .xlsx extension, in the system temp folder.
                string ruta = Path.Combine(Path.GetTempPath(), ((long)javaSpan.TotalMilliseconds) + ".xlsx");

                // The EPPlus license mode must be set before the ExcelPackage below is
                // constructed, or the library refuses to create it.
                OfficeOpenXml.ExcelPackage.License.SetNonCommercialPersonal("Carlos Medina.");

                byte[] fileBytes;

                List<EstadosModel> estados = new EstadosDataMapper().GetAll();

                List<ClientesModel> clientes = new ClientesDataMapper().GetAll();
                OrdenDispersionDataMapper dispersionDataMapper = new OrdenDispersionDataMapper();

                using (var excel = new OfficeOpenXml.ExcelPackage())
                {
                    OfficeOpenXml.ExcelWorksheet worksheet = excel.Workbook.Worksheets.Add("MiHoja");

                    worksheet.Cells["A1"].Value = "IdOrden";
                    worksheet.Cells["B1"].Value = "IdRegistro";
                    worksheet.Cells["C1"].Value = "NumeroCuenta";
                    worksheet.Cells["D1"].Value = "TipoCuenta";
                    worksheet.Cells["E1"].Value = "BancoReceptor";
                    worksheet.Cells["F1"].Value = "TipoCuentaReceptor";
                    worksheet.Cells["G1"].Value = "NumeroCuentaReceptor";
                    worksheet.Cells["H1"].Value = "IdentificacionReceptor";
                    worksheet.Cells["I1"].Value = "NombreDestinatario";
                    worksheet.Cells["J1"].Value = "Descripcion";
                    worksheet.Cells["K1"].Value = "Valor";
                    worksheet.Cells["L1"].Value = "CorreoElectronico";
                    worksheet.Cells["M1"].Value = "Estado";
                    worksheet.Cells["N1"].Value = "Fecha Registro";
                    worksheet.Cells["O1"].Value = "Cliente";

                    int i = 2;
                    BancosDataMapper banksDataMapper = new BancosDataMapper();

                    foreach (var data in datos)
                    {
                        OrdenDispersionModel toOrden = dispersionDataMapper.GetById(data.IdOrdenDispersion);
                        worksheet.Cells["A" + i.ToString()].Value = data.IdOrdenDispersion;
                        worksheet.Cells["B" + i.ToString()].Value = data.Id;
                        worksheet.Cells["C" + i.ToString()].Value = data.NumeroCuenta;
                        worksheet.Cells["D" + i.ToString()].Value = data.TipoCuenta == "20" ? "CORRIENTE" : "AHORROS";
                        // For an unknown bank code, ?. leaves the cell empty instead of failing
                        // the export.
                        worksheet.Cells["E" + i.ToString()].Value = banksDataMapper.GetByCodigo(data.BancoReceptor)?.Nombre;
                        worksheet.Cells["F" + i.ToString()].Value = data.TipoCuentaReceptor == "20" ? "CORRIENTE" : "AHORROS";

                        worksheet.Cells["G" + i.ToString()].Value = data.NumeroCuentaReceptor;
                        worksheet.Cells["H" + i.ToString()].Value = data.IdentificacionReceptor;
                        worksheet.Cells["I" + i.ToString()].Value = data.NombreDestinatario;
                        worksheet.Cells["J" + i.ToString()].Value = data.Descripcion;
                        worksheet.Cells["K" + i.ToString()].Value = data.Valor;
                        worksheet.Cells["L" + i.ToString()].Value = data.CorreoElectronico;

                        // An IdEstado that is not in the state list makes Find return null, and
                        // .Nombre then throws, failing the whole export with a 500. A null
                        // FechaRegistro on the next line does the same through .Value.
                        worksheet.Cells["M" + i.ToString()].Value = estados.Find(e => e.Id == data.IdEstado).Nombre;
                        worksheet.Cells["N" + i.ToString()].Value = data.FechaRegistro.Value.ToString("yyyy-MM-dd");
                        // The client is found through the record's order, which is fetched per row
                        // above.
                        worksheet.Cells["O" + i.ToString()].Value = clientes.Find(io => io.Id == toOrden.IdCliente).Nombre;

                        i = i + 1;
                    }

                    // The bytes are read back after saving, and the temp file is removed once they
                    // are in memory.
                    excel.SaveAs(ruta);
                    fileBytes = File.ReadAllBytes(ruta);
                    File.Delete(ruta);
                }

                return fileBytes;
            }
            catch (Exception ex)
            {
                // This log label is used whichever export method called in.
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPByOrdenExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Writes every record of the order, in any state, with the same padded fields as the
        /// fixed-width export. Each field is followed by a comma, and the state name and rejection
        /// cause are added. Lines start with six spaces and a comma and end with a trailing comma.
        /// The padding is kept, so most fields carry trailing spaces.
        /// </summary>
        public string GetArchivoDatosSAPAllByOrden(int IdOrdenDispersion)
        {
            try
            {
                List<DatosSAPModel> datosSAP = new DatosSAPDataMapper().GetByOrdenDispersion(IdOrdenDispersion);

                StringBuilder sb = new StringBuilder();

                foreach (DatosSAPModel data in datosSAP)
                {
                    string linea = "      ,";
                    linea += data.NumeroCuenta.PadRight(16) + ",";
                    linea += data.TipoCuenta.PadRight(2) + ",";
                    linea += data.BancoReceptor.PadRight(6) + ",";
                    linea += data.TipoCuentaReceptor.PadRight(2) + ",";
                    linea += data.NumeroCuentaReceptor.PadRight(16) + ",";
                    linea += data.IdentificacionReceptor.PadRight(12) + ",";
                    linea += data.NombreDestinatario.PadRight(22) + ",";
                    linea += data.Descripcion.PadRight(80) + ",";
                    linea += string.Format("{0:000000000000000}", decimal.Parse(data.Valor) * 100) + ",";
                    linea += (data.CorreoElectronico != "" ? data.CorreoElectronico.PadRight(60) : "") + ",";
                    // The state table is queried once per record here, rather than loaded once as
                    // in the Excel export.
                    linea += new EstadosDataMapper().GetById(data.IdEstado).Nombre + ",";
                    linea += data.CausalRechazo + ",";
                    sb.AppendLine(linea);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GetArchivoDatosSAPAllByOrden", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Builds the header line for an order's file. It uses the first record's account and
        /// account type, the number of records, and the sum of their amounts in cents. An order
        /// with no records makes datosSAP[0] throw, which ends in a 500. When the first account
        /// number has fewer than two characters, the method returns an empty string.
        /// </summary>
        public string GenerarCabeceraArchivo(int IdOrdenDispersion)
        {
            try
            {
                List<DatosSAPModel> datosSAP = new DatosSAPDataMapper().GetByOrdenDispersion(IdOrdenDispersion);

                DatosSAPModel dataSAPCuenta = datosSAP[0];
                string linea = "";
                DateTime fecha = DateTime.Now;
                // The count and total cover every record of the order, whatever its state.
                // GetArchivoDatosSAPByOrden writes only IdEstado 3 records, so the header and the
                // body agree only when all records are in that state.
                decimal totalValores = datosSAP.Sum(x => decimal.Parse(x.Valor));

                if( dataSAPCuenta.NumeroCuenta.Length>1)
                {
                    // The line is built as "1", a fixed number zero-padded to 15 digits, a fixed
                    // literal, ten spaces, today as yyyyMMdd, "A ", today again, the count as 6
                    // digits, 17 zeros, the total cents as 17 digits, the account, and "D" for
                    // type "20" or "S" otherwise. Example: 3 records totalling 1500.25 give
                    // "000003" and "00000000000150025".
                    linea = "1" + string.Format("{0:000000000000000}", 901156998) + "I               220"
                           + new string(' ', 10) + fecha.ToString("yyyyMMdd") + "A "
                           + fecha.ToString("yyyyMMdd") + string.Format("{0:000000}", datosSAP.Count)
                           + "00000000000000000" +  string.Format("{0:00000000000000000}", totalValores*100)
                           + dataSAPCuenta.NumeroCuenta + (dataSAPCuenta.TipoCuenta == "20" ? "D" : "S");
                }
               
                return linea;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "GenerarCabeceraArchivo", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Imports a base64 fixed-width text file and returns the new order id. It resolves the
        /// user from the bearer token, creates an order in state "Pendiente" for the user's client,
        /// then creates one "Aceptado" record per line. The order is created before parsing and
        /// records are saved one at a time. A bad line therefore fails the call after the order and
        /// the earlier lines are already stored.
        /// </summary>
        public int SetArchivoDatosSAPByOrden(CargaOperacion archivo)
        {
            try
            {

                // This needs an active WCF web operation context. A header such as "Bearer abc"
                // yields the token "abc", and a header without "Bearer" is used whole. A missing
                // header leaves auth null and Contains throws.
                string auth = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
                if (auth.Contains("Bearer"))
                {
                    auth = auth.Split(' ')[1];
                }
                DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
                OrdenDispersionDataMapper ordenDataMapper = new OrdenDispersionDataMapper();

                EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
                List<EstadosModel> estados = estadosDataMapper.GetAll();

                UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
                UsuarioSistemaModel usuario = usuarioSistemaDataMapper.GetByToken(auth);

                // The state is found by name. If no state is named "Pendiente", FirstOrDefault
                // returns null and .Id throws before anything is stored.
                OrdenDispersionModel dispersionData = ordenDataMapper.Create(new OrdenDispersionModel
                {
                    IdEstado = estados.Where(z => z.Nombre == "Pendiente").FirstOrDefault().Id,
                    IdCliente = usuario.IdCliente,
                    FechaRegistro = DateTime.Now,
                    Estado = true,
                    IdUsuarioSistema = usuario.Id
                });

                // Convert.FromBase64String throws a FormatException for input that is not valid
                // base64, before any line is read.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(archivo.base64BinaryArchivo)))
                using (StreamReader reader = new StreamReader(stream))
                {
                    try
                    {
                        string linea;

                        // Every line is parsed, blank ones included. A line shorter than 177
                        // characters makes the amount Substring throw.
                        while ((linea = reader.ReadLine()) != null)
                        {
                            DatosSAPModel datoSAP = new DatosSAPModel();

                            datoSAP.IdOrdenDispersion = dispersionData.Id;
                            // The offsets mirror the widths written by GetArchivoDatosSAPByOrden:
                            // each field starts where the previous padded field ends, and every
                            // value is trimmed.
                            datoSAP.NumeroCuenta = linea.Substring(6, 16).Trim();
                            datoSAP.TipoCuenta = linea.Substring(22, 2).Trim();
                            datoSAP.BancoReceptor = linea.Substring(24, 6).Trim();
                            datoSAP.TipoCuentaReceptor = linea.Substring(30, 2).Trim();

                            datoSAP.NumeroCuentaReceptor = linea.Substring(32, 16).Trim();
                            datoSAP.IdentificacionReceptor = linea.Substring(48, 12).Trim();
                            datoSAP.NombreDestinatario = linea.Substring(60, 22).Trim();
                            datoSAP.Descripcion = linea.Substring(82, 80).Trim();

                            string valor = linea.Substring(162, 15).Trim();
                            // The 15-character amount holds cents. Example: "000000000123450"
                            // splits into "0000000001234" and "50", stored as the string
                            // "0000000001234.50" with its leading zeros. An all-blank amount trims
                            // to "" and Substring throws.
                            datoSAP.Valor = valor.Substring(0, valor.Length - 2).Trim() + "." + valor.Substring(valor.Length - 2).Trim();

                            // The email is optional. It is whatever follows column 177, up to 60
                            // characters, and a line of exactly 177 characters gets an empty
                            // email.
                            datoSAP.CorreoElectronico = linea.Length > 177 ? linea.Substring(177, Math.Min(60, linea.Length - 177)).Trim() : "";

                            datoSAP.FechaRegistro = DateTime.Now;
                            datoSAP.Estado = true;
                            datoSAP.IdEstado = estados.Where(z => z.Nombre == "Aceptado").FirstOrDefault().Id;
                            datoSAP.IdUsuarioSistema = usuario.Id;
                            datoSAP.CausalRechazo = "";
                            datosSAPDataMapper.Create(datoSAP);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The outer handler catches this fault too, so it is logged there and
                        // wrapped again.
                        throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
                    }
                }

                return dispersionData.Id;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "SetArchivoDatosSAPByOrden", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Imports the spreadsheet variant and returns the new order id. The order's client is the
        /// user's IdCliente or, when that is null, archivo.idCliente. It reads the first worksheet
        /// from row index 1, so row 0 is skipped. Only rows whose columns 5 and 6 hold values
        /// become records. Each record gets a state chosen by validation, and that state's name
        /// must exist in the Estados table.
        /// </summary>
        public int SetArchivoExcelDatosSAPByOrden(CargaOperacion archivo)
        {
            try
            {
                string auth = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
                if (auth.Contains("Bearer"))
                {
                    auth = auth.Split(' ')[1];
                }
                DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
                OrdenDispersionDataMapper ordenDataMapper = new OrdenDispersionDataMapper();

                EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
                List<EstadosModel> estados = estadosDataMapper.GetAll();

                UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
                UsuarioSistemaModel usuario = usuarioSistemaDataMapper.GetByToken(auth);

                OrdenDispersionModel dispersionData = ordenDataMapper.Create(new OrdenDispersionModel
                {
                    IdEstado = estados.Where(z => z.Nombre == "Pendiente").FirstOrDefault().Id,
                    IdCliente = usuario.IdCliente != null ? usuario.IdCliente : archivo.idCliente,
                    FechaRegistro = DateTime.Now,
                    Estado = true,
                    IdUsuarioSistema = usuario.Id
                });


                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(archivo.base64BinaryArchivo)))
                {
                    // GemBox requires a license call before ExcelFile.Load is used.
                    SpreadsheetInfo.SetLicense("FREE-LIMITED-KEY");
                    ExcelFile workbook = ExcelFile.Load(stream);
                    ExcelWorksheet worksheet = workbook.Worksheets[0];
                    int rowTotals = worksheet.Rows.Count;

                    BancosDataMapper bdm = new BancosDataMapper();
                    // The loop starts at index 1, so the first sheet row is never imported.
                    for (int i = 1; i < rowTotals; i++)
                    {
                        if (worksheet.Rows[i].Cells[5].Value?.ToString() != null)
                        {
                            if (worksheet.Rows[i].Cells[6].Value?.ToString() != null)
                            {
                                // The checks run in order and later ones override earlier ones. An
                                // unknown bank gives "Banco invalido". A receiver account type
                                // other than 20, 21 or 22 then gives "Tipo cuenta invalido". An
                                // empty receiver account then gives "Error en la cuenta". Example:
                                // an unknown bank with type "23" and an account present ends as
                                // "Tipo cuenta invalido".
                                BancosModel banco = bdm.GetByCodigo(worksheet.Rows[i].Cells[2].Value?.ToString());
                                string estadoReg = banco == null ? "Banco invalido" : "Aceptado";

                                string tipoCuentaComercio = worksheet.Rows[i].Cells[3].Value?.ToString();
                                estadoReg = tipoCuentaComercio == "21" || tipoCuentaComercio == "20" || tipoCuentaComercio == "22" ? estadoReg : "Tipo cuenta invalido";
                                estadoReg = worksheet.Rows[i].Cells[4].Value?.ToString() == null ? "Error en la cuenta" : estadoReg;

                                // Cells are stored as their ToString text, so Valor keeps the
                                // cell's own form with no cents conversion. A missing email
                                // becomes "". CausalRechazo repeats the validation message
                                // whenever the state is not "Aceptado".
                                DatosSAPModel datosSAPModel = new DatosSAPModel
                                {
                                    IdOrdenDispersion = dispersionData.Id,
                                    NumeroCuenta = worksheet.Rows[i].Cells[0].Value?.ToString(),
                                    TipoCuenta = worksheet.Rows[i].Cells[1].Value?.ToString(),
                                    BancoReceptor = worksheet.Rows[i].Cells[2].Value?.ToString(),
                                    TipoCuentaReceptor = worksheet.Rows[i].Cells[3].Value?.ToString(),
                                    NumeroCuentaReceptor = worksheet.Rows[i].Cells[4].Value?.ToString(),
                                    IdentificacionReceptor = worksheet.Rows[i].Cells[5].Value?.ToString(),
                                    NombreDestinatario = worksheet.Rows[i].Cells[6].Value?.ToString(),
                                    Descripcion = worksheet.Rows[i].Cells[7].Value?.ToString(),
                                    Valor = worksheet.Rows[i].Cells[8].Value?.ToString(),
                                    CorreoElectronico = worksheet.Rows[i].Cells[9].Value?.ToString() != null ? worksheet.Rows[i].Cells[9].Value?.ToString() : "",
                                    FechaRegistro = DateTime.Now,
                                    Estado = true,
                                    IdEstado = estados.Where(z => z.Nombre == estadoReg).FirstOrDefault().Id,
                                    IdUsuarioSistema = usuario.Id,
                                    CausalRechazo = estadoReg == "Aceptado" ? "" : estadoReg
                                };

                                datosSAPDataMapper.Create(datosSAPModel);
                            }
                        }
                    }
                }

                return dispersionData.Id;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "SetArchivoExcelDatosSAPByOrden", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Applies a base64 bank response file in comma-separated text to an existing order. For
        /// each data line it uses column 6 as the document value, 8 as the amount, 9 as the result
        /// and 12 as the rejection cause. Only the order's record that matches the document and has
        /// IdEstado 3 is updated. The sum of amounts marked "APLICADO" is posted as one negative
        /// client movement, and the order is then set to "Procesada".
        /// </summary>
        public int SetArchivoRespuestaBanco(CargaRespuesta cargaRespuesta)
        {
            try
            {
                string auth = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
                if (auth.Contains("Bearer"))
                {
                    auth = auth.Split(' ')[1];
                }
                DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
                ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();

                OrdenDispersionDataMapper ordenDataMapper = new OrdenDispersionDataMapper();
                OrdenDispersionModel od = ordenDataMapper.GetById(cargaRespuesta.idOrdenDispercion);

                UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
                UsuarioSistemaModel usuario = usuarioSistemaDataMapper.GetByToken(auth);

                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(cargaRespuesta.base64BinaryArchivo)))
                using (StreamReader reader = new StreamReader(stream))
                {
                    try
                    {
                        string linea;
                        string docum;
                        string estado;
                        decimal valor;
                        decimal total = 0;
                        // Exactly three leading lines are discarded. An empty or header-only file
                        // skips the loop, but a zero movement is still created and the order is
                        // still marked.
                        reader.ReadLine();
                        reader.ReadLine();
                        reader.ReadLine();
                        while ((linea = reader.ReadLine()) != null)
                        {
                            {
                                // A line with fewer than ten comma-separated fields throws here
                                // and fails the file after the earlier record updates have been
                                // saved.
                                docum = linea.Split(',')[6].Trim();
                                estado = linea.Split(',')[9].Trim();
                                 // Dots are replaced with commas before decimal.Parse, which uses
                                 // the thread culture. The result therefore depends on that
                                 // culture's decimal separator.
                                 valor =  decimal.Parse(linea.Split(',')[8].Trim().Replace('.',','));

                                List<DatosSAPModel> datosOrdenDocumento = datosSAPDataMapper.GetByOrdenDocumento(cargaRespuesta.idOrdenDispercion, docum);

                                if (datosOrdenDocumento.Count > 0)
                                {
                                    // A record whose state id is no longer 3 is skipped, and its
                                    // amount is not added to the total.
                                    DatosSAPModel dato = datosOrdenDocumento.Where(c => c.IdEstado == 3).FirstOrDefault();
                                    // The state list is reloaded for every matching line.
                                    List<EstadosModel> estados = new EstadosDataMapper().GetAll();
                                   
                                    if (dato != null)
                                    {
                                        dato.CausalRechazo = linea.Split(',')[12].Trim();
                                        // Any result other than exactly "APLICADO", after
                                        // trimming, marks the record as rejected.
                                        dato.IdEstado = estado == "APLICADO" ?
                                            estados.Where(z => z.Nombre == "Transacción Exitosa").FirstOrDefault().Id :
                                            estados.Where(z => z.Nombre == "Transacción Rechazada").FirstOrDefault().Id;
                                        datosSAPDataMapper.Update(dato);

                                        if (estado == "APLICADO")
                                        {
                                            total += valor;
                                        }

                                    }
                                }

                            }
                        }


                        // The movement is the applied total negated. Example: applied amounts
                        // 100.00 and 50.50 give a Valor of -150.50.
                        clientesMovimientosDataMapper.Create(new ClientesMovimientosModel
                        {                            
                            IdCliente = od.IdCliente,
                            IdUsuarioSistema = usuario.Id,                        
                            Valor = total*(-1),
                            FechaRegistro = DateTime.Now,
                            Estado = true,                           
                            FechaMovimiento = DateTime.Now,
                            Observacion = "Movimiento generado por la dispersión numero: " + od.Id
                        });               

                        // The order becomes "Procesada" however many records were rejected or left
                        // unmatched.
                        od.IdEstado = new EstadosDataMapper().GetAll().Where(_ => _.Nombre == "Procesada").FirstOrDefault().Id;

                        new OrdenDispersionDataMapper().Update(od);
                    }
                    catch (Exception ex)
                    {
                        throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
                    }
                }

                return cargaRespuesta.idOrdenDispercion;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "SetArchivoRespuestaBanco", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Applies a response spreadsheet. Each row of the first worksheet is turned into a
        /// comma-joined line of columns 0 to 12, and those lines go through the same parsing as
        /// SetArchivoRespuestaBanco. The bank, user and order lookups happen before the sheet is
        /// read.
        /// </summary>
        public int SetArchivoRespuestaBancoExcel(CargaRespuesta cargaRespuesta)
        {
            try
            {
                string auth = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
                if (auth.Contains("Bearer"))
                {
                    auth = auth.Split(' ')[1];
                }
                DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
                ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();

                OrdenDispersionDataMapper ordenDataMapper = new OrdenDispersionDataMapper();
                OrdenDispersionModel od = ordenDataMapper.GetById(cargaRespuesta.idOrdenDispercion);

                UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
                UsuarioSistemaModel usuario = usuarioSistemaDataMapper.GetByToken(auth);

                StringBuilder csv = new StringBuilder();
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(cargaRespuesta.base64BinaryArchivo)))
                {
                    SpreadsheetInfo.SetLicense("FREE-LIMITED-KEY");
                    ExcelFile workbook = ExcelFile.Load(stream);
                    ExcelWorksheet worksheet = workbook.Worksheets[0];
                    int rowTotals = worksheet.Rows.Count;
                    //Cada fila de la hoja se lee como una linea del archivo de respuesta, con sus columnas separadas por comas
                    for (int i = 0; i < rowTotals; i++)
                    {
                        // Null cells join as empty fields. A cell whose text contains a comma
                        // splits into extra fields and shifts every later column index used below.
                        csv.AppendLine(string.Join(",", Enumerable.Range(0, 13).Select(j => worksheet.Rows[i].Cells[j].Value?.ToString())));
                    }
                }

                // Row 0 is included in the text, so the three lines skipped below are the sheet's
                // first three rows.
                using (StringReader reader = new StringReader(csv.ToString()))
                {
                    try
                    {
                        string linea;
                        string docum;
                        string estado;
                        decimal valor;
                        decimal total = 0;
                        reader.ReadLine();
                        reader.ReadLine();
                        reader.ReadLine();
                        while ((linea = reader.ReadLine()) != null)
                        {
                            {
                                docum = linea.Split(',')[6].Trim();
                                estado = linea.Split(',')[9].Trim();
                                // Same dot-to-comma replacement and culture-dependent parse as the
                                // text variant.
                                valor = Decimal.Parse(linea.Split(',')[8].Trim().Replace('.', ','));


                                List<DatosSAPModel> datosOrdenDocumento = datosSAPDataMapper.GetByOrdenDocumento(cargaRespuesta.idOrdenDispercion, docum);

                                if (datosOrdenDocumento.Count > 0)
                                {
                                    // As in the text variant, only a record still at IdEstado 3 is
                                    // updated and counted.
                                    DatosSAPModel dato = datosOrdenDocumento.Where(c => c.IdEstado == 3).FirstOrDefault();
                                    List<EstadosModel> estados = new EstadosDataMapper().GetAll();

                                    if (dato != null)
                                    {
                                        dato.CausalRechazo = linea.Split(',')[12].Trim();
                                        dato.IdEstado = estado == "APLICADO" ?
                                            estados.Where(z => z.Nombre == "Transacción Exitosa").FirstOrDefault().Id :
                                            estados.Where(z => z.Nombre == "Transacción Rechazada").FirstOrDefault().Id;
                                        datosSAPDataMapper.Update(dato);

                                        if (estado == "APLICADO")
                                        {
                                            total += valor;
                                        }
                                    }
                                }

                            }

                        }

                        // One movement per file, with the negated sum of the applied amounts,
                        // credited to the order's client.
                        clientesMovimientosDataMapper.Create(new ClientesMovimientosModel
                        {
                            IdCliente = od.IdCliente,
                            IdUsuarioSistema = usuario.Id,
                            Valor = total * (-1),
                            FechaRegistro = DateTime.Now,
                            Estado = true,
                            FechaMovimiento = DateTime.Now,
                            Observacion = "Movimiento generado por la dispersión numero: " + od.Id
                        });

                        // The order is marked "Procesada" once every line has been handled.
                        od.IdEstado = new EstadosDataMapper().GetAll().Where(_ => _.Nombre == "Procesada").FirstOrDefault().Id;

                        new OrdenDispersionDataMapper().Update(od);
                    }
                    catch (Exception ex)
                    {
                        throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
                    }
                }

                return cargaRespuesta.idOrdenDispercion;
            }
            catch (Exception ex)
            {
                Logger.Log("DatosSAPBusiness", "SetArchivoRespuestaBancoExcel", ex.Message);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
    }
}
