/*
 * Routes a generic import request to the typed processor registered for its request type. The
 * constructor resolves nine typed processors from the context and keys them by request class.
 * ProcessRequest scans those keys, hands the request to the first processor whose type the request
 * is an instance of, and returns that processor's result as object. A request matching no key
 * raises an ApplicationException.
 */
namespace Daldarix.Common.Import.Processors
{
    using System;
    using System.Collections.Generic;

    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Import.Interfaces;
    using Daldarix.Common.Import.Requests;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.ObjectPanarchy.Panarchy;

    public class HyperImportProcessor : IImportRequestProcessor
    {
        /// <summary>
        /// Keys are request classes. Values are held through the non-generic interface, so
        /// ProcessRequest can call each one without knowing its result type.
        /// </summary>
        private readonly Dictionary<Type, IImportRequestProcessor> requestProcessors = new Dictionary<Type, IImportRequestProcessor>();

        public HyperImportProcessor(IContext context)
        {
            // Each Add registers a different request type, so no duplicate key is met here; adding
            // the same type twice would make Dictionary.Add throw an ArgumentException.
            this.requestProcessors.Add(typeof(ImportRequestProcessedMesh), context.Get<IImportRequestProcessor<ImportRequestProcessedMesh, MeshInstanceInfo>>());
            this.requestProcessors.Add(typeof(ImportRequestDataModelCollection), context.Get<IImportRequestProcessor<ImportRequestDataModelCollection, DataModel.DataModels.DataModelSet>>());
            this.requestProcessors.Add(typeof(ImportRequestSourceInfo), context.Get<IImportRequestProcessor<ImportRequestSourceInfo, IList<IImportDataSourceInfo>>>());            
            this.requestProcessors.Add(typeof(ImportRequestImage), context.Get<IImportRequestProcessor<ImportRequestImage, Exchange.Imaging.Types.Image>>());
            this.requestProcessors.Add(typeof(ImportRequestImportSettings), context.Get<IImportRequestProcessor<ImportRequestImportSettings, Daldarix.Common.Asset.Import.ImportSettings>>());
            this.requestProcessors.Add(typeof(ImportRequestBakedAnimation), context.Get<IImportRequestProcessor<ImportRequestBakedAnimation, DataModel.DataModels.BakedAnimationData>>());
            this.requestProcessors.Add(typeof(ImportRequestLiveUpdate), context.Get<IImportRequestProcessor<ImportRequestLiveUpdate, LiveUpdateRequestResults>>());
            this.requestProcessors.Add(typeof(ImportRequestIesProfile), context.Get<IImportRequestProcessor<ImportRequestIesProfile, Exchange.Scene.Types.IesProfileData>>());
            this.requestProcessors.Add(typeof(ImportRequestSceneImporter), context.Get<IImportRequestProcessor<ImportRequestSceneImporter, Exchange.Scene.Interfaces.ISceneImporter>>());
        }

        public object ProcessRequest(IImportRequest request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            foreach (var type in this.requestProcessors.Keys)
            {
                // IsInstanceOfType also matches subclasses of a registered type, so a derived
                // request reaches the processor of its base request class.
                if (type.IsInstanceOfType(request))
                {
                    // The typed processor receives the request as IImportRequest;
                    // ImportRequestProcessor casts it back to its own request type before the real
                    // work.
                    return this.requestProcessors[type].ProcessRequest(request, dataStore, importMappingApplicator, progressState);
                }
            }

            throw new ApplicationException("Cannot process given import request.");
        }
    }
}
