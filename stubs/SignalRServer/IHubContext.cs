// Stand-in for the ASP.NET SignalR 2 server (not served): the clients of a hub, reached from outside a hub call.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext<T>
    {
        IHubConnectionContext<T> Clients { get; }
    }
}
