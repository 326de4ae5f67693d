/*
 * One notification for a client, with a long Id, read and delete flags, and an integer Priority.
 */
using System;

namespace CashOut.Model
{
    public class NotificacionesModel
    {

        public long Id { get; set; }
        public int ClientId { get; set; }
        public String Tipo { get; set; }
        public String Titulo { get; set; }
        public String Mensaje { get; set; }
        public String Link { get; set; }
        public String Data { get; set; }
        public bool IsRead { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// ReadAt is nullable, and nothing in this class keeps it in step with IsRead.
        /// </summary>
        public DateTime? ReadAt { get; set; }
        public int Priority { get; set; }
    }
}
