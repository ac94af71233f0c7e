/*
 * Runs the "postprocess" compute shader once per Execute, reading Source and writing a brightness-
 * and gamma-adjusted image into a writable view. Setup must come first, because Execute returns
 * early while the shader is null. The output is chosen in this order: Target, then the pass's
 * TargetTexture, then a view over its ActivatedTargetTexture that is disposed after dispatch.
 * BuildLoadingLists reports Source and Target when they are initialized but still lack a DirectX
 * texture.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    public class GammaCorrectionComputeExecutor : IComputeExecutor
    {
        private GeneratedComputeShader computeShader;

        public RenderTarget Source
        {
            get;
            set;
        }

        public RenderTarget Target
        {
            get;
            set;
        }

        /// <summary>
        /// Execute uploads the reciprocal, so 2.2 reaches the shader as about 0.4545, and 0 uploads
        /// positive infinity rather than throwing.
        /// </summary>
        public float OutputGammaCorrection
        {
            get;
            set;
        }

        public float OutputBrightness
        {
            get;
            set;
        }

        public void Setup(IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager)
        {
            this.computeShader = shaderManager.AcquireLocalResourceComputeShader("postprocess");
        }

        public void Execute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext)
        {
            if (this.Source == null || this.computeShader == null)
            {
                return;
            }

            // The group count comes from the pass viewport, not from the size of Source or Target.
            Int2 cascadeSize = pass.DrawingTarget.ViewportSize;

            UnorderedAccessView targetTextureUav = null;
            // Set only for a view created in this method, so views belonging to Target or
            // TargetTexture are never disposed here.
            bool ownsTargetTextureUav = false;
            if (this.Target != null)
            {
                targetTextureUav = this.Target.GetUnorderedAccessView(deviceContext);
                this.Target.RenderTargetWrittenTo();
            }
            else if (pass.DrawingTarget.TargetTexture != null)
            {
                targetTextureUav = pass.DrawingTarget.TargetTexture.GetUnorderedAccessView(deviceContext);
                pass.DrawingTarget.TargetTexture.RenderTargetWrittenTo();
            }
            else if (pass.DrawingTarget.ActivatedTargetTexture != null)
            {
                UnorderedAccessViewDescription uavDescription = new UnorderedAccessViewDescription();
                uavDescription.Format = pass.DrawingTarget.ActivatedTargetTexture.Description.Format;
                uavDescription.Dimension = UnorderedAccessViewDimension.Texture2D;
                uavDescription.Buffer.FirstElement = 0;
                uavDescription.Buffer.ElementCount = 1;
                uavDescription.Buffer.Flags = UnorderedAccessViewBufferFlags.None;
                uavDescription.Texture2DArray.MipSlice = 0;
                uavDescription.Texture2DArray.FirstArraySlice = 0;
                uavDescription.Texture2DArray.ArraySize = 1;
                uavDescription.Texture3D.FirstWSlice = 0;
                uavDescription.Texture3D.WSize = 1;
                // This view is created on every call and is released after the dispatch.
                targetTextureUav = new UnorderedAccessView(deviceContext.Device, pass.DrawingTarget.ActivatedTargetTexture);
                ownsTargetTextureUav = true;
            }

            // None of the three outputs is available, so nothing is bound or dispatched.
            if (targetTextureUav == null)
            {
                return;
            }

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.computeShader.Shader);

            Dictionary<string, object> lightInitialization = new Dictionary<string, object>();
            lightInitialization.Add("OutputGammaCorrection", 1.0f / this.OutputGammaCorrection);
            lightInitialization.Add("OutputBrightness", this.OutputBrightness);
            this.computeShader.ConstantMap.UploadProvidedConstantsForShader(lightInitialization, ShaderConstantMap.ShaderTypeEnum.Compute);

            this.Source.ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());
            deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, targetTextureUav);

            // The counts divide by 32 in each direction and round up: a 1920×1080 viewport gives
            // 60 × 34 groups, since 1080 / 32 = 33.75.
            int dispatchX = (int)Math.Ceiling(cascadeSize.x / 32.0);
            int dispatchY = (int)Math.Ceiling(cascadeSize.y / 32.0);

            deviceContext.Device.ImmediateContext.Dispatch(dispatchX, dispatchY, 1);
            deviceContext.Device.ImmediateContext.ComputeShader.Set(null);
            if (ownsTargetTextureUav)
            {
                targetTextureUav.Dispose();
            }
        }

        /// <summary>
        /// Only Source and Target are reported; the pass textures that Execute falls back to are
        /// not.
        /// </summary>
        public void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<IMeshWrapper> meshesToBeRebuilt)
        {
            if (this.Source != null && this.Source.IsInitialized() && !this.Source.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(this.Source);
            }

            if (this.Target != null && this.Target.IsInitialized() && !this.Target.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(this.Target);
            }
        }
    }
}
