/*
 * Projects the downsampled environment cube onto nine spherical-harmonics coefficients and stores
 * them as PRTData on TargetMaps. Setup acquires three compute shaders and three temporary float
 * targets, each 9 wide and 1024, 128 and 16 rows high. Execute projects into the 1024-row target
 * and reduces its rows by 8, then 8, then 16 into the SHData target. It then reads SHData back to
 * the CPU. The temporary targets are kept across calls, and BuildLoadingLists queues them, SHData
 * and the solid-angle texture whenever they lack a texture.
 */
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors;

/// <summary>
///     This executor projects a downsampled environment cube map onto spherical harmonics coefficients
/// </summary>
public class SphericalHarmonicsProjectionComputeExecutor : IComputeExecutor
{
    private GeneratedComputeShader projectionCompute;

    private GeneratedComputeShader summationCompute;

    private GeneratedComputeShader summationCompute16;

    private IToolKit toolkit;

    private ITextureAssetStorage textureAssetStorage;

    /// <summary>
    /// Order matters: entry 0 is the projection output, and entries 1 and 2 are the intermediate
    /// reduction stages used by ExecuteSummation.
    /// </summary>
    private List<RenderTarget> temporaryTargets = new List<RenderTarget>();

    private SurfaceToBitmap surfaceToBitmap;

    public SphericalHarmonicsProjectionComputeExecutor( IToolKit toolkit, ITextureAssetStorage textureAssetStorage,
        SurfaceToBitmap surfaceToBitmap )
    {
        this.toolkit = toolkit;
        this.surfaceToBitmap = surfaceToBitmap;
        this.textureAssetStorage = textureAssetStorage;
    }

    public IEnvironmentMapSet TargetMaps { get; set; }

    public void Setup( IDeviceContext deviceContext, IShaderManager shaderManager,
        IDrawTargetManager drawTargetManager )
    {
        projectionCompute = shaderManager.AcquireLocalResourceComputeShader( "shprojectionprojectcubeface" );
        summationCompute = shaderManager.AcquireLocalResourceComputeShader( "shprojectionsummation" );
        summationCompute16 = shaderManager.AcquireLocalResourceComputeShader( "shprojectionsummation16" );

        // The heights shrink by the reduction factors used later: 1024 divided by 8 is 128, 128
        // divided by 8 is 16, and 16 divided by 16 is 1 row in SHData.
        temporaryTargets.Add( drawTargetManager.GetTemporaryRenderTarget( new Int2( 9, 1024 ), Format.R32G32B32A32_Float,
            0, true, deviceContext ) );
        temporaryTargets.Add( drawTargetManager.GetTemporaryRenderTarget( new Int2( 9, 128 ), Format.R32G32B32A32_Float,
            0, true, deviceContext ) );
        temporaryTargets.Add( drawTargetManager.GetTemporaryRenderTarget( new Int2( 9, 16 ), Format.R32G32B32A32_Float,
            0, true, deviceContext ) );
    }

    public void Execute( IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext )
    {
        // A null result means the staging view, the downsampled cube or the solid-angle texture
        // was unavailable. In that case nothing is reduced or read back.
        var resultTarget = ExecuteProjection( pass, deviceContext );

        if ( resultTarget == null )
        {
            return;
        }

        // If SHData is missing, summation returns without dispatching, and the readback also skips
        // because it checks the same map.
        ExecuteSummation( pass, deviceContext, resultTarget );


        pass.ImmediateContext.ComputeShader.Set( null );

        DoReadback( pass, deviceContext );
    }

    private RenderTarget ExecuteProjection( IDrawingPass pass, IDeviceContext deviceContext )
    {
        var stagingTarget = temporaryTargets[0];
        var sourceColumn = stagingTarget.GetUnorderedAccessView( deviceContext );

        // The staging target is marked as written before the availability checks, even when
        // projection then returns null.
        stagingTarget.RenderTargetWrittenTo();

        var cubeMapTarget = TargetMaps[EnvironmentMapTypes.SourceDownsampled32] as RenderTarget;
        var sphConstants = textureAssetStorage.AcquireDirectXTextureWrapper( toolkit.CubeSolidAngle32Tex );

        if ( sourceColumn == null || cubeMapTarget == null || sphConstants == null )
        {
            return null;
        }

        deviceContext.Device.ImmediateContext.ComputeShader.Set( projectionCompute.Shader );

        var cubeMapSource = cubeMapTarget.GetCubeMapArrayRenderTargetView( deviceContext );
        // The cube is bound at texture slot 0 and the solid-angle texture at slot 1, and the
        // shader reads both together.
        pass.ImmediateContext.ComputeShader.SetShaderResource( 0, cubeMapSource );
        sphConstants.ActivateTextureForCompute( 1, -1, deviceContext );
        deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, sourceColumn );

        // The projection shader is given no named constants, but the empty map is still uploaded.
        var sourceParams = new Dictionary<string, object> { };

