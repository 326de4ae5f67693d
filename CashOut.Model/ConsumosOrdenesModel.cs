/*
 * Records one call made for an order, holding the ToUrl target, the Request and Response as
 * strings, and the FechaConsumo time.
 */
using System;

namespace CashOut.Model
{
    public class ConsumosOrdenesModel
    {

        public int ID { get; set; }

        public int IdOrdenDispersion { get; set; }

        public string ToUrl { get; set; }

        public String Request { get; set; }

        public String Response { get; set; }

        public DateTime FechaConsumo { get; set; }

    }
}
