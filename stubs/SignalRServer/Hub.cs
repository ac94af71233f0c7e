// Stand-in for the ASP.NET SignalR 2 server (not served): the hub base class; no server creates hubs here.
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub<T> : IDisposable
        where T : class
    {
        public HubCallerContext Context { get; set; }

        public IHubCallerConnectionContext<T> Clients { get; set; }

        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnReconnected()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
