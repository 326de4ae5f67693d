/*
 * Exercises the service's catalogue endpoints end to end through the helpers imported statically
 * from Servicio. Each test creates its own rows, tagging names and codes with a fresh value from
 * Unico, then reads them back through the by-id, by-key and list endpoints. List results are
 * filtered down to the test's own rows before counting, since other rows can be present. Some
 * tests also check that a token whose profile lacks the right is answered Forbidden with code
 * "004".
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static CashOut.Tests.Servicio;

namespace CashOut.Tests
{
    /// <summary>Banks, clients, balance movements, states, notifications, system users and the webhook log.</summary>
    public class CatalogosTests
    {
        [Fact]
        public void BancosSeCreanActualizanYLeen()
        {
            // The suffix u makes every name and code unique to this run, so the EndsWith(u) filter
            // below counts only these two banks.
            string u = Unico();
            int uno = (int)Post("CreateBanco", new { Nombre = "Banco A " + u, Codigo = "A" + u, Estado = true, FechaRegistro = DateTime.Now })["Id"];
            int dos = (int)Post("CreateBanco", new { Nombre = "Banco B " + u, Codigo = "B" + u, Estado = true, FechaRegistro = DateTime.Now })["Id"];
            // Bank B gets code C and Estado false; so the lookup by the old code B must come back
            // as JSON null, and the lookup by C must find the same Id.
            Post("UpdateBanco", new { Id = dos, Nombre = "Banco C " + u, Codigo = "C" + u, Estado = false, FechaRegistro = DateTime.Now });

            Assert.Equal("Banco A " + u, (string)Get("GetBancoById?Id=" + uno)["Nombre"]);
            JToken cambiado = Get("GetBancoByCodigo?Codigo=C" + u);
            Assert.Equal(dos, (int)cambiado["Id"]);
            Assert.False((bool)cambiado["Estado"]);
            Assert.Equal(JTokenType.Null, Get("GetBancoByCodigo?Codigo=B" + u).Type);
            // GetAllBancos returns every bank, so the count is taken only over codes ending in
            // this run's suffix.
            Assert.Equal(2, Get("GetAllBancos").Count(b => ((string)b["Codigo"]).EndsWith(u)));

            // The database's own error reaches the caller: a bank needs its code.
            var sinCodigo = Llamar(HttpMethod.Post, "CreateBanco", new { Nombre = "Banco D " + u, Estado = true, FechaRegistro = DateTime.Now }, Admin());
            Falla(sinCodigo, HttpStatusCode.InternalServerError);
            // Item2 is the response body; it is read as a string and must name the missing column.
            Assert.Contains("\"Codigo\"", (string)sinCodigo.Item2);
        }

        [Fact]
        public void ClientesSeCreanActualizanYLeenYElResumenEsElDelUsuario()
        {
            string u = Unico();
            int idCliente;
            // UsuarioDeCliente returns a token for a new user with the given profile and puts that
            // user's client id in idCliente.
            string juridica = UsuarioDeCliente("Juridica", out idCliente);
            // This client is created without the Juridica token; the list check below expects the
            // Juridica user to see it anyway.
            int otro = (int)Post("CreateCliente", new { Nombre = "Otro " + u, Identificacion = "O" + u, Estado = true, IdUsuarioSistema = 1 })["Id"];
            // The update sends the whole row again, adding Apodo and EmailNotificacion.
            Post("UpdateCliente", new { Id = otro, Nombre = "Otro " + u, Identificacion = "O" + u, Estado = true, IdUsuarioSistema = 1, Apodo = "Apodo " + u, EmailNotificacion = u + "@correo.co" });

            JToken leido = Get("GetClienteById?Id=" + otro);
            Assert.Equal("Apodo " + u, (string)leido["Apodo"]);
            // A client with no movements reads back with a Saldo of exactly 0.
            Assert.Equal(0m, (decimal)leido["Saldo"]);
            // int.MaxValue is used as an id that no row has; the service answers JSON null, not an
            // error.
            Assert.Equal(JTokenType.Null, Get("GetClienteById?Id=" + int.MaxValue).Type);
            Assert.Equal(2, Get("GetAllClientes", juridica).Count(c => (int)c["Id"] == idCliente || (int)c["Id"] == otro));
            // GetResumenCliente takes no id: the client comes from the caller's token, so it must
            // be the Juridica user's own client.
            Assert.Equal(idCliente, (int)Get("GetResumenCliente", juridica)["Id"]);

            string operador = UsuarioDeCliente("Operador", out idCliente);
            // The same list call made with an Operador token is refused.
            Falla(Llamar(HttpMethod.Get, "GetAllClientes", null, operador), HttpStatusCode.Forbidden, "004");
        }

        [Fact]
        public void MovimientosSeCreanLeenPorClienteYFechasYMuevenElSaldo()
        {
            int idCliente;
            string juridica = UsuarioDeCliente("Juridica", out idCliente);
            // Movements carry signed values: +1000 in January here, and -100 in February below,
            // which is later updated to -250.
            int enero = (int)Post("CreateClientesMovimiento", new { IdCliente = idCliente, Valor = 1000m, FechaMovimiento = new DateTime(2020, 1, 10, 12, 0, 0), Estado = true, IdUsuarioSistema = 1, Observacion = "Recarga" })["Id"];
            int febrero = (int)Post("CreateClientesMovimiento", new { IdCliente = idCliente, Valor = -100m, FechaMovimiento = new DateTime(2020, 2, 10, 12, 0, 0), Estado = true, IdUsuarioSistema = 1 })["Id"];
            // Estado false and no FechaMovimiento: this 5000 must stay out of every total in the
            // summary.
            Post("CreateClientesMovimiento", new { IdCliente = idCliente, Valor = 5000m, Estado = false, IdUsuarioSistema = 1 });
            Post("UpdateClientesMovimiento", new { Id = febrero, IdCliente = idCliente, Valor = -250m, FechaMovimiento = new DateTime(2020, 2, 10, 12, 0, 0), Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1, Observacion = "Dispersion" });

            JToken resumen = Get("GetResumenCliente", juridica);
            // Worked figures: Saldo 1000 - 250 = 750, TotalIngresos 1000, TotalSalidas 250 as a
            // positive amount; the inactive 5000 counts nowhere.
            Assert.Equal(new[] { 750m, 1000m, 250m }, new[] { (decimal)resumen["Saldo"], (decimal)resumen["TotalIngresos"], (decimal)resumen["TotalSalidas"] });
            Assert.Equal("Dispersion", (string)Get("GetClientesMovimientoById?Id=" + febrero)["Observacion"]);
            Assert.Equal(JTokenType.Null, Get("GetClientesMovimientoById?Id=" + int.MaxValue).Type);
            // Listing by client returns all three rows, including the inactive one.
            Assert.Equal(3, Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente).Count());
            Assert.Equal(3, Get("GetAllClientesMovimientos").Count(m => (int)m["IdCliente"] == idCliente));
            // A January range returns only the January movement.
            Assert.Equal(new[] { enero }, Get("GetClientesMovimientoByIdClienteAndDates?IdCliente=" + idCliente + "&FechaIni=2020-01-01&FechaFin=2020-01-31").Select(m => (int)m["Id"]));
            // Both ends count: the range ends on 2020-02-10 and still includes the movement at
            // noon of that day.
            Assert.Equal(new[] { enero, febrero }, Get("GetClientesMovimientoByIdClienteAndDates?IdCliente=" + idCliente + "&FechaIni=2020-01-10&FechaFin=2020-02-10").Select(m => (int)m["Id"]));
            // Listing every client's movements is refused to a Juridica user.
            Falla(Llamar(HttpMethod.Get, "GetAllClientesMovimientos", null, juridica), HttpStatusCode.Forbidden, "004");
        }

        [Fact]
        public void EstadosSeCreanActualizanYLeenPorTipo()
        {
            string u = Unico();
            int uno = (int)Post("CreateEstado", new { Nombre = "Estado A " + u, TipoEstado = "Prueba" + u, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1, EsFinal = false, EsError = false })["Id"];
            int dos = (int)Post("CreateEstado", new { Nombre = "Estado B " + u, TipoEstado = "Prueba" + u, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1, EsFinal = false, EsError = false })["Id"];
            // The update also sets clase and turns EsFinal and EsError on.
            Post("UpdateEstado", new { Id = dos, Nombre = "Estado C " + u, TipoEstado = "Prueba" + u, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = 1, clase = "danger", EsFinal = true, EsError = true });

            JToken cambiado = Get("GetEstadoById?Id=" + dos);
            Assert.Equal("Estado C " + u, (string)cambiado["Nombre"]);
            Assert.True((bool)cambiado["EsFinal"] && (bool)cambiado["EsError"]);
            Assert.Equal(JTokenType.Null, Get("GetEstadoById?Id=" + int.MaxValue).Type);
            // The ids are sorted before comparing, because no order is asserted for the by-type
            // list.
            Assert.Equal(new[] { uno, dos }, Get("GetEstadosByTipo?Tipo=Prueba" + u).Select(e => (int)e["Id"]).OrderBy(i => i));
            // State 10 is a seeded row named "Abierta"; the order tests expect new orders to start
            // in state 10.
            Assert.Equal("Abierta", (string)Get("GetAllEstados").Single(e => (int)e["Id"] == 10)["Nombre"]);
        }

        [Fact]
        public void NotificacionesSeCreanLeenYSeMarcanLeidasPorCliente()
        {
            string u = Unico();
            int idCliente = (int)Post("CreateCliente", new { Nombre = "Avisos " + u, Identificacion = u, Estado = true, IdUsuarioSistema = 1 })["Id"];
            // Notification ids are read as long, unlike the other entities.
            long uno = (long)Post("CreateNotificaciones", new { ClientId = idCliente, Tipo = "info", Titulo = "Uno", Mensaje = "Primero", Priority = 1 })["Id"];
            long dos = (long)Post("CreateNotificaciones", new { ClientId = idCliente, Tipo = "info", Titulo = "Dos", Mensaje = "Segundo", Priority = 1 })["Id"];
            Post("UpdateNotificaciones", new { Id = dos, ClientId = idCliente, Tipo = "alerta", Titulo = "Dos " + u, Mensaje = "Segundo", CreatedAt = DateTime.Now, Priority = 2 });

            Assert.Equal("Dos " + u, (string)Get("GetNotificacionesById?Id=" + dos)["Titulo"]);
            // long.MaxValue stands for an id that no row has, giving JSON null.
            Assert.Equal(JTokenType.Null, Get("GetNotificacionesById?Id=" + long.MaxValue).Type);
            Assert.Equal(new[] { uno, dos }, Get("GetNotificacionesByClientes?ClientId=" + idCliente).Select(n => (long)n["Id"]).OrderBy(i => i));
            Assert.Equal(2, Get("GetAllNotificaciones").Count(n => (int)n["ClientId"] == idCliente));
            // GetUnreadCount returns a bare number; both new notifications start unread.
            Assert.Equal(2, (int)Get("GetUnreadCount?ClientId=" + idCliente));

            // Llamar is used directly because this endpoint needs PUT; it returns the status and
            // the body together.
            Tuple<HttpStatusCode, JToken> leidas = Llamar(HttpMethod.Put, "SetReadAllByClient?ClientId=" + idCliente, null, Admin());
            // The failure message shows the status and the body.
            Assert.True(leidas.Item1 == HttpStatusCode.OK && (bool)leidas.Item2, leidas.Item1 + " " + leidas.Item2);
            Assert.Equal(0, (int)Get("GetUnreadCount?ClientId=" + idCliente));
            // After SetReadAllByClient, every notification of the client reads as IsRead.
            Assert.True(Get("GetNotificacionesByClientes?ClientId=" + idCliente).All(n => (bool)n["IsRead"]));
        }

        [Fact]
        public void UsuariosSeCreanActualizanLeenYEntran()
        {
            string u = Unico();
            int idCliente = (int)Post("CreateCliente", new { Nombre = "Usuarios " + u, Identificacion = u, Estado = true, IdUsuarioSistema = 1 })["Id"];
            // The stored Password is Md5 of the same string that is later passed to Login as the
            // password.
            int deCliente = (int)Post("CreateUsuarioSistema", new { Nombre = "Cliente " + u, Username = "c" + u, Password = Md5("c" + u), Estado = true, FechaCreacion = DateTime.Now, IdCliente = idCliente, Perfil = "Juridica" })["Id"];
            int admin = (int)Post("CreateUsuarioSistema", new { Nombre = "Admin " + u, Username = "a" + u, Password = Md5("a" + u), Estado = true, FechaCreacion = DateTime.Now, Perfil = "Administrador" })["Id"];
            // The update changes this user's profile from Juridica to Coordinador.
            Post("UpdateUsuarioSistema", new { Id = deCliente, Nombre = "Coordina " + u, Username = "c" + u, Password = Md5("c" + u), Estado = true, FechaCreacion = DateTime.Now, IdCliente = idCliente, Perfil = "Coordinador" });

            Assert.Equal("Coordinador", (string)Get("GetUsuarioSistemaById?Id=" + deCliente)["Perfil"]);
            Assert.Equal(JTokenType.Null, Get("GetUsuarioSistemaById?Id=" + int.MaxValue).Type);
            Assert.Equal(new[] { deCliente }, Get("GetUsuarioSistemaByIdClient?IdCliente=" + idCliente).Select(x => (int)x["Id"]));
            // Only this run's two ids are kept; the Juridica-turned-Coordinador user must not be
            // listed as an administrator.
            Assert.Equal(new[] { admin }, Get("GetUsuarioAdministradores").Select(x => (int)x["Id"]).Where(i => i == admin || i == deCliente));
            Assert.Equal(2, Get("GetAllUsuarioSistema").Count(x => ((string)x["Username"]).EndsWith(u)));
            Assert.Equal(admin, (int)Get("GetUsuarioSistemaByUsername?Username=a" + u)["Id"]);
            // An unknown username answers JSON null.
            Assert.Equal(JTokenType.Null, Get("GetUsuarioSistemaByUsername?Username=x" + u).Type);

            // The Coordinador logs in; its token is then resolved back to the same user id.
            string coordinador = Login("c" + u, "c" + u);
            Assert.Equal(deCliente, (int)Get("GetUsuarioSistemaByToken?Token=" + coordinador)["Id"]);
            // A Coordinador may not list every user but may still create an Operador user for its
            // own client.
            Falla(Llamar(HttpMethod.Get, "GetAllUsuarioSistema", null, coordinador), HttpStatusCode.Forbidden, "004");
            Assert.NotNull(Post("CreateUsuarioSistema", new { Nombre = "Otro " + u, Username = "o" + u, Password = Md5("o" + u), Estado = true, FechaCreacion = DateTime.Now, IdCliente = idCliente, Perfil = "Operador" }, coordinador));
        }

        [Fact]
        public void ConsumosOrdenesSeCreanActualizanYLeenPorOrden()
        {
            // A random order number from 1000000000 to 1099999999, so the by-order lookups below
            // return only the two records made here.
            int orden = 1000000000 + new Random().Next(100000000);
            // This entity's key comes back as "ID" in capitals, not "Id".
            int uno = (int)Post("CreateConsumosOrdenes", new { IdOrdenDispersion = orden, ToUrl = "http://127.0.0.1:9/a", Request = "{}", Response = "OK", FechaConsumo = DateTime.Now })["ID"];
            int dos = (int)Post("CreateConsumosOrdenes", new { IdOrdenDispersion = orden, ToUrl = "http://127.0.0.1:9/b", Request = "{}", Response = "Error", FechaConsumo = DateTime.Now })["ID"];
            Post("UpdateConsumosOrdenes", new { ID = dos, IdOrdenDispersion = orden, ToUrl = "http://127.0.0.1:9/b", Request = "{}", Response = "OK 2", FechaConsumo = DateTime.Now });

            Assert.Equal("OK 2", (string)Get("GetConsumosOrdenesById?Id=" + dos)["Response"]);
            Assert.Equal(JTokenType.Null, Get("GetConsumosOrdenesById?Id=" + int.MaxValue).Type);
            Assert.Equal(new[] { uno, dos }, Get("GetConsumosOrdenesByOrdenDispersion?IdOrdenDispersion=" + orden).Select(c => (int)c["ID"]).OrderBy(i => i));
            Assert.Equal(2, Get("GetAllConsumosOrdenes").Count(c => (int)c["IdOrdenDispersion"] == orden));
        }
    }
}
