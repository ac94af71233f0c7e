/*
 * Coordinates exporting the current SolidWorks model and rendering it, through a render manager
 * and a build manager that both receive the same model document. Each render entry point first
 * refuses to run while another render process exists. It then builds the model into an unpacked
 * temporary file, using the render manager's aspect ratio, and hands that file path back to the
 * render manager. Saving goes straight to the build manager and skips the running-render check.
 */
using Daldarix.Common.Base.Diagnostics;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Build;
using SolidWorks.Visualize.Implementation.Render;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Interfaces;
using VisualizeAddin;
using IRenderOptions = SolidWorks.Visualize.Interfaces.IRenderOptions;

namespace SolidWorks.Visualize.Implementation
{
    public class VisualizeAddinManager : IVisualizeAddinManager2, IVisualizeAddinManager
    {
        #region public
   
        /// <summary>
        /// Write-only setter that gives the same document to both managers, so the build and the
        /// render work from one model.
        /// </summary>
        public ModelDoc2 ModelDoc
        {
            set
            {
                _renderManager.ModelDoc = value;
                _buildManager.SwModel = value;
            }
        }

        public VisualizeAddinManager(RenderManager renderManager, BuildManager buildManager)
        {
            _renderManager = renderManager;
            _buildManager = buildManager;
            Log.Info("VisualizeAddinManager Initialized");
        }

        public IRenderOptions RenderOptions => _renderManager.RenderOptions;

        /// <summary>
        /// Blocking render: returns false without building anything if a render process already
        /// exists; otherwise returns whatever the render manager reports for the temporary file.
        /// </summary>
        public bool Render()
        {
            Log.Info("VisualizeAddinManager::Render()");
            if (SwHelpers.CheckForExistingRenderProcess())
            {
                Log.Error("VisualizeAddinManager::Render() - Existing render in progress!!");
                return false;
            }
            // The render manager's aspect ratio is passed into the build step, so the temporary
            // file is built with the ratio the render will use.
            var tmpFilename = _buildManager.BuildAndSaveUnpackedToTempLocation(_renderManager.AspectRatio);
            return _renderManager.Render(tmpFilename);
        }
        
        /// <summary>
        /// Returns true once the render has been handed off, not when it finishes; a null handler
        /// is allowed and only skips the initial notification.
        /// </summary>
        public bool StartRender(IRenderNotificationHandler renderNotificationHandler)
        {         
            Log.Info("VisualizeAddinManager::StartRender()");

            if (SwHelpers.CheckForExistingRenderProcess())
            {
                Log.Error("VisualizeAddinManager::StartRender() - Existing render in progress!!");
                return false;
            }
            var tmpFilename = _buildManager.BuildAndSaveUnpackedToTempLocation(_renderManager.AspectRatio);
            if (renderNotificationHandler != null)
            {
                // Reports an initial preview-stage progress status before the render manager takes
                // over the handler.
                renderNotificationHandler.RendererPropertyChangedNotify(RenderProperty_e.progress, new RendererPropertiesStatus(RenderJobStatus_e.preview));
            }
            
            _renderManager.StartRender(renderNotificationHandler, tmpFilename);
            return true;
        }

        public void Save(string filename)
        {
           // Uses SeparateJsonAndEachScene as the default grouping mode.
           SaveWithPartGrouping(filename, PartGroupingMode_e.SeparateJsonAndEachScene);
        }

        public void SaveWithPartGrouping(string filename, PartGroupingMode_e partGroupingMode)
        {
            Log.Info("VisualizeAddinManager::SaveWithPartGrouping({0}, {1})", filename, partGroupingMode.ToString());
            _buildManager.BuildAndSave(filename, partGroupingMode);
        }

        public void LaunchVisualize(string filename = null)
        {
            Log.Info("VisualizeAddinManager::LaunchVisualize({0})", filename);
            // Passes no import mode; a null filename is forwarded unchanged.
            SwHelpers.LaunchVisualize(filename, default(ImportMode?));
        }

        /// <summary>
        /// </summary>
        /// <param name="renderNotificationHandler">This is an instance of IRenderNotificationHandler2. We use it as an object here to dodge
        /// attempts by SW to marshal our native COM object.</param>
        /// <returns></returns>
        public bool StartRender2(object renderNotificationHandler)
        {
            Log.Info("VisualizeAddinManager::StartRender2()");

            if (SwHelpers.CheckForExistingRenderProcess())
            {
                Log.Error("VisualizeAddinManager::StartRender2() - Existing render in progress!!");
                return false;
            }
            var tmpFilename = _buildManager.BuildAndSaveUnpackedToTempLocation(_renderManager.AspectRatio);

            // The as-cast turns null or any object of another type into null, and the render is
            // still started with that null handler.
            var ourNativeObject = renderNotificationHandler as IRenderNotificationHandler2;
            if (ourNativeObject != null)
            {
                ourNativeObject.RendererPropertyChangedNotify(RenderProperty_e.progress, new RendererPropertiesStatus(RenderJobStatus_e.preview));
            }

            _renderManager.StartRender2(ourNativeObject, tmpFilename);
            return true;
        }

        #endregion

        #region private

        /// <summary>
        /// Both managers are injected once in the constructor and never replaced.
        /// </summary>
        private readonly RenderManager    _renderManager;
        private readonly BuildManager     _buildManager;        

        #endregion
    }

}
