// Stand-in for ASP.NET Web API self-host (Microsoft.AspNet.WebApi.SelfHost, not served): the configuration of a server on HttpListener.
using System;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
        {
            BaseAddress = new Uri(baseAddress);
        }

        public Uri BaseAddress { get; }
    }
}
