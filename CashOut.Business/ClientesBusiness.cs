/*
 * Forwards client create, update, list and by-id lookups to a data mapper created afresh on each
 * call, so the class holds no state and any call order works.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
    {
    /// <summary>
    /// Thin pass-through to ClientesDataMapper. Each call creates a new mapper and adds no checks of
    /// its own.
    /// </summary>
    public class ClientesBusiness
        {
        #region Methods

        public ClientesModel Create(ClientesModel item)
            {
            ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
            return clientesDataMapper.Create(item);
            }

        /// <summary>
        /// Nothing comes back, so a failed update can reach the caller only as an exception.
        /// </summary>
        public void Update(ClientesModel item)
            {
            ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
            clientesDataMapper.Update(item);
            }

        public List<ClientesModel> GetAll()
            {
            ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
            return clientesDataMapper.GetAll();
            }

        /// <summary>
        /// The id goes to the mapper unchecked, so zero or negative values are not rejected here.
        /// </summary>
        public ClientesModel GetById(int Id)
            {
            ClientesDataMapper clientesDataMapper = new ClientesDataMapper();
            return clientesDataMapper.GetById(Id);
            }
        #endregion
        }
    }
