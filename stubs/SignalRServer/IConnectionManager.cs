// Stand-in for the ASP.NET SignalR 2 server (not served): finds the context of a hosted hub.
namespace Microsoft.AspNet.SignalR
{
    public interface IConnectionManager
    {
        IHubContext<TClient> GetHubContext<THub, TClient>()
            where TClient : class;
    }
}
