using System;

namespace WcfBusSarlaftSolneNex.Model
{
    /// <summary>
    /// Standard reply; Message and Type should agree, for example Type 2 with "Exito".
    /// </summary>
    public class ModelRespuesta
    {
        /// <example>
        /// Message : Error
        /// Message : Advertencia
        /// Message : Exito
        /// </example>
        public string Message;
        /// <example>
        /// Type : 0 - Error
        /// Type : 1 - Advertencia
        /// Type : 2 - Exito
        /// </example>
        public int Type;
        /// <example>
        /// Value : IdRegistro , Valor requerido
        /// </example>
        public object Value;
    }
}
