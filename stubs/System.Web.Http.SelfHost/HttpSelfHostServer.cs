// Stand-in for Microsoft.AspNet.WebApi.SelfHost (not served by NuGet here): only the members that
// ServerHost calls. System.Net.HttpListener does the HTTP work; each request goes through the
// Web API pipeline of the HttpServer it derives from.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(Uri baseAddress)
            : base(new HttpRouteCollection(baseAddress.AbsolutePath))
        {
            // The real self-host configuration rejects a base address whose scheme is not http or
            // https; this one takes any Uri.
            BaseAddress = baseAddress;
        }

        public Uri BaseAddress { get; }
        /// <summary>
        /// ReceiveTimeout and SendTimeout are stored but never applied here, while the real
        /// self-host passes them to its transport binding.
        /// </summary>
        public TimeSpan ReceiveTimeout { get; set; }
        public TimeSpan SendTimeout { get; set; }
    }

    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpListener _listener = new HttpListener();

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
            : base(configuration)
        {
            var prefix = configuration.BaseAddress.ToString();
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public Task OpenAsync()
        {
            _listener.Start();
            Task.Run(ListenAsync);
            return Task.FromResult(0);
        }

        public Task CloseAsync()
        {
            _listener.Stop();
            return Task.FromResult(0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _listener.Close();
            base.Dispose(disposing);
        }

        private async Task ListenAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                var _ = ProcessAsync(context);
            }
        }

        private async Task ProcessAsync(HttpListenerContext context)
        {
            var input = context.Request;
            var output = context.Response;
            using (var request = new HttpRequestMessage(new HttpMethod(input.HttpMethod), input.Url))
            {
                request.Content = new StreamContent(input.InputStream);
                foreach (var name in input.Headers.AllKeys)
                {
                    var values = input.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }

                using (var response = await SendAsync(request, CancellationToken.None))
                {
                    output.StatusCode = (int)response.StatusCode;
                    var headers = response.Content == null
                        ? response.Headers
                        : response.Headers.Concat(response.Content.Headers);
                    foreach (var header in headers.Where(h => h.Key != "Content-Length"))
                        output.AddHeader(header.Key, string.Join(", ", header.Value));

                    var body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    output.ContentLength64 = body.Length;
                    await output.OutputStream.WriteAsync(body, 0, body.Length);
                    output.Close();
                }
            }
        }
    }
}
