/*
 * Payment method record with nombre, dates, and free-text estado and mensaje fields, where
 * updatedat may be null.
 */
using System;

namespace CashOut.Model
{
    public class Paymentmethod
    {

        public int id { get; set; }
        public String nombre { get; set; }
        public DateTime createdat { get; set; }
        public DateTime? updatedat { get; set; }
        public String estado { get; set; }
        public String mensaje { get; set; }
}
}
