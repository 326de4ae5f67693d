/*
 * Extends DatosSAPModel with the client id and with name strings for state, user, client, bank and
 * compliance, so one object carries both the row and its related names.
 */
using System;

namespace CashOut.Model
{
    public class DatosSAPLargeModel : DatosSAPModel
    {
        public int IdCliente { get; set; }
        public String NombreEstado { get; set; }
        public String ClaseEstado { get; set; }
        public String Usuario { get; set; }
        public String Cliente { get; set; }
        public String NombreBanco { get; set; }
        public String EstadoCumplimiento { get; set; }
    }
}
