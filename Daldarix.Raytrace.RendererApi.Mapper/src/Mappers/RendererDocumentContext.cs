/*
 * Declares a context whose members each pair an interface type with a concrete class named in an
 * Implementation or Provides attribute, grouping the pieces that map a document into the renderer.
 * Properties expose the document manager, document mapper and updater, namer, scene contents,
 * transactor, statistics and batch operator. Create-named methods return map data, updaters and
 * mappers for lights, parts, transforms, textures, camera, environment, cutting planes, decals and
 * materials. IRendererDocumentManager is declared alongside and covers initialization from
 * animation currents, pausing updates, shutdown and assigning or reverting an override material
 * for a camera.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    [Obfuscation(Exclude = true)]
    public interface IRendererDocumentContext
    {
        [Implementation(typeof(RendererDocumentManager))]
        IRendererDocumentManager RendererDocumentManager { get; }

        /// <summary>
        /// Returns the concrete DocumentMapper, and the Provides attribute ties it to
        /// IDocumentMapper, which reverses the Implementation pattern where the return type is the
        /// interface.
        /// </summary>
        [Provides(typeof(IDocumentMapper))]
        DocumentMapper DocumentMapper { get; }

        [Provides(typeof(IDocumentMapUpdater))]
        DocumentMapUpdater DocumentMapUpdater { get; }

        [Implementation(typeof(UniqueNamer))]
        IUniqueNamer UniqueNamer { get; }

        [Implementation(typeof(SceneContents))]
        ISceneContents SceneContents { get; }

        [Implementation(typeof(LightMapData))]
        ILightMapData CreateLightMapData();

        [Implementation(typeof(LightMapUpdater))]
        ILightMapUpdater CreateLightMapUpdater();

        [Implementation(typeof(PartMapData))]
        IPartMapData CreatePartMapData();

        [Implementation(typeof(PartMapUpdater))]
        IPartMapUpdater CreatePartMapUpdater();

        [Implementation(typeof(TransformMapUpdater))]
        ITransformMapUpdater CreateTransformMapUpdater();

        [Implementation(typeof(PartMapMultiLayerUpdater))]
        IPartMapMultiLayerUpdater CreatePartMapMultiLayerUpdater();

        [Implementation(typeof(TextureMapper))]
        ITextureMapper CreateTextureMapper();

        [Implementation(typeof(CameraMapper))]
        ICameraMapper CreateCameraMapper();

        [Implementation(typeof(EnvironmentMapper))]
        IEnvironmentMapper CreateEnvironmentMapper();

        [Implementation(typeof(CuttingPlanesMapper))]
        ICuttingPlanesMapper CreateCutPlanesMapper();

        /// <summary>
        /// The backing class is DecalMapEmissiveSwitchUpdater rather than a class named after
        /// IDecalMapUpdater, so look for that type when changing decal map updates.
        /// </summary>
        [Implementation(typeof(DecalMapEmissiveSwitchUpdater))]
        IDecalMapUpdater CreateDecalMapUpdater();

        [Implementation(typeof(DecalPartMapData))]
        IDecalPartMapData CreateDecalPartMapData();

        [Implementation(typeof(DecalMapData))]
        IDecalMapData CreateDecalMapData();

        [Implementation(typeof(DecalPartMapUpdater))]
        IDecalPartMapUpdater CreateDecalPartMapUpdater();

        [Implementation(typeof(DecalMaterialMapData))]
        IDecalMaterialMapData CreateDecalMaterialMapData();

        [Implementation(typeof(DecalMaterialMapUpdater))]
        IDecalMaterialMapUpdater CreateDecalMaterialMapUpdater();

        [Implementation(typeof(MaterialMapData))]
        IMaterialMapData CreateMaterialMapData();

        [Implementation(typeof(MaterialMapUpdater))]
        IMaterialMapUpdater CreateMaterialMapUpdater();

        /// <summary>
        /// One DocumentTransactor is offered under two interfaces: ITransactor, qualified to pick
        /// the one in this project's Interfaces namespace, and IDocumentTransactor. Like Statistics
        /// below, it carries the Singleton build rule.
        /// </summary>
        [Build(CreationRules.Singleton)]
        [Provides(typeof(Interfaces.ITransactor))]
        [Provides(typeof(IDocumentTransactor))]
        DocumentTransactor DocumentTransactor { get; }

        [Build(CreationRules.Singleton)]
        [Implementation(typeof(Statistics))]
        IStatistics Statistics { get; }

        [Implementation(typeof(DelayedBatchOperator))]
        IDelayedBatchOperator DelayedBatchOperator { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface IRendererDocumentManager
    {
        bool IsInitialized { get; }
        bool PauseUpdates { get; set; }

        void Initialize(IAnimationCurrents currents);
        /// <summary>
        /// destroyUpdaters defaults to false, so a plain Shutdown() call passes false.
        /// </summary>
        void Shutdown(bool destroyUpdaters = false);
        void AssignOrRevertOverrideMaterial(ICameraDataModel cameraDataModel);
    }
}
