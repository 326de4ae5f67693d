/*
 * Drives the dispersal-order flow: orders created with or without payment lines, lines created,
 * changed and deleted, orders closed, and the state the service gives each order and line. It also
 * checks the summaries, the closing e-mail and the client webhook. Webhook calls are caught by
 * Oyente, a local HTTP listener whose URL is given to the test client through UsuarioDeCliente.
 * E-mails are found as .eml files in the Correo folder. Every payment line points to one bank that
 * the banco field creates on first use. Pago and Linea build the lines, and CambiarEstado moves a
 * line to another state through UpdateDatosSAP.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static CashOut.Tests.Servicio;

namespace CashOut.Tests
{
    /// <summary>Orders, payment lines, the closing e-mail and the client webhooks.</summary>
    public class OrdenesTests
    {
        /// <summary>
        /// CorreoDe scans this folder for the .eml files of sent e-mails.
        /// </summary>
        private const string Correo = "/tmp/cashout/correo";
        /// <summary>
        /// The bank is created on the first use by Pago or Linea and then shared by every test in
        /// the class; Lazy's default mode runs the factory once even when several threads reach it
        /// first.
        /// </summary>
        private static readonly Lazy<string> banco = new Lazy<string>(() =>
        {
            string codigo = "O" + Unico();
            Post("CreateBanco", new { Nombre = "Banco " + codigo, Codigo = codigo, Estado = true, FechaRegistro = DateTime.Now });
            return codigo;
        });

        [Fact]
        public void OrdenesSeCreanActualizanCierranYSeConsultan()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            // Only the reference is sent; the client and the user are taken from the Operador
            // token, and the new order starts in state 10.
            JToken abierta = Post("CreateOrdenDispersion", new { Referencia = "A" + u }, operador);
            Assert.Equal(new[] { idCliente, 10 }, new[] { (int)abierta["IdCliente"], (int)abierta["IdEstado"] });
            JToken conPagos = Post("CreateOrdenDispersionWithCash", new { Referencia = "B" + u, datosSAPs = new[] { Pago("1" + u), Pago("2" + u) } }, operador);
            int idA = (int)abierta["Id"], idB = (int)conPagos["Id"];
            Assert.Equal(10, (int)conPagos["IdEstado"]);

            // The update needs the whole row; IdUsuarioSistema is copied from the created order.
            Post("UpdateOrdenDispersion", new { Id = idA, IdCliente = idCliente, IdEstado = 10, Estado = true, FechaRegistro = DateTime.Now, IdUsuarioSistema = (int)abierta["IdUsuarioSistema"], Referencia = "C" + u });
            Assert.Equal("C" + u, (string)Get("GetOrdenDispersionById?Id=" + idA)["Referencia"]);
            // The extended read returns the lines in the order they were sent.
            Assert.Equal(new[] { "1" + u, "2" + u }, Get("GetOrdenDispersionExtById?Id=" + idB)["datosSAPs"].Select(p => (string)p["Referencia"]));
            Assert.Equal(idB, (int)Get("GetOrdenDispersionByReferencia?Referencia=B" + u, operador)["Id"]);

            // Closing this order, whose two lines were accepted, moves it to state 9.
            Assert.True((bool)Post("CerrarOrdenDispersion", new { IdOrdenDispersion = idB }));
            Assert.Equal(9, (int)Get("GetOrdenDispersionById?Id=" + idB)["IdEstado"]);
            Assert.Equal(new[] { idA, idB }, Get("GetOrdenDispersionByIdCliente?IdCliente=" + idCliente).Select(o => (int)o["Id"]).OrderBy(i => i));
            Assert.Contains(idB, Ids(Get("GetOrdenDispersionByIdEstado?IdEstado=9")));
            // A nullable cast is used because other orders in the list may have a null IdCliente.
            Assert.Equal(2, Get("GetAllOrdenDispersiones").Count(o => (int?)o["IdCliente"] == idCliente));
        }

        [Fact]
        public void UnUsuarioSinClienteEs002UnaOrdenSinPagosEs003YUnaReferenciaDesconocidaEs404()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            // The Admin user has no client, so creating an order is a BadRequest with code "002".
            Falla(Llamar(HttpMethod.Post, "CreateOrdenDispersion", new { Referencia = "S" + u }, Admin()), HttpStatusCode.BadRequest, "002");
            // An empty datosSAPs array is a BadRequest with code "003".
            Falla(Llamar(HttpMethod.Post, "CreateOrdenDispersionWithCash", new { Referencia = "S" + u, datosSAPs = new object[0] }, operador), HttpStatusCode.BadRequest, "003");
            // An unknown reference is NotFound with code "005".
            Falla(Llamar(HttpMethod.Get, "GetOrdenDispersionByReferencia?Referencia=S" + u, null, operador), HttpStatusCode.NotFound, "005");
        }

        [Fact]
        public void LosPagosTomanSuEstadoDelBancoElTipoYElNumeroDeCuenta()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            JToken orden = Post("CreateOrdenDispersionWithCash", new
            {
                Referencia = "E" + u,
                datosSAPs = new[] { Pago("1" + u), Pago("2" + u, "NOEXISTE"), Pago("3" + u, tipoCuenta: "30"), Pago("4" + u, "NOEXISTE", "30"), Pago("5" + u, "NOEXISTE", "30", null) }
            }, operador);
            int[] esperados = { 3, 2, 4, 4, 5 };
            Assert.Equal(esperados, orden["datosSAPs"].Select(p => (int)p["IdEstado"]));
            // The stored lines are sorted by reference; with the same suffix, "1"…"5" sort by
            // their leading digit, matching esperados.
            Assert.Equal(esperados, Get("GetDatosSAPByIdOrden?IdOrden=" + orden["Id"]).OrderBy(p => (string)p["Referencia"]).Select(p => (int)p["IdEstado"]));
        }

        [Fact]
        public void UnaReferenciaDeOrdenRepetidaDevuelveLaGuardadaYReferenciasDePagoRepetidasSeRechazan()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            int id = (int)Post("CreateOrdenDispersionWithCash", new { Referencia = "R" + u, datosSAPs = new[] { Pago("1" + u), Pago("2" + u) } }, operador)["Id"];

            // A reference already used for an order gives back the stored order with its original
            // two lines; the new line "3" is dropped.
            JToken repetida = Post("CreateOrdenDispersionWithCash", new { Referencia = "R" + u, datosSAPs = new[] { Pago("3" + u) } }, operador);
            Assert.Equal(id, (int)repetida["Id"]);
            Assert.Equal(new[] { "1" + u, "2" + u }, repetida["datosSAPs"].Select(p => (string)p["Referencia"]));
            Assert.Equal(2, Get("GetDatosSAPByIdOrden?IdOrden=" + id).Count());

            // Lines "1" and "2" reuse references already stored, so the whole new order is refused
            // with "003".
            var r = Llamar(HttpMethod.Post, "CreateOrdenDispersionWithCash", new { Referencia = "N" + u, datosSAPs = new[] { Pago("1" + u), Pago("4" + u), Pago("2" + u) } }, operador);
            Falla(r, HttpStatusCode.BadRequest, "003");
            // The description lists the repeated references joined by a comma and followed by a
            // space.
            Assert.True(((string)r.Item2["Descripcion"]).Contains("1" + u + ",2" + u + " "), (string)r.Item2["Descripcion"]);
            // No part of the refused order is saved.
            Falla(Llamar(HttpMethod.Get, "GetOrdenDispersionByReferencia?Referencia=N" + u, null, operador), HttpStatusCode.NotFound, "005");
        }

        [Fact]
        public void UnAprobadorOUnCoordinadorDejanLaOrdenPendiente()
        {
            foreach (string perfil in new[] { "Aprobador", "Coordinador" })
            {
                int idCliente;
                string token = UsuarioDeCliente(perfil, out idCliente);
                // Unico is called for each reference, so every loop pass has distinct order and
                // line references.
                JToken orden = Post("CreateOrdenDispersionWithCash", new { Referencia = "P" + Unico(), datosSAPs = new[] { Pago("1" + Unico()) } }, token);
                // For these two profiles, the order comes back, and is stored, in state 9 at once,
                // not 10.
                Assert.Equal(9, (int)orden["IdEstado"]);
                Assert.Equal(9, (int)Get("GetOrdenDispersionById?Id=" + orden["Id"])["IdEstado"]);
            }
        }

        [Fact]
        public void CerrarUnaOrdenSinPagosLaFinalizaVaciaAvisaPorCorreoYLlamaAlWebhook()
        {
            using (Oyente oyente = new Oyente())
            {
                int idCliente;
                // The third argument stores the listener's URL as the client's webhook.
                string operador = UsuarioDeCliente("Operador", out idCliente, oyente.Url);
                int id = (int)Post("CreateOrdenDispersion", new { Referencia = "V" + Unico() }, operador)["Id"];

                Assert.True((bool)Post("CerrarOrdenDispersion", new { IdOrdenDispersion = id }));
                // Closing an order with no lines moves it to state 11.
                Assert.Equal(11, (int)Get("GetOrdenDispersionById?Id=" + id)["IdEstado"]);
                Assert.NotNull(CorreoDe(id, idCliente));
                JObject[] avisos = oyente.Cuerpos.Select(JObject.Parse).ToArray();
                // Two webhook calls arrive in this order: first the order with an empty datosSAPs,
                // then a notice carrying IdOrden and the state name "Finalizada Vacia".
                Assert.Equal(2, avisos.Length);
                Assert.Equal(id, (int)avisos[0]["Id"]);
                Assert.Empty(avisos[0]["datosSAPs"]);
                Assert.Equal(new object[] { id, "Finalizada Vacia" }, new object[] { (int)avisos[1]["IdOrden"], (string)avisos[1]["Estado"] });
            }
        }

        [Fact]
        public void PagosSeCreanActualizanBorranYSeConsultan()
        {
            // hoy is used as both ends of each date range, so the ranges cover the lines created
            // during this test.
            string u = Unico(), hoy = DateTime.Now.ToString("yyyy-MM-dd");
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            int idOrden = (int)Post("CreateOrdenDispersion", new { Referencia = "L" + u }, operador)["Id"];
            int uno = (int)Post("CreateDatosSAP", Linea(idOrden, "1" + u), operador)["Id"];
            int dos = (int)Post("CreateDatosSAP", Linea(idOrden, "2" + u), operador)["Id"];

            // The stored line is read as a JObject, changed and posted back whole.
            JObject cambio = (JObject)Get("GetDatosSAPById?Id=" + dos);
            cambio["Descripcion"] = "Cambiado " + u;
            cambio["IdEstadoCumplimiento"] = 1;
            Post("UpdateDatosSAP", cambio, operador);
            Assert.Equal("Cambiado " + u, (string)Get("GetDatosSAPById?Id=" + dos)["Descripcion"]);
            // Only the Id is needed to delete.
            Post("DeleteDatosSAP", new { Id = uno });
            Assert.Equal(JTokenType.Null, Get("GetDatosSAPById?Id=" + uno).Type);
            Assert.Equal(new[] { dos }, Ids(Get("GetDatosSAPByIdOrden?IdOrden=" + idOrden)));

            Assert.Contains(dos, Ids(Get("GetAllDatosSAPs")));
            Assert.Contains(dos, Ids(Get("GetDatosSAPDateRange?FechaIni=" + hoy + "&FechaFin=" + hoy)));
            Assert.Contains(dos, Ids(Get("GetDatosSAPByIdEstado?IdEstado=3")));
            Assert.Contains(dos, Ids(Get("GetDatosSAPByTipoEstado?EsFinal=false&EsError=false&FechaIni=" + hoy + "&FechaFin=" + hoy)));
            // Only line dos is left for this client today; this custom query returns Id as a
            // string and the state name, which for state 3 is "Aceptado".
            JToken largo = Assert.Single(Get("GetDatosSAPCustomByDatesAndClient?FechaIni=" + hoy + "&FechaFin=" + hoy + "&IdCliente=" + idCliente));
            Assert.Equal(new[] { dos.ToString(), "Aceptado" }, new[] { (string)largo["Id"], (string)largo["NombreEstado"] });
            Assert.Equal(new[] { dos }, Ids(Get("GetDatosSAPCustomByTypeStatusDatesAndClient?EsFinal=false&EsError=false&FechaIni=" + hoy + "&FechaFin=" + hoy + "&IdCliente=" + idCliente)));
            Assert.Contains(dos, Ids(Get("GetDatosSAPCustomByStatus?IdEstado=3")));
            Assert.Contains(dos, Ids(Get("GetDatosSAPCustomByStatusCompliance?IdEstadoCumplimiento=1")));
            // The last-month counts add up to 1, the line left after the delete.
            Assert.Equal(1, Get("GetCountDatosSapLastMonth?IdCliente=" + idCliente).Sum(d => (int)d["Value"]));
        }

        [Fact]
        public void UnPagoSoloSeCreaEnUnaOrdenExistenteYAbierta()
        {
            int idCliente;
            string aprobador = UsuarioDeCliente("Aprobador", out idCliente);
            int pendiente = (int)Post("CreateOrdenDispersionWithCash", new { Referencia = "P" + Unico(), datosSAPs = new[] { Pago("1" + Unico()) } }, aprobador)["Id"];
            // A line for an order id that does not exist is refused with "005".
            Falla(Llamar(HttpMethod.Post, "CreateDatosSAP", Linea(int.MaxValue, Unico()), aprobador), HttpStatusCode.BadRequest, "005");
            // An order left in state 9 by the Aprobador takes no new lines; the code is "006".
            Falla(Llamar(HttpMethod.Post, "CreateDatosSAP", Linea(pendiente, Unico()), aprobador), HttpStatusCode.BadRequest, "006");
        }

        [Fact]
        public void LaConsultaSarlaftAceptaAlLimpioYDejaEnRevisionAlListado()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            int idOrden = (int)Post("CreateOrdenDispersion", new { Referencia = "F" + u }, operador)["Id"];
            JToken limpio = Post("CreateDatosSAP", Linea(idOrden, "1" + u), operador);
            // This identification and name are the listed identity; the other line uses Linea's
            // defaults.
            JToken listado = Post("CreateDatosSAP", Linea(idOrden, "2" + u, "79000001", "PEDRO PABLO LISTADO RUIZ"), operador);

            // The clean line is accepted in state 3 with no IdConsultaLaft; the listed one stays
            // in state 1.
            Assert.Equal(new[] { 3, 1 }, new[] { (int)limpio["IdEstado"], (int)listado["IdEstado"] });
            Assert.Equal(JTokenType.Null, limpio["IdConsultaLaft"].Type);
            JToken guardado = Get("GetDatosSAPById?Id=" + listado["Id"]);
            Assert.Equal(1, (int)guardado["IdEstado"]);
            Assert.NotEqual(JTokenType.Null, guardado["IdConsultaLaft"].Type);
            // The stored observation ends with the id of the SARLAFT query that was saved on the
            // line.
            Assert.EndsWith("IdConsulta = " + guardado["IdConsultaLaft"], (string)guardado["Observacion"]);
        }

        [Fact]
        public void ActualizarElUltimoPagoSinProcesarDejaLaOrdenProcesadaYLlamaAlWebhook()
        {
            using (Oyente oyente = new Oyente())
            {
                string u = Unico();
                int idCliente;
                string operador = UsuarioDeCliente("Operador", out idCliente, oyente.Url);
                int idOrden = (int)Post("CreateOrdenDispersion", new { Referencia = "W" + u }, operador)["Id"];
                int uno = (int)Post("CreateDatosSAP", Linea(idOrden, "1" + u), operador)["Id"];
                int dos = (int)Post("CreateDatosSAP", Linea(idOrden, "2" + u), operador)["Id"];

                // With line dos still in state 3, the order stays in state 10 and no webhook is
                // sent.
                CambiarEstado(uno, 7, operador);
                Assert.Equal(10, (int)Get("GetOrdenDispersionById?Id=" + idOrden)["IdEstado"]);
                Assert.Empty(oyente.Cuerpos);
                // Once the second line also leaves state 3, the order moves to 12, and a single
                // webhook carries both line states.
                CambiarEstado(dos, 8, operador);
                Assert.Equal(12, (int)Get("GetOrdenDispersionById?Id=" + idOrden)["IdEstado"]);
                JObject aviso = JObject.Parse(Assert.Single(oyente.Cuerpos));
                Assert.Equal(new[] { 7, 8 }, aviso["datosSAPs"].Select(p => (int)p["IdEstado"]));
            }
        }

        [Fact]
        public void ActualizarEstadoDSSoloCambiaPagosDeOrdenesPendientes()
        {
            int idCliente;
            string aprobador = UsuarioDeCliente("Aprobador", out idCliente);
            JToken orden = Post("CreateOrdenDispersionWithCash", new { Referencia = "D" + Unico(), datosSAPs = new[] { Pago("1" + Unico()) } }, aprobador);
            // The line id is read from the creation response.
            int idPago = (int)orden["datosSAPs"][0]["Id"];

            Assert.True((bool)Post("ActualizarEstadoDS", new { IdDatoSap = idPago, Estado = 7, observacion = "Pagado" }));
            JToken pago = Get("GetDatosSAPById?Id=" + idPago);
            // IdEstado is compared as a string, "7".
            Assert.Equal(new[] { "7", "Pagado" }, new[] { (string)pago["IdEstado"], (string)pago["Observacion"] });
            // Updating the only line of this state-9 order moves the order to 12.
            Assert.Equal(12, (int)Get("GetOrdenDispersionById?Id=" + orden["Id"])["IdEstado"]);
            // The order is now 12, so a second update of the same line fails with 500 and code
            // "001".
            Falla(Llamar(HttpMethod.Post, "ActualizarEstadoDS", new { IdDatoSap = idPago, Estado = 8, observacion = "Otra vez" }, Admin()), HttpStatusCode.InternalServerError, "001");
        }

        [Fact]
        public void ElResumenSumaLosPagosExitososAparteDeLosDemasYDaLosFondosDelCliente()
        {
            string u = Unico();
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            // This movement of 1000 gives the client's funds reported below.
            Post("CreateClientesMovimiento", new { IdCliente = idCliente, Valor = 1000m, FechaMovimiento = DateTime.Now, Estado = true, IdUsuarioSistema = 1 });
            JToken orden = Post("CreateOrdenDispersionWithCash", new { Referencia = "T" + u, datosSAPs = new[] { Pago("1" + u, valor: "100"), Pago("2" + u, valor: "250"), Pago("3" + u, valor: "40") } }, operador);
            CambiarEstado((int)orden["datosSAPs"][0]["Id"], 7, operador);
            // The third line, of 40, stays in state 3.
            CambiarEstado((int)orden["datosSAPs"][1]["Id"], 8, operador);

            JToken resumen = Get("GetResumenOrden?IdOrden=" + orden["Id"], operador);
            Assert.Equal("Abierta", (string)resumen["Estado"]);
            // TotalCorrectos counts only the state-7 line; the state-8 line and the untouched
            // state-3 line make TotalIncorrectos 2.
            Assert.Equal(new[] { 3, 1, 2 }, new[] { (int)resumen["TotalRegistros"], (int)resumen["TotalCorrectos"], (int)resumen["TotalIncorrectos"] });
            // Worked figures: dispersed 100; undispersed 250 + 40 = 290; client funds 1000 from
            // the movement. The order is still "Abierta" because one line is unprocessed.
            Assert.Equal(new[] { 100m, 290m, 1000m }, new[] { (decimal)resumen["ValorDispersado"], (decimal)resumen["ValorSinDispersar"], (decimal)resumen["TotalFondosComercio"] });
        }

        [Fact]
        public void SendEmailCierreEnviaElAvisoDeLaOrdenPorSmtp()
        {
            int idCliente;
            string operador = UsuarioDeCliente("Operador", out idCliente);
            int id = (int)Post("CreateOrdenDispersion", new { Referencia = "M" + Unico() }, operador)["Id"];

            Assert.True((bool)Get("SendEmailCierre?IdOrden=" + id));
            string correo = CorreoDe(id, idCliente);
            Assert.NotNull(correo);
            // The mail is addressed to the CorreoNotificacion setting, shown in full if the check
            // fails.
            Assert.True(correo.Contains("To: " + Ajuste("CorreoNotificacion")), correo);
            // An order id that no row has is a BadRequest.
            Falla(Llamar(HttpMethod.Get, "SendEmailCierre?IdOrden=" + int.MaxValue, null, Admin()), HttpStatusCode.BadRequest);
        }

        [Fact]
        public void ConsumirWebHookClienteEnviaLaOrdenConSusPagosYLoRegistra()
        {
            using (Oyente oyente = new Oyente())
            {
                int idCliente;
                string operador = UsuarioDeCliente("Operador", out idCliente, oyente.Url);
                int id = (int)Post("CreateOrdenDispersionWithCash", new { Referencia = "H" + Unico(), datosSAPs = new[] { Pago("1" + Unico()), Pago("2" + Unico()) } }, operador)["Id"];

                Get("ConsumirWebHookCliente?IdOrdenDispersion=" + id);
                string cuerpo = Assert.Single(oyente.Cuerpos);
                JObject aviso = JObject.Parse(cuerpo);
                Assert.Equal(id, (int)aviso["Id"]);
                Assert.Equal(2, aviso["datosSAPs"].Count());
                JToken consumo = Assert.Single(Get("GetConsumosOrdenesByOrdenDispersion?IdOrdenDispersion=" + id));
                // The recorded call holds the exact body sent, the listener's "recibido" answer
                // and the URL called.
                Assert.Equal(new[] { cuerpo, "recibido", oyente.Url }, new[] { (string)consumo["Request"], (string)consumo["Response"], (string)consumo["ToUrl"] });
                // A delivered webhook sets notificacion_wh on the order.
                Assert.True((bool)Get("GetOrdenDispersionById?Id=" + id)["notificacion_wh"]);
            }
        }

        [Fact]
        public void UnWebhookInalcanzableOUnClienteSinUrlTambienSeRegistran()
        {
            // PuertoLibre releases the port, so nothing listens there and the call cannot connect.
            string inalcanzable = "http://127.0.0.1:" + PuertoLibre() + "/webhook/";
            // The pass with null is a client with no webhook URL.
            foreach (string url in new[] { inalcanzable, null })
            {
                int idCliente;
                string operador = UsuarioDeCliente("Operador", out idCliente, url);
                int id = (int)Post("CreateOrdenDispersion", new { Referencia = "I" + Unico() }, operador)["Id"];

                Get("ConsumirWebHookCliente?IdOrdenDispersion=" + id);
                // A call record is kept even when the call fails: ToUrl as configured, Request
                // with the order JSON, a non-empty Response, and notificacion_wh left false.
                JToken consumo = Assert.Single(Get("GetConsumosOrdenesByOrdenDispersion?IdOrdenDispersion=" + id));
                Assert.Equal(url, (string)consumo["ToUrl"]);
                Assert.Equal(id, (int)JObject.Parse((string)consumo["Request"])["Id"]);
                Assert.False(string.IsNullOrEmpty((string)consumo["Response"]));
                Assert.False((bool)Get("GetOrdenDispersionById?Id=" + id)["notificacion_wh"]);
            }
        }

        /// <summary>A payment line for CreateOrdenDispersionWithCash; by default one that is Aceptado.</summary>
        private static object Pago(string referencia, string bancoReceptor = null, string tipoCuenta = "21", string cuenta = "123456", string valor = "100")
        {
            // NumeroCuenta and TipoCuenta are the sending account; the optional parameters are the
            // receiving fields the state rules read, and Valor is sent as a string.
            return new { Referencia = referencia, NumeroCuenta = "900100", TipoCuenta = "20", BancoReceptor = bancoReceptor ?? banco.Value, TipoCuentaReceptor = tipoCuenta, NumeroCuentaReceptor = cuenta, IdentificacionReceptor = "1020304050", NombreDestinatario = "DESTINATARIO DE PRUEBA", Descripcion = "Pago " + referencia, Valor = valor, CorreoElectronico = "" };
        }

        /// <summary>A payment line for CreateDatosSAP in the given order.</summary>
        private static object Linea(int idOrden, string referencia, string identificacion = "1020304050", string nombre = "DESTINATARIO DE PRUEBA")
        {
            // Bank, account type and account are fixed to values that pass; only identification
            // and name vary, for the SARLAFT check.
            return new { IdOrdenDispersion = idOrden, Referencia = referencia, NumeroCuenta = "900100", TipoCuenta = "20", BancoReceptor = banco.Value, TipoCuentaReceptor = "21", NumeroCuentaReceptor = "123456", IdentificacionReceptor = identificacion, NombreDestinatario = nombre, Descripcion = "Pago " + referencia, Valor = "100", CorreoElectronico = "" };
        }

        /// <summary>UpdateDatosSAP of the stored line with another state.</summary>
        private static void CambiarEstado(int idPago, int idEstado, string token)
        {
            // The whole stored line is read and re-sent, so the only field that changes is
            // IdEstado.
            JObject pago = (JObject)Get("GetDatosSAPById?Id=" + idPago);
            pago["IdEstado"] = idEstado;
            Post("UpdateDatosSAP", pago, token);
        }

        private static int[] Ids(JToken lista)
        {
            // Each item must have an Id, or the cast throws.
            return lista.Select(p => (int)p["Id"]).ToArray();
        }

        /// <summary>The saved notice (SMTP stand-in) naming this order and this client, or null.</summary>
        private static string CorreoDe(int idOrden, int idCliente)
        {
            // A mail is matched by the client's name and the order id in its text; every .eml is
            // read, and the first match or null is returned.
            string cliente = (string)Get("GetClienteById?Id=" + idCliente)["Nombre"];
            return Directory.GetFiles(Correo, "*.eml").Select(File.ReadAllText)
                .FirstOrDefault(t => t.Contains("para el cliente " + cliente + ".") && t.Contains(idOrden + " para el cliente"));
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the system choose a free loopback port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            // The listener stops before returning, so the caller can bind the port later.
            libre.Stop();
            return puerto;
        }

        /// <summary>The client's own server: a local listener that keeps each POST body and answers "recibido".</summary>
        private sealed class Oyente : IDisposable
        {
            private readonly HttpListener escucha = new HttpListener();
            private readonly ConcurrentQueue<string> cuerpos = new ConcurrentQueue<string>();
            /// <summary>
            /// The URL ends with "/", as an HttpListener prefix must.
            /// </summary>
            public readonly string Url = "http://127.0.0.1:" + PuertoLibre() + "/webhook/";

            public Oyente()
            {
                escucha.Prefixes.Add(Url);
                escucha.Start();
                // The background loop answers requests until the listener closes.
                Task.Run(() =>
                {
                    while (escucha.IsListening)
                    {
                        HttpListenerContext contexto;
                        // GetContext throws once Dispose closes the listener, which ends the loop.
                        try { contexto = escucha.GetContext(); } catch (Exception) { return; }
                        using (StreamReader lector = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                        {
                            // The body is queued before the answer is written, so it is already
                            // there when the service's call returns.
                            cuerpos.Enqueue(lector.ReadToEnd());
                        }
                        byte[] respuesta = Encoding.UTF8.GetBytes("recibido");
                        contexto.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                        // Closing the response sends "recibido" to the caller.
                        contexto.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Each read returns a copy of the bodies received so far.
            /// </summary>
            public List<string> Cuerpos { get { return cuerpos.ToList(); } }

            public void Dispose()
            {
                // Close stops the listener and makes the waiting GetContext throw.
                escucha.Close();
            }
        }
    }
}
