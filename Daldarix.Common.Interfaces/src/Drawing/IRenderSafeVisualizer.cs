/*
 * Holds display toggles and geometry for resolution overlays: Float2 resolutions and an offset,
 * plus four float borders each for the Rsa and Rra sets.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Drawing
{
    public interface IRenderSafeVisualizer
    {
        bool ShowRenderResolution { get; set; }

        bool ShowSnapshotResolution { get; set; }

        bool ResolutionOverride { get; set; }

        Float2 RenderSafeResolution { get; set; }

        Float2 RenderRegionResolution { get; set; }

        Float2 RenderRegionOffset { get; set; }

        /// <summary>
        /// The Rsa borders sit beside RenderSafeResolution, as the Rra borders sit beside
        /// RenderRegionResolution and RenderRegionOffset.
        /// </summary>
        float RsaLeftBorder { get; set; }

        float RsaRightBorder { get; set; }

        float RsaTopBorder { get; set; }

        float RsaBottomBorder { get; set; }

        float RraLeftBorder { get; set; }

        float RraRightBorder { get; set; }

        float RraTopBorder { get; set; }

        float RraBottomBorder { get; set; }
    }
}
