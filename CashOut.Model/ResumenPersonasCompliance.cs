/*
 * Carries one row of the compliance summary as plain settable properties, filled column by column
 * by the data mapper, with no logic of its own.
 */
using System;

namespace CashOut.Model
{
    /// <summary>
    /// One row of the compliance view VW_SEL_GetResumenPersonas: a registered person and its bank
    /// account.
    /// </summary>
    public class ResumenPersonasCompliance
    {
        /// <summary>
        /// ID, FechaRegistro and EstadoEntrega are non-nullable value types, so every instance
        /// holds a value for them. The mapper reads these and TipoPersona with no NULL check.
        /// </summary>
        public int ID { get; set; }
        public string TipoPersona { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string Estado { get; set; }
        public string TipoServicio { get; set; }
        public string NombreComercio { get; set; }
        public string Documento { get; set; }
        public string Email { get; set; }
        public string Celular { get; set; }
        public string TelefonoSecundario { get; set; }
        public string Direccion { get; set; }
        public string Ciudad { get; set; }
        public string Codigo { get; set; }
        /// <summary>
        /// Nullable, so a NULL date column stays null instead of becoming DateTime.MinValue. The
        /// same holds for FechaConfirmacionBanco and FechaRespuesta.
        /// </summary>
        public DateTime? FechaAsignacion { get; set; }
        public DateTime? FechaConfirmacionBanco { get; set; }
        public string RespuestaBanco { get; set; }
        public string Origen { get; set; }
        public string MotivoRechazo { get; set; }
        public string RepLegal { get; set; }
        public DateTime? FechaRespuesta { get; set; }
        public bool EstadoEntrega { get; set; }
        public string Banco { get; set; }
        public string CodBanco { get; set; }
        public string NumeroCuenta { get; set; }
        public string TipoCuenta { get; set; }
    }
}
