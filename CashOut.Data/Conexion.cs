/*
 * Resolves a connection string from the application's AppSettings by a numeric database selector.
 * The constructor fills CadenaConexion once, and the data mappers pass it to SqlConnection.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;

namespace CashOut.Data
{
    public class Conexion
    {
        private string cadenaConexion;

        public string CadenaConexion
        {
            get { return cadenaConexion; }
            set { cadenaConexion = value; }
        }

        /// <summary>
        /// Constructor que lee la cadena de conexion de la base indicada.
        /// </summary>
        public Conexion(int BD)
        {
            // The bool result is discarded, so an unmatched BD leaves CadenaConexion empty without
            // error.
            LeerCadenaConexion(BD);
        }

        /// <summary>
        /// Metodo que lee la cadena de conexion del web config.
        /// </summary>
        public bool LeerCadenaConexion(int BD)
        {
            bool respuesta = true;
            // Resetting first means an unmatched BD leaves an empty string and returns false.
            CadenaConexion = "";

            try
            {
                if (BD == TipoConexiones.DB_CASH_OUT_RENVELIO)
                {
                    CadenaConexion = ConfigurationManager.AppSettings["DSource"].ToString();
                }

                // The two checks are separate ifs, so if BD matches both, the second key's value
                // is kept.
                if (BD == 1)
                {
                    CadenaConexion = ConfigurationManager.AppSettings["DSourceCompliance"].ToString();
                }

                if (CadenaConexion == "")
                {
                    respuesta = false;
                }
            }
            catch (Exception ex)
            {
                // A missing key makes the indexer return null, and ToString then throws. That
                // failure, like any other here, is rethrown as a new Exception that carries only
                // the message.
                throw new Exception(ex.Message);
            }

            return respuesta;
        }
    }
}
