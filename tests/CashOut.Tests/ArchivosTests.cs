/*
 * Checks the bank-file flows end to end against the running service. An order is created for a
 * freshly made bank and then read back as a fixed-width text file, as a comma-separated file with
 * one status per line, and as Excel exports. Uploading that text file or an Excel sheet creates a
 * new pending order for the uploading client. A bank's response file sets each line's state and
 * debits the client for what was applied. The private helpers build the request bodies and parse
 * the returned files. Each test compares only its own ids, because the exports also hold rows from
 * other orders.
 */
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static CashOut.Tests.Servicio;

namespace CashOut.Tests
{
    /// <summary>Bank files and Excel exports out, bank files and answers in.</summary>
    public class ArchivosTests
    {
        static ArchivosTests()
        {
            // EPPlus must have a license set before any package is opened or built, so this runs
            // once, before any test in the class uses it.
            ExcelPackage.License.SetNonCommercialPersonal("CashOut Tests");
        }

        [Fact]
        public void ArchivosDeSalidaTraenLasLineasDeLaOrden()
        {
            int idCliente;
            string token = UsuarioDeCliente("Operador", out idCliente);
            string banco = Banco();
            string u = Unico();
            // The third line names a bank code that was never created, so it becomes the "Banco
            // invalido" line.
            JArray lineas = Orden(token, Linea(banco, "20", "A" + u, "1500.0"), Linea(banco, "21", "B" + u, "2500.0"), Linea("N" + u.Substring(0, 5), "21", "C" + u, "900.0"));
            int idOrden = (int)lineas[0]["IdOrdenDispersion"];

            string[] plano = Texto(Get("GetArchivoDatosSAPByOrden?IdOrden=" + idOrden));
            // Only the two accepted lines are in the text file, at fixed columns: the document is
            // at 48 (12 wide), the bank code at 24 (6 wide) and the account type at 30 (2 wide).
            Assert.Equal(new[] { "A" + u, "B" + u }, plano.Select(l => l.Substring(48, 12).Trim()));
            Assert.Equal(banco, plano[0].Substring(24, 6).Trim());
            Assert.Equal("21", plano[1].Substring(30, 2));
            // The value takes 15 digits at column 162 with two implied decimals: "1500.0" gives
            // 150000, zero-padded to 000000000150000.
            Assert.Equal("000000000150000", plano[0].Substring(162, 15));

            string[] todas = Texto(Get("GetArchivoDatosSAPAllByOrden?IdOrden=" + idOrden));
            // The all-lines file is comma-separated with the status in field 11, so the rejected
            // bank line also appears.
            Assert.Equal(new[] { "Aceptado", "Aceptado", "Banco invalido" }, todas.Select(l => l.Split(',')[11]));

            string cliente = (string)Get("GetClienteById?Id=" + idCliente)["Nombre"];
            Dictionary<int, string[]> hoja = Hoja("GetArchivoDatosSAPByOrdenExcel?IdOrden=" + idOrden);
            // The order's Excel export holds only the two accepted lines, keyed by their record
            // id.
            Assert.Equal(2, hoja.Count);
            string[] fila = hoja[(int)lineas[1]["Id"]];
            // The columns read are bank name, account type (21 shows as "AHORROS"), document,
            // value, status, today's date and the client's name.
            Assert.Equal(new[] { "Banco " + banco, "AHORROS", "B" + u, "2500.0", "Aceptado", DateTime.Now.ToString("yyyy-MM-dd"), cliente },
                new[] { fila[4], fila[5], fila[7], fila[10], fila[12], fila[13], fila[14] });

            int[] ids = lineas.Select(l => (int)l["Id"]).ToArray();
            // The pending, errored and all-lines exports cover every order, so each is intersected
            // with this order's ids before comparing.
            Assert.Equal(ids.Take(2), Hoja("GetArchivoDatosSAPPendientesExcel").Keys.Intersect(ids).OrderBy(i => i));
            Assert.Equal("Banco invalido", Hoja("GetArchivoDatosSAPErradosExcel")[ids[2]][12]);
            Assert.Equal(ids, Hoja("GetArchivoDatosSAPTodosExcel").Keys.Intersect(ids).OrderBy(i => i));
        }

