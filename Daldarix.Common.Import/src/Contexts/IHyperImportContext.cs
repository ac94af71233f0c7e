/*
 * Declares the import context from which the container builds the request processors, the scene
 * and material builders, the asset loader and the import settings provider. Each property is
 * read-only and carries an Implementation attribute naming the class built for it, so that class
 * must be, or implement, the property's type.
 */
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Exchange.Scene;
using Daldarix.Common.Import.SavedSettings;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Common.Import.Contexts
{
    /// <summary>
    /// The Implementation attributes map each property to the concrete type that the container
    /// builds for it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IHyperImportContext : IHierarchicalContext
    {
        
        /// <summary>
        /// This processor handles untyped import requests; the typed SubtreeSetRequestProcessor
        /// handles subtree requests.
        /// </summary>
        [Implementation(typeof(HyperImportProcessor))]
        IImportRequestProcessor ImportRequestProcessor { get; }

        /// <summary>
        /// Takes an ImportRequestDataModelCollection and returns a DataModelSet.
        /// </summary>
        [Implementation(typeof(SubtreeSetRequestProcessor))]
        IImportRequestProcessor<ImportRequestDataModelCollection, DataModelSet> SubtreeSetRequestProcessor { get; }

        /// <summary>
        /// Exposed as the concrete DataModelSetBuilder rather than an interface, like the material,
        /// texture, camera, light and environment builders below.
        /// </summary>
        [Implementation(typeof(DataModelSetBuilder))]
        DataModelSetBuilder DataModelSetBuilder { get; }

        /// <summary>
        /// Builds animations keyed by name from position matrices or from animatable property
        /// dictionaries.
        /// </summary>
        [Implementation(typeof(AnimationBuilder))]
        IAnimationBuilder AnimationBuilder { get; }

        [Implementation(typeof(MaterialBuilder))]
        MaterialBuilder MaterialBuilder { get; }

        [Implementation(typeof(TextureBuilder))]
        TextureBuilder TextureBuilder { get; }

        [Implementation(typeof(CameraBuilder))]
        CameraBuilder CameraBuilder { get; }

        [Implementation(typeof(LightBuilder))]
        LightBuilder LightBuilder { get; }

        [Implementation(typeof(EnvironmentBuilder))]
        EnvironmentBuilder EnvironmentBuilder { get; }

        /// <summary>
        /// The asset loader is exposed only through IAssetLoader.
        /// </summary>
        [Implementation(typeof(AssetLoader))]
        IAssetLoader AssetLoader { get; }

        [Implementation(typeof(ImportSettingsDataProvider))]
        IImportSettingsDataProvider ImportSettingsDataProvider { get; }
    }
}
