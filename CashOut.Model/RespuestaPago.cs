/*
 * Payment response with the same fields as RespuestaPagoLink, except that additionaldata is an
 * untyped Object, so its content keeps whatever shape was assigned to it.
 */
using System;
namespace CashOut.Model
{
    public class RespuestaPago
    {
        public String id { get; set; }
        public int amount { get; set; }
        public String externalorder { get; set; }
        public String ip { get; set; }
        public String fullname { get; set; }
        public Object additionaldata { get; set; }
        public Idstatus2 idstatus { get; set; }
        public Idperson2 idperson { get; set; }
        public Paymentmethod2 paymentmethod { get; set; }
    }
}
