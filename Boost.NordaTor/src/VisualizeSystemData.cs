using System.Collections.ObjectModel;

namespace Boost.NordaTor
{
    /// <summary>
    /// An application's client connected to the coordinator, with the connection ids of the background
    /// processes attached to it.
    /// </summary>
    public class VisualizeSystemData
    {
        public VisualizeSystemData(string machineName, string ipAddress, string userName, string connectionId)
        {
            MachineName = machineName;
            IPAddress = ipAddress;
            UserName = userName;
            ConnectionId = connectionId;
        }

        public string MachineName { get; }

        public string IPAddress { get; }

        public string UserName { get; }

        public string ConnectionId { get; }

        public ObservableCollection<string> BGConnections { get; } = new ObservableCollection<string>();
    }
}
