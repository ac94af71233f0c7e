// Stand-in for CefSharp's JavaScript binding options (native, not served): the interceptor that bound-object calls pass through.
using System;

namespace CefSharp.ModelBinding
{
    public interface IMethodInterceptor
    {
        object Intercept(Func<object[], object> method, object[] parameters, string methodName);
    }

    public class BindingOptions
    {
        public IMethodInterceptor MethodInterceptor { get; set; }
    }
}
