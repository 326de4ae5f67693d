/*
 * Merchant transaction record whose additionaldata is a JSON string containing a message field
 * that is itself JSON. TransaccionMerchant.AdditionalData parses the outer layer.
 * AdditionalData.Message and Message2 parse the inner layer into two shapes that share a
 * transacciones list of TransaccionesCO entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CashOut.Model
{
    public class TransaccionMerchant
    {
        public String id { get; set; }
        public Boolean issubscription { get; set; }
        public int amount { get; set; }
        public String externalorder { get; set; }
        public String urllanding { get; set; }
        public String nextpaymentdate { get; set; }
        public String ip { get; set; }
        public String fullname { get; set; }
        public bool? status { get; set; }
        public DateTime createdat { get; set; }
        public DateTime? updatedat { get; set; }
        public DateTime? deletedat { get; set; }
        public String jsonresponse { get; set; }
        public String additionaldata { get; set; }
        public Idperson idperson { get; set; }
        public Idstatus idstatus { get; set; }
        public Idform idform { get; set; }
        public Paymentmethod paymentmethod { get; set; }

        public AdditionalData AdditionalData
        {
            // Parses the string on each read, so every access builds a new object and a malformed
            // additionaldata string throws when the property is read.
            get { return JsonConvert.DeserializeObject<AdditionalData>(additionaldata); }
            
        }
    }

    public class AdditionalData
    {
        public String message { get; set; }

        public Message Message
        {
            get { return JsonConvert.DeserializeObject<Message>(message); }
            
        }
        /// <summary>
        /// Reads the same message string as Message. By default Json.NET ignores members that have
        /// no matching property, so one string can be read either way, yielding tormeria or
        /// dispersion together with the shared transacciones list.
        /// </summary>
        public Message2 Message2
        {
            get { return JsonConvert.DeserializeObject<Message2>(message); }

        }
    }
    public class Message
    {
        

        public bool tormeria { get; set; }
        public List<TransaccionesCO> transacciones { get; set; }
        
    }

    public class Message2
    {


        public bool dispersion { get; set; }
        public List<TransaccionesCO> transacciones { get; set; }

    }

    public class TransaccionesCO
    {
        public String NIT { get; set; }
        public double valor { get; set; }
    }
}
