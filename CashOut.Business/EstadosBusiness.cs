/*
 * Thin business layer over EstadosDataMapper for state records. Every method creates a new mapper
 * and returns its result unchanged, so no state is kept between calls.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
    {
    public class EstadosBusiness
        {
        #region Methods

        public EstadosModel Create(EstadosModel item)
            {
            EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
            return estadosDataMapper.Create(item);
            }


        public void Update(EstadosModel item)
            {
            EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
            estadosDataMapper.Update(item);
            }

        public List< EstadosModel > GetAll()
            {
            EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
            return estadosDataMapper.GetAll();
            }
        public EstadosModel GetById(int Id)
            {
            EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
            return estadosDataMapper.GetById( Id);
            }

        /// <summary>
        /// OrdenDispersionBusiness uses this list to find payment state ids under the tipo
        /// "Registro". It filters the list by name in memory after it is returned.
        /// </summary>
        public List<EstadosModel> GetByTipo(string Tipo)
            {
            EstadosDataMapper estadosDataMapper = new EstadosDataMapper();
            return estadosDataMapper.GetByTipo(Tipo);
            }
        #endregion
        }
    }
