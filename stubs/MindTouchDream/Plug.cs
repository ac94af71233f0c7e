// Stand-in for MindTouch Dream: sends requests with HttpWebRequest; the Result forms report any status, the others throw DreamException unless it is a success.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace MindTouch.Dream
{
    public class Plug
    {
        private readonly XUri uri;
        private readonly TimeSpan timeout;
        private readonly int retries;

        public Plug(XUri uri, TimeSpan timeout, DreamHeaders headers, object option1, object option2, object option3, object option4, int retries)
        {
            this.uri = uri;
            this.timeout = timeout;
            this.retries = retries;
            Headers = new DreamHeaders(headers);
        }

        public DreamHeaders Headers { get; }

        public static Plug New(string uri)
        {
            return new Plug(new XUri(uri), TimeSpan.FromSeconds(100), null, null, null, null, null, 0);
        }

        public Plug At(string segment)
        {
            return new Plug(uri.At(segment), timeout, Headers, null, null, null, null, retries);
        }

        public Plug WithTimeout(TimeSpan newTimeout)
        {
            return new Plug(uri, newTimeout, Headers, null, null, null, null, retries);
        }

        public Result<DreamMessage> Get(Result<DreamMessage> result)
        {
            return InvokeEx("GET", null, result);
        }

        public DreamMessage Post(XDoc doc)
        {
            return Succeeded(Send("POST", DreamMessage.Ok(doc)));
        }

        public Result<DreamMessage> Post(XDoc doc, Result<DreamMessage> result)
        {
            return InvokeEx("POST", DreamMessage.Ok(doc), result);
        }

        public Result<DreamMessage> Put(XDoc doc, Result<DreamMessage> result)
        {
            return InvokeEx("PUT", DreamMessage.Ok(doc), result);
        }

        public Result<DreamMessage> InvokeEx(string verb, DreamMessage message, Result<DreamMessage> result)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                DreamMessage response;
                try
                {
                    response = Send(verb, message);
                }
                catch (Exception ex)
                {
                    result.Throw(ex);
                    return;
                }
                result.Return(response);
            });
            return result;
        }

        private static DreamMessage Succeeded(DreamMessage response)
        {
            if (!response.IsSuccessful)
            {
                throw new DreamException(string.Format("Request failed with status {0} ({1})", (int)response.Status, response.Status));
            }
            return response;
        }

        private DreamMessage Send(string verb, DreamMessage message)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return SendOnce(verb, message);
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure && attempt < retries)
                {
                }
                catch (WebException ex)
                {
                    return new DreamMessage(DreamStatus.ServiceUnavailable, null, MimeType.TEXT.ToString(), Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private DreamMessage SendOnce(string verb, DreamMessage message)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri.ToString());
            request.Method = verb;
            request.KeepAlive = false;
            request.ServicePoint.Expect100Continue = false;
            request.Timeout = request.ReadWriteTimeout = (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue);
            foreach (var header in Headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            if (message != null && message.ContentType != null)
            {
                request.ContentType = message.ContentType;
            }
            if (message != null && verb != "GET")
            {
                var bytes = message.ToBytes();
                request.ContentLength = bytes.Length;
                using (var body = request.GetRequestStream())
                {
                    body.Write(bytes, 0, bytes.Length);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (var body = response.GetResponseStream())
            using (var buffer = new MemoryStream())
            {
                body.CopyTo(buffer);
                var headers = new DreamHeaders();
                foreach (string name in response.Headers.AllKeys)
                {
                    headers.Add(name, response.Headers[name]);
                }
                return new DreamMessage((DreamStatus)(int)response.StatusCode, headers, response.ContentType, buffer.ToArray());
            }
        }
    }
}
