namespace Daldarix.LorbeTra.Clipboard.Manage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldarix.Common.Base.Collections;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces;
    using Daldarix.ObjectPanarchy.Panarchy;

    public class ModelInstanceActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new Type[] { typeof(IModelInstanceDataModel) };
            }
        }

        /// <summary>
        /// Clones one part instance and points its InventoryPart and Material at objects in the
        /// target inventory. An existing inventory item with the same Guid and the right type is
        /// reused; otherwise a clone is added through the changer, so repeated calls with the same
        /// source item reuse the first one instead of adding duplicates.
        /// </summary>
        public static IPartInstanceDataModel DoPartClone(IPartInstanceDataModel partInstance, IDataProvider dataProvider, IChanger changer,
            ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            PartInstanceDataModel clonedPartInstance = (PartInstanceDataModel)partInstance.Clone(true);

            //Get the inventory part and inventory material that already reside in the inventory and associate those with the cloned part instance.
            //If they don't exist in the inventory, then create new copies and add those to the inventory.
            mapping.Add(partInstance, clonedPartInstance);
            if (clonedPartInstance.InventoryPart != null)
            {
                IBaseDataModel foundInventoryPart = dataProvider.Project.Inventory.FindByGuid(clonedPartInstance.InventoryPart.Guid);
                // A Guid match of the wrong type is treated as not found and a new inventory part
                // is added.
                if ((foundInventoryPart != null) && (foundInventoryPart is IInventoryPartDataModel))
                {
                    clonedPartInstance.InventoryPart = (IInventoryPartDataModel)foundInventoryPart;
                }
                else
                {
                    IInventoryPartDataModel clonedInventoryPart = (IInventoryPartDataModel)clonedPartInstance.InventoryPart.Clone(true);
                    changer.AddReference((IBaseDataModel)dataProvider.Project.Inventory, "Parts", clonedInventoryPart);
                    clonedPartInstance.InventoryPart = clonedInventoryPart;
                }
            }

            if (clonedPartInstance.Material != null)
            {
                IBaseDataModel foundInventoryMaterial = dataProvider.Project.Inventory.FindByGuid(clonedPartInstance.Material.Guid);
                // A Guid match that is not an inventory material is treated as not found.
                if ((foundInventoryMaterial != null) && (foundInventoryMaterial is IInventoryMaterialDataModel))
                {
                    clonedPartInstance.Material = (IInventoryMaterialDataModel)foundInventoryMaterial;
                }
                else
                {
                    IInventoryMaterialDataModel clonedInventoryMaterial = (IInventoryMaterialDataModel)clonedPartInstance.Material.Clone(true);
                    changer.AddReference((IBaseDataModel)dataProvider.Project.Inventory, "Materials", clonedInventoryMaterial);
                    clonedPartInstance.Material = clonedInventoryMaterial;
                }
            }

            // now take care of Parents if we can. if Parent is not in the mapping, it will get remapped when that part gets processed
            if ((clonedPartInstance.Parent != null) && (mapping.ContainsKey(clonedPartInstance.Parent)))
            {
                clonedPartInstance.Parent = (IPositionableDataModel)mapping[clonedPartInstance.Parent];
            }

            return clonedPartInstance;
        }

        /// <summary>
        /// Clones a model instance into the target context, rebuilding each part from its data
        /// layer, moving animations into cloned sets via animationSetToAnimationsMapping and
        /// copying the current configuration's part materials. Each part added to mapping must not
        /// already be a key there, or Add fails.
        /// </summary>
        public IModelInstanceDataModel SomewhatDeepClone(IModelInstanceDataModel modelInstance, IDataProvider dataProvider, IChanger changer,
            ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping,
            ref Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>> animationSetToAnimationsMapping, IContext targetViewContext, IProjectCurrents targetProjectCurrents)
        {
            // clone the modelInstance
            ModelInstanceDataModel clonedModelInstance = (ModelInstanceDataModel)modelInstance.Clone(true);

            // Add this is to this so we get our mapping working
            mapping.Add(modelInstance, clonedModelInstance);

            AnimationActions animationActions = new AnimationActions();

            // iterate through the parts
            foreach (IPartInstanceDataModel partInstance in modelInstance.Parts)
            {
                // modelinstance returns the staging layer, but we need the data layer to copy.
                IPartInstanceDataModel beginningPartInstance = GetDataLayerPartInstance(partInstance, targetViewContext);

                // DoPartClone records the source-to-clone pair in mapping before resolving Parent,
                // so a part whose Parent was cloned earlier in this loop gets relinked; a Parent
                // processed later is relinked after the loop.
                IPartInstanceDataModel clonedPart = DoPartClone(beginningPartInstance, dataProvider, changer, ref mapping);
                ((PartInstanceDataModel)clonedPart).Model = clonedModelInstance;

                // Iterates over a copy because removing from clonedPart.Animations while
                // enumerating it directly would invalidate the enumerator.
                foreach (IAnimationDataModel animationDataModel in new List<IAnimationDataModel>(clonedPart.Animations.ToList()))
                {
                    clonedPart.Animations.Remove(animationDataModel);
                }

                // iterate through the part's animations, and add clone animations to 1) the cloned part, and 2) the animation set mapping
                foreach (IAnimationDataModel animationDataModel in partInstance.Animations)
                {
                    // look up the new animation set that the animation belongs to in the mapping
                    IAnimationSetDataModel animationSetDataModel = animationSetToAnimationsMapping.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);
                    if (animationSetDataModel == null)
                        continue;

                    // clone the animation
                    IAnimationDataModel clonedAnimation = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);

                    // add the clone animation to the part
                    ((PartInstanceDataModel)clonedPart).AddAnimation(clonedAnimation);

                    //add the cloned animation to the animaationSetToAnimationsMapping
                    animationSetToAnimationsMapping[animationSetDataModel].Add(clonedAnimation);
                }

                #region Add the appropriate material to this new part instance

                // With no current configuration the cloned parts get no configuration material.
                if (targetProjectCurrents?.CurrentConfiguration != null)
                {
                    foreach (ConfigurationDataModelPartRecord configurationPartRecord in targetProjectCurrents.CurrentConfiguration.PartRecords)
                    {
                        // Matching is by the data-layer part's Guid; only the first matching
                        // record is applied, and a part with no record keeps no configuration
                        // material.
                        if (configurationPartRecord.PartDataModel.Guid == beginningPartInstance.Guid)
                        {
                            targetProjectCurrents.CurrentConfiguration.UpdateOrAddPartRecordMaterial(clonedPart, configurationPartRecord.PartMaterial, changer);
                            break;
                        }
                    }
                }

                #endregion

                // The source part is removed from the clone's part list before the cloned part is
                // added, so the clone never keeps a reference to the source part.
                clonedModelInstance.RemovePart(partInstance);
                clonedModelInstance.AddPart(clonedPart);
            }

            // Comb the parts so that Parents cloned later in the loop are remapped as well
            foreach (PartInstanceDataModel partInstanceDataModel in clonedModelInstance.Parts)
            {
                if ((partInstanceDataModel.Parent != null) && (mapping.ContainsKey(partInstanceDataModel.Parent)))
                {
                    partInstanceDataModel.Parent = (IPositionableDataModel)mapping[partInstanceDataModel.Parent];
                }
            }

            return clonedModelInstance;
        }

        /// <summary>
        /// Clones a model instance and its parts without touching the inventory, so cloned parts
        /// keep the source InventoryPart and Material. Animations are reassigned from referrers,
        /// which maps each animation to the part that owns it.
        /// </summary>
        public static IModelInstanceDataModel SomewhatDeepCloneExceptInventory(IModelInstanceDataModel modelInstance, IDataProvider dataProvider, IChanger changer,
            ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping,
            ref Dictionary<IAnimationDataModel, IAnimatableDataModel> referrers, IContext context)
        {
            ModelInstanceDataModel clonedModelInstance = (ModelInstanceDataModel)modelInstance.Clone(true);
            mapping.Add(modelInstance, clonedModelInstance);

            // iterate through the parts
            foreach (IPartInstanceDataModel partInstance in modelInstance.Parts)
            {
                PartInstanceDataModel clonedPart = (PartInstanceDataModel)partInstance.Clone(true);

                mapping.Add(partInstance, clonedPart);

                clonedPart.Model = clonedModelInstance;

                // Removes the source animations that the clone carried over; the ones from
                // referrers are added next.
                foreach (IAnimationDataModel animationDataModel in partInstance.Animations)
                {
                    clonedPart.RemoveAnimation(animationDataModel);
                }

                // Invert the animationsToReferrals so that we know which animations go with this PartInstance
                foreach (IAnimationDataModel animationDataModel in referrers.Keys)
                {
                    if (partInstance == referrers[animationDataModel])
                    {
                        clonedPart.Animations.Add(animationDataModel);
                    }
                }

                clonedModelInstance.RemovePart(partInstance);
                clonedModelInstance.AddPart(clonedPart);
            }

            // Comb the parts so that we end up with all Parts that have Parents (if there Parent is in the mapping)
            foreach (PartInstanceDataModel partInstanceDataModel in clonedModelInstance.Parts)
            {
                if ((partInstanceDataModel.Parent != null) && (mapping.ContainsKey(partInstanceDataModel.Parent)))
                {
                    partInstanceDataModel.Parent = (IPositionableDataModel)mapping[partInstanceDataModel.Parent];
                }
            }

            return clonedModelInstance;
        }

        /// <summary>
        /// Cloned parts keep their original InventoryPart, Material and Parent references, and the
        /// copy is added to the current model set of the given context.
        /// </summary>
        public override IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext viewContext)
        {
            // convert the base data model into something we can work with
            IModelInstanceDataModel inModel = dataModel as IModelInstanceDataModel;

            if (dataModel is IModelInstanceDataModel == false)
            {
                // only model instances can be duplicated here
                throw new NotSupportedException();
            }

            // get the changer and project currents from our view's context
            IChanger changer = viewContext.Get<IChanger>();
            IProjectCurrents projectCurrents = viewContext.Get<IProjectCurrents>();

            // clone the model instance except for the part instances
            ModelInstanceDataModel clonedModelInstance = (ModelInstanceDataModel)inModel.Clone(true);
            // Parts are cleared and re-added as clones so the copy does not share part instances
            // with the source.
            clonedModelInstance.ClearParts();

            // clone the part instances and add them to the cloned model instance
            foreach (IPartInstanceDataModel partInstance in inModel.Parts)
            {
                IPartInstanceDataModel clonedPartInstance = (IPartInstanceDataModel)partInstance.Clone(true);
                clonedModelInstance.AddPart(clonedPartInstance);
            }

            changer.AddReference(projectCurrents.CurrentModelSet, "Models", clonedModelInstance);

            return clonedModelInstance;

        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // always OK to drop here
            return true;
        }
        
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // - cast the node to an IModelInstanceDataModel
            IModelInstanceDataModel modelInstance = baseDataModel as IModelInstanceDataModel;
            if (modelInstance == null)
            {
                throw new ArgumentException("Not an IModelInstanceDataModel");
            }

            IDataProvider sourceDataProvider = sourceViewContext.Get<IDataProvider>();
            IDataProvider targetDataProvider = targetViewContext.Get<IDataProvider>();
            IChanger targetChanger = targetViewContext.Get<IChanger>();

            // If Source and Target IDataProvider are the same - do nothing...drag and drop action happens on single window.
            if (sourceDataProvider == targetDataProvider)
            {
                return null;
            }
            
            IProjectCurrents targetProjectCurrents = targetViewContext.Get<IProjectCurrents>();

            // clone the model instance
            IDictionary<IBaseDataModel, IBaseDataModel> baseMapping = new Dictionary<IBaseDataModel, IBaseDataModel>();
            // baseMapping is filled by DeepClone with source-to-clone pairs but is not used
            // further here.
            IModelInstanceDataModel clonedModelInstance = modelInstance.DeepClone(true, ref baseMapping);

            //we cannot select the model instances to add as we select a node for this action type, so we're automagically adding the cloned node to the TargetView
            targetChanger.AddReference(targetProjectCurrents.CurrentModelSet, "Models", clonedModelInstance);

            return clonedModelInstance;
        }
    }
}
