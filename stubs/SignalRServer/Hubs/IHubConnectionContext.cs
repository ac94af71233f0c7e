// Stand-in for the ASP.NET SignalR 2 server (not served): every client, one group or one connection of a hub.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }

        T Client(string connectionId);

        T Group(string groupName);
    }
}
