/*
 * Small shape holding a record id, an integer Estado and an observacion text.
 */
using System;

namespace CashOut.Model
{
    public class DatosSAPCustomModel
    {
        public int IdDatoSap { get; set; }
        public int Estado { set; get; }
        public String observacion { get; set; }
    }
}
