/*
 * Holds the Direct3D 11 render targets behind one WPF D3DImage, built on a texture shared with the
 * Direct3D 9 side. BuildTargetsDX9Rooted first has the interop image manager set up the Direct3D 9
 * side for this entry. It then opens the shared handle as the Direct3D 11 Target and, when
 * antialiasing is enabled, adds multisampled colour and depth targets of the same size.
 * DisposeTarget releases what the build created and removes its VramTracker entries.
 */
#region Uses

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Windows.Interop;
using DXTextureFormat = SharpDX.Direct3D9.Format;

#endregion

namespace Daldarix.LorbeTra.Drawing.Base
{
    // Class encapsulating single D3DImageEntry
    public class D3DImageEntry
    {
        // Members
        public Texture2D Target { get; set; }
        public Texture2D AntialiasedTarget { get; set; }
        public Texture2D AntialiasedDepthTarget { get; set; }
        public SharpDX.Direct3D9.Texture SharedTexture { get; set; }
        public IntPtr SharedHandle { get; set; }
        public RenderTargetView TargetView { get; set; }
        public RenderTargetView AntialiasedTargetView { get; set; }
        public DepthStencilView AntialiasedDepthView { get; set; }

        // Image related
        public D3DImage D3DImage { get; set; }
        public Int2 Resolution { get; set; }

        // We need to keep track of presents to entry in order to handle RenderInBackgroundThread=false
        public int PresentCount { get; set; }

        /// <summary>
        /// Resolution must be set before this call, since both the Direct3D 9 setup and the
        /// multisampled textures take their size from it.
        /// </summary>
        public void BuildTargetsDX9Rooted(IDeviceContext deviceContext,IWPFInteropImageManager wpfInteropImageManager)
        {
            // We can only have one d3dImage interop target or the wpf rendering will break
            wpfInteropImageManager.SetupD3DImageDX9Side(this, Resolution, DXTextureFormat.A8R8G8B8);

            // SharedHandle must hold a shared handle by this point; this method never sets it, so
            // it comes from the setup call above or an earlier assignment.
            Target = deviceContext.Device.OpenSharedResource<Texture2D>(SharedHandle);

            TargetView = new RenderTargetView(deviceContext.Device, Target);

            // This label must match the one in DisposeTarget so that the tracker entry is removed
            // again.
            VramTracker.AddBaseTexture(Target, $"D3DImage RenderTarget");

            // Multisampling
            if (deviceContext.GlobalDrawingSettings.AntialiasingLevel > 0)
            {
                // The colour and depth targets share this sample description, because Direct3D 11
                // requires a render target and a depth-stencil that are bound together to have the
                // same sample count and quality.
                var sampleDescription = D3DHelpers.DetermineMultisampleSettingsFromMultisampleLevel(deviceContext, deviceContext.GlobalDrawingSettings.AntialiasingLevel);

                // B8G8R8A8_UNorm is the DXGI counterpart of the Direct3D 9 A8R8G8B8 format used
                // for the shared texture, so the multisampled image has the same channel layout as
                // Target.
                var desc = new Texture2DDescription()
                {
                    ArraySize = 1,
                    BindFlags = BindFlags.RenderTarget,
                    CpuAccessFlags = CpuAccessFlags.None,
                    Format = Format.B8G8R8A8_UNorm,
                    Height = Resolution.y,
                    Width = Resolution.x,
                    MipLevels = 1,
                    OptionFlags = ResourceOptionFlags.None,
                    SampleDescription = sampleDescription,
                    Usage = ResourceUsage.Default,
                };

                // Multisampled target
                AntialiasedTarget = new Texture2D(deviceContext.Device, desc);
                AntialiasedTargetView = new RenderTargetView(deviceContext.Device, AntialiasedTarget);
                VramTracker.AddBaseTexture(AntialiasedTarget, $"D3DImage AntialiasedTarget");

                var depthDesc = new Texture2DDescription()
                {
                    ArraySize = 1,
                    BindFlags = BindFlags.DepthStencil,
                    CpuAccessFlags = CpuAccessFlags.None,
                    Format = Format.D24_UNorm_S8_UInt,
                    Height = Resolution.y,
                    Width = Resolution.x,
                    MipLevels = 1,
                    OptionFlags = ResourceOptionFlags.None,
                    SampleDescription = sampleDescription,
                    Usage = ResourceUsage.Default,
                };

                AntialiasedDepthTarget = new Texture2D(deviceContext.Device, depthDesc);
                AntialiasedDepthView = new DepthStencilView(deviceContext.Device, AntialiasedDepthTarget);
                VramTracker.AddBaseTexture(AntialiasedDepthTarget, $"D3DImage AntialiasedDepthTarget");
            }
        }

        /// <summary>
        /// Each member is null-checked and set to null after disposal, so the method works after a
        /// build without antialiasing and does nothing when called again. Textures leave
        /// VramTracker under the same labels they were added with.
        /// </summary>
        public void DisposeTarget()
        {
            if (Target != null)
            {
                VramTracker.RemoveBaseTexture(Target, $"D3DImage RenderTarget");
                Target.Dispose();
                Target = null;
            }
            if (AntialiasedTarget != null)
            {
                VramTracker.RemoveBaseTexture(AntialiasedTarget, $"D3DImage AntialiasedTarget");
                AntialiasedTarget.Dispose();
                AntialiasedTarget = null;
            }
            if (AntialiasedDepthTarget != null)
            {
                VramTracker.RemoveBaseTexture(AntialiasedDepthTarget, $"D3DImage AntialiasedDepthTarget");
                AntialiasedDepthTarget.Dispose();
                AntialiasedDepthTarget = null;
            }
            if (TargetView != null)
            {
                TargetView.Dispose();
                TargetView = null;
            }
            if (AntialiasedDepthView != null)
            {
                AntialiasedDepthView.Dispose();
                AntialiasedDepthView = null;
            }
            if (AntialiasedTargetView != null)
            {
                AntialiasedTargetView.Dispose();
                AntialiasedTargetView = null;
            }
            // This class never assigns SharedTexture, but releasing it here ties its lifetime to
            // the rest of this entry's targets.
            if (SharedTexture != null)
            {
                SharedTexture.Dispose();
                SharedTexture = null;
            }
        }

    }
}
