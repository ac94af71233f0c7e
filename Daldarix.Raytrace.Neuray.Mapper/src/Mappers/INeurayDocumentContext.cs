/*
 * Declares the container contract from which the Neuray mapping layer gets its collaborators. Each
 * member carries attributes that name the concrete type to build for it, or the extra interfaces
 * it is published under. Callers therefore depend on the interface while the container picks the
 * class. Members come in two forms, get-only properties and parameterless Create methods, and two
 * of them also carry an application-context creation rule.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    [Obfuscation(Exclude = true)]
    public interface INeurayDocumentContext
    {
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (NeurayDocumentManager))]
        INeurayDocumentManager NeurayDocumentManager { get; }

        /// <summary>
        /// DocumentMapper and DocumentMapUpdater are exposed as concrete classes, and Provides also
        /// makes each reachable under its Interfaces counterpart.
        /// </summary>
        [Provides(typeof (Interfaces.IDocumentMapper))]
        DocumentMapper DocumentMapper { get; }

        [Provides(typeof (Interfaces.IDocumentMapUpdater))]
        DocumentMapUpdater DocumentMapUpdater { get; }

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (UniqueNamer))]
        Interfaces.IUniqueNamer UniqueNamer { get; }

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (NeuraySceneContents))]
        Interfaces.INeuraySceneContents NeuraySceneContents { get; }

        /// <summary>
        /// From here on the members are Create methods rather than properties, each returning an
        /// interface and tagged with its implementing class.
        /// </summary>
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (LightMapData))]
        Interfaces.ILightMapData CreateLightMapData();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (LightMapUpdater))]
        Interfaces.ILightMapUpdater CreateLightMapUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (PartMapData))]
        Interfaces.IPartMapData CreatePartMapData();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (PartMapUpdater))]
        Interfaces.IPartMapUpdater CreatePartMapUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (TransformMapUpdater))]
        Interfaces.ITransformMapUpdater CreateTransformMapUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (PartMapMultiLayerUpdater))]
        Interfaces.IPartMapMultiLayerUpdater CreatePartMapMultiLayerUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (TextureMapper))]
        Interfaces.ITextureMapper CreateTextureMapper();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (CameraMapper))]
        Interfaces.ICameraMapper CreateCameraMapper();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (EnvironmentMapper))]
        Interfaces.IEnvironmentMapper CreateEnvironmentMapper();

        /// <summary>
        /// The method is named CutPlanes but the bound class is CuttingPlanesMapper, so search for
        /// both names when tracing callers.
        /// </summary>
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (CuttingPlanesMapper))]
        Interfaces.ICuttingPlanesMapper CreateCutPlanesMapper();

        /// <summary>
        /// The decal map updater interface is bound to DecalMapEmissiveSwitchUpdater, so swapping
        /// the updater means changing this attribute, not the method.
        /// </summary>
        [Implementation(typeof(DecalMapEmissiveSwitchUpdater))]
        Interfaces.IDecalMapUpdater CreateDecalMapUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (DecalPartMapData))]
        Interfaces.IDecalPartMapData CreateDecalPartMapData();

        [Implementation(typeof(DecalMapData))]
        Interfaces.IDecalMapData CreateDecalMapData();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (DecalPartMapUpdater))]
        Interfaces.IDecalPartMapUpdater CreateDecalPartMapUpdater();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (DecalMaterialMapData))]
        Interfaces.IDecalMaterialMapData CreateDecalMaterialMapData();

        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (DecalMaterialMapUpdater))]
        Interfaces.IDecalMaterialMapUpdater CreateDecalMaterialMapUpdater();
        
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (MaterialMapData))]
        Interfaces.IMaterialMapData CreateMaterialMapData();
        
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (MaterialMapUpdater))]
        Interfaces.IMaterialMapUpdater CreateMaterialMapUpdater();

        /// <summary>
        /// One DocumentTransactor per application context answers requests for both
        /// IDocumentTransactor and Interfaces.ITransactor, so within a context both interfaces
        /// reach the same object.
        /// </summary>
        [Build(CreationRules.InstancePerApplicationContext)]
        [Provides(typeof (IDocumentTransactor))]
        [Provides(typeof(Interfaces.ITransactor))]
        DocumentTransactor DocumentTransactor { get; }
        
        /// <summary>
        /// Statistics follow the same per-application-context rule, unlike the other bound
        /// properties above.
        /// </summary>
        [Build(CreationRules.InstancePerApplicationContext)]
        [Implementation(typeof (NeurayStatistics))]
        Interfaces.INeurayStatistics NeurayStatistics { get; }
        
        /// <summary>
        /// Unlike the other members, this interface comes from RendererApi.Mapper.Interfaces rather
        /// than the Interfaces namespace used elsewhere in this file.
        /// </summary>
        [ObjectPanarchy.Panarchy.Attributes.Implementation(typeof (DelayedBatchOperator))]
        RendererApi.Mapper.Interfaces.IDelayedBatchOperator DelayedBatchOperator
        {
            get;
        }
    }
}
