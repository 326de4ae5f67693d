/*
 * Exercises the service's gateway endpoints end to end: the dispersion operations that turn a
 * gateway transaction into a client movement and a dispersion order, and the two recharge webhooks
 * that credit a client per payment. Transaccion writes a transaction as a JSON file into the
 * folder named by the PasarellaTransacciones setting. Dispersar then asks the service to act on
 * that id, sending a merchant user's Basic credentials. Each test creates its own client from
 * Unico values, so its checks on movements and orders count only that client's rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static CashOut.Tests.Servicio;

namespace CashOut.Tests
{
    /// <summary>Dispersion from a gateway transaction, and the gateway's recharge webhooks.</summary>
    public class PasarelaTests
    {
        /// <summary>Records a gateway transaction for the gateway stand-in, as only a test may.</summary>
        private static int Transaccion(string estado, bool marcada, params string[] nits)
        {
            // The id is at least nine digits and also names the file, so each call writes its own
            // transaction file.
            int id = new Random().Next(100000000, int.MaxValue);
            // Each NIT gets a line of 10000, so two NITs add up to the 20000 amount written below;
            // marcada sets the tormeria and dispersion flags together.
            string mensaje = JsonConvert.SerializeObject(new { tormeria = marcada, dispersion = marcada, transacciones = nits.Select(n => new { NIT = n, valor = 10000 }) });
            // additionaldata is a JSON string whose message is itself a JSON string, so the detail
            // is serialized twice; idstatus.nombre carries the state name the service checks.
            File.WriteAllText(Path.Combine(Ajuste("PasarellaTransacciones"), id + ".json"), JsonConvert.SerializeObject(new { id = id.ToString(), amount = 20000, additionaldata = JsonConvert.SerializeObject(new { message = mensaje }), idstatus = new { id = 1, nombre = estado } }));
            return id;
        }

        /// <summary>The merchant's call: its own user's credentials as HTTP Basic.</summary>
        private static Tuple<HttpStatusCode, JToken> Dispersar(string operacion, int id, string usuario, string clave)
        {
            // Operations whose name ends in Tormeria take the id as idTransaccionTormeria; the
            // others take it as idTransaccion.
            object cuerpo = operacion.EndsWith("Tormeria") ? (object)new { idTransaccionTormeria = id } : new { idTransaccion = id };
            // The credential is base64 of user:password in UTF-8, and no bearer token is sent, so
            // these credentials alone identify the merchant user.
            return Llamar(HttpMethod.Post, operacion, cuerpo, null, "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(usuario + ":" + clave)));
        }

        [Fact]
        public void CrearDispersionDesdeUnaTransaccionPagadaCreaLaOrdenPendienteConUnaLineaPorNit()
        {
            string u = Unico();
            int idCliente = (int)Post("CreateCliente", new { Nombre = "Comercio " + u, Identificacion = u, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1 })["Id"];
            // The user is created with the MD5 of its password, while Dispersar sends the plain
            // password over Basic.
            Post("CreateUsuarioSistema", new { Nombre = "Comercio " + u, Username = "m" + u, Password = Md5("clave" + u), Estado = true, FechaCreacion = DateTime.Now, IdCliente = idCliente, Perfil = "Operador" });
            int id = Transaccion("Exitosa", true, "800100200", "52300400");

            // A marked, successful transaction with two NITs returns 1 and credits the client once
            // with the full 20000 amount.
            Assert.Equal(1, (int)Correcto(Dispersar("CrearDispersionDesdeTransaccionTormeria", id, "m" + u, "clave" + u)));
            Assert.Equal(20000m, (decimal)Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente).Single()["Valor"]);
            JToken orden = Get("GetOrdenDispersionByIdCliente?IdCliente=" + idCliente).Single();
            // The new order is in state 9 and points back to the gateway transaction id.
            Assert.Equal(9, (int)orden["IdEstado"]);
            Assert.Equal(id, (int)orden["IdTransaccionMerchant"]);
            // Sorting by receiver id puts 52300400 before 800100200, so the bank and account-type
            // arrays below are read in that order.
            var lineas = Get("GetDatosSAPByIdOrden?IdOrden=" + orden["Id"]).OrderBy(l => (string)l["IdentificacionReceptor"]).ToList();
            Assert.Equal(new[] { "52300400", "800100200" }, lineas.Select(l => (string)l["IdentificacionReceptor"]));
            Assert.Equal(new[] { "1051", "1007" }, lineas.Select(l => (string)l["BancoReceptor"]));
            Assert.Equal(new[] { "20", "21" }, lineas.Select(l => (string)l["TipoCuentaReceptor"]));
            Assert.All(lineas, l => Assert.Equal(3, (int)l["IdEstado"]));

            // Dispersing the same transaction a second time is refused with code 001.
            Falla(Dispersar("CrearDispersionDesdeTransaccionTormeria", id, "m" + u, "clave" + u), HttpStatusCode.BadRequest, "001");
            foreach (string operacion in new[] { "CrearDispersionDesdeTransaccionTormeria", "CrearDispersionDesdeDalvoVel" })
            {
                // A transaction naming NIT 999 is refused by both operations with 001; the two
                // Single checks after the loop show these failures add no movement or order.
                Falla(Dispersar(operacion, Transaccion("Exitosa", true, "800100200", "999"), "m" + u, "clave" + u), HttpStatusCode.BadRequest, "001");
            }
            Assert.Single(Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente));
            Assert.Single(Get("GetOrdenDispersionByIdCliente?IdCliente=" + idCliente));
            // An unmarked transaction is not an error: DalvoVel answers 0.
            Assert.Equal(0, (int)Correcto(Dispersar("CrearDispersionDesdeDalvoVel", Transaccion("Exitosa", false, "800100200"), "m" + u, "clave" + u)));
            // A wrong password for an existing user gets 403 with code 003.
            Falla(Dispersar("CrearDispersionDesdeDalvoVel", Transaccion("Exitosa", true, "800100200"), "m" + u, "otra"), HttpStatusCode.Forbidden, "003");
        }

        [Fact]
        public void CrearDispersionRechazaLaTransaccionDesconocidaOLaNoExitosa()
        {
            // A transaction that exists but is not in state Exitosa.
            int pendiente = Transaccion("Pendiente", true, "800100200");
            foreach (string operacion in new[] { "CrearDispersionDesdeTransaccionTormeria", "CrearDispersionDesdeDalvoVel" })
            {
                // This test writes no file for pendiente + 1, so that id is expected to be
                // unknown, and the description ends with no existe.
                var r = Dispersar(operacion, pendiente + 1, "admin", "Admin123*");
                Falla(r, HttpStatusCode.BadRequest, "001");
                Assert.EndsWith("no existe", (string)r.Item2["Descripcion"]);
                // A transaction that exists but is not successful is refused the same way, and the
                // description names the required state.
                r = Dispersar(operacion, pendiente, "admin", "Admin123*");
                Falla(r, HttpStatusCode.BadRequest, "001");
                Assert.EndsWith("estado Exitosa.", (string)r.Item2["Descripcion"]);
            }
        }

        [Fact]
        public void ReibirRecargaMerchantAbonaAlClienteCadaPagoExitoso()
        {
            int idCliente = (int)Post("CreateCliente", new { Nombre = "Recarga " + Unico(), Identificacion = Unico(), Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1 })["Id"];
            // externalorder is built as clientId_suffix; the 0_ case below fails with 400, which
            // shows the part before the underscore picks the client. Here additionaldata is a
            // plain object, not a string.
            Func<string, int, string, string, Tuple<HttpStatusCode, JToken>> pagar = (id, valor, orden, estado) => Llamar(HttpMethod.Post, "ReibirRecargaMerchant",
                new { id, amount = valor, externalorder = orden, additionaldata = new { message = "{}" }, idstatus = new { id = 1, nombre = estado }, paymentmethod = new { id = 1, nombre = "PSE" } });

            string u = Unico();
            // Two successful payments on the same external order, told apart only by id, each
            // return their movement: first 15000, then 2500.
            Assert.Equal(15000m, (decimal)Correcto(pagar("a" + u, 15000, idCliente + "_" + u, "Exitosa"))["Valor"]);
            Assert.Equal(2500m, (decimal)Correcto(pagar("b" + u, 2500, idCliente + "_" + u, "Exitosa"))["Valor"]);
            // A rejected payment still answers 200, but with a JSON null body, and credits
            // nothing.
            Assert.Equal(JTokenType.Null, Correcto(pagar("c" + u, 700, idCliente + "_" + u, "Rechazada")).Type);
            Falla(pagar("d" + u, 900, "0_" + u, "Exitosa"), HttpStatusCode.BadRequest);

            var movimientos = Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente);
            // Only the two successful amounts are stored; sorting makes the check independent of
            // storage order.
            Assert.Equal(new[] { 2500m, 15000m }, movimientos.Select(m => (decimal)m["Valor"]).OrderBy(v => v));
            // Each movement's Observacion ends with u, the suffix of the external order.
            Assert.All(movimientos, m => Assert.EndsWith(u, (string)m["Observacion"]));
        }

        [Fact]
        public void ReibirRecargaMerchantLinkAbonaSoloElPagoExitosoMarcadoComoRecarga()
        {
            int idCliente = (int)Post("CreateCliente", new { Nombre = "Recarga link " + Unico(), Identificacion = Unico(), Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1 })["Id"];
            string u = Unico();
            // Here the client id travels inside message together with recargaCashOut; u is
            // appended to each id so every run's payments differ.
            Func<string, int, bool, string, JToken> pagar = (id, valor, recarga, estado) => Correcto(Llamar(HttpMethod.Post, "ReibirRecargaMerchantLink",
                new { id = id + u, amount = valor, additionaldata = new { message = JsonConvert.SerializeObject(new { recargaCashOut = recarga, idCliente }) }, idstatus = new { id = 1, nombre = estado }, paymentmethod = new { id = 1, nombre = "Tarjeta" } }));

            // A credited payment answers with the movement, which carries the client id and the
            // amount.
            Assert.Equal(idCliente, (int)pagar("a", 40000, true, "Exitosa")["IdCliente"]);
            Assert.Equal(1200m, (decimal)pagar("b", 1200, true, "Exitosa")["Valor"]);
            // Unmarked or unsuccessful payments still answer 200, with an object whose Observacion
            // gives the reason.
            Assert.Equal("El pago no esta marcado como recarga", (string)pagar("c", 300, false, "Exitosa")["Observacion"]);
            Assert.Equal("Transaccion no exitosa", (string)pagar("d", 500, true, "Pendiente")["Observacion"]);

            var movimientos = Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente);
            // Only the two marked, successful payments produced movements.
            Assert.Equal(new[] { 1200m, 40000m }, movimientos.Select(m => (decimal)m["Valor"]).OrderBy(v => v));
        }
    }
}
