/*
 * Payment response types in which additionaldata.message holds a nested JSON string. Reading
 * AddDataLink.Message parses that string into a MessageLink, which carries a recargaCashOut flag
 * and an idCliente.
 */
using System;

using Newtonsoft.Json;

namespace CashOut.Model
{
    public class MessageLink
    {
        public bool recargaCashOut { get; set; }
        public int idCliente { get; set; }
    }

    public class AddDataLink {
        public String message { get; set; }

        public MessageLink Message
        {
            // Parses message on every read, so each access returns a new object and malformed JSON
            // throws at the moment of access.
            get { return JsonConvert.DeserializeObject<MessageLink>(message); }
            
        }
    }

    public class RespuestaPagoLink
    {
        public String id { get; set; }
        public int amount { get; set; }
        public String externalorder { get; set; }
        public String ip { get; set; }
        public String fullname { get; set; }
        public AddDataLink additionaldata { get; set; }
        public Idstatus2 idstatus { get; set; }
        public Idperson2 idperson { get; set; }
        public Paymentmethod2 paymentmethod { get; set; }
    }

    /// <summary>
    /// Idstatus2 and Paymentmethod2 are reduced forms of Idstatus and Paymentmethod that have no
    /// timestamps.
    /// </summary>
    public class Idstatus2
    {
        public int id { get; set; }
        public String nombre { get; set; }
    }

    public class Paymentmethod2
    {
        public int id { get; set; }
        public String nombre { get; set; }
        public String typeCard { get; set; }
    }

}
