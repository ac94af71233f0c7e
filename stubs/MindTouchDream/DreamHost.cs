// Stand-in for MindTouch Dream: serves the [DreamFeature] methods of started services over HttpListener, each service below its own path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace MindTouch.Dream
{
    public class DreamHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DreamService> services = new Dictionary<string, DreamService>(StringComparer.OrdinalIgnoreCase);

        /// <param name="baseUris">For example http://127.0.0.1:8030/; a request is served under any of them</param>
        public DreamHost(params string[] baseUris)
        {
            foreach (var baseUri in baseUris)
            {
                listener.Prefixes.Add(baseUri.TrimEnd('/') + "/");
            }
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Start(string path, DreamService service, XDoc config)
        {
            Run(service.Start(config ?? new XDoc("config"), new Result()));
            lock (services)
            {
                services[path.Trim('/')] = service;
            }
        }

        public void Dispose()
        {
            listener.Close();
            List<DreamService> started;
            lock (services)
            {
                started = services.Values.ToList();
                services.Clear();
            }
            foreach (var service in started)
            {
                Run(service.Stop(new Result()));
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            DreamMessage response;
            try
            {
                response = Dispatch(context.Request);
            }
            catch (Exception ex)
            {
                response = new DreamMessage(DreamStatus.InternalError, null, MimeType.TEXT.ToString(), System.Text.Encoding.UTF8.GetBytes(ex.ToString()));
            }
            try
            {
                context.Response.StatusCode = (int)response.Status;
                if (response.ContentType != null)
                {
                    context.Response.ContentType = response.ContentType;
                }
                var body = response.ToBytes();
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        private DreamMessage Dispatch(HttpListenerRequest httpRequest)
        {
            var path = httpRequest.Url.AbsolutePath.Trim('/');
            var slash = path.IndexOf('/');
            var servicePath = slash < 0 ? path : path.Substring(0, slash);
            var featurePath = slash < 0 ? string.Empty : Uri.UnescapeDataString(path.Substring(slash + 1));

            DreamService service;
            lock (services)
            {
                services.TryGetValue(servicePath, out service);
            }
            // A feature matches only when its verb and path equal the request's exactly, ignoring
            // case, so a path such as "items/{id}" matches only that literal text; Dream's own
            // feature signatures can hold named parameters and wildcards.
            var feature = service?.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<DreamFeatureAttribute>() })
                .FirstOrDefault(f => f.Attribute != null
                                     && string.Equals(f.Attribute.Verb, httpRequest.HttpMethod, StringComparison.OrdinalIgnoreCase)
                                     && string.Equals(f.Attribute.Path, featurePath, StringComparison.OrdinalIgnoreCase));
            if (feature == null)
            {
                return DreamMessage.NotFound("No feature " + httpRequest.HttpMethod + " " + httpRequest.Url.AbsolutePath);
            }

            var headers = new DreamHeaders();
            foreach (string name in httpRequest.Headers.AllKeys)
            {
                headers.Add(name, httpRequest.Headers[name]);
            }
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                httpRequest.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            headers.DreamClientIP = new[] { httpRequest.RemoteEndPoint.Address.ToString() };
            var request = new DreamMessage(DreamStatus.Ok, headers, httpRequest.ContentType, body);

            var dreamContext = new DreamContext { Request = request };
            DreamContext.Current = dreamContext;
            var method = feature.Method;
            var required = method.IsPublic ? DreamAccess.Public : method.IsAssembly || method.IsFamilyOrAssembly ? DreamAccess.Internal : DreamAccess.Private;
            if (service.DetermineAccess(dreamContext, request) < required)
            {
                return new DreamMessage(DreamStatus.Forbidden, null, null, null);
            }

            var response = new Result<DreamMessage>();
            Run((IEnumerator<IYield>)method.Invoke(service, new object[] { dreamContext, request, response }));
            return response.HasFinished ? response.Wait() : DreamMessage.InternalError();
        }

        /// <summary>
        /// The coroutine runs on the calling thread, which blocks on each Result it yields; Dream's
        /// own coroutines resume when the Result finishes and do not hold a thread while they wait.
        /// </summary>
        private static void Run(IEnumerator<IYield> coroutine)
        {
            while (coroutine.MoveNext())
            {
                (coroutine.Current as Result)?.Block();
            }
        }
    }
}
