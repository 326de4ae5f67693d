/*
 * One row of a dispersion order, linked through IdOrdenDispersion, with sender and receiver
 * account data, the amount, the state, and rejection and compliance details.
 */
using System;

namespace CashOut.Model
{
    public class DatosSAPModel
    {
        public int Id { get; set; } 
        public int IdOrdenDispersion { get; set; }
        public String NumeroCuenta { get; set; }
        public String TipoCuenta { get; set; }
        public String BancoReceptor { get; set; }
        public String TipoCuentaReceptor { get; set; }
        public String NumeroCuentaReceptor { get; set; }
        public String IdentificacionReceptor { get; set; }
        public String NombreDestinatario { get; set; }
        public String Descripcion { get; set; }
        /// <summary>
        /// Valor is a string, so callers must parse the amount themselves, and no numeric check is
        /// made here.
        /// </summary>
        public String Valor { get; set; }
        public String CorreoElectronico {get; set; }
        /// <summary>
        /// IdEstado is a required int while Estado is a separate nullable flag, and this class does
        /// not link the two.
        /// </summary>
        public int IdEstado { get; set; }
        public Boolean? Estado { get; set; }
        public Nullable<System.DateTime> FechaRegistro { get; set; }
        public Nullable<int> IdUsuarioSistema { get; set; }
        public String CausalRechazo { get; set; }
        public String Observacion { get; set; }
        public Nullable<int> IdConsultaLaft { get; set; }
        public String Referencia { get; set; }
        public Nullable<int> IdEstadoCumplimiento { get; set; }

        public String DocTipoReceptor { get; set; }
        public String CausalInternaRechazo { get; set; }
    }
        
    
}
