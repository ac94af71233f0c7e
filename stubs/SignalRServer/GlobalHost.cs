// Stand-in for the ASP.NET SignalR 2 server (not served): this build hosts no hub, so there is no connection manager.
using System;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager
        {
            get { throw new NotSupportedException("This build has no SignalR server: no hub is hosted."); }
        }
    }
}
