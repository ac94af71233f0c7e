/*
 * Contract for a controller that prepares a render from the project state and rendering options,
 * checks for a running offline renderer, and shows rendering in a new viewport.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public interface IRenderOutputController
    {
        bool Initialize(IProjectCurrents projectCurrents, RenderingOptionsViewModel renderingOptionsViewModel,
            IComposerProductSettings settings);

        void StartRenderingInNewViewport();

        bool CheckOfflineRunning();
    }
}
