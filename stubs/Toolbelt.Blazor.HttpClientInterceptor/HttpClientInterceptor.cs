// Stand-in for the Toolbelt.Blazor.HttpClientInterceptor package (not served by the registry here): only
// the members the web UI (007) uses. A message handler on a named HttpClient raises BeforeSendAsync and
// AfterSendAsync on the HttpClientInterceptor of the Blazor circuit the request is made from.
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.DependencyInjection;

namespace Toolbelt.Blazor
{
    public class HttpClientInterceptorEventArgs(HttpRequestMessage request, HttpResponseMessage? response) : EventArgs
    {
        public HttpRequestMessage Request { get; } = request;
        public HttpResponseMessage? Response { get; } = response;
    }

    public delegate Task HttpClientInterceptorEventHandler(object sender, HttpClientInterceptorEventArgs e);

    /// <summary>One per circuit; its events are raised for every request of the intercepted clients.</summary>
    public class HttpClientInterceptor
    {
        public event HttpClientInterceptorEventHandler? BeforeSendAsync;
        public event HttpClientInterceptorEventHandler? AfterSendAsync;

        internal Task OnBeforeSend(HttpClientInterceptorEventArgs e) => Raise(BeforeSendAsync, e);
        internal Task OnAfterSend(HttpClientInterceptorEventArgs e) => Raise(AfterSendAsync, e);

        private async Task Raise(HttpClientInterceptorEventHandler? handler, HttpClientInterceptorEventArgs e)
        {
            if (handler == null) return;
            foreach (HttpClientInterceptorEventHandler h in handler.GetInvocationList())
                await h(this, e);
        }
    }

    /// <summary>Message handler that hands each request to the current circuit's interceptor.</summary>
    internal class InterceptorHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var interceptor = CircuitServices.Current?.GetService<HttpClientInterceptor>();
            if (interceptor != null) await interceptor.OnBeforeSend(new HttpClientInterceptorEventArgs(request, null));
            var response = await base.SendAsync(request, cancellationToken);
            if (interceptor != null) await interceptor.OnAfterSend(new HttpClientInterceptorEventArgs(request, response));
            return response;
        }
    }

    /// <summary>
    /// Message handlers of IHttpClientFactory live in their own scope, so the circuit's services are
    /// carried to them through the async flow of each inbound circuit activity.
    /// </summary>
    internal class CircuitServices(IServiceProvider services) : CircuitHandler
    {
        private static readonly AsyncLocal<IServiceProvider?> _current = new();
        public static IServiceProvider? Current => _current.Value;

        public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next) =>
            async context =>
            {
                _current.Value = services;
                await next(context);
            };
    }
}

namespace Toolbelt.Blazor.Extensions.DependencyInjection
{
    public static class HttpClientInterceptorExtensions
    {
        /// <summary>Registers the per-circuit interceptor.</summary>
        public static IServiceCollection AddHttpClientInterceptor(this IServiceCollection services)
        {
            services.AddScoped<HttpClientInterceptor>();
            services.AddScoped<CircuitHandler, CircuitServices>();
            services.AddTransient<InterceptorHandler>();
            return services;
        }

        /// <summary>Intercepts the requests of this named client.</summary>
        public static IHttpClientBuilder AddHttpClientInterceptor(this IHttpClientBuilder builder) =>
            builder.AddHttpMessageHandler<InterceptorHandler>();
    }
}
