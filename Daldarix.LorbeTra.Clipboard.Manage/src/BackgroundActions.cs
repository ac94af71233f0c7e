/*
 * Handles clipboard paste and drag-drop for background data models in the current scene. Paste
 * clones the background and resolves its texture against the target project's inventory, adding a
 * texture copy there when no match exists. It then duplicates those animations that belong to one
 * of the current world's animation sets, renames the clone, and attaches the animations and the
 * background through the IChanger. Drop accepts only models that stay within the same document,
 * and then makes the dropped model current.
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
    public class BackgroundActions : NodeActions
    {
        /// <summary>
        /// Only models implementing IBackgroundDataModel are routed to these actions.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes => new[] { typeof(IBackgroundDataModel) };

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IDataProvider targetDataProvider = targetViewContext.Get<IDataProvider>();
            IChanger changer = targetViewContext.Get<IChanger>();

            // The clone is cast to the concrete BackgroundDataModel so that Texture, Name and the
            // animation methods can be set on it directly.
            var backgroundClone = (BackgroundDataModel)dataModel.Clone(true);

            if (backgroundClone.Texture != null)
            {
                // The texture is looked up by Guid in the target project's inventory. Pasting into
                // the project that already holds the texture therefore finds it there.
                var texture = ((IBaseDataModel)targetDataProvider.Project.Inventory).FindByGuid(backgroundClone.Texture.Guid);

                // A hit of the wrong type is treated like a miss, so the clone never points at a
                // non-texture model.
                if (texture != null && texture is IInventoryTextureDataModel)
                {
                    backgroundClone.Texture = (IInventoryTextureDataModel)texture;
                }
                else
                {
                    // With no usable match, a clone of the texture is registered under the
                    // inventory's "Textures" through the changer before the background refers to
                    // it.
                    var textureClone = (IInventoryTextureDataModel)backgroundClone.Texture.Clone(true);
                    changer.AddReference(targetDataProvider.Project.Inventory, "Textures", textureClone);
                    backgroundClone.Texture = textureClone;
                }
            }

            // One empty list is kept per animation set of the current world; it collects the
            // duplicated animations that must later be added to that set.
            var animationSetToAnimationDataModels = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            var animationSets = targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets;
            foreach (IAnimationSetDataModel animationSetDataModel in animationSets)
            {
                animationSetToAnimationDataModels.Add(animationSetDataModel, new List<IAnimationDataModel>());
            }
            // The animations are copied into a separate list first, because the loop removes and
            // adds animations on the clone and must not walk that same collection.
            List<IAnimationDataModel> animationDataModels = new List<IAnimationDataModel>(backgroundClone.Animations);
            AnimationActions animationActions = new AnimationActions();

            foreach (var animationDataModel in animationDataModels)
            {
                // FirstOrDefault yields null if no animation set of the current world contains the
                // animation's Guid; such an animation is not carried over.
                var animationSet = animationSetToAnimationDataModels.Keys.FirstOrDefault((animationSet) =>
                (animationSet.FindByGuid(animationDataModel.Guid) != null));
                // Every original animation is detached from the clone; only duplicates are put
                // back, so the pasted background never shares an animation with the source.
                backgroundClone.RemoveAnimation(animationDataModel);
                if (animationSet == null)
                    continue;
                // The first set that FirstOrDefault meets containing the Guid receives the
                // duplicate.
                var newAnimationDataModel = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);
                backgroundClone.AddAnimation(newAnimationDataModel);
                animationSetToAnimationDataModels[animationSet].Add(newAnimationDataModel);
            }

            string name = objectNameManager.CreateName(backgroundClone.GetType(), backgroundClone.Name);
            backgroundClone.Name = name;
            // Animation-set references are added only after the whole loop, so each change goes
            // through the changer once the duplicates are final.
            foreach (IAnimationSetDataModel animationSetDataModel in animationSetToAnimationDataModels.Keys)
            {
                foreach (IAnimationDataModel animationDataModel in animationSetToAnimationDataModels[animationSetDataModel])
                {
                    changer.AddReference(animationSetDataModel, "Animations", animationDataModel);
                }
            }
            // The clone is placed in the current scene's "Backgrounds"; the caller still receives
            // the model it passed in, not the clone.
            changer.AddReference(targetViewContext.Get<IProjectCurrents>().CurrentScene, "Backgrounds", backgroundClone);

            return dataModel;
        }

        /// <summary>
        /// Used by the base NodeActions flow to attach a new background to the current scene's
        /// "Backgrounds".
        /// </summary>
        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.CurrentScene, "Backgrounds", newData);
        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Comparing the undo/redo providers by reference tells whether source and target views
            // belong to one document; differing providers refuse the drop.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                return false;

            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Repeats the CanDrop check so that a direct call across documents fails with an
            // exception instead of proceeding.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");

            IProjectCurrents targetProjectCurrents = targetViewContext.Get<IProjectCurrents>();

            // A drop within the document moves nothing; it only makes the model current in the
            // target view's currents.
            MakeCurrent(baseDataModel, targetProjectCurrents);

            return baseDataModel;
        }
    }
}
