/*
 * Extracts the bearer token from the current WCF web request's Authorization header. It validates
 * that token as a JWT signed with a symmetric key, checking issuer, audience, lifetime and signing
 * key against appSettings values. On success the resulting ClaimsPrincipal is stored on both
 * Thread.CurrentPrincipal and HttpContext.Current.User, which is how later code such as the
 * parameter inspector reads the caller's claims. Each kind of validation failure becomes a
 * WebFaultException carrying an ExceptionInfo code and message. Token problems return HTTP 401,
 * and anything else returns 500.
 */
using CashOut.Behaviours;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Web;
using ExceptionInfo = CashOut.Business.ExceptionInfo;

namespace CashOut
{
    internal class TokenValidationHandler
    {
        /// <summary>
        /// Try to fetch authorization header from the current request context
        /// </summary>
        public static bool TryRetrieveToken(out string token)
        {
            token = null;
            // Reads the raw header of the request currently being dispatched, so an active
            // WebOperationContext is required.
            var authorizationHeader = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
            if (string.IsNullOrEmpty(authorizationHeader))
            {
                return false;
            }

            // Strips a leading "Bearer " (seven characters, case-sensitive): "Bearer abc.def.ghi"
            // yields "abc.def.ghi"; a header without that prefix is used whole as the token.
            token = authorizationHeader.StartsWith("Bearer ") ? authorizationHeader.Substring(7) : authorizationHeader;
            return true;
        }

        public bool ValidarToken()
        {
            string tokenString = null;

            if (!TryRetrieveToken(out tokenString))
            {
                // Thrown before the try block, so this plain 401 is not rewritten by the catch
                // clauses below.
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }

            try
            {
                var secretKey = ConfigurationManager.AppSettings["JWT_SECRET_KEY"];
                var audienceToken = ConfigurationManager.AppSettings["JWT_AUDIENCE_TOKEN"];
                var issuerToken = ConfigurationManager.AppSettings["JWT_ISSUER_TOKEN"];

                // The signing key bytes come straight from the configured string, so they must
                // match the key and encoding used where tokens are issued.
                var securityKey = new SymmetricSecurityKey(Encoding.Default.GetBytes(secretKey));
                var handler = new JwtSecurityTokenHandler();
                SecurityToken securityToken;

                var validationParameters = new TokenValidationParameters()
                {
                    ValidAudience = audienceToken,
                    ValidIssuer = issuerToken,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = securityKey
                };

                var principal = handler.ValidateToken(tokenString, validationParameters, out securityToken);

                // Both are set so code reading either Thread.CurrentPrincipal or
                // HttpContext.Current.User sees the validated claims.
                Thread.CurrentPrincipal = principal;
                HttpContext.Current.User = principal;

                return true;
            }
            catch (SecurityTokenExpiredException stEx)
            {
                // The expired, not-yet-valid and bad-signature exceptions derive from
                // SecurityTokenValidationException, so these catches must stay above its general
                // one to keep their specific codes.
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("002", "El token ha expirado. Vuelva a iniciar sesión."), HttpStatusCode.Unauthorized);
            }
            catch (SecurityTokenNotYetValidException vEx)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("003", "El token aún no es válido."), HttpStatusCode.Unauthorized);
            }
            catch (SecurityTokenInvalidSignatureException invalidSignEx)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("004", "La firma del token no es válida."), HttpStatusCode.Unauthorized);
            }
            catch (SecurityTokenValidationException sVEx)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "El token es inválido."), HttpStatusCode.Unauthorized);
            }
            // A value that can't be read as a JWT, malformed or with parts that don't decode, is an
            // invalid token too; SecurityTokenMalformedException is one such ArgumentException.
            catch (ArgumentException mEx)
            {
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", "El token es inválido."), HttpStatusCode.Unauthorized);
            }
            catch (Exception ex)
            {
                // Anything not matched above becomes a 500 under code 001 carrying the raw
                // exception message.
                throw new WebFaultException<ExceptionInfo>(new ExceptionInfo("001", ex.Message), HttpStatusCode.InternalServerError);
            }
        }
    }
}
