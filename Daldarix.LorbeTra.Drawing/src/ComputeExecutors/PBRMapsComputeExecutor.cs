/*
 * Fills the pre-filtered and BRDF maps of TargetMaps on the GPU with two compute shaders. Setup
 * must run first, because it acquires both shaders by name, and TargetMaps must be assigned before
 * Execute or BuildLoadingLists is called. Execute runs the prefilter step before the BRDF step.
 * The prefilter step copies mip 0 of the six reflection cube faces into the pre-filtered cube,
 * then writes each lower mip with a rising roughness value. BuildLoadingLists queues the
 * reflection, pre-filtered and BRDF targets that are initialized but still lack a DirectX texture.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors;

/// <summary>
///     This executor builds the pre filtered map and the BRDF map from the reflection environment map
/// </summary>
public class PBRMapsComputeExecutor : IComputeExecutor
{
    private GeneratedComputeShader preFilterCompute;
    private GeneratedComputeShader BRDFCompute;

    private IToolKit toolkit;
    private ITextureAssetStorage textureAssetStorage;

    public IEnvironmentMapSet TargetMaps { get; set; }

    public PBRMapsComputeExecutor( IToolKit toolkit, ITextureAssetStorage textureAssetStorage )
    {
        this.toolkit = toolkit;
        this.textureAssetStorage = textureAssetStorage;
    }

    public void Setup( IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager )
    {
        preFilterCompute = shaderManager.AcquireLocalResourceComputeShader( "pbrprefilter" );
        BRDFCompute = shaderManager.AcquireLocalResourceComputeShader( "pbrbrdf" );
    }

    public void Execute( IDrawingPass pass, IDeviceContext deviceContext,
        IDeviceAdapterContext adapterContext )
    {
        ExecutePrefilter( pass, deviceContext );
        ExecuteBRDF( pass, deviceContext );
    }

    public void BuildLoadingLists( ICollection<ITextureUsage> texturesToBeRebuilt,
        ICollection<IMeshWrapper> meshesToBeRebuilt )
    {
        // Each of the three maps is queued on its own, and only when it is a RenderTarget that is
        // initialized but has no DirectX texture yet. Maps of any other type are skipped.
        if ( TargetMaps[EnvironmentMapTypes.PreFiltered] is RenderTarget targetMap &&
             targetMap.IsInitialized() && // Target must be initialized
             !targetMap.HasDirectXTexture() )
        {
            texturesToBeRebuilt.Add( targetMap );
        }

        if ( TargetMaps[EnvironmentMapTypes.BRDF] is RenderTarget targetBRDF &&
             targetBRDF.IsInitialized() && // Target must be initialized
             !targetBRDF.HasDirectXTexture() )
        {
            texturesToBeRebuilt.Add( targetBRDF );
        }

        if ( TargetMaps[EnvironmentMapTypes.Reflection] is RenderTarget targetReflection &&
             targetReflection.IsInitialized() && // Target must be initialized
             !targetReflection.HasDirectXTexture() )
        {
            texturesToBeRebuilt.Add( targetReflection );
        }
    }

    private void ExecutePrefilter( IDrawingPass pass, IDeviceContext deviceContext )
    {
        var targets = TargetMaps[EnvironmentMapTypes.PreFiltered] as RenderTarget;
        var sourceReflectionTarget = TargetMaps[EnvironmentMapTypes.Reflection] as RenderTarget;

        // Mip chains are built on both cubes before the copy. mipSliceCount is read from the
        // pre-filtered texture, so the loop below covers that texture's levels.
        sourceReflectionTarget.BuildCubeMipMaps( deviceContext );
        targets.BuildCubeMipMaps( deviceContext );

        var mipSliceCount = targets.GetTexture().Description.MipLevels;

        // first copy the environmental map

        for ( var slice = 0; slice < 6; slice++ )
        {
            // The same index addresses mip 0 of this face in both source and destination. It
            // matches the source's layout only when the source has mipSliceCount levels too.
            var sliceSubrosourceIndex = Resource.CalculateSubResourceIndex( 0, slice, mipSliceCount );
            deviceContext.Device.ImmediateContext.CopySubresourceRegion( sourceReflectionTarget.GetUnderlyingResource(),
                sliceSubrosourceIndex, null, targets.GetUnderlyingResource(), sliceSubrosourceIndex, 0, 0, 0 );
        }

        // The reflection cube stays bound as compute input at slot 0 for every mip dispatch below.
        sourceReflectionTarget.ActivateTextureForCompute( 0, 0, deviceContext );

        // Set the Compute Shader prefilter 
        deviceContext.Device.ImmediateContext.ComputeShader.Set( preFilterCompute.Shader );


        // Starts at half the base size because the loop begins at mip 1. Only x is halved on each
        // pass, and it also sets the y group count.
        var resolution = targets.Resolution / 2;

        // We need to do mipmap count - 1 
        var widthDivisor = 1.0f / System.Math.Max( mipSliceCount - 1, 1.0f );

        // Mip 0 keeps the copied environment; only mips 1 to mipSliceCount-1 are filtered. With a
        // single mip the loop does not run.
        for ( var mipSliceIndex = 1; mipSliceIndex < mipSliceCount; mipSliceIndex++ )
        {
            // One group per 32 texels, with at least one. A 512 base gives 256 at mip 1, which is
            // 8×8 groups, and 16 gives 0, which is raised to 1. The z of 6 covers the six faces.
            var dispatchSize = System.Math.Max( 1, resolution.x / 32 );

            UnorderedAccessView sourceUnorderedAccessSlice = null;

            // Output for this pass is the writable view of the current mip level of the
            // pre-filtered cube, bound below at UAV slot 0.
            sourceUnorderedAccessSlice = targets.GetCubeUnorderedAccessView( deviceContext, (uint)mipSliceIndex );

            // Roughness rises linearly to 1.0 at the last mip. With 6 mips the divisor is 1/5, so
            // mips 1 to 5 get 0.2, 0.4, 0.6, 0.8 and 1.0. The Max with 1 keeps the divisor finite
            // when there is one mip.
            var roughnessParams = mipSliceIndex * widthDivisor;

            var sourceParams = new Dictionary<string, object> { { "Roughness", roughnessParams } };

            preFilterCompute.ConstantMap.UploadProvidedConstantsForShader( sourceParams,
                ShaderConstantMap.ShaderTypeEnum.Compute );
           

            deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, sourceUnorderedAccessSlice );
            deviceContext.Device.ImmediateContext.Dispatch( dispatchSize, dispatchSize, 6 );

            resolution.x /= 2;
        }

        // Unbind
        deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, null );
        // In Direct3D 11 a resource bound for writing cannot be read elsewhere at the same time,
        // so both the view and the shader are cleared once all mips are written.
        deviceContext.Device.ImmediateContext.ComputeShader.Set( null );
    }

    private void ExecuteBRDF( IDrawingPass pass, IDeviceContext deviceContext )
    {
        var targets = TargetMaps[EnvironmentMapTypes.BRDF] as RenderTarget;

        UnorderedAccessView targetUnordered = null;

        // The BRDF target is marked as written before the view check, even when its view then
        // turns out null. A missing target or view ends the step without any dispatch.
        if ( targets != null )
        {
            targetUnordered = targets.GetUnorderedAccessView( deviceContext );
            targets.RenderTargetWrittenTo();
        }

        if ( targetUnordered == null )
        {
            return;
        }

        // Set the Compute Shader BRDF
        deviceContext.Device.ImmediateContext.ComputeShader.Set( BRDFCompute.Shader );

        deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, targetUnordered );
        // A fixed 8×8×1 grid of groups, independent of the target's resolution.
        deviceContext.Device.ImmediateContext.Dispatch( 8, 8, 1 );
        deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, null );

        // Unbind
        deviceContext.Device.ImmediateContext.ComputeShader.Set( null );
    }
}
