// Stand-in for the coordinator's hub server (a SignalR 2 server that commands the render nodes; the server library is not served): it hosts no hub, so no node or client connects and nothing is sent.
using System;
using Boost.Common;
using Boost.NordaTor.Interfaces;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;

namespace Boost.NordaTor
{
    internal sealed class HubServer : BindableObject, IHubInterconnect
    {
        public HubServer(IHubManager hubManager, int port, IBoostSettings boostSettings)
        {
            Log.Warn($"This build has no SignalR server: no hub is hosted on port {port}, so no node can connect.");
        }

        public ClusterConnectionStatus ClusterConnectionStatus => ClusterConnectionStatus.Disconnected;

        public void SendLaunchMessage(string renderName, bool gpuRender)
        {
        }

        public void SendRejectRenderMessage(string connectionId)
        {
        }

        public void CleanUpRenderer()
        {
        }

        public void CancelRender()
        {
        }

        public bool CanDispose()
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
