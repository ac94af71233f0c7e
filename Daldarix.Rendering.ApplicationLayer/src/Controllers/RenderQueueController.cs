/*
 * Sends the current project to a render queue instead of rendering it locally. Initialize saves
 * the project into a temp folder marked as a queued render, builds a definition named from the
 * options' output prefix, and attaches the current view's complexity estimate. It then builds a
 * QueueClient from context services and the stored settings and enqueues the definition with the
 * device configuration and queue host chosen in the options. The temp folder is not created here
 * and DeleteFileWhenComplete is not set.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Cloud.Common;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Queue.Client.Manage;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class RenderQueueController
    {
        private readonly IProjectDocument projectDocument;
        private readonly IViewComplexityHeuristicAnalyzer viewComplexityHeuristicAnalyzer;
        private readonly IContext context;
        private readonly ISharedApplicationSettings sharedSettings;
        private readonly IProductSettings productSettings;
        private readonly IUserSettings userSettings;

        public RenderQueueController(IProjectDocument projectDocument, IContext context,
            IViewComplexityHeuristicAnalyzer viewComplexityHeuristicAnalyzer, ISharedApplicationSettings sharedSettings,
            IProductSettings productSettings, IUserSettings userSettings)
        {
            this.projectDocument = projectDocument;
            this.viewComplexityHeuristicAnalyzer = viewComplexityHeuristicAnalyzer;
            this.context = context;
            this.sharedSettings = sharedSettings;
            this.productSettings = productSettings;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Saves, builds and enqueues in one call.
        /// </summary>
        public void Initialize(IProjectCurrents projectCurrents, RenderingOptionsViewModel renderingOptionsViewModel,
            Dispatcher dispatcher, IntPtr windowHandle)
        {
            var tempFolder = Path.Combine(PathSettings.FolderPaths.TempViz, "RenderJob" + DateTime.Now.Ticks);
            // The last argument is always true here, marking the saved data as part of a queued
            // render.
            projectDocument.SaveUnpackagedProjectData(projectCurrents, tempFolder, true, true, true, true);

            var renderDefinition = renderingOptionsViewModel.BuildRenderDefinition(
                renderingOptionsViewModel.OutputFilenamePrefix,
                tempFolder, false);

            renderDefinition.FrameComplexityEstimate = viewComplexityHeuristicAnalyzer.EstimateCurrentViewComplexity();
            
            // The progress manager is looked up by its concrete ProgressManager type, not by
            // interface.
            IProgressManager progressManager = context.GetService<ProgressManager>();
            var queueClient = new QueueClient(context.GetService<INotifications>(), sharedSettings, dispatcher, progressManager, productSettings, userSettings);

            var queueHost = renderingOptionsViewModel.QueueHost;

            // Always uses the device configuration held by the options, with no UseforOffline
            // switch; the cast throws InvalidCastException if that object is not a
            // NeurayDeviceConfiguration.
            queueClient.DoEnqueueFileInQueueInParallel(renderDefinition,
                (NeurayDeviceConfiguration)renderingOptionsViewModel.NeurayDeviceModeViewModel.DeviceConfiguration, queueHost);
        }
    }

}
