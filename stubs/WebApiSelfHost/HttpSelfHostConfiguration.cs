// Stand-in for ASP.NET Web API self-host (Microsoft.AspNet.WebApi.SelfHost, not served): the configuration of a server on HttpListener.
using System;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
        {
            BaseAddress = new Uri(baseAddress);
            Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(IsControllerType));
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// The Web API rule for controller types; under Mono a type whose fields name an assembly
        /// that is absent there (WPF) throws when tested, and such a type is no controller.
        /// </summary>
        private static bool IsControllerType(Type type)
        {
            try
            {
                return type.IsClass && type.IsVisible && !type.IsAbstract && typeof(IHttpController).IsAssignableFrom(type)
                    && type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}
