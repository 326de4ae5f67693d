// Stand-in for WebFaultException and WebFaultException<T> of .NET's System.ServiceModel.Web, which
// Mono's System.ServiceModel.Web does not have. The host (stubs/CashOutHost) turns them into the
// HTTP status and the JSON detail.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException : FaultException
    {
        public WebFaultException(HttpStatusCode statusCode) : base(statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail, statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
