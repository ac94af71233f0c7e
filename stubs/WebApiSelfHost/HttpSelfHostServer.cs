// Stand-in for ASP.NET Web API self-host (Microsoft.AspNet.WebApi.SelfHost, not served): hands each HttpListener request to the Web API pipeline and writes its answer back.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpListener listener = new HttpListener();

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration) : base(configuration)
        {
            // Like the self-host's default host name comparison (strong wildcard), the port answers whatever host name a request names.
            var baseAddress = configuration.BaseAddress;
            listener.Prefixes.Add("http://+:" + baseAddress.Port + baseAddress.AbsolutePath.TrimEnd('/') + "/");
        }

        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                listener.Start();
                Task.Run(AcceptRequests);
            });
        }

        public Task CloseAsync()
        {
            return Task.Run(() => listener.Close());
        }

        private async Task AcceptRequests()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                // Each accepted request starts at once with no cap, unlike the real self-host,
                // which limits concurrent requests through the configuration's
                // MaxConcurrentRequests.
                var ignored = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                using (var request = ToRequestMessage(context.Request))
                using (var answer = await SendAsync(request, CancellationToken.None))
                {
                    response.StatusCode = (int)answer.StatusCode;
                    response.StatusDescription = answer.ReasonPhrase ?? answer.StatusCode.ToString();
                    CopyHeaders(answer.Headers, response);
                    if (answer.Content != null)
                    {
                        CopyHeaders(answer.Content.Headers, response);
                        var body = await answer.Content.ReadAsByteArrayAsync();
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }

        private static void CopyHeaders(HttpHeaders headers, HttpListenerResponse response)
        {
            foreach (var header in headers.Where(h => h.Key != "Content-Length" && h.Key != "Transfer-Encoding"))
            {
                response.AddHeader(header.Key, string.Join(", ", header.Value));
            }
        }

        private static HttpRequestMessage ToRequestMessage(HttpListenerRequest source)
        {
            // The request body is passed on with no size limit, unlike the real self-host, which
            // rejects bodies over the configuration's MaxReceivedMessageSize.
            var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url) { Content = new StreamContent(source.InputStream) };

            foreach (var name in source.Headers.AllKeys)
            {
                var values = source.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values))
                {
                    request.Content.Headers.TryAddWithoutValidation(name, values);
                }
            }

            return request;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                listener.Close();
            }

            base.Dispose(disposing);
        }
    }
}