        projectionCompute.ConstantMap.UploadProvidedConstantsForShader( sourceParams,
            ShaderConstantMap.ShaderTypeEnum.Compute );
 
        // A fixed 4×4×1 grid of groups, independent of the cube's resolution.
        deviceContext.Device.ImmediateContext.Dispatch( 4, 4, 1 );

        return stagingTarget;
    }

    private void ExecuteSummation( IDrawingPass pass, IDeviceContext deviceContext, RenderTarget sourceColumn )
    {
        var resultTarget = sourceColumn;
        var finalSHTarget = TargetMaps[EnvironmentMapTypes.SHData] as RenderTarget;
        if ( finalSHTarget == null )
        {
            return;
        }

        // Both 8-row stages share one shader, and only the last stage switches to the 16-row
        // shader. This takes 1024 rows to 128, then to 16, then to the single row in SHData.
        deviceContext.Device.ImmediateContext.ComputeShader.Set( summationCompute.Shader );

        DoSummationFromTo( deviceContext, resultTarget, temporaryTargets[1], 8 );
        DoSummationFromTo( deviceContext, temporaryTargets[1], temporaryTargets[2], 8 );

        deviceContext.Device.ImmediateContext.ComputeShader.Set( summationCompute16.Shader );
        DoSummationFromTo( deviceContext, temporaryTargets[2], finalSHTarget, 16 );
    }

    private void DoSummationFromTo( IDeviceContext deviceContext, RenderTarget shColumnSource, RenderTarget shColumnDest,
        int sumCount )
    {
        // The destination is marked as written as soon as its view is fetched, before any
        // dispatch.
        var finalSH = shColumnDest.GetUnorderedAccessView( deviceContext );

        shColumnDest.RenderTargetWrittenTo();

        deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView( 0, finalSH );
        // sumCount only sizes the dispatch. How many rows each group combines comes from the
        // shader the caller bound, so the two must agree.
        shColumnSource.ActivateTextureForCompute( 0, -1, deviceContext );

        // One group per sumCount source rows, rounded up. For example (1024+7)/8 gives 128 and
        // (16+15)/16 gives 1.
        deviceContext.Device.ImmediateContext.Dispatch( 1, ( shColumnSource.Resolution.y + ( sumCount - 1 ) ) / sumCount,
            1 );
       
    }

    private void DoReadback( IDrawingPass pass, IDeviceContext deviceContext )
    {
        var finalSHTarget = TargetMaps[EnvironmentMapTypes.SHData] as RenderTarget;

        var memoryStream = new MemoryStream( );
        // Readback runs only when SHData exists and the conversion succeeds. Otherwise
        // TargetMaps.PRTData keeps its previous value.
        if ( finalSHTarget != null && surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream( finalSHTarget.GetUnderlyingResource(),
                memoryStream) )
        {
            var memReader = new BinaryReader( memoryStream );
            var sphConstants = new PRTData(1);

            // Each of the nine texels holds four floats. The first three fill one coefficient, and
            // the fourth is read only to step to the next texel, so 36 floats (144 bytes) are
            // consumed.
            for ( var i = 0; i < 9; i++ )
            {
                sphConstants.BaseEnvironmentCoeffs[i].x = memReader.ReadSingle();
                sphConstants.BaseEnvironmentCoeffs[i].y = memReader.ReadSingle();
                sphConstants.BaseEnvironmentCoeffs[i].z = memReader.ReadSingle();
                var empty2 = memReader.ReadSingle();
            }

            TargetMaps.PRTData = sphConstants;
        }
    }

    public void BuildLoadingLists( ICollection<ITextureUsage> texturesToBeRebuilt,
        ICollection<IMeshWrapper> meshesToBeRebuilt )
    {
        // SHData is queued only when it is a RenderTarget that is initialized but has no DirectX
        // texture yet.
        if ( TargetMaps[EnvironmentMapTypes.SHData] is RenderTarget targetMap &&
             targetMap.IsInitialized() && // Target must be initialized
             !targetMap.HasDirectXTexture() )
        {
            texturesToBeRebuilt.Add( targetMap );
        }

        // Each temporary target is checked on its own, so a null or uninitialized entry is skipped
        // without affecting the others.
        foreach ( var tmpTarget in temporaryTargets )
        {
            if ( tmpTarget != null &&
                 tmpTarget.IsInitialized() && // Target must be initialized
                 !tmpTarget.HasDirectXTexture() )
            {
                texturesToBeRebuilt.Add( tmpTarget );
            }
        }


        // The 32-size solid-angle texture that projection acquires is queued here.
        var sphConstants = toolkit.CubeSolidAngle32Tex;

        // A new usage wrapper is built on every call to test the solid-angle texture, and it is
        // queued only while that texture is not yet usable.
        var sphFile = new AssetTextureWrapperUsage( textureAssetStorage );
        sphFile.Initialize( sphConstants, new TextureOperations(), new TextureSettings() );

        if ( sphFile != null && !sphFile.IsUsableTexture() )
        {
            texturesToBeRebuilt.Add( sphFile );
        }
    }
}
