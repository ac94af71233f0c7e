/*
 * Extends render-target data with the state a renderer works against through IRenderer.Render.
 * That state is the active canvas and canvas layout, size with descaling and stereo, toon
 * outlining, post-processing, and denoiser settings. DisposeTarget is declared in addition to the
 * IDisposable inherited from IRenderTargetData.
 */
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IRenderTarget : IRenderTargetData
    {
        // Active Canvas
        RenderLayers ActiveCanvas { get; set; }
        /// <summary>
        /// ActiveCanvas and ActiveCanvasIndex both address the active canvas, one by layers and one
        /// by index.
        /// </summary>
        int ActiveCanvasIndex { get; set; }

        // Canvases
        RenderLayers Canvas(int canvasIndex);
        /// <summary>
        /// Canvas(index) reads a canvas's layers back; the two setters take a RenderLayers value
        /// for a single canvas or for several.
        /// </summary>
        void SetSingleCanvas(RenderLayers renderLayer);
        void SetMultiCanvases(RenderLayers renderLayers);

        // SIZE
        int Descaling { get; set; }
        bool Stereo { get; set; }
        int DescaledWidth { get; }
        int DescaledHeight { get; }
        void SetSize(int width, int height);

        // Toon
        bool ToonEnabled { get; set; }
        RenderLayers ToonBaseCanvas { get; set; }
        Color3F ToonEdgeColor { get; set; }
        float ToonDetailLevel { get; set; }
        /// <summary>
        /// UpdateToon sets all four toon values in one call, the same values the separate toon
        /// properties expose.
        /// </summary>
        void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel);

        // post-processing
        CameraPostprocessingData PostProcessing { get; set; }

        // actions
        void DisposeTarget();

        // DENOISE
        bool DenoiserEnabled { get; set; }
        int DenoiserStartPass { get; set; }
        void UpdateDenoiserEnabled();
    }
}