        [Fact]
        public void ElArchivoPlanoDeVueltaCreaUnaOrdenPendienteDelClienteConSusLineasAceptadas()
        {
            int idCliente;
            string token = UsuarioDeCliente("Operador", out idCliente);
            string banco = Banco();
            string u = Unico();
            JArray lineas = Orden(token, Linea(banco, "20", "A" + u, "1500.0"), Linea(banco, "21", "B" + u, "2500.0"));
            string plano = (string)Get("GetArchivoDatosSAPByOrden?IdOrden=" + lineas[0]["IdOrdenDispersion"], token);

            // As an editor saves it: without the spaces that pad the e-mail, the last field.
            string subido = string.Join("\n", Texto(plano).Select(l => l.TrimEnd()));
            // The upload answers with the id of the new order. That order belongs to the uploading
            // user's client, not to the order the file came from.
            int idOrden = (int)Post("SetArchivoDatosSAPByOrden", new { nombreArchivo = "pagos.txt", base64BinaryArchivo = Convert.ToBase64String(Encoding.UTF8.GetBytes(subido)) }, token);

            JToken orden = Get("GetOrdenDispersionById?Id=" + idOrden);
            Assert.Equal(idCliente, (int)orden["IdCliente"]);
            // The new order is in state 9 and its lines in state 3, the same state that an
            // accepted Excel row gets.
            Assert.Equal(9, (int)orden["IdEstado"]);
            JToken[] nuevas = Get("GetDatosSAPByIdOrden?IdOrden=" + idOrden).ToArray();
            Assert.Equal(new[] { "A" + u, "B" + u }, nuevas.Select(d => (string)d["IdentificacionReceptor"]));
            Assert.All(nuevas, d => Assert.Equal(3, (int)d["IdEstado"]));
            Assert.Equal(new[] { 1500m, 2500m }, nuevas.Select(d => decimal.Parse((string)d["Valor"], CultureInfo.InvariantCulture)));
            Assert.Equal(new[] { banco, "21", "Nombre B" + u, "b" + u + "@correo.co" },
                new[] { (string)nuevas[1]["BancoReceptor"], (string)nuevas[1]["TipoCuentaReceptor"], (string)nuevas[1]["NombreDestinatario"], (string)nuevas[1]["CorreoElectronico"] });
            // The file generated for the new order equals the original, so the padding that was
            // trimmed before upload is restored.
            Assert.Equal(plano, (string)Get("GetArchivoDatosSAPByOrden?IdOrden=" + idOrden, token));
        }

