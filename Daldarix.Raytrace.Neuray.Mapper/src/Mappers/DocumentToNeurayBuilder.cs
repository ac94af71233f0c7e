/*
 * Walks model sets and scenes and makes sure each model, part, decal and light has a started map
 * updater in the registry. Models, parts and decals are looked up first and only created and
 * started when missing, so writing the same model set again adds nothing. Lights are created and
 * started on every WriteScene call without a lookup.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Common.Interfaces.Neuray;
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    [Obfuscation(Exclude = true)]
    public class DocumentToNeurayBuilder
    {
        private readonly IDocumentMapper documentMapper;
        private readonly IDocumentMapUpdater documentMapUpdater;

        public DocumentToNeurayBuilder(IDocumentMapper documentMapper, IDocumentMapUpdater documentMapUpdater)
        {
            this.documentMapUpdater = documentMapUpdater;
            this.documentMapper = documentMapper;
        }

        public void WriteModelSet(IModelSetDataModel modelSet, ITransactionApi transaction)
        {
            // Models are written before decals.
            foreach (var model in modelSet.Models)
            {
                WriteModel(model, modelSet, transaction);
            }
            foreach (var decal in modelSet.Decals)
            {
                WriteDecal(decal, modelSet, transaction);
            }
        }

        public void WriteScene(ISceneDataModel scene, ITransactionApi transaction)
        {
            foreach (var prop in scene.Props)
            {
                WriteModel(prop, scene, transaction);
            }
            foreach (var lightSet in scene.LightSets)
            {
                foreach (var light in lightSet.Lights)
                {
                    // With no lookup, calling WriteScene twice registers and starts a second
                    // updater for each light.
                    documentMapUpdater.CreateLightMapUpdater(light, scene, transaction).StartMapping();
                }
            }
        }

        public void WriteModel(IModelInstanceDataModel model, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            // The model gets its own transform updater; each of its parts then gets both a
            // transform updater and a part updater.
            var modelMapper = documentMapUpdater.FindTransformMapUpdater(model);
            if (modelMapper == null)
            {
                modelMapper = documentMapUpdater.CreateTransformMapUpdater(model, instanceContainer, transaction);
                // StartMapping runs only for newly created updaters; found ones are assumed
                // already running.
                if (modelMapper != null)
                {
                    modelMapper.StartMapping();
                }
            }

            foreach (var part in model.Parts)
            {
                var partTranformMapper = documentMapUpdater.FindTransformMapUpdater(part);
                if (partTranformMapper == null)
                {
                    partTranformMapper = documentMapUpdater.CreateTransformMapUpdater(part, instanceContainer, transaction);
                    if (partTranformMapper != null)
                    {
                        partTranformMapper.StartMapping();
                    }
                }
                // Part updaters are keyed by the part instance, separate from its transform
                // updater keyed by the same object.
                var partMapper = documentMapUpdater.FindPartMapUpdater(part);
                if (partMapper == null)
                {
                    partMapper = documentMapUpdater.CreatePartMapUpdater(part, transaction);
                    if (partMapper != null)
                    {
                        partMapper.StartMapping();
                    }
                }
            }
        }

        public void WriteDecal(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            var decalMapper = documentMapUpdater.FindDecalMapUpdater(decalDataModel);
            if (decalMapper == null)
            {
                decalMapper = documentMapUpdater.CreateDecalMapUpdater(decalDataModel, instanceContainer, transaction);
                if (decalMapper != null)
                {
                    decalMapper.StartMapping();
                }
            }
        }

        public void SetMaterialOverride(IModelSetDataModel modelSet, IInventoryMaterialDataModel material, string target)
        {
            foreach (var model in modelSet.Models)
            {
                // A null or empty target applies the material to every model; otherwise only
                // models whose Name equals target exactly.
                if (!string.IsNullOrEmpty(target) && model.Name != target)
                {
                    continue;
                }

                foreach (var part in model.Parts)
                {
                    var partMapper = documentMapUpdater.FindPartMapUpdater(part);
                    // Requires a part updater already registered for every part, as WriteModelSet
                    // creates; the material is set on the part instance reached through that
                    // updater.
                    partMapper.PartInstanceDataModel.Material = material;
                }
            }
        }
    }
}
