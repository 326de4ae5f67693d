/*
 * A state definition with Id, Nombre and TipoEstado. EsFinal and EsError are non-nullable flags
 * that default to false, and clase accepts any string.
 */
using System;

namespace CashOut.Model
{
        public class EstadosModel
        {
            public int Id { get; set; }
            public String Nombre { get; set; }
            public String TipoEstado { get; set; }
            public Boolean? Estado { get; set; }
            public Nullable<System.DateTime> FechaRegistro { get; set; }
            public Nullable<int> IdUsuarioSistema { get; set; }

            public string clase { get; set; }
            public bool EsFinal { get; set; }
            public bool EsError { get; set; }
        }
   
}
