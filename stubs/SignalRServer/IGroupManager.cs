// Stand-in for the ASP.NET SignalR 2 server (not served): adds a connection to a named group.
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
    }
}
