/*
 * Dispersion order data contract, plus an extended form that adds the order's DatosSAPModel rows.
 * The copy constructor lets OrdenDispersionExtent start from an existing order and then have the
 * list attached. Only properties marked [DataMember] are part of the contract, so the constructors
 * add nothing to the serialized output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CashOut.Model
{
    [DataContract]
    public class OrdenDispersionModel
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public Nullable<int> IdCliente { get; set; }
        [DataMember]
        public int IdEstado { get; set; }
        [DataMember]
        public Nullable<bool> Estado { get; set; }
        [DataMember]
        public Nullable<System.DateTime> FechaRegistro { get; set; }
        [DataMember]
        public Nullable<int> IdUsuarioSistema { get; set; }
        [DataMember]
        public Nullable<int> IdTransaccionMerchant { get; set; }
        [DataMember]
        public bool notificacion_wh { get; set; }
        [DataMember]
        public string Referencia { get; set; }


        public OrdenDispersionModel()
        {

        }

        /// <summary>
        /// Copies all nine properties one by one, and a null orden throws a NullReferenceException.
        /// Referencia is shared rather than cloned, which is harmless because strings are
        /// immutable.
        /// </summary>
        public OrdenDispersionModel(OrdenDispersionModel orden)
        {
            this.Id = orden.Id;
            this.IdCliente = orden.IdCliente;
            this.IdEstado = orden.IdEstado;
            this.Estado = orden.Estado;    
            this.FechaRegistro = orden.FechaRegistro;
            this.IdUsuarioSistema = orden.IdUsuarioSistema;
            this.IdTransaccionMerchant = orden.IdTransaccionMerchant;
            this.notificacion_wh = orden.notificacion_wh;
            this.Referencia = orden.Referencia;
}
    }

    [DataContract]
    public class OrdenDispersionExtent: OrdenDispersionModel
    {
        /// <summary>
        /// datosSAPs is not set here and stays null until the caller assigns it.
        /// </summary>
        public OrdenDispersionExtent(OrdenDispersionModel orden) : base(orden)
        {

        }


        [DataMember]
        public List<DatosSAPModel> datosSAPs { get; set; }
    }
}
