using CashOut.Model;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;

namespace CashOut.Business
	{
	/// <summary>
	/// Shared state for one asynchronous HTTP request. The caller waits on allDone, then reads the
	/// response or one of the two exception fields.
	/// </summary>
	class RequestState
		{
		// Tamaño del buffer de datos.
		private const int BUFFER_SIZE = 1024;


		// Variable de estado para contener los datos del comando.
		public StringBuilder requestData;

		// Variable de estado para contener los datos del buffer.
		public byte[] bufferRead;

		// Datos del origen en estado
		public HttpWebRequest request;
		public HttpWebResponse response;
		// Variable de estado para contener la secuencia de datos del bytes,   
		public Stream responseStream;
		// Señal de sincronización
		public ManualResetEvent allDone =
			new ManualResetEvent(false);
        public WebException OperationException;
		public WebFaultException<ExceptionInfo> ControlledException { get; internal set; }
		public object Objecto;

		// Inicializa los campos
		public RequestState()
			{
			// Reads go through a 1024-byte buffer and are added to requestData.
			bufferRead = new byte[BUFFER_SIZE];
			requestData = new StringBuilder("");
			request = null;
			responseStream = null;
            Objecto = null;
            response = null;
            OperationException = null;
			}
		}
	}
