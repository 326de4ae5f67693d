/*
 * Pass-through business layer for compliance person summaries. Each call creates a
 * ResumenPersonasComplianceDataMapper and returns its result unchanged.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
{
    public class ResumenPersonasComplianceBusiness
    {
        #region Methods

        /// <summary>
        /// NombreCliente is optional; when it is omitted, the default is forwarded as is and any
        /// filtering on it happens in the mapper.
        /// </summary>
        public  List<CashOut.Model.ResumenPersonasCompliance> GetResumenPersonas(string NombreCliente="")
        {
            ResumenPersonasComplianceDataMapper resumenPersonasComplianceDataMapper = new ResumenPersonasComplianceDataMapper();
            return resumenPersonasComplianceDataMapper.GetResumenPersonas(NombreCliente);
        }
        public CashOut.Model.ResumenPersonasCompliance GetResumenPersonaById(int IdPersona)
        {
            ResumenPersonasComplianceDataMapper resumenPersonasComplianceDataMapper = new ResumenPersonasComplianceDataMapper();
            return resumenPersonasComplianceDataMapper.GetResumenPersonaById(IdPersona);
        }

       /// <summary>
       /// The query dictionary is handed over unchanged, and the mapper decides which keys it
       /// honours.
       /// </summary>
       public List<ResumenPersonasCompliance> GetResumenPersonaByQuery(Dictionary<string, string> query) {
            ResumenPersonasComplianceDataMapper resumenPersonasComplianceDataMapper = new ResumenPersonasComplianceDataMapper();
            return resumenPersonasComplianceDataMapper.GetResumenPersonaByQuery(query);
        }

        #endregion
    }
}
