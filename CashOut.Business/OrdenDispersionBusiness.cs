/*
 * Business rules for dispersion orders and their payment records (DatosSAPModel). CreateWithCash
 * rejects an empty payment list and returns the stored order when a client reuses an order
 * reference. It also rejects payment references already on file and stamps each payment with a
 * "Registro" state before handing everything to the mapper. Cerrar moves an order to "Finalizada
 * Vacia" or "Pendiente" depending on whether it has payments, then sends the notification mail and
 * the client webhooks. Most other methods pass straight through to OrdenDispersionDataMapper, and
 * errors are raised as WebFaultException<ExceptionInfo>.
 */
using CashOut.Data;
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;

namespace CashOut.Business
    {
    public class OrdenDispersionBusiness
        {

        #region Methods

        public OrdenDispersionModel Create(OrdenDispersionModel item)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            return ordenDispersionDataMapper.Create(item);

            }

        /// <summary>
        /// Checks run in this order: empty list, then existing order reference, then per-payment
        /// checks. Nothing is written until all of them pass, and the final insert is done by the
        /// mapper's CreateWithCash with the calling user.
        /// </summary>
        public OrdenDispersionExtent CreateWithCash(OrdenDispersionExtent ordenExtend, UsuarioSistemaModel user)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            DatosSAPDataMapper datosSAPDataMapper = new DatosSAPDataMapper();
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            EstadosBusiness estadosBusiness = new EstadosBusiness();
            try
                {
                // A null list fails here with a NullReferenceException, which the general catch
                // turns into a 500 with code 001.
                if (ordenExtend.datosSAPs.Count == 0)
                    {
                    throw new WebFaultException<ExceptionInfo>(
                                      new ExceptionInfo("003", "No es posible crear la orden sin un pago."), System.Net.HttpStatusCode.BadRequest);
                    }
                OrdenDispersionModel ordenInDb;
                List<string> ReferenciaInvalidas;
                // The same reference for the same client is treated as a repeat submission. The
                // stored order and its stored payments are returned, and the incoming payments are
                // ignored without any state or duplicate check.
                if ((ordenInDb = ordenDispersionDataMapper.GetByReferencia(ordenExtend.Referencia, (int)ordenExtend.IdCliente)) != null)
                    {
                    return new OrdenDispersionExtent(ordenInDb)
                        {
                        datosSAPs = datosSAPDataMapper.GetByOrdenDispersion(ordenInDb.Id)
                        };
                    }
                else
                    {
                    ReferenciaInvalidas = new List<string>();
                    foreach (DatosSAPModel pago in ordenExtend.datosSAPs)
                        {
                        // Duplicates are collected rather than thrown at once, so a single
                        // response lists every repeated reference, joined by commas.
                        if (datosSAPDataMapper.GetByReferencia(pago.Referencia, (int)ordenExtend.IdCliente) != null)
                            {
                            ReferenciaInvalidas.Add(pago.Referencia);
                            }

                        BancosModel bancosModel = bancosDataMapper.GetByCodigo( pago.BancoReceptor);
                        // Each check overwrites the earlier result, so the last failing rule wins:
                        // a null account number beats a bad account type, which beats an unknown
                        // bank. Only account types "20", "21" and "22" pass. Example: an unknown
                        // bank with type "10" ends as "Tipo cuenta invalido".
                        string strregistro = bancosModel == null ? "Banco invalido" : "Aceptado";
                        strregistro = pago.TipoCuentaReceptor == "21" || pago.TipoCuentaReceptor == "20" || pago.TipoCuentaReceptor == "22" ? strregistro : "Tipo cuenta invalido";

                     
                            strregistro = pago.NumeroCuentaReceptor == null ? "Error en la cuenta" : strregistro;
                            // The chosen text must match a state name under "Registro". If none
                            // matches, FirstOrDefault yields null and the .Id access throws, which
                            // ends as a 500 with code 001.
                            pago.IdEstado = estadosBusiness.GetByTipo("Registro").Where(x => x.Nombre == strregistro).FirstOrDefault().Id;
                        }
                    // States have already been set on the incoming payments, but the whole request
                    // is refused if any reference was repeated.
                    if (ReferenciaInvalidas.Count > 0)
                        {
                        throw new WebFaultException<ExceptionInfo>(
                                         new ExceptionInfo("003", "Las referencias " + string.Join(",",ReferenciaInvalidas) + " ya se encuentran ingresadas. Por favor validar"),
                                         System.Net.HttpStatusCode.BadRequest);
                        }
                    return ordenDispersionDataMapper.CreateWithCash(ordenExtend, user);
                    }
                }
            catch (WebFaultException<ExceptionInfo> ex)
                {

                throw ex;
                }
            catch (Exception ex)
                {
                // Unexpected errors are logged to the monthly file and returned with their
                // original message under code 001 and status 500.
                Logger.Log("OrdenDispersionBusiness", "CreateWithCash", ex.Message);
                throw new WebFaultException<ExceptionInfo>(
                  new ExceptionInfo("001", ex.Message), System.Net.HttpStatusCode.InternalServerError);

                }

            }

        /// <summary>
        /// Returns false when loading or updating the order fails. Once the update has run, mail
        /// and webhook failures are ignored and true is returned.
        /// </summary>
        public bool Cerrar(int id)
            {
            try
                {
                OrdenDispersionModel ordenDispersion = new OrdenDispersionDataMapper().GetById(id);
                List<DatosSAPModel> pagos =    new DatosSAPDataMapper().GetByOrdenDispersion(id);
                // An order with no payments ends as "Finalizada Vacia", and any other order waits
                // as "Pendiente". Both states are looked up by name under the "Dispersion" tipo.
                if (pagos.Count == 0)
                    {
                    ordenDispersion.IdEstado = new EstadosDataMapper().GetByTipo("Dispersion").Where(x => x.Nombre == "Finalizada Vacia").FirstOrDefault().Id;
                    } else
                    {
                    ordenDispersion.IdEstado = new EstadosDataMapper().GetByTipo("Dispersion").Where(x => x.Nombre == "Pendiente").FirstOrDefault().Id;
                    }
                   

                OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
                ordenDispersionDataMapper.Update(ordenDispersion);

                // The mail names the user who owns the order and that user's client. If the user
                // has no client id, the cast throws and Cerrar returns false, even though the new
                // state has already been saved.
                UsuarioSistemaModel usuario = new UsuarioSistemaDataMapper().GetById((int)ordenDispersion.IdUsuarioSistema);
                ClientesModel cliente = new ClientesDataMapper().GetById((int)usuario.IdCliente);
                try
                    {
                    // These steps share one try block, so if the mail fails on both attempts,
                    // neither webhook is called. The client webhook fires only for an empty order,
                    // while the summary webhook fires for every order.
                    new EmailBusiness().SendMailDispersionCreada(cliente.Nombre, usuario.Nombre, ordenDispersion.Id.ToString());
                    if (pagos.Count == 0)
                        {  new DatosSAPBusiness().ConsumirWebHookCliente(id);
                        }
                    new DatosSAPBusiness().ConsumirWebHookResumen(id);

                    }
                catch (Exception)
                    {
                    }

                return true;
                }
            catch (Exception)
                {
                return false;
                }
            }

        /// <summary>
        /// Sends the same notification mail without touching the order state. Unlike Cerrar, any
        /// failure is passed on to the caller.
        /// </summary>
        public bool EnviarMailCierre(int id)
            {
            try
                {
                OrdenDispersionModel ordenDispersion = new OrdenDispersionDataMapper().GetById(id);

                UsuarioSistemaModel usuario = new UsuarioSistemaDataMapper().GetById((int)ordenDispersion.IdUsuarioSistema);
                ClientesModel cliente = new ClientesDataMapper().GetById((int)usuario.IdCliente);

                return new EmailBusiness().SendMailDispersionCreada(cliente.Nombre, usuario.Nombre, ordenDispersion.Id.ToString());
                }
            catch (Exception ex)
                {

                throw ex;
                }
            }
        public void Update(OrdenDispersionModel item)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            ordenDispersionDataMapper.Update(item);
            }

        public List<OrdenDispersionModel> GetAll()
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            return ordenDispersionDataMapper.GetAll();
            }
        public OrdenDispersionModel GetById(int Id)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            return ordenDispersionDataMapper.GetById(Id);
            }
        public OrdenDispersionExtent GetExtById(int Id)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            DatosSAPDataMapper datosSAPsDataMapper = new DatosSAPDataMapper();
            OrdenDispersionExtent OrdenExtends= new  OrdenDispersionExtent(ordenDispersionDataMapper.GetById(Id));
            OrdenExtends.datosSAPs = datosSAPsDataMapper.GetByOrdenDispersion(Id);
            return OrdenExtends;
            }
        public OrdenDispersionExtent GetExtByReferencia(string Referencia, int  IdCliente)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            DatosSAPDataMapper datosSAPsDataMapper = new DatosSAPDataMapper();
           var  Orden = ordenDispersionDataMapper.GetByReferencia(Referencia, IdCliente);
            // A missing reference is reported as 404 with code 005 instead of returning null.
            if (Orden == null)
                {
                throw new WebFaultException<ExceptionInfo>(
                new ExceptionInfo("005", "La referencia buscada no existe."), HttpStatusCode.NotFound);
                }
            OrdenDispersionExtent OrdenExtends = new OrdenDispersionExtent(Orden);
            OrdenExtends.datosSAPs = datosSAPsDataMapper.GetByOrdenDispersion(Orden.Id);
            return OrdenExtends;
            }

        public OrdenDispersionModel GetByIdTransaccionMerchant(Int32 IdTransaccionMerchant) {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            
            return ordenDispersionDataMapper.GetByIdTransaccionMerchant(IdTransaccionMerchant);
        }

        public List<OrdenDispersionModel> GetByClientes(int IdCliente)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            return ordenDispersionDataMapper.GetByClientes(IdCliente);
            }

        public List<OrdenDispersionModel> GetByEstados(int IdEstado)
            {
            OrdenDispersionDataMapper ordenDispersionDataMapper = new OrdenDispersionDataMapper();
            return ordenDispersionDataMapper.GetByEstados(IdEstado);
            }

        #endregion
        }
    }
