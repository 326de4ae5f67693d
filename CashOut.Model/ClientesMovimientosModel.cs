/*
 * One client movement: a nullable decimal Valor linked to IdCliente, with a free-text Observacion.
 * Only Id is non-nullable.
 */
using System;

namespace CashOut.Model
{
        public class ClientesMovimientosModel
        {
            public int Id { get; set; } 
            public Nullable<int> IdCliente { get; set; } 
            public Nullable<decimal> Valor { get; set; } 
            /// <summary>
            /// FechaMovimiento and FechaRegistro are separate dates, and either may be null.
            /// </summary>
            public Nullable<System.DateTime> FechaMovimiento { get; set; }
            public Nullable<bool> Estado { get; set; }
            public Nullable<System.DateTime> FechaRegistro { get; set; } 
            public Nullable<int> IdUsuarioSistema { get; set; }
            public String Observacion { get; set; }
        }
    
}
