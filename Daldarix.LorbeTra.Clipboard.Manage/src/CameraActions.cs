/*
 * Handles clipboard paste and drag-drop for cameras of the current world. Paste clones the camera
 * and swaps each of its animations for a duplicate when that animation belongs to one of the
 * world's animation sets; it drops the animation otherwise. The duplicates are queued per set and
 * added to their sets only after the camera is renamed. The camera itself then goes into the
 * world's "Cameras" through the IChanger. Drop accepts only models from the same document and
 * makes them current.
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
    public class CameraActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes => new[] { typeof(ICameraDataModel) };

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();
            // Unlike backgrounds, cameras carry no texture, so the clone only needs its animations
            // and name handled.
            var cameraClone = (CameraDataModel)dataModel.Clone(true);

            // Each current-world animation set maps to the duplicates that must later be added to
            // it. A camera with two animations, one found in a set S and one found in no set, ends
            // with S mapped to one duplicate and the camera holding that one animation.
            var animationSetToAnimationDataModels = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            var animationSets = targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets;
            foreach (IAnimationSetDataModel animationSetDataModel in animationSets)
            {
                animationSetToAnimationDataModels.Add(animationSetDataModel, new List<IAnimationDataModel>());
            }
            // Snapshotting the animations keeps the loop independent of the Remove/Add calls made
            // on the clone.
            List<IAnimationDataModel> animationDataModels = new List<IAnimationDataModel>(cameraClone.Animations);
            AnimationActions animationActions = new AnimationActions();

            foreach (var animationDataModel in animationDataModels)
            {
                // FirstOrDefault yields null when an animation of the camera is in none of the
                // current world's animation sets; such an animation is not carried over.
                var animationSet = animationSetToAnimationDataModels.Keys.FirstOrDefault((animationSet) =>
                (animationSet.FindByGuid(animationDataModel.Guid) != null));
                // The original animation is detached from the clone whether or not it is carried
                // over.
                cameraClone.RemoveAnimation(animationDataModel);
                if (animationSet == null)
                    continue;
                // AnimationActions.Duplicate produces the copy that replaces the original on the
                // clone.
                var newAnimationDataModel = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);
                cameraClone.AddAnimation(newAnimationDataModel);
                animationSetToAnimationDataModels[animationSet].Add(newAnimationDataModel);
            }

            string name = objectNameManager.CreateName(cameraClone.GetType(), cameraClone.Name);
            cameraClone.Name = name;
            // Only sets that received duplicates produce changes; empty lists add nothing.
            foreach (IAnimationSetDataModel animationSetDataModel in animationSetToAnimationDataModels.Keys)
            {
                foreach (IAnimationDataModel animationDataModel in animationSetToAnimationDataModels[animationSetDataModel])
                {
                    changer.AddReference(animationSetDataModel, "Animations", animationDataModel);
                }
            }
            // Cameras belong to the current world, not the current scene.
            changer.AddReference(targetViewContext.Get<IProjectCurrents>().CurrentWorld, "Cameras", cameraClone);

            return dataModel;
        }

        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.CurrentWorld, "Cameras", newData);
        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Different undo/redo provider instances mark different documents, and such a drop is
            // refused.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                return false;

            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");

            IProjectCurrents targetProjectCurrents = targetViewContext.Get<IProjectCurrents>();

            // Dropping within the document only makes the camera current.
            MakeCurrent(baseDataModel, targetProjectCurrents);

            return baseDataModel;
        }
    }
}
