/*
 * Stands in for a connected offline renderer without running a real render: it hands a
 * MockProcessLauncher to the base class, and StartProcess plays out one whole render in about a
 * second before reporting a fixed result file. Save, pause, unpause, thumbnail and monitor-thread
 * requests do nothing, and Kill alone reaches the launcher.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System.Reflection;
    using System.Threading;
    using Daldarix.Common.Base.Process;
    using Daldarix.Common.Interfaces.IO;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Offline;
    using Daldarix.Common.Interfaces.System;

    [Obfuscation(Exclude = true)]
    public class MockConnectedOfflineRenderer : BaseConnectedOfflineRenderer
    {
        #region Construction

        public MockConnectedOfflineRenderer()
            : base(new MockProcessLauncher())
        {
        }

        #endregion

        #region Command Processing
        public override void StartProcess(IRenderDefinition renderDefinition, IProductSettings productSettings, INeurayDeviceConfiguration deviceConfiguration, ICommandLine commandLine)
        {
            // Something to simulate non-compliance with the method contract that the spawned
            // process should not exit when fed a bogus request
            if (renderDefinition.Filename.StartsWith("T:"))
                throw new System.ArgumentException("Invalid file path");

            // The launch gets an empty path and empty arguments, since nothing real is rendered.
            ProcessLauncher.LaunchProcess(string.Empty, string.Empty);
            // Blocks the calling thread for one second before any notification, so StartProcess
            // returns only after completion has been signalled to listeners.
            Thread.Sleep(1 * 1000);
            RaisePropertyChanged("CurrentState");
            // Completion always names Bogus.jpg, whatever file the render definition asked for.
            InvokeRenderComplete(new RenderCompletionEventArgs { YieldFilename = "Bogus.jpg" });
        }

        public override void SaveNow()
        {
        }

        public override void PauseRendering()
        {
        }

        public override void UnPauseRendering()
        {
        }

        public override void KillMonitorThread()
        {
        }

        public override void Kill()
        {
            ProcessLauncher.KillAndDisposeProcess();
        }

        public override void RequestThumbnail(Daldarix.Common.Base.Types.Int2 res)
        {
        }

        #endregion
    }
}
