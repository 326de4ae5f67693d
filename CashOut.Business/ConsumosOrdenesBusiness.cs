/*
 * Forwards create, update and lookups of order consumption records to a data mapper, including a
 * list by dispersion order. A fresh mapper is built in every method, so the class keeps no state
 * and callers may use its methods in any order.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
    {
    /// <summary>
    /// Thin pass-through to ConsumosOrdenesDataMapper. Each call creates a new mapper and adds no checks of
    /// its own.
    /// </summary>
    public class ConsumosOrdenesBusiness
        {
        #region Methods

        /// <summary>
        /// Returns the mapper's model, not the argument, so any values the mapper fills in reach
        /// the caller only through the return value.
        /// </summary>
        public ConsumosOrdenesModel Create(ConsumosOrdenesModel item)
            {
            ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
            return consumosOrdenesDataMapper.Create(item);
            }

        public void Update(ConsumosOrdenesModel item)
            {
            ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
            consumosOrdenesDataMapper.Update(item);
            }

        public List<ConsumosOrdenesModel> GetAll()
            {
            ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
            return consumosOrdenesDataMapper.GetAll();
            }

        public ConsumosOrdenesModel GetById(int Id)
            {
            ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
            return consumosOrdenesDataMapper.GetById(Id);
            }

        /// <summary>
        /// IdOrdenDispersion goes through unchanged, and the list comes straight from the mapper.
        /// </summary>
        public List<ConsumosOrdenesModel> GetByOrdenDispersion(int IdOrdenDispersion)
            {
            ConsumosOrdenesDataMapper consumosOrdenesDataMapper = new ConsumosOrdenesDataMapper();
            return consumosOrdenesDataMapper.GetByOrdenDispersion(IdOrdenDispersion);
            }
        #endregion
        }
    }