        [Fact]
        public void ElExcelCargaCadaFilaConElEstadoQueDecidenBancoTipoYCuenta()
        {
            int idCliente;
            string token = UsuarioDeCliente("Operador", out idCliente);
            string banco = Banco();
            string u = Unico();
            byte[] excel;
            using (ExcelPackage paquete = new ExcelPackage())
            {
                ExcelWorksheet hoja = paquete.Workbook.Worksheets.Add("Pagos");
                string[][] filas =
                {
                    new[] { "NumeroCuenta", "TipoCuenta", "Banco", "TipoCuentaReceptor", "CuentaReceptor", "Identificacion", "Nombre", "Descripcion", "Valor", "Correo" },
                    new[] { "9001", "20", banco, "21", "111", "A" + u, "Ana", "Pago A", "1500.5", "a@correo.co" },
                    new[] { "9001", "20", "N" + u.Substring(0, 5), "21", "222", "B" + u, "Beto", "Pago B", "200", null },
                    new[] { "9001", "20", banco, "30", "333", "C" + u, "Carla", "Pago C", "300", null },
                    new[] { "9001", "20", banco, "22", null, "D" + u, "Dora", "Pago D", "400", null },
                };
                // EPPlus cells are 1-based. A null entry leaves its cell empty, which is how row D
                // lacks an account number.
                for (int f = 0; f < filas.Length; f++)
                    for (int c = 0; c < filas[f].Length; c++)
                        hoja.Cells[f + 1, c + 1].Value = filas[f][c];
                excel = paquete.GetAsByteArray();
            }

            int idOrden = (int)Post("SetArchivoExcelDatosSAPByOrden", new { nombreArchivo = "pagos.xlsx", base64BinaryArchivo = Convert.ToBase64String(excel) }, token);

            JToken orden = Get("GetOrdenDispersionById?Id=" + idOrden);
            Assert.Equal(idCliente, (int)orden["IdCliente"]);
            Assert.Equal(9, (int)orden["IdEstado"]);
            JToken[] lineas = Get("GetDatosSAPByIdOrden?IdOrden=" + idOrden).ToArray();
            Assert.Equal(new[] { "A" + u, "B" + u, "C" + u, "D" + u }, lineas.Select(d => (string)d["IdentificacionReceptor"]));
            // Each row gets its own state and reason: 3 for accepted (empty reason), 2 for an
            // unknown bank, 4 for account type "30", and 5 for a missing account number.
            Assert.Equal(new[] { 3, 2, 4, 5 }, lineas.Select(d => (int)d["IdEstado"]));
            Assert.Equal(new[] { "", "Banco invalido", "Tipo cuenta invalido", "Error en la cuenta" }, lineas.Select(d => (string)d["CausalRechazo"]));
            // The value keeps its text form "1500.5" and the e-mail is kept.
            Assert.Equal(new[] { "1500.5", "a@correo.co" }, new[] { (string)lineas[0]["Valor"], (string)lineas[0]["CorreoElectronico"] });
        }

        [Fact]
        public void LaRespuestaDelBancoCierraLasLineasAceptadasYDebitaLoAplicado()
        {
            int idCliente;
            string token = UsuarioDeCliente("Operador", out idCliente);
            string banco = Banco();
            string u = Unico();
            JArray lineas = Orden(token, Linea(banco, "20", "A" + u, "1500.0"), Linea(banco, "21", "B" + u, "2500.0"), Linea(banco, "21", "C" + u, "700.0"), Linea("N" + u.Substring(0, 5), "21", "D" + u, "900.0"));
            int idOrden = (int)lineas[0]["IdOrdenDispersion"];
            // A response row has 13 comma-separated fields: the document in field 6, the value in
            // 8, the bank's state in 9 and the rejection reason in 12.
            Func<string, string, string, string, string> fila = (doc, estado, valor, causa) => string.Join(",", "1", "2", "3", "4", "5", "6", doc, "8", valor, estado, "11", "12", causa);
            // Three header lines come before the rows. Line D is reported as applied even though
            // it was rejected for its bank.
            string respuesta = "BANCO\nRESPUESTA\nDOC,ESTADO,VALOR\n" + string.Join("\n",
                fila("A" + u, "APLICADO", "1500", ""), fila("B" + u, "RECHAZADO", "2500", "Cuenta cerrada"), fila("C" + u, "APLICADO", "700", ""), fila("D" + u, "APLICADO", "900", "")) + "\n";

            // The upload answers with the id of the order it was applied to.
            Assert.Equal(idOrden, (int)Post("SetArchivoRespuestaBanco", new { idOrdenDispercion = idOrden, nombreArchivo = "respuesta.csv", base64BinaryArchivo = Convert.ToBase64String(Encoding.UTF8.GetBytes(respuesta)) }));

            Assert.Equal(12, (int)Get("GetOrdenDispersionById?Id=" + idOrden)["IdEstado"]);
            JToken[] leidas = Get("GetDatosSAPByIdOrden?IdOrden=" + idOrden).ToArray();
            // Lines A and C become 7 and B becomes 8. D keeps state 2, because a line the service
            // had already rejected is not reopened by the bank's answer.
            Assert.Equal(new[] { 7, 8, 7, 2 }, leidas.Select(d => (int)d["IdEstado"]));
            Assert.Equal("Cuenta cerrada", (string)leidas[1]["CausalRechazo"]);
            JToken movimiento = Assert.Single(Get("GetClientesMovimientoByIdCliente?IdCliente=" + idCliente));
            // A single movement for the applied lines only: -(1500 + 700) = -2200. D's 900 is not
            // debited.
            Assert.Equal(-2200m, (decimal)movimiento["Valor"]);

            int[] ids = lineas.Select(l => (int)l["Id"]).ToArray();
            Assert.Equal(new[] { ids[0], ids[2] }, Hoja("GetArchivoDatosSAPTerminadosExcel").Keys.Intersect(ids).OrderBy(i => i));
            // The errored export shows B with the status "Transacción Rechazada"; the bank's own
            // reason stays on the line's CausalRechazo.
            Assert.Equal("Transacción Rechazada", Hoja("GetArchivoDatosSAPErradosExcel")[ids[1]][12]);
        }

