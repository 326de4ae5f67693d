/*
 * Forwards client movement records to a data mapper: create, update, list all, fetch by id, list
 * by client, and list by client within a date range. Each method builds its own mapper and returns
 * the mapper's result directly, so nothing is shared between calls and no call depends on an
 * earlier one.
 */
using CashOut.Data;
using CashOut.Model;
using System;
using System.Collections.Generic;

namespace CashOut.Business
    {
    /// <summary>
    /// Thin pass-through to ClientesMovimientosDataMapper. Each call creates a new mapper and adds no checks of
    /// its own.
    /// </summary>
    public class ClientesMovimientosBusiness
        {
        #region Methods

        public ClientesMovimientosModel Create(ClientesMovimientosModel item)
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            return clientesMovimientosDataMapper.Create(item);
            }

        public void Update(ClientesMovimientosModel item)
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            clientesMovimientosDataMapper.Update(item);
            }

        public List<ClientesMovimientosModel> GetAll()
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            return clientesMovimientosDataMapper.GetAll();
            }

        public ClientesMovimientosModel GetById(int Id)
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            return clientesMovimientosDataMapper.GetById(Id);
            }

        /// <summary>
        /// IdCliente is passed as is, and how an unknown client is answered is left to the mapper.
        /// </summary>
        public List<ClientesMovimientosModel> GetByClientes(int IdCliente)
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            return clientesMovimientosDataMapper.GetByClientes(IdCliente);
            }

        /// <summary>
        /// Both dates go to the mapper untouched. Nothing here checks that fechaIni comes before
        /// fechaFin or adjusts their Kind, so whether the bounds are inclusive is set by the
        /// mapper.
        /// </summary>
        public List<ClientesMovimientosModel> GetByClienteAndDates(int IdCliente, DateTime fechaIni, DateTime fechaFin)
            {
            ClientesMovimientosDataMapper clientesMovimientosDataMapper = new ClientesMovimientosDataMapper();
            return clientesMovimientosDataMapper.GetByClienteAndDates(IdCliente, fechaIni, fechaFin);
            }
        #endregion
        }
    }
