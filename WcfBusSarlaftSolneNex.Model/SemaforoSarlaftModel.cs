/*
 * A named score band from ScoreDesde to ScoreHasta as doubles, with a CodigoLista, an IdEstado, an
 * active flag and registration time.
 */
using System;

namespace WcfBusSarlaftSolneNex.Model
{
    public class SemaforoSarlaftModel
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string CodigoLista { get; set; }
        public double ScoreDesde { get; set; }
        public double ScoreHasta { get; set; }
        public int IdEstado { get; set; }
        public bool Estado { get; set; }
        public DateTime FechaRegistro { get; set; }
    }
}
