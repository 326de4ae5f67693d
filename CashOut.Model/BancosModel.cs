/*
 * Plain bank record in which Estado may be null, while FechaRegistro is a non-nullable DateTime
 * and always holds a value.
 */
using System;

namespace CashOut.Model
{
    public class BancosModel
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        public bool? Estado { get; set; }
        public DateTime FechaRegistro { get; set; }
    }
}
