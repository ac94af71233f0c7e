using System.Reflection;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.DeviceAssets;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.PassConstruction;
using Daldarix.LorbeTra.Drawing.PassOperation;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IDeviceAdapterContext : IDeviceAdapterBaseContext
    {
        /// <summary>
        /// Gets the pass sequence drawer.
        /// </summary>
        [Implementation( typeof( PassSequenceDrawer ) )]
        IPassSequenceDrawer PassSequenceDrawer { get; }

        /// <summary>
        /// Gets the drawing snapshot builder.
        /// </summary>
        [Implementation( typeof( DrawingSnapshotManager ) )]
        IDrawingSnapshotManager DrawingSnapshotManager { get; }

        /// <summary>
        /// Gets or sets the shader manager.
        /// </summary>
        [Implementation( typeof( Daldarix.LorbeTra.Drawing.PassConstruction.ShaderManager ) )]
        IShaderManager ShaderManager { get; }

        /// <summary>
        /// Gets or sets the shader text constructor.
        /// </summary>
        [Implementation( typeof( Shader.Manage.ShaderTextConstructor ) )]
        IShaderTextConstructor ShaderTextConstructor { get; }

        /// <summary>
        /// Gets or sets the shader compiler.
        /// </summary>
        [Implementation( typeof( Shader.Manage.ShaderCompiler ) )]
        IShaderCompiler ShaderCompiler { get; }

        /// <summary>
        /// Gets the compute shader compiler providing access to underlying compiler <see cref="ShaderCompiler"/>.
        /// </summary>
        Shader.Manage.ComputeShaderCompiler ComputeShaderCompiler { get;  }

        /// <summary>
        /// Gets the geometry shader compiler providing access to underlying compiler <see cref="ShaderCompiler"/>.
        /// </summary>
        Shader.Manage.GeometryShaderCompiler GeometryShaderCompiler { get; }

        /// <summary>
        /// Gets or sets the shader constant map builder.
        /// </summary>
        [Implementation( typeof( ShaderConstantMapBuilder ), Create = CreationRules.NewAlways )]
        IShaderConstantMapBuilder ShaderConstantMapBuilder { get; }

        /// <summary>
        /// Gets the component property accessor factory.
        /// </summary>
        [Implementation( typeof( CodeGenBasedComponentPropertyAccessorFactory ) )]
        IComponentPropertyAccessorFactory ComponentPropertyAccessorFactory { get; }

        /// <summary>
        /// Gets or sets the shader description builder.
        /// </summary>
        [Implementation( typeof( ShaderDescriptionBuilder ) )]
        IShaderDescriptionBuilder ShaderDescriptionBuilder { get; }

        /// <summary>
        /// Gets or sets the shader fragment sequence generator.
        /// </summary>
        [Implementation(typeof(Shader.Manage.ShaderFragmentSequenceGenerator))]
        IShaderFragmentSequenceGenerator ShaderFragmentSequenceGenerator { get; }

        /// <summary>
        /// Gets or sets the shader disk cache.
        /// </summary>
        [Implementation(typeof(Shader.Manage.ShaderDiskCache))]
        IShaderDiskCache ShaderDiskCache { get; }

        /// <summary>
        /// Gets or sets the tool kit.
        /// </summary>
        [Implementation( typeof( ToolKit ) )]
        IToolKit ToolKit { get; }

        /// <summary>
        /// Gets or sets the device context.
        /// </summary>
        [Provides(typeof(IDeviceContext))]
        DeviceContext DeviceContext { get; }

        /// <summary>
        /// Gets or sets the draw state manager.
        /// </summary>
        [Provides(typeof(IDrawStateManager))]
        DrawStateManager DrawStateManager { get; }

        /// <summary>
        /// Gets or sets the shader constant mapper.
        /// </summary>
        [Provides(typeof(IShaderConstantMapper))]
        Shader.Manage.ShaderConstantMapper ShaderConstantMapper { get; }

        /// <summary>
        /// Gets the cull pass.
        /// </summary>
        [Implementation( typeof( CullPass ) )]
        ICullPass CullPass { get; }

        /// <summary>
        /// Gets the setup pass.
        /// </summary>
        [Implementation( typeof( SetupPass ) )]
        ISetupPass SetupPass { get; }

        /// <summary>
        /// Gets the draw pass.
        /// </summary>
        [Implementation( typeof( DrawPass ) )]
        IDrawPass DrawPass { get; }

        /// <summary>
        /// Gets the post draw pass.
        /// </summary>
        [Implementation( typeof( PostDrawPass ) )]
        IPostDrawPass PostDrawPass { get; }

        /// <summary>
        /// Gets a <see cref="SurfaceToBitmap"/> object that can be used to save out individual target surfaces to disk.
        /// </summary>
        SurfaceToBitmap SurfaceToBitmap { get; }

        /// <summary>
        /// Gets a <see cref="SurfaceToImage"/> object that can be used to save out individual target surfaces to disk.
        /// </summary>
        SurfaceToImage SurfaceToImage { get; }

        /// <summary>
        /// Gets the load pass.
        /// </summary>
        [Implementation( typeof( LoadPass ) )]
        ILoadPass LoadPass { get; }

        /// <summary>
        /// Gets or sets the draw target manager.
        /// </summary>
        [Implementation( typeof( DrawTargetManager ) )]
        IDrawTargetManager DrawTargetManager { get; }

        /// <summary>
        /// Gets or sets the pass generation manager.
        /// </summary>
        [Implementation( typeof( PassGeneration ) )]
        IPassGeneration PassGeneration { get; }

        /// <summary>
        /// Gets the post processing pass generator.
        /// </summary>
        [Implementation( typeof( PostProcessingPassGenerator ) )]
        IPostProcessingPassGenerator PostProcessingPassGenerator { get; }

        /// <summary>
        /// Gets the shadow map pass generator.
        /// </summary>
        [Implementation( typeof( ShadowPassGenerator ) )]
        IShadowPassGenerator ShadowPassGenerator { get; }

        /// <summary>
        /// Gets the overlay pass generator.
        /// </summary>
        [Implementation( typeof( OverlayPassGenerator ) )]
        IOverlayPassGenerator OverlayPassGenerator { get; }

        /// <summary>
        /// Gets the environment map pass generator.
        /// </summary>
        [Implementation( typeof( EnvironmentMapPassGenerator ) )]
        IEnvironmentMapPassGenerator EnvironmentMapPassGenerator { get; }

        /// <summary>
        /// Gets the picking pass generator.
        /// </summary>
        [Implementation( typeof( PickingPassGenerator ) )]
        IPickingPassGenerator PickingPassGenerator { get; }

        /// <summary>
        /// Gets the world pass generator.
        /// </summary>
        [Implementation( typeof( WorldPassGenerator ) )]
        IWorldPassGenerator WorldPassGenerator { get; }

        /// <summary>
        /// Gets the environment shadow map storage.
        /// </summary>
        MapStorage.EnvironmentShadowMapStorage EnvironmentShadowMapStorage { get; }

        /// <summary>
        /// Gets the geometry baking map storage.
        /// </summary>
        MapStorage.GeometryBakingMapStorage GeometryBakingMapStorage { get; }

        /// <summary>
        /// Gets the environment shadow pass generator.
        /// </summary>
        EnvironmentShadowPassGenerator EnvironmentShadowPassGenerator { get; }

        /// <summary>
        /// Gets the geometry baking pass generator.
        /// </summary>
        GeometryBakingPassGenerator GeometryBakingPassGenerator { get; }

        /// <summary>
        /// Gets the selection pass generator.
        /// </summary>
        [Implementation( typeof( SelectionPassGenerator ) )]
        ISelectionPassGenerator SelectionPassGenerator { get; }

        /// <summary>
        /// Gets the planar reflection pass generator.
        /// </summary>
        [Implementation( typeof( PlanarReflectionPassGenerator ) )]
        IPlanarReflectionPassGenerator PlanarReflectionPassGenerator { get; }

        /// <summary>
        /// Gets the accumulation pass generator.
        /// </summary>
        [Implementation( typeof( AccumulationPassGenerator ) )]
        IAccumulationPassGenerator AccumulationPassGenerator { get; }

        /// <summary>
        /// Gets the environment map storage system for this adapter context.
        /// </summary>
        [Implementation( typeof( MapStorage.EnvironmentMapStorage ) )]
        IEnvironmentMapStorage EnvironmentMapStorage { get; }

        /// <summary>
        /// Gets the planar reflection map storage system for this adapter context.
        /// </summary>
        [Implementation( typeof( MapStorage.PlanarReflectionMapStorage ) )]
        IPlanarReflectionMapStorage PlanarReflectionMapStorage { get; }

        /// <summary>
        /// Gets the cube map pass generator.
        /// </summary>
        [Implementation( typeof( CubeMapPassGenerator ) )]
        ICubeMapPassGenerator CubeMapPassGenerator { get; }

        /// <summary>
        /// Prompts for an out of vram recovery.
        /// </summary>
        [Build( CreationRules.NewAlways )]
        OutOfVideoMemoryPrompter OutOfVideoMemoryPrompter { get; }

        /// <summary>
        /// Gets the global mesh storage for this adapter context.
        /// </summary>
        [Implementation( typeof( MeshAssetStorage ) )]
        IMeshAssetStorage MeshAssetStorage { get; }

        /// <summary>
        /// Gets the global texture storage for this adapter context.
        /// </summary>
        [Implementation( typeof( TextureAssetStorage ) )]
        ITextureAssetStorage TextureAssetStorage { get; }

        /// <summary>
        /// Creates a shadow map set.
        /// </summary>
        [Implementation(typeof(ShadowMapSet))]
        IShadowMapSet CreateShadowMapSet();

        /// <summary>
        /// Gets Low level draw helpers for this adapter context.
        /// </summary>
        [Implementation( typeof( DrawHelpers ) )]
        IDrawHelpers DrawHelpers { get; }

        /// <summary>
        /// Gets the shadow map storage.
        /// </summary>
        [Implementation( typeof( MapStorage.ShadowMapStorage ) )]
        IShadowMapStorage ShadowMapStorage { get; }

        /// <summary>
        /// Create a ComputeExecutor object that can object image conversions.
        /// </summary>
        /// <returns></returns>
        [Provides(typeof(Daldarix.Common.Interfaces.Image.IImageConversionComputeExecutor))]
        ImageConversionComputeExecutor GetImageConversionComputeExecutor();

    }
}
