// Stand-in for the host's (IIS) ASP.NET compatibility mode of WCF, which Mono's WCF lacks: there a
// .svc operation runs off the request thread with no HttpContext.Current. This service behavior,
// registered in Web.config (system.serviceModel), gives each operation an HttpContext of the
// request's headers whose user is the one its Basic credentials name, checked by
// BasicAuthenticationModule.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;
using System.Web.Hosting;

namespace SelraNia.Stubs
{
    public class WcfHttpContextElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(WcfHttpContextBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new WcfHttpContextBehavior();
        }
    }

    public class WcfHttpContextBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                {
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                    {
                        operation.Invoker = new Invoker(operation.Invoker);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        /// <summary>
        /// The request of the operation's HTTP request property: its path, query and headers.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly WebHeaderCollection headers;

            /// <summary>
            /// The context gets only the path, query string and headers: there is no request body,
            /// and output goes to TextWriter.Null. Under ASP.NET compatibility mode,
            /// HttpContext.Current is the host's own context for the request, with its body and
            /// response.
            /// </summary>
            public Request(Uri to, HttpRequestMessageProperty http)
                : base(to.AbsolutePath.TrimStart('/'), http.QueryString, TextWriter.Null)
            {
                this.headers = http.Headers;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return headers[GetKnownRequestHeaderName(index)];
            }

            public override string GetUnknownRequestHeader(string name)
            {
                return headers[name];
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                return Array.ConvertAll(Array.FindAll(headers.AllKeys, name => GetKnownRequestHeaderIndex(name) < 0), name => new[] { name, headers[name] });
            }
        }

        private class Invoker : IOperationInvoker
        {
            private readonly IOperationInvoker inner;

            public Invoker(IOperationInvoker inner)
            {
                this.inner = inner;
            }

            /// <summary>
            /// Only synchronous invocation is offered, and the async begin/end calls throw. WCF
            /// with ASP.NET compatibility mode also serves asynchronous operations.
            /// </summary>
            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return inner.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                OperationContext operation = OperationContext.Current;
                HttpContext context = new HttpContext(new Request(operation.IncomingMessageHeaders.To,
                    (HttpRequestMessageProperty)operation.IncomingMessageProperties[HttpRequestMessageProperty.Name]));
                BasicAuthenticationModule.Authenticate(context);
                HttpContext.Current = context;
                try
                {
                    return inner.Invoke(instance, inputs, out outputs);
                }
                finally
                {
                    HttpContext.Current = null;
                }
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
