using System;
using System.Linq;
using System.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.Queue.Server.Properties;
using Daldarix.QueueServer.Common;
using MindTouch.Dream;
using MindTouch.Xml;

namespace Daldarix.Queue.Server
{
    /// <summary>
    /// Console start of the queue server: the queue service under /Queue on the configured queue
    /// port and the job-processor service on its own port, both on this machine only, until
    /// CTRL-C.
    /// </summary>
    internal static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger();

        internal static void Main(string[] args)
        {
            LogManager.EnableConsoleOutput("INFO");

            // The port is read where the Queue UI writes it: the program data copy of this program's
            // configuration, else its own.
            var portSetting = new QueueServerProductSettings().LoadConfiguration()?.Descendants("setting").Where(s => s.FirstAttribute.Value.Equals("PowerboostClusterHeadNodePort")).FirstOrDefault();
            int port = portSetting == null ? Settings.Default.PowerboostClusterHeadNodePort : int.Parse(portSetting.Value);
            var config = new XDoc("config")
                .Start("mode").Value("console").End()
                .Start("isLocalQueue").Value(Settings.Default.IsLocalQueue).End()
                .Start("productSettings").Add(QueueProductSettingsParser.WrapQueueProductSettings(new QueueServerProductSettings())).End();

            using (var queueHost = new DreamHost("http://localhost:" + port, "http://127.0.0.1:" + port))
            using (var processorHost = new DreamHost("http://localhost:" + JobProcessorService.PORT, "http://127.0.0.1:" + JobProcessorService.PORT))
            {
                queueHost.Start("Queue", new QueueService(), config);
                processorHost.Start(JobProcessorService.SERVICE_NAME, new JobProcessorService(), null);
                Log.InfoFormat("Queue server listening on port {0}, job processor on port {1}.", port, JobProcessorService.PORT);
                Console.Out.WriteLine("Press CTRL-C to stop.");

                var shutdownEvent = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, eventArgs) =>
                {
                    // Kept alive so the services are stopped below.
                    eventArgs.Cancel = true;
                    shutdownEvent.Set();
                };
                shutdownEvent.WaitOne();
            }
        }
    }
}
