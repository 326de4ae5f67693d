/*
 * Checks the service's access rules over HTTP, using the shared helpers of Servicio. A user
 * created with an MD5-hashed password logs in and gets a token, which is also stored on the user's
 * record and opens the operations. The password reset only works with an administrator's token. A
 * missing token, a token signed with another secret and an expired token each get a different
 * status or error code. A profile outside an operation's allowed roles is refused, while the login
 * itself needs no token.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static CashOut.Tests.Servicio;

namespace CashOut.Tests
{
    /// <summary>Login, password reset, and access control on the operations.</summary>
    public class AccesoTests
    {
        [Fact]
        public void LoginDaUnTokenQueAbreElServicioYForgotPassCambiaLaClave()
        {
            string u = Unico();
            int id = (int)Post("CreateUsuarioSistema", new { Nombre = "Olvido " + u, Username = "o" + u, Password = Md5("vieja"), Estado = true, FechaCreacion = DateTime.Now, Perfil = "Administrador" })["Id"];
            string token = Login("o" + u, "vieja");
            // The token that login hands out is the same value the service keeps on the user's
            // record.
            Assert.Equal(token, (string)Get("GetUsuarioSistemaById?Id=" + id)["TokenSession"]);
            Assert.NotNull(Get("GetAllBancos", token));

            // A GET login with the hash in the query string must not succeed; the accepted form is
            // a POST with the hash as the body, as used further down.
            Assert.NotEqual(HttpStatusCode.OK, Llamar(HttpMethod.Get, "Login?UserName=o" + u + "&PassWord=" + Md5("vieja")).Item1);

            int idCliente;
            // The same reset gets three outcomes: no token gives 403 with code "003", an Operador
            // token gives 403 with "004", and the administrator's token succeeds with an empty
            // body.
            Falla(Llamar(HttpMethod.Post, "ForgotPassUsuarioSistema", new { Id = id, Password = Md5("nueva") }), HttpStatusCode.Forbidden, "003");
            Falla(Llamar(HttpMethod.Post, "ForgotPassUsuarioSistema", new { Id = id, Password = Md5("nueva") }, UsuarioDeCliente("Operador", out idCliente)), HttpStatusCode.Forbidden, "004");
            Assert.Null(Llamar(HttpMethod.Post, "ForgotPassUsuarioSistema", new { Id = id, Password = Md5("nueva") }, token).Item2);
            // After the reset, the old password is refused with the same "003" code as a missing
            // token.
            Falla(Llamar(HttpMethod.Post, "Login?UserName=o" + u, Md5("vieja")), HttpStatusCode.Forbidden, "003");
            Assert.NotNull(Get("GetAllBancos", Login("o" + u, "nueva")));
        }

        [Fact]
        public void SinTokenEs403YConTokenFalsoOVencidoEs401()
        {
            Falla(Llamar(HttpMethod.Get, "GetAllBancos"), HttpStatusCode.Forbidden, "003");
            string secreto = Ajuste("JWT_SECRET_KEY");
            // A token signed with the secret plus one extra character must be rejected with 401;
            // only the status is checked here, while the expired token must also carry code "002".
            Falla(Llamar(HttpMethod.Get, "GetAllBancos", null, Jwt(secreto + "x", DateTime.UtcNow.AddHours(1))), HttpStatusCode.Unauthorized);
            Falla(Llamar(HttpMethod.Get, "GetAllBancos", null, Jwt(secreto, DateTime.UtcNow.AddHours(-1))), HttpStatusCode.Unauthorized, "002");
        }

        [Fact]
        public void UnPerfilFueraDeAuthorizeRoleEs403YAllowAnonymousNoPideToken()
        {
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            // The operator's token is refused for bank creation (403, "004") but accepted for
            // reading banks.
            Falla(Llamar(HttpMethod.Post, "CreateBanco", new { Nombre = "X", Codigo = "X" }, operador), HttpStatusCode.Forbidden, "004");
            Assert.NotNull(Get("GetAllBancos", operador));
            Falla(Llamar(HttpMethod.Post, "Login?UserName=admin", Md5("otra")), HttpStatusCode.Forbidden, "003");
        }

        /// <summary>A token signed with the given secret, with the settings' audience and issuer.</summary>
        private static string Jwt(string secreto, DateTime vence)
        {
            Func<object, string> b64 = o => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Seconds since the Unix epoch. With nbf and iat set two hours earlier, a token that
            // expires at now + 1h became valid at now - 1h. A token that expires at now - 1h ran
            // out an hour ago.
            long exp = (long)(vence - new DateTime(1970, 1, 1)).TotalSeconds;
            string datos = b64(new { alg = "HS256", typ = "JWT" }) + "." + b64(new { IdUser = "1", Perfil = "Administrador", nbf = exp - 7200, iat = exp - 7200, exp, iss = Ajuste("JWT_ISSUER_TOKEN"), aud = Ajuste("JWT_AUDIENCE_TOKEN") });
            // HS256: HMAC-SHA256 over "header.payload" with the UTF-8 bytes of the secret, then
            // base64url without padding, the same encoding as the two other parts.
            byte[] firma = new HMACSHA256(Encoding.UTF8.GetBytes(secreto)).ComputeHash(Encoding.UTF8.GetBytes(datos));
            return datos + "." + Convert.ToBase64String(firma).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
