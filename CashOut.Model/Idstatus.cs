/*
 * Status item with id and nombre, where updatedat stays null until it is set and createdat can
 * never be null.
 */
using System;

namespace CashOut.Model
{
    public class Idstatus
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public DateTime createdat { get; set; }
        public DateTime? updatedat { get; set; }
    }
}
