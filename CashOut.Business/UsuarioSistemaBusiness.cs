/*
 * Business layer for system users, where most methods forward to UsuarioSistemaDataMapper with a
 * fresh mapper per call. Login is the one method with rules. It looks the user up by name and
 * password, blocks users whose client is disabled, and asks TokenGenerator for a session token
 * built from the user's claims. It then saves the token and the last login time before returning
 * the record. Failures come back as WebFaultException<ExceptionInfo> and are written to the
 * monthly log.
 */
using CashOut.Data;
using CashOut.Model;
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Net;

namespace CashOut.Business
    {
    public class UsuarioSistemaBusiness
        {

        #region Methods

        public UsuarioSistemaModel Create(UsuarioSistemaModel item)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.Create(item);

            }
        public void Update(UsuarioSistemaModel item)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            usuarioSistemaDataMapper.Update(item);
            }

        public List<UsuarioSistemaModel> GetAll()
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetAll();
            }
        public List<UsuarioSistemaModel> GetAdmins()
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetAdmins();
            }
        public List<UsuarioSistemaModel> GetByIdCliente(int IdCliente)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetByIdCliente(IdCliente);
            }

        public UsuarioSistemaModel GetById(int Id)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetById(Id);
            }
        /// <summary>
        /// Login uses this lookup for its credential check, and the password is passed to the
        /// mapper exactly as received.
        /// </summary>
        public UsuarioSistemaModel GetByUserAndPassWord(string UserName, string PassWord)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetByUserAndPassWord(UserName, PassWord);
            }

        public UsuarioSistemaModel GetByUsername(string UserName)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetByUsername(UserName);
            }

        public UsuarioSistemaModel GetByToken(string Token)
            {
            UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
            return usuarioSistemaDataMapper.GetByToken(Token);
            }

        public UsuarioSistemaModel Login(string UserName, string PassWord)
            {
            try
                {
                UsuarioSistemaDataMapper usuarioSistemaDataMapper = new UsuarioSistemaDataMapper();
                UsuarioSistemaModel  recordUsuarioSistema = usuarioSistemaDataMapper.GetByUserAndPassWord(UserName, PassWord);
                // A name and password pair with no match gives 403 with code 003, without saying
                // which part was wrong.
                if (recordUsuarioSistema == null)
                    {
                    throw new WebFaultException<ExceptionInfo>(
                   new ExceptionInfo("003", "Usuario o Contraseña invalidos"),    HttpStatusCode.Forbidden);
                    }
                // Users with no client id skip this check. For everyone else, the client's Estado
                // must be true, or Login fails with 403 and code 004. If the client lookup yields
                // null, the access throws and ends as a 500 with code 001.
                if (recordUsuarioSistema.IdCliente != null)
                    {
                    ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
                    ClientesModel cliente= clientesDataMapper.GetById((int)recordUsuarioSistema.IdCliente);
                    if (!(bool)cliente.Estado)
                        {
                        throw new WebFaultException<ExceptionInfo>(
                        new ExceptionInfo("004", "Cliente inhablititado."), HttpStatusCode.Forbidden);
                        }
                    }
                //generar token
                Dictionary < string, string> claims = new Dictionary<string, string>();
                // Four claims go into the token: user name, profile, user id and client id, all as
                // text.
                claims.Add("Username", recordUsuarioSistema.Username);
                claims.Add("Perfil", recordUsuarioSistema.Perfil);
                claims.Add("IdUser", recordUsuarioSistema.Id.ToString());
                claims.Add("IdClient", recordUsuarioSistema.IdCliente.ToString());
                // The token is set on the record before Update, so the new token and the login
                // time are saved by the same Update call.
                recordUsuarioSistema.TokenSession = TokenGenerator.GenerateTokenJwt(claims);


                recordUsuarioSistema.FechaUltimoIngreso = DateTime.Now;
                usuarioSistemaDataMapper.Update(recordUsuarioSistema);
                return recordUsuarioSistema;

                }
            catch (WebFaultException<ExceptionInfo> ex)
                {
                Logger.Log("UsuarioSistemaModel", "Login", ex.Message + " " + ex.Detail + " Usuario: "+UserName);
                throw ex;
                }
            catch (Exception ex)
                {
                // Any other error is logged and returned as a 500 with code 001, carrying the
                // original message.
                Logger.Log("UsuarioSistemaModel", "Login", ex.Message);
                throw new WebFaultException<ExceptionInfo>(
                  new ExceptionInfo("001", ex.Message), System.Net.HttpStatusCode.InternalServerError);
                }
            }



            #endregion
        }
    }
