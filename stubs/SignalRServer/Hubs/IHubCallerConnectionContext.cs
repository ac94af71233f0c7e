// Stand-in for the ASP.NET SignalR 2 server (not served): the clients of a hub call, with its caller.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
    }
}
