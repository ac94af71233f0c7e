using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Class that can stand in for ConnectedOfflineRenderer for unit testing.  Doesn't create an actual process and 
    /// instead returns some bogus data.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MockConnectedOfflineRenderer : BaseConnectedOfflineRenderer
    {
        public MockConnectedOfflineRenderer()
            : base(new MockProcessLauncher())
        {

        }

        #region IOfflineRenderer Members
        /// <summary>
        /// Runs synchronously on the caller's thread. It sleeps 1 s, raises a JobStatus change
        /// without altering any value, then reports completion with a fixed file list and
        /// directory.
        /// </summary>
        public override void StartProcess(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings, IRenderDeviceConfiguration deviceConfiguration,
            ICommandLine commandLine)
        {
            if (renderOutputSettings.Filename.StartsWith("T:")) //Causing the ArgumentException we look for in Unit Tests in TaskDispatcher
            {
                throw new ArgumentException("Invalid file path");
            }
            // Goes through the launcher so that a test can check a launch happened without any
            // process being started.
            ProcessLauncher.LaunchProcess(string.Empty, string.Empty);
            Thread.Sleep(1000);
            RaisePropertyChanged("JobStatus");
            InvokeRenderComplete(new RenderCompletionEventArgs { YieldOutputFilenameList = new List<string> { "Bogus.jpg" }, YieldOutputDirectory = @"C:\tmp" });
        }

        /// <summary>
        /// Stub method to save the current render
        /// </summary>
        public override void SaveNow()
        {
        }

        /// <summary>
        /// Stub method to pause the current render
        /// </summary>
        public override void PauseRendering()
        {
        }

        /// <summary>
        /// Stub method to resume the current render
        /// </summary>
        public override void UnPauseRendering()
        {
        }

        public override void KillMonitorThread()
        {
        }

        /// <summary>
        /// Stub method to kill the current render
        /// </summary>
        public override void Kill()
        {
            // Kill goes to the same launcher, so a test can see the kill that matches the launch.
            ProcessLauncher.KillAndDisposeProcess();
        }

        #endregion

        public override void RequestPreview(Int2 res)
        {
        }
    }
}
