using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    /// <summary>
    /// Operations on InventoryMaterials
    /// </summary>
    public class InventoryMaterialActions : NodeActions
    {
        /// <summary>
        /// The data model types supported by this class
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new[] { typeof(IInventoryMaterialDataModel) };
            }
        }

        /// <summary>
        /// Pastes a data model into the current scene
        /// </summary>
        /// <param name="dataModel">The data model to paste</param>
        /// <param name="targetViewContext">The context describing the scene in which to drop</param>
        /// <param name="objectNameManager">The manager used to generate new unique names of objects</param>
        /// <param name="mapping">The mapping of old to new nodes</param>
        /// <returns>
        /// Copy of the pasted data model, or the original data model if copying is not required
        /// </returns>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();

            // The material is cloned without the mapping, so its texture references still point at
            // the source objects until re-linked below.
            InventoryMaterialDataModel data = (InventoryMaterialDataModel)dataModel.Clone(true);

            IDataProvider dataProvider = targetViewContext.GetService<IDataProvider>();

            // Each of the seven texture slots is handled the same way: the clone's texture is
            // looked up by guid in the target inventory and swapped for the target's own object.
            IInventoryTextureDataModel diffuse = data.DiffuseMap;
            IInventoryTextureDataModel specular = data.SpecularMap;
            IInventoryTextureDataModel transparency = data.TransparencyMap;
            IInventoryTextureDataModel bump = data.BumpMap;
            IInventoryTextureDataModel anisotropic = data.AnisotropicMap;
            IInventoryTextureDataModel metallic = data.MetallicMap;
            IInventoryTextureDataModel roughness = data.RoughnessMap;

            if (diffuse != null)
            {
                // A texture whose guid is absent from the target inventory, or that resolves to
                // something other than a texture, is left pointing at the original object.
                var diffuseDropped = dataProvider.Project.Inventory.FindByGuid(diffuse.Guid);
                if (diffuseDropped != null)
                {
                    var diffuseTexture = diffuseDropped as IInventoryTextureDataModel;
                    if (diffuseTexture != null)
                    {
                        data.DiffuseMap = diffuseTexture;
                    }
                }
            }

            if (specular != null)
            {
                var specularDropped = dataProvider.Project.Inventory.FindByGuid(specular.Guid);
                if (specularDropped != null)
                {
                    var specularTexture = specularDropped as IInventoryTextureDataModel;
                    if (specularTexture != null)
                    {
                        data.SpecularMap = specularTexture;
                    }
                }
            }

            if (transparency != null)
            {
                var transparencyDropped = dataProvider.Project.Inventory.FindByGuid(transparency.Guid);
                if (transparencyDropped != null)
                {
                    var transparencyTexture = transparencyDropped as IInventoryTextureDataModel;
                    if (transparencyTexture != null)
                    {
                        data.TransparencyMap = transparencyTexture;
                    }
                }
            }

            if (bump != null)
            {
                var bumpDropped = dataProvider.Project.Inventory.FindByGuid(bump.Guid);
                if (bumpDropped != null)
                {
                    var bumpTexture = bumpDropped as IInventoryTextureDataModel;
                    if (bumpTexture != null)
                    {
                        data.BumpMap = bumpTexture;
                    }
                }
            }

            if (anisotropic != null)
            {
                var anisotropicDropped = dataProvider.Project.Inventory.FindByGuid(anisotropic.Guid);
                if (anisotropicDropped != null)
                {
                    var anisotropicTexture = anisotropicDropped as IInventoryTextureDataModel;
                    if (anisotropicTexture != null)
                    {
                        data.AnisotropicMap = anisotropicTexture;
                    }
                }
            }

            if (metallic != null)
            {
                var metallicDropped = dataProvider.Project.Inventory.FindByGuid(metallic.Guid);
                if (metallicDropped != null)
                {
                    var metallicTexture = metallicDropped as IInventoryTextureDataModel;
                    if (metallicTexture != null)
                    {
                        data.MetallicMap = metallicTexture;
                    }
                }
            }

            if (roughness != null)
            {
                var roughnessDropped = dataProvider.Project.Inventory.FindByGuid(roughness.Guid);
                if (roughnessDropped != null)
                {
                    var roughnessTexture = roughnessDropped as IInventoryTextureDataModel;
                    if (roughnessTexture != null)
                    {
                        data.RoughnessMap = roughnessTexture;
                    }
                }
            }

            var animationSetsToAnimations = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            // A missing current world leaves the map empty; then any material animation makes the
            // First call below throw.
            if (targetViewContext.Get<IProjectCurrents>().Writeable().CurrentWorld != null)
            {
                foreach (var animationSet in targetViewContext.Get<IProjectCurrents>().Writeable().CurrentWorld.AnimationSets)
                {
                    animationSetsToAnimations.Add(animationSet, new List<IAnimationDataModel>());
                }
            }

            // The animations are copied to a list because the loop removes and re-adds them on the
            // material.
            var materialAnimations = new List<IAnimationDataModel>(data.Animations);
            var animationActions = new AnimationActions();
            // The name is created before the loop but assigned only after it, because animation
            // names are matched against the old material name.
            string name = objectNameManager.CreateName(data.GetType(), data.Name);
            foreach (var animationDataModel in materialAnimations)
            {
                // An animation whose guid none of the current world's animation sets holds is not
                // carried over.
                IAnimationSetDataModel animationSet = animationSetsToAnimations.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);
                data.RemoveAnimation(animationDataModel);
                if (animationSet == null)
                    continue;
                var duplicatedAnimation = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);

                if (duplicatedAnimation.Name.Contains(data.Name))
                {
                    ((BaseDataModel)duplicatedAnimation).Name = duplicatedAnimation.Name.Replace(data.Name, name);
                }

                data.AddAnimation(duplicatedAnimation);
                animationSetsToAnimations[animationSet].Add(duplicatedAnimation);
            }

            data.Name = name;

            foreach (var animationSet in animationSetsToAnimations.Keys)
            {
                foreach (var animation in animationSetsToAnimations[animationSet])
                {
                    changer.AddReference(animationSet, "Animations", animation);
                }
            }

            // The material is added to the inventory of the target's data provider, not to a scene
            // or model set.
            changer.AddReference(targetViewContext.Get<IDataProvider>().Project.Inventory, "Materials", data);

            // The original is returned; the renamed clone is reachable only through the
            // inventory's Materials.
            return dataModel;
        }

        /// <summary>
        /// Inserts the given material data model into the proper place in the document
        /// </summary>
        /// <param name="changer">The changer object.</param>
        /// <param name="currents">The current object.</param>
        /// <param name="dataProvider">The data provider object.</param>
        /// <param name="newData">The new data object.</param>
        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(dataProvider.Project.Inventory, "Materials", newData);
        }

        /// <summary>
        /// Whether base data model can be dropped
        /// </summary>
        /// <param name="baseDataModel">The object</param>
        /// <param name="sourceViewContext">The source context</param>
        /// <param name="targetViewContext">The target context</param>
        /// <returns></returns>
        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // inventory materials can be dragged & dropped between views in the different documents.
            return true;
        }

        /// <summary>
        /// Drop the specified controller or node
        /// </summary>
        /// <param name="baseDataModel">The data model object we are dragging and dropping</param>
        /// <param name="sourceViewContext">The context controlling the scene the drag operation started in</param>
        /// <param name="targetViewContext">The context controlling the scene the drop operation is happening in</param>
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            IInventoryMaterialDataModel material = baseDataModel as IInventoryMaterialDataModel;
            // Any other type is rejected with an exception rather than returning null.
            if (material == null)
            {
                throw new ArgumentException("Not an IInventoryMaterialDataModel");
            }

            IDataProvider dataProvider = targetViewContext.Get<IDataProvider>();
            IChanger changer = targetViewContext.Get<IChanger>();

            //check to see if we already have a copy of this material in the document - if so, just return it
            if (dataProvider.Project.Inventory.Materials.Contains(material))
            {   
                return material;
            }

            // The clone is added to the inventory before its textures are replaced, so the texture
            // property changes go through the changer on an object it already tracks.
            IInventoryMaterialDataModel inventoryMaterial = (IInventoryMaterialDataModel)material.Clone(true);
            changer.AddReference(dataProvider.Project.Inventory, "Materials", inventoryMaterial);

            //Drop the textures/dependendencies.  Need to go through the drop operation for textures since it does
            //the required cloning without which we'll have duplicate objects in the same scene.
            DropDependentTextures(material, inventoryMaterial, sourceViewContext, targetViewContext);
            
            // Inventory Objects don't hae the thumbnail, so we need to copy the thumbnail over if this material is floating around in the CAD part.
            CopyOverThumbnail(baseDataModel, inventoryMaterial, sourceViewContext, targetViewContext);

            return inventoryMaterial;
        }

        /// <summary>
        /// Drops inventory textures that are used as a dependency of inventory materials.
        /// </summary>
        /// <param name="material">The material being dropped.</param>
        /// <param name="inventoryMaterial">The dropped material.</param>
        /// <param name="sourceViewContext">The context controlling the scene the drag operation started in</param>
        /// <param name="targetViewContext">The context controlling the scene the drop operation is happening in</param>
        private static void DropDependentTextures(IInventoryMaterialDataModel material, IInventoryMaterialDataModel inventoryMaterial, IContext sourceViewContext, IContext targetViewContext)
        {
            IChanger changer = targetViewContext.Get<IChanger>();
            
            IInventoryTextureDataModel diffuse = material.DiffuseMap;
            IInventoryTextureDataModel specular = material.SpecularMap;
            IInventoryTextureDataModel transparency = material.TransparencyMap;
            IInventoryTextureDataModel bump = material.BumpMap;
            IInventoryTextureDataModel anisotropic = material.AnisotropicMap;
            IInventoryTextureDataModel metallic = material.MetallicMap;
            IInventoryTextureDataModel roughness = material.RoughnessMap;

            var inventoryTextureActions = new InventoryTextureActions();

            if (diffuse != null)
            {
                changer.ChangeProperty(inventoryMaterial, "DiffuseMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(diffuse, sourceViewContext, targetViewContext));
            }

            if (specular != null)
            {
                changer.ChangeProperty(inventoryMaterial, "SpecularMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(specular, sourceViewContext, targetViewContext));
            }

            if (transparency != null)
            {
                changer.ChangeProperty(inventoryMaterial, "TransparencyMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(transparency, sourceViewContext, targetViewContext));
            }

            if (bump != null)
            {
                changer.ChangeProperty(inventoryMaterial, "BumpMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(bump, sourceViewContext, targetViewContext));
            }

            if (anisotropic != null)
            {
                changer.ChangeProperty(inventoryMaterial, "AnisotropicMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(anisotropic, sourceViewContext, targetViewContext));
            }

            if (metallic != null)
            {
                changer.ChangeProperty(inventoryMaterial, "MetallicMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(metallic, sourceViewContext, targetViewContext));
            }

            if (roughness != null)
            {
                changer.ChangeProperty(inventoryMaterial, "RoughnessMap", (IInventoryTextureDataModel)inventoryTextureActions.Drop(roughness, sourceViewContext, targetViewContext));
            }
        }
    }
}
