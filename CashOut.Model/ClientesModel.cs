/*
 * Client record with identity, balance and notification settings. Every field except Id is
 * nullable or a reference type, so a partly filled instance is valid.
 */
using System;

namespace CashOut.Model
{
        public class ClientesModel
        {
            public int Id { get; set; }
            public String Nombre { get; set; }
            public String Identificacion { get; set; }
            public Boolean? Estado { get; set; }
            public DateTime? FechaRegistro { get; set; }
            public Int32? IdUsuarioSistema { get; set; }
            /// <summary>
            /// Saldo, TotalIngresos and TotalSalidas are separate nullable decimals, and nothing in
            /// this class keeps Saldo in step with the two totals.
            /// </summary>
            public Decimal? Saldo { get; set; }
            public Decimal? TotalIngresos { get; set; }
            public Decimal? TotalSalidas { get; set; }
            public String Apodo { get; set; }
            public String EmailNotificacion { get; set; }
            public String CelularNotificacion { get; set; }
            public String UrlNotificacion { get; set; }
            public String idMerchant { get; set; }
            public String idTerminal { get; set; }
            public String idForm { get; set; }
        }
    
}
