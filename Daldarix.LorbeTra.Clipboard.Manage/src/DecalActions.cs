/*
 * Handles clipboard paste for decals of the current model set. Paste needs a current model set,
 * and it needs the decal's Guid to still be found in one of the current world's model sets;
 * otherwise it returns null. It shallow-clones that found decal through the shared mapping and
 * reuses a matching inventory texture when one exists. It then gives the clone a name and a sort
 * index at the end of the model set. Animations are handled as for backgrounds and cameras, before
 * the decal is added under "Decals". Drop is not supported here and returns null.
 */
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
    public class DecalActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes => new[] { typeof(IDecalDataModel) };

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            var targetDataProvider = targetViewContext.GetService<IDataProvider>();
            var currentModelSet = targetViewContext.Get<IProjectCurrents>().CurrentModelSet;
            // Without a current model set there is nowhere to put the decal, so paste yields null
            // before anything is changed.
            if (currentModelSet == null)
                return null;

            IChanger changer = targetViewContext.Get<IChanger>();

            IDecalDataModel decalDataModel = null;
            // The decal is re-fetched by Guid from the current world's model sets; the loop stops
            // at the first model set holding it.
            foreach (IModelSetDataModel modelSetDataModel in targetViewContext.Get<IProjectCurrents>().CurrentWorld.ModelSets)
            {
                decalDataModel = ((IBaseDataModel)modelSetDataModel).FindByGuid(dataModel.Guid) as IDecalDataModel;
                if (decalDataModel != null)
                    break;
            }
            // A decal absent from every model set of the current world cannot be pasted, and the
            // caller gets null.
            if (decalDataModel == null)
                return null;

            // ShallowClone takes the ref mapping, so the source-to-copy pairs built during this
            // paste can be shared with the caller.
            var decalClone = (DecalDataModel)decalDataModel.ShallowClone(true, ref mapping);

            if (decalClone.Texture != null)
            {
                // Unlike the background paths, a missing texture is not copied into the inventory;
                // the clone keeps the texture reference it was cloned with.
                var texture = ((IBaseDataModel)targetDataProvider.Project.Inventory).FindByGuid(decalClone.Texture.Guid);

                if (texture != null)
                {
                    var inventoryTextureDataModel = texture as IInventoryTextureDataModel;
                    if (inventoryTextureDataModel != null)
                    {
                        decalClone.Texture = inventoryTextureDataModel;
                    }
                }
            }

            string name = objectNameManager.CreateName(decalClone.GetType(), decalClone.Name);
            // The index equals the current decal count, placing the clone after the existing
            // decals: with 3 decals it gets SortIndex 3.
            decalClone.SortIndex = currentModelSet.Decals.Count();
            decalClone.Name = name;

            // Maps each current-world animation set to the duplicates that will be added to it.
            var animationSetToAnimationDataModels = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            var animationSets = targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets;
            foreach (IAnimationSetDataModel animationSetDataModel in animationSets)
            {
                animationSetToAnimationDataModels.Add(animationSetDataModel, new List<IAnimationDataModel>());
            }
            // Copied first because the loop below removes and adds animations on the clone.
            List<IAnimationDataModel> animationDataModels = new List<IAnimationDataModel>(decalClone.Animations);
            AnimationActions animationActions = new AnimationActions();

            foreach (IAnimationDataModel animationDataModel in animationDataModels)
            {
                // An animation of the decal that is in no animation set of the current world is
                // not carried over.
                var animationSet = animationSetToAnimationDataModels.Keys.FirstOrDefault((animationSet) =>
                (animationSet.FindByGuid(animationDataModel.Guid) != null));
                // Each original animation is removed from the clone; it is replaced only if it was
                // found in a set.
                decalClone.RemoveAnimation(animationDataModel);
                if (animationSet == null)
                    continue;
                var newAnimationDataModel = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);
                decalClone.AddAnimation(newAnimationDataModel);
                animationSetToAnimationDataModels[animationSet].Add(newAnimationDataModel);
            }

            // Set references are added only once every duplicate exists.
            foreach (IAnimationSetDataModel animationSetDataModel in animationSetToAnimationDataModels.Keys)
            {
                foreach (IAnimationDataModel animationDataModel in animationSetToAnimationDataModels[animationSetDataModel])
                {
                    changer.AddReference(animationSetDataModel, "Animations", animationDataModel);
                }
            }

            // The decal is attached last, to the model set checked at the start.
            changer.AddReference(currentModelSet, "Decals", decalClone);
            // Unlike the other paste actions shown, this one returns the attached clone.
            return decalClone;
        }

        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            // Used by the base NodeActions flow to attach new decals to the current model set's
            // "Decals".
            changer.AddReference(currents.CurrentModelSet, "Decals", newData);
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Dropping a decal yields null and changes nothing.
            return null;
        }
    }
}
