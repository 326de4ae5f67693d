/*
 * Totals for one order: record counts split into correct and incorrect, dispersed and undispersed
 * amounts as longs, and TotalFondosComercio as a decimal.
 */
using System;

namespace CashOut.Model
{
    public class ResumenOrdenModel
    {
        public int IdOrden { get; set; }
        public String Estado { get; set; }
        public int TotalRegistros { get; set; }
        public int TotalCorrectos { get; set; }
        public int TotalIncorrectos { get; set; }
        public long ValorDispersado { get; set; }
        public long ValorSinDispersar { get; set; }
        public Decimal TotalFondosComercio { get; set; }
    }
}
