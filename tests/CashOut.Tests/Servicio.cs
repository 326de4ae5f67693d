/*
 * Helpers every test uses to reach the service over HTTP and to read its configuration. Llamar
 * sends one blocking request and returns the status together with the parsed JSON body. Get and
 * Post add the administrator's token and assert a 200 through Correcto, while Falla checks error
 * answers. The administrator token is fetched on the first use of Admin and then shared by all
 * callers. UsuarioDeCliente builds a client and a user through Post and returns that user's own
 * token from Login.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace CashOut.Tests
{
    /// <summary>
    /// Calls the running service over HTTP as its clients do (started by scripts/start.sh).
    /// </summary>
    public static class Servicio
    {
        /// <summary>
        /// CASHOUT_URL overrides the base address; operation names are appended directly, so it
        /// must end with a slash.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("CASHOUT_URL") ?? "http://127.0.0.1:8733/CashOutService.svc/";
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Dates in request bodies go out in the Microsoft /Date(...)/ form.
        /// </summary>
        private static readonly JsonSerializerSettings json = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
        // One login for the whole run: each Login replaces the user's stored token.
        private static readonly Lazy<string> tokenAdmin = new Lazy<string>(() => Login("admin", "Admin123*"));

        /// <summary>Web.config's appSettings, as the service reads them.</summary>
        public static string Ajuste(string clave)
        {
            // The path climbs five levels from the test binaries to the service project's
            // Web.config; First throws if the key is absent.
            string ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../CashOut/Web.config");
            return XDocument.Load(ruta).Descendants("add").First(e => (string)e.Attribute("key") == clave).Attribute("value").Value;
        }

        public static Tuple<HttpStatusCode, JToken> Llamar(HttpMethod metodo, string ruta, object cuerpo = null, string token = null, string autorizacion = null)
        {
            HttpRequestMessage pedido = new HttpRequestMessage(metodo, Url + ruta);
            if (token != null) pedido.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            if (autorizacion != null) pedido.Headers.TryAddWithoutValidation("Authorization", autorizacion);
            // A GET carries no body unless one is given; every other method gets JSON content,
            // which is empty when cuerpo is null.
            if (cuerpo != null || metodo != HttpMethod.Get)
            {
                pedido.Content = new StringContent(cuerpo == null ? "" : JsonConvert.SerializeObject(cuerpo, json), Encoding.UTF8, "application/json");
            }
            // Blocking on Result makes each call finish before the test goes on.
            HttpResponseMessage respuesta = http.SendAsync(pedido).Result;
            string texto = respuesta.Content.ReadAsStringAsync().Result;
            // An empty or whitespace body becomes null instead of a parse error; any other text
            // must be valid JSON.
            return Tuple.Create(respuesta.StatusCode, texto.Trim() == "" ? null : JToken.Parse(texto));
        }

        public static JToken Get(string ruta, string token = null)
        {
            // Without a token, the administrator's is used.
            return Correcto(Llamar(HttpMethod.Get, ruta, null, token ?? Admin()));
        }

        public static JToken Post(string operacion, object cuerpo, string token = null)
        {
            return Correcto(Llamar(HttpMethod.Post, operacion, cuerpo, token ?? Admin()));
        }

        public static JToken Correcto(Tuple<HttpStatusCode, JToken> r)
        {
            // On failure the message shows the status and the body.
            Assert.True(r.Item1 == HttpStatusCode.OK, r.Item1 + " " + r.Item2);
            return r.Item2;
        }

        /// <summary>Asserts an error answer: its status and the ExceptionInfo code it carries.</summary>
        public static void Falla(Tuple<HttpStatusCode, JToken> r, HttpStatusCode estado, string codigo = null)
        {
            Assert.Equal(estado, r.Item1);
            // The code is read from ErrorCode in the JSON body, so pass codigo only for answers
            // that carry one.
            if (codigo != null) Assert.Equal(codigo, (string)r.Item2["ErrorCode"]);
        }

        public static string Md5(string texto)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Lowercase hex with two digits per byte, 32 characters in all.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(texto)).Select(b => b.ToString("x2")));
            }
        }

        public static string Login(string usuario, string clave)
        {
            // The body is the MD5 of the password, sent as a JSON string, and the user name goes
            // in the query.
            return (string)Correcto(Llamar(HttpMethod.Post, "Login?UserName=" + usuario, Md5(clave)))["TokenSession"];
        }

        /// <summary>The seeded administrator (README).</summary>
        public static string Admin()
        {
            return tokenAdmin.Value;
        }

        public static string Unico()
        {
            // The first 10 hex digits of a new GUID, which keep names and identifications apart
            // between runs.
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>A new enabled client and a user of it with the given profile; returns the user's token.</summary>
        public static string UsuarioDeCliente(string perfil, out int idCliente, string urlNotificacion = null)
        {
            string u = Unico();
            idCliente = (int)Post("CreateCliente", new { Nombre = "Cliente " + u, Identificacion = u, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1, UrlNotificacion = urlNotificacion })["Id"];
            // The stored password is the MD5 of clave plus u; Login hashes the plain password the
            // same way.
            Post("CreateUsuarioSistema", new { Nombre = "Usuario " + u, Username = "u" + u, Password = Md5("clave" + u), Estado = true, FechaCreacion = DateTime.Now, IdCliente = idCliente, Perfil = perfil });
            return Login("u" + u, "clave" + u);
        }
    }
}