        /// <summary>A new bank with a unique code of six characters (the bank file's width); returns the code.</summary>
        private static string Banco()
        {
            // "T" plus five characters makes a six-character code, the width of the bank field in
            // the text file.
            string codigo = "T" + Unico().Substring(0, 5);
            Post("CreateBanco", new { Nombre = "Banco " + codigo, Codigo = codigo, Estado = true, FechaRegistro = DateTime.Now });
            return codigo;
        }

        private static object Linea(string banco, string tipoCuentaReceptor, string documento, string valor)
        {
            // Each field is derived from the document, so tests can predict the account ("55" +
            // document), the name, the description and the lower-case e-mail.
            return new
            {
                NumeroCuenta = "90011", TipoCuenta = "20", BancoReceptor = banco, TipoCuentaReceptor = tipoCuentaReceptor,
                NumeroCuentaReceptor = "55" + documento, IdentificacionReceptor = documento, NombreDestinatario = "Nombre " + documento,
                Descripcion = "Pago " + documento, Valor = valor, CorreoElectronico = documento.ToLower() + "@correo.co", Referencia = "R" + Unico()
            };
        }

        /// <summary>An order made by the client's user; returns its lines as stored, in order.</summary>
        private static JArray Orden(string token, params object[] lineas)
        {
            int id = (int)Post("CreateOrdenDispersionWithCash", new { Referencia = "O" + Unico(), datosSAPs = lineas }, token)["Id"];
            return (JArray)Get("GetDatosSAPByIdOrden?IdOrden=" + id);
        }

        private static string[] Texto(JToken archivo)
        {
            // Accepts both CRLF and LF line ends and drops blank lines, such as the one after a
            // final newline.
            return ((string)archivo).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>An Excel export (byte[] comes as a JSON array of numbers) opened again: its rows by IdRegistro (column B).</summary>
        private static Dictionary<int, string[]> Hoja(string operacion)
        {
            // Each number of the JSON array becomes one byte of the workbook.
            byte[] bytes = Get(operacion).Select(b => (byte)b).ToArray();
            using (ExcelPackage paquete = new ExcelPackage(new MemoryStream(bytes)))
            {
                ExcelWorksheet hoja = paquete.Workbook.Worksheets[0];
                Assert.Equal("IdRegistro", hoja.Cells[1, 2].Text);
                // Rows start at 2, after the header. A sheet with no cells has a null Dimension,
                // which gives zero rows. Column B must parse as an int, and a repeated id would
                // make ToDictionary throw.
                return Enumerable.Range(2, (hoja.Dimension?.End.Row ?? 1) - 1)
                    .ToDictionary(f => int.Parse(hoja.Cells[f, 2].Text), f => Enumerable.Range(1, 15).Select(c => hoja.Cells[f, c].Text).ToArray());
            }
        }
    }
}
