/*
 * One verification entry: optional IdConsulta, observation, alert level, status id, and validating
 * user and time, both nullable so they can stay unset.
 */
using System;

namespace WcfBusSarlaftSolneNex.Model
{
    public class VerificacionListasModel
    {
        public int Id { get; set; }
        public int? IdConsulta { get; set; }
        public string Observacion { get; set; }
        public string NivelAlerta { get; set; }
        public int IdEstado { get; set; }
        public int? IdUsuarioValida { get; set; }
        public DateTime? FechaValidacion { get; set; }
    }
}
