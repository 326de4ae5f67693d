// Stand-in for IIS: hosts CashOut.CashOutService under Mono's WCF, with CashOut/Web.config as
// the service's configuration, at http://127.0.0.1:PORT/CashOutService.svc/. It supplies what IIS
// and .NET's WCF give the service and Mono's WCF lacks: the IContractBehavior attributes of the
// contract interface, the operations' ParameterInspectors (BeforeCall/AfterCall), HttpContext.Current
// during the call, and WebFaultException answered with its status code and JSON detail.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;

namespace CashOutHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string config = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../CashOut/Web.config"));
            if (AppDomain.CurrentDomain.SetupInformation.ConfigurationFile != config)
            {
                // The service reads its settings through ConfigurationManager, so it runs in a domain
                // whose configuration file is Web.config, as under IIS.
                AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
                return AppDomain.CreateDomain("CashOut", null, setup).ExecuteAssembly(Assembly.GetExecutingAssembly().Location, args);
            }

            // Mono's System.Web, once HttpContext is first used, puts its web configuration system in
            // place of the application's, and that one finds no Web.config outside ASP.NET: the
            // application's is put back, so ConfigurationManager keeps reading Web.config.
            FieldInfo sistemaConfiguracion = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object sistemaAplicacion = sistemaConfiguracion.GetValue(null);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current = null;
            sistemaConfiguracion.SetValue(null, sistemaAplicacion);

            Uri direccion = new Uri("http://127.0.0.1:" + int.Parse(args[0]) + "/CashOutService.svc/");
            ServiceHost host = new ServiceHost(typeof(CashOut.CashOutService), direccion);
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                foreach (IContractBehavior comportamiento in endpoint.Contract.ContractType.GetCustomAttributes(true).OfType<IContractBehavior>())
                {
                    if (!endpoint.Contract.Behaviors.Contains(comportamiento.GetType()))
                    {
                        endpoint.Contract.Behaviors.Add(comportamiento);
                    }
                }
                endpoint.Behaviors.Add(new ComportamientoIIS());
                CustomBinding enlace = new CustomBinding(endpoint.Binding);
                MessageEncodingBindingElement codificacion = enlace.Elements.Find<MessageEncodingBindingElement>();
                enlace.Elements[enlace.Elements.IndexOf(codificacion)] = new CodificacionConCuerpoVacio(codificacion);
                endpoint.Binding = enlace;
            }
            host.Open();
            Console.WriteLine("CashOutService listening on " + direccion);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }

    /// <summary>
    /// IIS takes a PUT or POST without a body (SetReadAllByClient); Mono's web encoder throws on it
    /// on the listener's thread, which ends the process. This encoding reads an empty body as an
    /// empty message and leaves the rest to the web encoder.
    /// </summary>
    class CodificacionConCuerpoVacio : MessageEncodingBindingElement
    {
        private readonly MessageEncodingBindingElement web;

        public CodificacionConCuerpoVacio(MessageEncodingBindingElement web)
        {
            this.web = web;
        }

        public override MessageVersion MessageVersion { get => web.MessageVersion; set => web.MessageVersion = value; }

        public override BindingElement Clone() => new CodificacionConCuerpoVacio((MessageEncodingBindingElement)web.Clone());

        public override MessageEncoderFactory CreateMessageEncoderFactory() => new Fabrica(web.CreateMessageEncoderFactory());

        public override T GetProperty<T>(BindingContext context) => web.GetProperty<T>(context);

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context) => context.CanBuildInnerChannelListener<TChannel>();

        class Fabrica : MessageEncoderFactory
        {
            private readonly MessageEncoderFactory web;

            public Fabrica(MessageEncoderFactory web)
            {
                this.web = web;
            }

            public override MessageEncoder Encoder => new Codificador(web.Encoder);

            public override MessageVersion MessageVersion => web.MessageVersion;
        }

        class Codificador : MessageEncoder
        {
            private readonly MessageEncoder web;

            public Codificador(MessageEncoder web)
            {
                this.web = web;
            }

            public override string ContentType => web.ContentType;

            public override string MediaType => web.MediaType;

            public override MessageVersion MessageVersion => web.MessageVersion;

            public override bool IsContentTypeSupported(string contentType) => contentType == null || web.IsContentTypeSupported(contentType);

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType) =>
                buffer.Count == 0 ? Message.CreateMessage(MessageVersion, (string)null) : web.ReadMessage(buffer, bufferManager, contentType);

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                MemoryStream cuerpo = new MemoryStream();
                stream.CopyTo(cuerpo);
                cuerpo.Position = 0;
                return cuerpo.Length == 0 ? Message.CreateMessage(MessageVersion, (string)null) : web.ReadMessage(cuerpo, maxSizeOfHeaders, contentType);
            }

            public override void WriteMessage(Message message, Stream stream) => web.WriteMessage(message, stream);

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset) =>
                web.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
        }
    }

    /// <summary>
    /// Gives every operation of the endpoint the invoker below and the endpoint the error handler.
    /// </summary>
    class ComportamientoIIS : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (DispatchOperation operacion in endpointDispatcher.DispatchRuntime.Operations)
            {
                OperationDescription descripcion = endpoint.Contract.Operations.Find(operacion.Name);
                if (descripcion != null)
                {
                    operacion.Invoker = new InvocadorConInspectores(descripcion.SyncMethod, operacion);
                }
            }
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ManejadorErrores());
        }

        public void Validate(ServiceEndpoint endpoint) { }
    }

    /// <summary>
    /// Calls the service method as WCF does, with the operation's parameter inspectors around it
    /// and HttpContext.Current set for the request.
    /// </summary>
    class InvocadorConInspectores : IOperationInvoker
    {
        private readonly MethodInfo metodo;
        private readonly DispatchOperation operacion;

        public InvocadorConInspectores(MethodInfo metodo, DispatchOperation operacion)
        {
            this.metodo = metodo;
            this.operacion = operacion;
        }

        public bool IsSynchronous => true;

        public object[] AllocateInputs() => new object[metodo.GetParameters().Length];

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            outputs = new object[0];
            Uri uri = WebOperationContext.Current.IncomingRequest.UriTemplateMatch?.RequestUri ?? OperationContext.Current.IncomingMessageHeaders.To;
            HttpContext.Current = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(TextWriter.Null));
            try
            {
                object[] estados = operacion.ParameterInspectors.Select(i => i.BeforeCall(operacion.Name, inputs)).ToArray();
                object resultado = metodo.Invoke(instance, inputs);
                for (int i = 0; i < estados.Length; i++)
                {
                    operacion.ParameterInspectors[i].AfterCall(operacion.Name, outputs, resultado, estados[i]);
                }
                return resultado;
            }
            catch (TargetInvocationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Mono's dispatcher hands only TargetInvocationException to the error handlers.
                throw new TargetInvocationException(ex);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// Answers WebFaultException&lt;T&gt; with its status code and Detail as JSON, WebFaultException
    /// with its status code, and any other exception with 500 and its message.
    /// </summary>
    class ManejadorErrores : IErrorHandler
    {
        public bool HandleError(Exception error) => true;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            HttpStatusCode estado = HttpStatusCode.InternalServerError;
            object detalle = error.Message;
            Type tipo = error.GetType();
            if (tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(WebFaultException<>))
            {
                estado = (HttpStatusCode)tipo.GetProperty("StatusCode").GetValue(error);
                detalle = tipo.GetProperty("Detail").GetValue(error);
            }
            else if (error is WebFaultException webFault)
            {
                estado = webFault.StatusCode;
                detalle = null;
            }
            fault = detalle == null
                ? Message.CreateMessage(version, null)
                : Message.CreateMessage(version, null, detalle, new DataContractJsonSerializer(detalle.GetType()));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            HttpResponseMessageProperty respuesta = new HttpResponseMessageProperty { StatusCode = estado };
            respuesta.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            fault.Properties.Add(HttpResponseMessageProperty.Name, respuesta);
        }
    }
}
