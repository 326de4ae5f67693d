/*
 * Enforces per-operation authorization for a WCF service. MyOperationBehavior, used as an
 * attribute on an operation, attaches a MyParameterInspector to that operation's client and
 * dispatch pipelines, and the inspector's BeforeCall gates each call. BeforeCall lets
 * AllowAnonymous methods through. Otherwise it requires an Authorization header, validates it
 * through TokenValidationHandler, and reads the user id from the claims that validation put on
 * Thread.CurrentPrincipal. It then loads that user and checks its profile against any
 * AuthorizeRole list. Any refusal is thrown as a WebFaultException with HTTP 403, so the operation
 * body never runs.
 */
using CashOut.Behaviours;
using CashOut.Business;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Web;
using System.Reflection;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Threading;
using System.Security.Claims;

namespace CashOut.Behaviours
{
    /// <summary>
    /// Marker that BeforeCall looks for on the operation's synchronous method; a method carrying it
    /// skips token and role checks entirely.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowAnonymousAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class AuthorizeRoleAttribute : Attribute
    {
        public string[] Roles { get; }

        public AuthorizeRoleAttribute(params string[] roles)
        {
            Roles = roles;
        }
    }


    public class MyOperationBehavior : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
            Logger.Log("MyOperationBehavior", "AddBindingParameters", operationDescription.Name);
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.ParameterInspectors.Add(new MyParameterInspector(operationDescription));
            Logger.Log("MyOperationBehavior", "ApplyClientBehavior", operationDescription.Name);
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.ParameterInspectors.Add(new MyParameterInspector(operationDescription));
            Logger.Log("MyOperationBehavior", "ApplyDispatchBehavior", operationDescription.Name);
        }

        public void Validate(OperationDescription operationDescription)
        {
            Logger.Log("MyOperationBehavior", "Validate", operationDescription.Name);
        }
    }

    internal class MyParameterInspector : IParameterInspector
    {
        /// <summary>
        /// Kept so BeforeCall can reflect over SyncMethod for AllowAnonymous and AuthorizeRole
        /// attributes at call time.
        /// </summary>
        private readonly OperationDescription _operationDescription;

        public MyParameterInspector(OperationDescription operationDescription)
        {
            _operationDescription = operationDescription;
        }
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            Logger.Log("MyParameterInspector", "AfterCall", operationName);
        }

        /// <summary>
        /// The returned value becomes the correlationState handed to AfterCall, which ignores it;
        /// the outcome is expressed only by returning versus throwing.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            //verificar si es una llamada permitida
            var allowAnonymousAttribute = _operationDescription.SyncMethod?.GetCustomAttributes(typeof(AllowAnonymousAttribute), false).FirstOrDefault() as AllowAnonymousAttribute;

            // When SyncMethod is null no attribute is found, so such an operation always goes
            // through full authentication.
            if (allowAnonymousAttribute != null)
            {
                //No necesita validar nada
                Logger.Log("MyParameterInspector", "BeforeCall - Skipped Auth", operationName);
                return true;
            }

            //verificar si esta autenticado
            string headerToken = "";
            // Only a presence check: a missing header leaves headerToken null and is refused
            // below. ValidarToken reads the header again itself.
            TokenValidationHandler.TryRetrieveToken(out headerToken);

            if (string.IsNullOrEmpty(headerToken))
            {
                Logger.Log("MyParameterInspector", "BeforeCall - No auth found", operationName);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("003", "No tiene permisos para usar el servicio"), HttpStatusCode.Forbidden);
            }
            

            // ValidarToken either returns true or throws its own 401 fault. On success it sets
            // Thread.CurrentPrincipal, which the claim lookup below depends on, so this call must
            // come first.
            TokenValidationHandler tokenValidationHandler = new TokenValidationHandler();
            //Validar token
            if (!tokenValidationHandler.ValidarToken())
            {
                Logger.Log("MyParameterInspector", "BeforeCall - No user found or invalid token", operationName);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("003", "No tiene permisos para usar el servicio"), HttpStatusCode.Forbidden);
            }

            int idUsuario = 0;
            if (Thread.CurrentPrincipal.Identity is ClaimsIdentity identity)
            {
                var claimIdUsuario = identity.FindFirst("IdUser")?.Value;
                // IdUser must be present and numeric or int.Parse throws; if the principal is not
                // a ClaimsIdentity, idUsuario stays 0.
                idUsuario = int.Parse(claimIdUsuario);

                var claimIdCliente = identity.FindFirst("IdCliente")?.Value;
                int IdCliente = int.Parse(claimIdCliente ?? "0");
            }
            
            //Se consulta el usuario autenticado
            var userLogged = new UsuarioSistemaBusiness().GetById(idUsuario);

            //Se busca si hay anotaciones de perfil en el servicio
            var profileAttribute = _operationDescription.SyncMethod?.GetCustomAttributes(typeof(AuthorizeRoleAttribute), false).FirstOrDefault() as AuthorizeRoleAttribute;

            //si esta definida la politica de que el perfil debe existir dentro de la politica entonces se valida
            if (profileAttribute != null && 
                !profileAttribute.Roles.Contains(userLogged.Perfil) && //perfil no listado
                !profileAttribute.Roles.Contains("Todos") //se permiten todos
                )
            {
                Logger.Log("MyParameterInspector", "BeforeCall - Unauthorized Profile ", operationName);
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("004", "El rol '" + userLogged.Perfil + "' no tiene acceso a " + operationName), HttpStatusCode.Forbidden);
            }

            //puede acceder
            Logger.Log("MyParameterInspector", "BeforeCall - Accepted ", operationName);
            return true;
        }
    }
}
