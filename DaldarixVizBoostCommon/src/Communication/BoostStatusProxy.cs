using System;
using System.Net;
using System.Threading;
using Daldarix.VizBoost.Common.Config;
using Newtonsoft.Json;

namespace Daldarix.VizBoost.Common.Communication
{
    /// <summary>
    /// Asks a Boost service's web UI for the Iray Bridge status ("status" below its root address)
    /// without blocking the caller; one of the two callbacks runs on a worker thread.
    /// </summary>
    public static class BoostStatusProxy
    {
        /// <summary>
        /// The error callback gets the failure's message: the service unreachable, no licence
        /// (403), or an answer that is no status.
        /// </summary>
        public static void TryGetStatus(string rootAddress, Action<BoostIrayStatus> onSuccess, Action<string> onError)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                BoostIrayStatus status;
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.Accept] = "application/json";
                        status = JsonConvert.DeserializeObject<BoostIrayStatus>(client.DownloadString(rootAddress.TrimEnd('/') + "/status"));
                    }

                    if (status == null)
                    {
                        throw new InvalidOperationException("The Boost service answered no status.");
                    }
                }
                catch (Exception e)
                {
                    onError?.Invoke(e.Message);
                    return;
                }

                onSuccess?.Invoke(status);
            });
        }
    }
}
