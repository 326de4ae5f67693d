/*
 * Exposes create, update and lookup by id or by code for bank records, with every call forwarded
 * to a data mapper built just for that call, so no state is kept between calls and the order of
 * calls does not matter.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
    {
    /// <summary>
    /// Thin pass-through to BancosDataMapper. Each call creates a new mapper and adds no checks of
    /// its own.
    /// </summary>
    public class BancosBusiness
        {
        #region Methods

        /// <summary>
        /// Hands back whatever model the mapper returns, not the argument itself.
        /// </summary>
        public BancosModel Create(BancosModel item)
            {
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            return bancosDataMapper.Create(item);
            }

        public void Update(BancosModel item)
            {
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            bancosDataMapper.Update(item);
            }

        public List<BancosModel> GetAll()
            {
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            return bancosDataMapper.GetAll();
            }

        public BancosModel GetById(int Id)
            {
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            return bancosDataMapper.GetById(Id);
            }

        /// <summary>
        /// The code string reaches the mapper unchanged, with no trimming or null check here.
        /// </summary>
        public BancosModel GetByCodigo(string Codigo)
            {
            BancosDataMapper bancosDataMapper = new BancosDataMapper();
            return bancosDataMapper.GetByCodigo(Codigo);
            }
        #endregion
        }
    }
