/*
 * Hooks manipulator drawing into viewport rendering as a post extension. When ObjectBuilder
 * finishes building it, OnBuiltUp registers it with the extension manager, and OnTearingDown
 * removes it again. While registered, each world pass is forwarded to the manipulator manager
 * along with the pass's device adapter context.
 */
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    public class ManipulatorDisplayDrawingExtension : IViewportDrawingExtension, IBuilderAware
    {
        private readonly IManipulatorManager manipulatorManager;
        private readonly IViewportDrawingExtensionManager viewportDrawingExtensionManager;

        public ManipulatorDisplayDrawingExtension(IManipulatorManager manipulatorManager, IViewportDrawingExtensionManager viewportDrawingExtensionManager)
        {
            this.manipulatorManager = manipulatorManager;
            this.viewportDrawingExtensionManager = viewportDrawingExtensionManager;
        }

        #region Implementation of IViewportDrawingExtension

        /// <summary>
        /// A fixed priority of 0; the extension manager decides how that ranks against other
        /// extensions.
        /// </summary>
        public int Priority
        {
            get { return 0; }
        }

        public void BuildWorldPass(IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            manipulatorManager.OnDraw(strategy, pass, pass.FrameContext.DeviceAdapterContext);
        }

        #endregion

        #region Implementation of IBuilderAware

        /// <summary>
        /// Registering here rather than in the constructor keeps the extension live only between
        /// build-up and tear-down.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            viewportDrawingExtensionManager.RegisterPostExtension(this);
        }

        public void OnTearingDown()
        {
            viewportDrawingExtensionManager.UnregisterPostExtension(this);
        }

        #endregion
    }
}
