/*
 * Holds one search with the name and identification searched, the optional search time, paging
 * totals and a Guid, type, level and origin labels, optional parent and bulk-load ids, and the
 * matched records.
 */
using System;
using System.Collections.Generic;

namespace WcfBusSarlaftSolneNex.Model
{
    public class ConsultaModel
    {
        public int Id { get; set; }
        public string NombreBuscado { get; set; }
        public string IdentificacionBuscada { get; set; }
        public DateTime? FechaBusqueda { get; set; }

        /*Campos Externos*/
        public int? totalElements { get; set; }
        public int? totalPages { get; set; }
        public Guid? searchId { get; set; }
        public string TipoConsulta { get; set; }
        public string NivelConsulta { get; set; }
        public string OrigenConsulta { get; set; }
        public int? IdConsultaPadre { get; set; }
        public int? IdCargaMasiva { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until assigned; check it before iterating.
        /// </summary>
        public List<RegistrosConsultaModel> content { get; set; }

    }
}
