/*
 * Record of one bulk load: file name, load time, row count and an optional user id.
 */
using System;

namespace WcfBusSarlaftSolneNex.Model
{
    public class CargaMasivaModel
    {
        public int ID { get; set; }
        public string NombreArchivo { get; set; }
        public DateTime FechaCarga { get; set; }
        public int CantRegistros { get; set; }
        public int? IdUsuario { get; set; }
    }
}
