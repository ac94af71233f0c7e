/*
 * Pastes a copied part instance, with its whole child-joint subtree, into the target view's data
 * layer. Paste resolves the data-layer part and model, clones the part through DoPartClone,
 * renames it, and moves its animations into the current world's animation sets. It then adds the
 * clone to the model's "Parts" and hands the child joints to DoDeepGroupChildrenClone, which
 * repeats the same steps depth-first. The mapping dictionary is shared by every call: each source
 * part is recorded against its clone, so parts already mapped are skipped and children can be
 * re-pointed at their cloned parent.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;
using System;
using Daldarix.Common.DataModel.Currents;
using System.Linq;
using Daldarix.Common.Base.ExtensionMethods;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class PartInstanceActions : NodeActions
    {
        /// <summary>
        /// Only part instances are handled by this action set.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new[] { typeof(IPartInstanceDataModel) };
            }
        }

        /// <summary>
        /// Clones with guids and records the pair in mapping before any references are resolved, so
        /// later lookups in the same paste already see this part; callers check mapping first.
        /// </summary>
        public IPartInstanceDataModel DoPartClone(IPartInstanceDataModel partInstance, IDataProvider dataProvider, IChanger changer, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            var part = (PartInstanceDataModel)((ICloneableWithGuids)partInstance).Clone(true);
            mapping.Add(partInstance, part);
            part.Model = partInstance.Model;

            if (part.InventoryPart != null)
            {
                // Reuses the inventory entry when the project already holds one with this guid and
                // it is an inventory part; otherwise the entry is cloned and registered under
                // "Parts", so the clone never points at an item outside this inventory.
                var sourceinventoryPart = dataProvider.Project.Inventory.FindByGuid(part.InventoryPart.Guid);
                if (sourceinventoryPart != null && sourceinventoryPart is IInventoryPartDataModel)
                {
                    part.InventoryPart = (IInventoryPartDataModel)sourceinventoryPart;
                }
                else
                {
                    var clonedinventoryPart = (IInventoryPartDataModel)((ICloneableWithGuids)part.InventoryPart).Clone(true);
                    changer.AddReference(dataProvider.Project.Inventory, "Parts", clonedinventoryPart);
                    part.InventoryPart = clonedinventoryPart;
                }
            }

            // Same rule as the inventory part, but a missing or wrongly typed material is cloned
            // into "Materials".
            if (part.Material != null)
            {
                var sourcematerial = dataProvider.Project.Inventory.FindByGuid(part.Material.Guid);
                if (sourcematerial != null && sourcematerial is IInventoryMaterialDataModel)
                {
                    part.Material = (IInventoryMaterialDataModel)sourcematerial;
                }
                else
                {
                    var clonedmaterial = (IInventoryMaterialDataModel)((ICloneableWithGuids)part.Material).Clone(true);
                    changer.AddReference(dataProvider.Project.Inventory, "Materials", clonedmaterial);
                    part.Material = clonedmaterial;
                }
            }

            // Re-points the parent only when it was cloned earlier in this paste: if parent A maps
            // to A', the clone's Parent becomes A'; otherwise it keeps the source parent.
            if (part.Parent != null && mapping.ContainsKey(part.Parent))
            {
                part.Parent = (IPositionableDataModel)mapping[part.Parent];
            }

            return part;
        }

        /// <summary>
        /// Walks the children depth-first. For each unmapped child it clones the child, moves its
        /// animations, adds the clone to the model directly below its cloned parent and sets Parent
        /// through the changer, then recurses on the child's own joints. A child already in mapping
        /// is skipped together with its whole subtree.
        /// </summary>
        public void DoDeepGroupChildrenClone(IModelInstanceDataModel dataLayerModel, IPartInstanceDataModel dataLayerclonedParent, List<IPartInstanceDataModel> dataLayerPartChildren, IContext targetViewContext, IDataProvider dataProvider, IChanger changer, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            foreach (var child in dataLayerPartChildren.Iterate())
            {
                if (!mapping.ContainsKey(child))
                {
                    var clonedPart = DoPartClone(child, dataProvider, changer, ref mapping);
                    // One bucket per animation set of the current world; duplicated animations are
                    // collected here and registered with their set only after the loop.
                    Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>> clonedAnimations = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();

                    foreach (var animationSet in targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets)
                    {
                        clonedAnimations.Add(animationSet, new List<IAnimationDataModel>());
                    }

                    // Iterates a copy because the loop removes animations from the clone's own
                    // collection.
                    var oldanims = new List<IAnimationDataModel>(clonedPart.Animations);
                    AnimationActions animationActions = new AnimationActions();
                    foreach (var animationDataModel in oldanims)
                    {
                        // An animation whose guid no animation set in the current world holds is
                        // not carried over.
                        var currentAnimationSet = clonedAnimations.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);
                        ((PartInstanceDataModel)clonedPart).RemoveAnimation(animationDataModel);
                        if (currentAnimationSet == null)
                            continue;
                        // The kept animation is replaced by a duplicate, so the clone never shares
                        // an animation object with the source part.
                        IAnimationDataModel duplicatedAnimationDataModel = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);
                        ((PartInstanceDataModel)clonedPart).AddAnimation(duplicatedAnimationDataModel);
                        clonedAnimations[currentAnimationSet].Add(duplicatedAnimationDataModel);
                    }

                    foreach (var key in clonedAnimations.Keys)
                    {
                        foreach (var value in clonedAnimations[key])
                        {
                            changer.AddReference(key, "Animations", value);
                        }
                    }

                    changer.AddReference(dataLayerModel, "Parts", clonedPart);
                    // Placing the clone below its cloned parent keeps each subtree together in the
                    // "Parts" order.
                    changer.MoveReference(dataLayerModel, "Parts", clonedPart, dataLayerclonedParent, ReorderType.Below);
                    changer.ChangeProperty<IPartInstanceDataModel>(clonedPart, "Parent", dataLayerclonedParent);

                    // Joints are read from the source child, not from the clone.
                    var childrenofChild = child.GetChildJoints().ToList();

                    if (childrenofChild.Count > 0)
                    {
                        DoDeepGroupChildrenClone(dataLayerModel, clonedPart, childrenofChild, targetViewContext, dataProvider, changer, ref mapping);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the input is not a part instance, when no data-layer part is found, or
        /// when that part is already mapped. Pasting parent P and child C together: if P goes
        /// first, C is cloned in P's recursion and a later Paste(C) returns null; if C goes first,
        /// P's recursion skips C.
        /// </summary>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            var dataProvider = targetViewContext.GetService<IDataProvider>();
            var changer = targetViewContext.Get<IChanger>();
            IPartInstanceDataModel returnobject = null;

            var partInstance = dataModel as IPartInstanceDataModel;

            if (partInstance == null)
            {
                return null;
            }

            var dataLayerModel = GetDataLayerModelInstanceFromPartInstance(partInstance, targetViewContext);
            var dataLayerPart = GetDataLayerPartInstance(partInstance, targetViewContext);

            if (dataLayerPart == null || mapping.ContainsKey(dataLayerPart))
            {
                return null;
            }

            returnobject = DoPartClone(dataLayerPart, dataProvider, changer, ref mapping);
            // The name comes from the target context's name manager, built from the clone's type
            // and its copied name.
            string name = targetViewContext.Get<IObjectNameManager>().CreateName(returnobject.GetType(), returnobject.Name);
            ((BaseDataModel)returnobject).Name = name;

            Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>> clonedAnimations = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();

            foreach (var animationSet in targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets)
            {
                clonedAnimations.Add(animationSet, new List<IAnimationDataModel>());
            }

            var oldanims = new List<IAnimationDataModel>(returnobject.Animations);
            AnimationActions animationActions = new AnimationActions();
            foreach (var animationDataModel in oldanims)
            {
                // Same rule as in the recursive copy: an animation found in none of the current
                // world's animation sets is not carried over.
                var currentAnimationSet = clonedAnimations.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);
                ((PartInstanceDataModel)returnobject).RemoveAnimation(animationDataModel);
                if (currentAnimationSet == null)
                    continue;
                IAnimationDataModel duplicatedAnimationDataModel = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);
                ((PartInstanceDataModel)returnobject).AddAnimation(duplicatedAnimationDataModel);
                clonedAnimations[currentAnimationSet].Add(duplicatedAnimationDataModel);
            }

            foreach (var key in clonedAnimations.Keys)
            {
                foreach (var value in clonedAnimations[key])
                {
                    changer.AddReference(key, "Animations", value);
                }
            }

            // Must add to the parent's part collection or bad things will happen
            changer.AddReference(dataLayerModel, "Parts", returnobject);

            // Unlike its children, the top-level clone is not moved or re-parented through the
            // changer; only its subtree is.
            var childrenofChild = dataLayerPart.GetChildJoints().ToList();

            if (childrenofChild.Count > 0)
            {
                DoDeepGroupChildrenClone(dataLayerModel, returnobject, childrenofChild, targetViewContext, dataProvider, changer, ref mapping);
            }

            return returnobject;
        }
    }
}
