// Stand-in for the maker's SARLAFT screening client (WcfBusSarlaftSolneNex.Cliente): the real one
// asks a remote list service. This one screens against the small list file ListaSarlaft.txt kept
// beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WcfBusSarlaftSolneNex.Model;

namespace WcfBusSarlaftSolneNex.Cliente
{
    public class ClienteSarlaft
    {
        private static int ultimoId = (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 1000000) * 100;

        public ClienteSarlaft(string url)
        {
        }

        /// <summary>
        /// An entry matches when its identification equals the one searched, or its name equals
        /// the names searched (ignoring case and surrounding spaces).
        /// </summary>
        public ConsultaModel ConsultarSarlaft(ConsultaRequest request)
        {
            string archivo = Path.Combine(Path.GetDirectoryName(typeof(ClienteSarlaft).Assembly.Location), "ListaSarlaft.txt");
            string identificacion = (request.identificacion ?? "").Trim();
            string nombres = (request.nombres ?? "").Trim();
            List<RegistrosConsultaModel> encontrados = new List<RegistrosConsultaModel>();
            foreach (string linea in File.ReadAllLines(archivo).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] campos = linea.Split('|');
                bool porIdentificacion = identificacion != "" && campos[0].Trim() == identificacion;
                bool porNombre = nombres != "" && string.Equals(campos[1].Trim(), nombres, StringComparison.OrdinalIgnoreCase);
                if (porIdentificacion || porNombre)
                {
                    encontrados.Add(new RegistrosConsultaModel
                    {
                        id = encontrados.Count + 1,
                        idRegistro = campos[0].Trim(),
                        nombres = campos[1].Trim(),
                        codigoLista = campos[2].Trim(),
                        nombreLista = campos[3].Trim()
                    });
                }
            }
            return new ConsultaModel
            {
                Id = Interlocked.Increment(ref ultimoId),
                NombreBuscado = request.nombres,
                IdentificacionBuscada = request.identificacion,
                FechaBusqueda = DateTime.Now,
                NivelConsulta = request.level,
                OrigenConsulta = request.origen,
                IdConsultaPadre = request.idPadre == 0 ? (int?)null : request.idPadre,
                totalElements = encontrados.Count,
                totalPages = 1,
                searchId = Guid.NewGuid(),
                content = encontrados
            };
        }
    }
}
