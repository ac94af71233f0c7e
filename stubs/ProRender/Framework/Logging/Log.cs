// Stand-in for the ProRender framework's log (LANLETRA.ProRender.Framework.Logging.Log): writes to the trace listeners.
using System.Diagnostics;
using LANLETRA.ProRender.Framework.Config;

namespace LANLETRA.ProRender.Framework.Logging
{
    public static class Log
    {
        public static void Start(IConfig config, int sessionId)
        {
            Trace.WriteLine($"ProRender log started ({sessionId})");
        }

        public static void DetailedDebug(string message) => Trace.WriteLine(message, "Debug");

        public static void Warning(string message, bool once = false) => Trace.WriteLine(message, "Warning");
    }
}
