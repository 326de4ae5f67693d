/*
 * Pass-through business layer for notification records over NotificacionesDataMapper. Each method
 * creates its own mapper, forwards the argument unchanged and returns the mapper's result.
 * Per-client listing, counting and marking as read are therefore all done in the data layer.
 */
using CashOut.Data;
using CashOut.Model;
using System.Collections.Generic;

namespace CashOut.Business
{
    public class NotificacionesBusiness
    {
        #region Methods

        public NotificacionesModel Create(NotificacionesModel item)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            return notificacionesDataMapper.Create(item);

        }


        public void Update(NotificacionesModel item)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            notificacionesDataMapper.Update(item);
        }

        public List<NotificacionesModel> GetAll()
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            return notificacionesDataMapper.GetAll();
        }
        /// <summary>
        /// Notification ids are long, while the client-scoped methods below take an int client id.
        /// </summary>
        public NotificacionesModel GetById(long Id)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            return notificacionesDataMapper.GetById(Id);
        }

        public List<NotificacionesModel> GetByClientes(int ClientId)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            return notificacionesDataMapper.GetByClientes(ClientId);
        }

        /// <summary>
        /// A fresh mapper is built on each call, so the count is never cached in this class.
        /// </summary>
        public int GetUnreadCount(int ClientId)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
            return notificacionesDataMapper.GetUnreadCount(ClientId);
        }

        /// <summary>
        /// Returns nothing, so the caller is not told how many notifications were marked.
        /// </summary>
        public void SetReadAllByClient(int ClientId)
        {
            NotificacionesDataMapper notificacionesDataMapper = new NotificacionesDataMapper();
             notificacionesDataMapper.SetReadAllByClient(ClientId);
        }

		#endregion
	}
}
