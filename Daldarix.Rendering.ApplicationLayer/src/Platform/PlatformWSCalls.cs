/*
 * Builds and sends HTTP requests that reuse the session cookies of the embedded CefSharp browser.
 * MultipartFormDataPost makes a random boundary and has GetMultipartFormData turn the parameter
 * dictionary into one multipart body. It then passes those bytes to SendRequest. SendRequest
 * copies every cookie from the global CefSharp cookie store into a new HttpClientHandler. It adds
 * proxy credentials from ProxyCredentialManager when a proxy address has been recorded there, and
 * returns the response body as text. No state is kept between calls except the shared UTF-8
 * encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using CefSharp;
using System.Net.Http;
using System.Threading.Tasks;
using Daldarix.Rendering.ApplicationLayer.Platform._3DEXPERIENCEAPPS;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Rendering.ApplicationLayer.Platform
{
    public static class PlatformWSCalls
    {
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Holds one file part for a multipart body, and GetMultipartFormData writes File as raw
        /// bytes for any parameter of this type. A null FileName falls back to the parameter key,
        /// and a null ContentType falls back to application/octet-stream.
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }
            public FileParameter(byte[] file) : this(file, null) { }
            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }
            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }

        public static async Task<string> MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, Object> postParameters, Dictionary<string, string> requestHeaders)
        {
            // The N format gives 32 hex digits with no hyphens, so the boundary is ten dashes
            // followed by those digits. A new GUID for each request makes it unlikely that the
            // boundary also appears inside the payload.
            string formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;

            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return await SendRequest(postUrl, HttpMethod.Post, contentType, formData, requestHeaders);
        }

        /// <summary>
        /// Writes each parameter as a part starting with --boundary, in the order the dictionary
        /// enumerates them. Example with boundary B and {a: 1}: the text --B, CRLF,
        /// Content-Disposition: form-data; name="a", CRLF, CRLF, 1, followed by the footer CRLF
        /// --B-- CRLF. An empty dictionary yields only the footer.
        /// </summary>
        private static byte[] GetMultipartFormData(Dictionary<string, Object> postParameters, string boundary)
        {
            Stream formDataStream = new MemoryStream();
            bool needsCLRF = false;

            foreach (var param in postParameters)
            {
                // Add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCLRF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                // Set after the first part, so every later part is preceded by CRLF, which
                // together with the part header forms the delimiter line.
                needsCLRF = true;

                if (param.Value is FileParameter)
                {
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                        boundary,
                        param.Key,
                        fileToUpload.FileName ?? param.Key,
                        fileToUpload.ContentType ?? "application/octet-stream");

                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    // Write the file data directly to the Stream, rather than serializing it to a string.
                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                    formDataStream.Write(encoding.GetBytes(Environment.NewLine), 0, encoding.GetByteCount(Environment.NewLine));
                }
                else
                {
                    // Non-file values go through string.Format, so each appears as its ToString
                    // text, and a null value becomes an empty body.
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            // The whole stream is copied into one array sized to its length, and a MemoryStream
            // returns all of those bytes in a single Read.
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }

        /// <summary>
        /// Returns null when CefSharp is not initialized or its cookie store is empty, so no
        /// request is sent without a browser session. On a success status it returns the body text.
        /// For any other status, or when an HttpRequestException is caught and logged, it returns
        /// an empty string. Other exceptions, such as a malformed url rejected by the Uri
        /// constructor, reach the caller.
        /// </summary>
        public static async Task<string> SendRequest(string url, HttpMethod requestMethod, string contentType, byte[] byteData, Dictionary<string, string> multiHeaders = null)
        {
            string response = string.Empty;            
            try
            {
                if (!Cef.IsInitialized) return null;
                List<CefSharp.Cookie> cookies = await Cef.GetGlobalCookieManager().VisitAllCookiesAsync();
                if (!cookies.Any()) return null;

                var handler = new HttpClientHandler();

                // ProxyUri is set only by ProxyCredentialManager.InitializeProxyCredential, so a
                // proxy is used here only after that has run. The credential getters below may
                // then load the stored name and password lazily.
                if (ProxyCredentialManager.ProxyUri != null)
                {
                    var proxy = new WebProxy(ProxyCredentialManager.ProxyUri);
                    proxy.Credentials = new NetworkCredential(ProxyCredentialManager.GetProxyUsername(), ProxyCredentialManager.GetProxyPassword());
                    handler.Proxy = proxy;
                }

                handler.CookieContainer = new CookieContainer();
                foreach (CefSharp.Cookie cefCookie in cookies) {
                    try
                    {
                        // Only name, value and domain are copied, so the path, expiry and secure
                        // flag from the browser are not carried over.
                        var cookie = new System.Net.Cookie(cefCookie.Name, cefCookie.Value) { Domain = cefCookie.Domain };
                        handler.CookieContainer.Add(cookie);
                    }
                    catch (CookieException)
                    {
                        // A cookie the container cannot hold is skipped; the rest are still sent.
                    }
                }

                using (var client = new HttpClient(handler))
                {
                    var httpMsg = new HttpRequestMessage();
                    httpMsg.Method = requestMethod;
                    httpMsg.RequestUri = new Uri(url);
                    if (multiHeaders != null) {
                        foreach (var header in multiHeaders) {
                            httpMsg.Headers.Add(header.Key, header.Value);
                        }
                    }
                    if (byteData != null) {
                        var content = new ByteArrayContent(byteData);
                        // The content type, including any multipart boundary, is set on the
                        // content headers, because that is where HttpClient accepts Content-Type.
                        content.Headers.Add("Content-Type", contentType);
                        httpMsg.Content = content;
                    }
                    var result = await client.SendAsync(httpMsg);

                    if (result.IsSuccessStatusCode)
                    {
                        response = result.Content.ReadAsStringAsync().Result;
                    }
                }

            }
            catch (HttpRequestException ex) {
                LogManager.GetLogger().Error("Exception with SendRequest:" + ex.Message);
            }

            return response;
        }
    }
}
