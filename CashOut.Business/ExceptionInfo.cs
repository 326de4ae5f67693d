/*
 * Error payload carried in the body of WCF web faults. Its DataContract members ErrorCode,
 * Descripcion, Fecha and Url are the fields that get serialized.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CashOut.Business
	{
	[DataContract]
	public class ExceptionInfo
		{
		private string errorCode;
		private string descripcion;
		private DateTime fecha;
		
		[DataMember]
		public string Url { get; set; }
		[DataMember]
		public string ErrorCode { get => errorCode; set => errorCode = value; }
		[DataMember]
		public string Descripcion { get => descripcion; set => descripcion = value; }
		[DataMember]
		public DateTime Fecha { get => fecha; set => fecha = value; }

		public ExceptionInfo(string _code,string _descripcion,string url):
			this(_code, _descripcion)
			{
			this.Url= url;
			}
		public ExceptionInfo(string _code, string _descripcion)
			{
			this.ErrorCode = _code;
			this.Descripcion = _descripcion;

			// The timestamp is local server time taken at construction, not at the moment the
			// fault is thrown.
			this.Fecha = DateTime.Now;
			}

		public override string ToString()
			{
			return string.Format("{0} {1} {2: yyyy-MM-dd HH:mm:ss} {3}", this.ErrorCode, this.Descripcion, this.Fecha, Url);
			}

		public void Throw()
			{
			// Uses HTTP 206 PartialContent as the status. The other faults in this layer are built
			// directly, with 400, 403, 404 or 500.
			throw new WebFaultException<ExceptionInfo>(this, System.Net.HttpStatusCode.PartialContent);
			}
		}
	}
