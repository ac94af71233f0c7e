/*
 * Declares the import context, whose members are filled in according to their attributes.
 * Implementation names the class behind each interface-typed member. Provides also offers a member
 * under the listed interfaces, and Build gives a creation rule. Each request processor pairs one
 * request type with the result it returns, for example ImportRequestImage with an Image.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Import.Interfaces;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Import.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IImportContext : IHierarchicalContext
    {
        /// <summary>
        /// Sessions are built from the ImportSession class.
        /// </summary>
        [Implementation(typeof(ImportSession))]
        IImportSession CreateSession();

        /// <summary>
        /// A single HyperImporterManager is offered both as the import data source manager and as
        /// the scene importer manager.
        /// </summary>
        [Provides(typeof(IImportDataSourceManager))]
        [Provides(typeof(ISceneImporterManager))]
        HyperImporterManager ImporterManager { get; }

        [Provides(typeof(INurbsSurfaceDataTessellatorManager))]
        [Build(CreationRules.SingleChild)]
        NurbsSurfaceDataTessellatorManager NurbsSurfaceDataTessellatorManager { get; }

        /// <summary>
        /// The pipeline is offered to others as IImportPipeline.
        /// </summary>
        [Provides(typeof(IImportPipeline))]
        ImportPipeline ImportPipeline { get; }
        
        /// <summary>
        /// Each processor below is typed by its request and result; for example, a processed-mesh
        /// request yields a MeshInstanceInfo.
        /// </summary>
        [Implementation(typeof(ProcessedMeshRequestProcessor))]
        IImportRequestProcessor<ImportRequestProcessedMesh, MeshInstanceInfo> ProcessedMeshRequestProcessor { get; }

        /// <summary>
        /// A source-info request returns a list of data source descriptions rather than a single
        /// object.
        /// </summary>
        [Implementation(typeof(SourceInfoRequestProcessor))]
        IImportRequestProcessor<ImportRequestSourceInfo, IList<IImportDataSourceInfo>> SourceInfoRequestProcessor { get; }

        [Implementation(typeof(ImageRequestProcessor))]
        IImportRequestProcessor<ImportRequestImage, Daldarix.Exchange.Imaging.Types.Image> ImageRequestProcessor { get; }

        [Implementation(typeof(ImportSettingsRequestProcessor))]
        IImportRequestProcessor<ImportRequestImportSettings, ImportSettings> ImportSettingsRequestProcessor { get; }

        [Implementation(typeof(BakedAnimationRequestProcessor))]
        IImportRequestProcessor<ImportRequestBakedAnimation, BakedAnimationData> BakedAnimationRequestProcessor { get; }

        [Implementation(typeof(LiveUpdateRequestProcessor))]
        IImportRequestProcessor<ImportRequestLiveUpdate, LiveUpdateRequestResults> LiveUpdateRequestProcessor { get; }

        [Implementation(typeof(IesProfileRequestProcessor))]
        IImportRequestProcessor<ImportRequestIesProfile, IesProfileData> IesProfileRequestProcessor { get; }

        /// <summary>
        /// This processor's result is a scene importer itself rather than imported data.
        /// </summary>
        [Implementation(typeof(SceneImporterRequestProcessor))]
        IImportRequestProcessor<ImportRequestSceneImporter, Daldarix.Exchange.Scene.Interfaces.ISceneImporter> SceneImporterRequestProcessor { get; }
    }
}
