namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Raytrace;
    using Interfaces;

    [Obfuscation(Exclude = true)]
    public class DocumentToRenderBuilder
    {
        private readonly IDocumentMapper documentMapper;
        private readonly IDocumentMapUpdater documentMapUpdater;

        public DocumentToRenderBuilder(IDocumentMapper documentMapper, IDocumentMapUpdater documentMapUpdater)
        {
            this.documentMapUpdater = documentMapUpdater;
            this.documentMapper = documentMapper;
        }

        /// <summary>
        /// Writes the specified modelset to Stellar and starts mapping non-snapshot entities.
        /// </summary>
        /// <remarks>
        ///
        /// Snapshot entities (that do not have update mappers) include
        /// <list type="bullet">
        /// <item><description>inventory meshes</description></item>
        /// <item><description>inventory motions</description></item>
        /// <item><description>materials or disk stored images</description></item>
        /// <item><description>instances and instance containers</description></item>
        /// </list>
        ///
        /// </remarks>
        /// <param name="modelSet">The model set to write.</param>
        /// <param name="transaction">The Stellar transaction to perform mapping in.</param>
        public void WriteModelSet(IModelSetDataModel modelSet, ITransactionApi transaction, ICameraDataModel camera = null)
        {
            // Models are written before decals.
            foreach (var model in modelSet.Models)
                WriteModel(model, modelSet, transaction, camera);
            foreach (var decal in modelSet.Decals)
                WriteDecal(decal, modelSet, transaction);
        }

        /// <summary>
        /// Writes the specified scene to Stellar and starts mapping non-snapshot entities.
        /// </summary>
        /// <param name="scene">The scene to write.</param>
        /// <param name="transaction">The Stellar transaction to perform mapping in.</param>
        /// <remarks>
        ///
        /// Snapshot entities (that do not have update mappers) include
        /// <list type="bullet">
        /// <item><description>inventory meshes</description></item>
        /// <item><description>inventory motions</description></item>
        /// <item><description>materials or disk stored images</description></item>
        /// <item><description>instances and instance containers</description></item>
        /// </list>
        ///
        /// </remarks>
        public void WriteScene(ISceneDataModel scene, ITransactionApi transaction)
        {
            // Props are written with the scene as their instance container and no camera.
            foreach (var prop in scene.Props)
                WriteModel(prop, scene, transaction);

            // Light updaters are created without a prior lookup, so writing the same scene twice
            // adds a second updater for each light.
            foreach (var lightset in scene.LightSets)
                foreach (var light in lightset.Lights)
                {
                    var updater = documentMapUpdater.CreateLightMapUpdater(light, scene, transaction);
                    updater.StartMapping();
                }
        }

        /// <summary>
        /// Writes the specified model to Stellar and starts mapping non-snapshot entities.
        /// </summary>
        /// <param name="model">The model to write.</param>
        /// <param name="instanceContainer">The container that holds the instance.</param>
        /// <param name="transaction">The Stellar transaction to perform mapping in.</param>
        /// <remarks>
        ///
        /// Snapshot entities (that do not have update mappers) include
        /// <list type="bullet">
        /// <item><description>inventory meshes</description></item>
        /// <item><description>inventory motions</description></item>
        /// <item><description>materials or disk stored images</description></item>
        /// <item><description>instances and instance containers</description></item>
        /// </list>
        ///
        /// </remarks>
        public void WriteModel(IModelInstanceDataModel model, IBaseDataModel instanceContainer, ITransactionApi transaction, ICameraDataModel camera = null)
        {
            // The model itself gets a transform updater in addition to each of its parts.
            var transform = documentMapUpdater.FindTransformMapUpdater(model);
            if (transform == null)
            {
                transform = documentMapUpdater.CreateTransformMapUpdater(model, instanceContainer, transaction);
                // The null check guards against the context returning no updater; a new updater
                // starts mapping at once.
                if (transform != null)
                    transform.StartMapping();
            }

            // Each part needs both a transform updater and a part updater; each is looked up
            // separately, so a part that has only one of them gets the other created.
            foreach (var part in model.Parts)
            {
                var trans = documentMapUpdater.FindTransformMapUpdater(part);
                if (trans == null)
                {
                    trans = documentMapUpdater.CreateTransformMapUpdater(part, instanceContainer, transaction);
                    if (trans != null)
                        trans.StartMapping();
                }

                var updater = documentMapUpdater.FindPartMapUpdater(part);
                if (updater == null)
                {
                    // The camera is passed through to the part updater, and also decides whether
                    // the mesh cache entry is dropped when the part is deleted.
                    updater = documentMapUpdater.CreatePartMapUpdater(part, transaction, camera);
                    if (updater != null)
                        updater.StartMapping();
                }
            }
        }

        /// <summary>
        /// Writes the specified decal to Stellar and starts mapping non-snapshot entities.
        /// </summary>
        /// <param name="decalDataModel">The decal to write.</param>
        /// <param name="instanceContainer">The container that holds the decal.</param>
        /// <param name="transaction">The Stellar transaction to perform mapping in.</param>
        /// <remarks>
        ///
        /// Snapshot entities (that do not have update mappers) include
        /// <list type="bullet">
        /// <item><description>inventory meshes</description></item>
        /// <item><description>inventory motions</description></item>
        /// <item><description>materials or disk stored images</description></item>
        /// <item><description>instances and instance containers</description></item>
        /// </list>
        ///
        /// </remarks>
        public void WriteDecal(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var decal = documentMapUpdater.FindDecalMapUpdater(decalDataModel);
            if (decal == null)
            {
                decal = documentMapUpdater.CreateDecalMapUpdater(decalDataModel, instanceContainer, transaction);
                if (decal != null)
                    decal.StartMapping();
            }
        }

        /// <summary>
        /// Overrides the material for a given model set
        /// </summary>
        /// <param name="modelSet">The model set to override materials for.</param>
        /// <param name="material">The material to override with.</param>
        /// <param name="target">the name of the model to apply the material to; all models if empty.</param>
        public void SetMaterialOverride(IModelSetDataModel modelSet, IInventoryMaterialDataModel material, string target)
        {
            // An empty or null target applies the material to every model; otherwise only models
            // whose name matches exactly are changed.
            foreach (var model in modelSet.Models)
            {
                if (!string.IsNullOrEmpty(target) && model.Name != target)
                    continue;

                foreach (var part in model.Parts)
                {
                    // Assumes every part already has a part updater, as written by WriteModel or
                    // WriteModelSet.
                    var mapUpdater = documentMapUpdater.FindPartMapUpdater(part);
                    // The material is set on the part instance data model held by the updater, not
                    // on the inventory part, so other instances of the same inventory part keep
                    // their material.
                    mapUpdater.PartInstanceDataModel.Material = material;
                }
            }
        }

    }
}
