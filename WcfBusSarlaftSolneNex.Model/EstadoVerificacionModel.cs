/*
 * Named status row with a boolean Estado flag and a registration timestamp.
 */
using System;

namespace WcfBusSarlaftSolneNex.Model
{
    public class EstadoVerificacionModel
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public bool Estado { get; set; }
        public DateTime FechaRegistro { get; set; }

    }
}
