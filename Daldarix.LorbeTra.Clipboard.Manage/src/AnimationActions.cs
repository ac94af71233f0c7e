using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Animation.AnimationCore.Posers;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class AnimationActions: NodeActions
    {
        public override IEnumerable<Type> SupportedTypes => new [] {typeof(IAnimationDataModel), typeof(IAnimationKeyframeDataModel)};

        /// <summary>
        /// Clones an animation into the current animation set. The mapping parameter is left unused
        /// here.
        /// </summary>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();

            var currentAnimationSet = targetViewContext.Get<IProjectCurrents>().CurrentAnimationSet;

            if (dataModel is IAnimationDataModel)
            {
                var cloneData = (IAnimationDataModel) dataModel.Clone(true);
                // Registers the clone as a reference under the set's "Animations" property through
                // the changer.
                changer.AddReference(currentAnimationSet, "Animations", cloneData);
            }
            else if (dataModel is IAnimationKeyframeDataModel)
            {
                throw new NotImplementedException("Pasting Animation Keyframes not yet implemented");
            }

            // Returns the original model rather than the clone that was added. Any other type
            // falls through and is returned without being pasted.
            return dataModel;
        }

        /// <summary>
        /// Creates duplicate animations for Duplicate action, when in main menu.
        /// Copies keyframes, ensures animations are bounded.
        /// Works recursively with GroupedAnimationsDms and Camera Sequence Animations.
        /// </summary>
        /// <param name="dataModel">Animation to be cloned</param>
        /// <param name="context">not used</param>
        /// <returns>Duplicated animation</returns>
        public override IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext context)
        {
            // After the deep clone, keyframes are cloned again one by one so the duplicate does
            // not share keyframe instances with the source.
            var data = (IBaseDataModel)dataModel.Clone(true);

            if (data is KeyframedAnimationDataModel)
            {
                var kad = (KeyframedAnimationDataModel)data;
                // Iterates over a snapshot list, because the loop removes and re-adds keyframes in
                // the collection it reads from.
                foreach (IAnimationKeyframeDataModel keyframeData in new List<IAnimationKeyframeDataModel>(kad.AnimationKeyframes))
                {
                    // The old keyframe is removed first and its clone added after it, so the
                    // keyframe count stays the same.
                    kad.RemoveAnimationKeyframe(keyframeData);
                    var newKeyframeData = (IAnimationKeyframeDataModel) keyframeData.Clone(true);
                    kad.AddAnimationKeyframe(newKeyframeData);
                }
            }

            // Camera sequences keep their switch keyframes in a separate collection, so they need
            // their own re-cloning pass.
            var cameraSequence = data as ICameraSequenceAnimationDataModel;
            if (cameraSequence != null)
            {
                foreach (ICameraSwitchKeyframeDm cameraSwitchKeyframeDM in new List<ICameraSwitchKeyframeDm>(cameraSequence.Keyframes))
                {
                    cameraSequence.Keyframes.Remove(cameraSwitchKeyframeDM);
                    var clone = (ICameraSwitchKeyframeDm) (cameraSwitchKeyframeDM.Clone(true));
                    cameraSequence.Keyframes.Add(clone);
                }
            }
            // Clears Parent through reflection. First throws when the runtime type has no public
            // property named "Parent".
            data.GetType().GetProperties().First(prop => prop.Name.Equals("Parent")).GetSetMethod().Invoke(data, new object[] {null});

            return data;
        }
        
        /// <summary>
        /// Called from Drop to copy an animation and drop on a referrer who is not structually related.
        /// called by context menu, and StructureModificationsService
        /// </summary>
        /// <param name="dataModel">animation dataModel</param>
        /// <param name="dataProvider"></param>
        /// <param name="referrerMapping">Mapping from clone to it's referrer, used to find the transforms and attach them.</param>
        /// <param name="referrerFilter">filter used when the animation will only work on referrers of a certain type.</param>
        /// <returns></returns>
        public IAnimationDataModel Duplicate(IAnimationDataModel dataModel, IDataProvider dataProvider,
            ref Dictionary<IAnimationDataModel, IAnimatableDataModel> referrerMapping,
            Predicate<IAnimatableDataModel> referrerFilter = null)
        {
            
            // Overload used for drops. It also records which animatable owned each duplicated
            // animation, so transforms can be attached later.
            var duplicate = (IAnimationDataModel)dataModel.Clone(true);

            // The owner is the first animatable in the project whose Animations contain this
            // model. With no owner, no mapping entry is added.
            var referrer = dataProvider.Project.Traverse().OfType<IAnimatableDataModel>().FirstOrDefault(x => x.Animations.Contains(dataModel));
            if (referrer != null)
            {
                // A failing filter returns null, so no duplicate is produced. Callers must check
                // for null.
                if (referrerFilter != null && !referrerFilter(referrer))
                    return null;        // can not drop it because our referrer filter does not pass

                // Add throws if the same duplicate is already a key, so each duplicate is mapped
                // only once.
                referrerMapping.Add(duplicate, referrer);
            }
            #region clone keyframes of animation
            if (duplicate is KeyframedAnimationDataModel)
            {
                var kad = (KeyframedAnimationDataModel)duplicate;
                foreach (IAnimationKeyframeDataModel keyframeData in new List<IAnimationKeyframeDataModel>(kad.AnimationKeyframes))
                {
                    kad.RemoveAnimationKeyframe(keyframeData);
                    var newKeyframeData = (IAnimationKeyframeDataModel)keyframeData.Clone(true);
                    kad.AddAnimationKeyframe(newKeyframeData);
                }
            }
            #endregion

            // A grouped animation's children are replaced by recursive duplicates, and each one
            // gets its own referrer mapping.
            var ga = duplicate as IGroupedAnimationDm;
            if (ga != null)
            {
                // duplicate animations inside this grouped animation
                foreach (var childAnimation in new List<IAnimationDataModel>(ga.Animations))
                {
                    // clone child animation
                    ga.Animations.Remove(childAnimation);
                    // A child rejected by the filter returns null and is only removed, so the
                    // group can come back with fewer children than it had.
                    var newChildAnimation = Duplicate(childAnimation, dataProvider, ref referrerMapping, referrerFilter);
                    if (newChildAnimation != null)
                    {
                        // The child's Parent is set to the new group so it no longer points at the
                        // group that was cloned.
                        newChildAnimation.GetType().GetProperties().First(prop => prop.Name.Equals("Parent")).GetSetMethod().Invoke(newChildAnimation, new object[] { ga });
                        ga.Animations.Add(newChildAnimation);
                    }
                }

                // The grouped animation's own keyframes are re-cloned the same way, again over a
                // snapshot list.
                foreach (var keyframe in new List<IAnimationKeyframeDataModel>(ga.Keyframes))
                {
                    ga.Keyframes.Remove(keyframe);
                    var newKeyframe = (IAnimationKeyframeDataModel)keyframe.Clone(true);
                    ga.Keyframes.Add(newKeyframe);
                }
            }

            // Camera sequence switch keyframes are re-cloned here, as in the menu Duplicate.
            var cameraSequence = duplicate as ICameraSequenceAnimationDataModel;
            if (cameraSequence != null)
            {
                foreach (var keyframeData in new List<ICameraSwitchKeyframeDm>(cameraSequence.Keyframes))
                {
                    cameraSequence.Keyframes.Remove(keyframeData);
                    var newKeyframeData = (ICameraSwitchKeyframeDm)keyframeData.Clone(true);
                    cameraSequence.Keyframes.Add(newKeyframeData);
                }
            }

            return duplicate;
        }

        /// <summary>
        /// Called from drop to calculate the relative positions of animatables in a structuraly disjoint drop.
        /// Locus animations are the only animations supported.
        /// </summary>
        /// <param name="dataModel">Animation that will be copied and moved in 3d space</param>
        /// <param name="viewContext"></param>
        /// <param name="sourceAnimatableDataModel">The animatable owning the animation being copied to the animatable receiving the data via drop.</param>
        /// <param name="targetAnimatableDataModel"> The animatable the animation is being copied to, having relative motions allraedy computed.</param>
        /// <returns> A new animation data model what is the same as the one orginaly supplied, except the motion has been computed.</returns>
        public IBaseDataModel ComputeDuplicateAnimationOnDropByRelativePoses(IBaseDataModel dataModel, IContext viewContext, IAnimatableDataModel sourceAnimatableDataModel, IAnimatableDataModel targetAnimatableDataModel)
        {
            // Moves each keyframe's pose by the offset between the two animatables. Only keyframed
            // animations have their keyframes rebuilt.
            var dataProvider = viewContext.Get<IAnimationDataProvider>();

            // The target position is read from the mapped animation model, while the source
            // position comes from the document model.
            var targetPos = dataProvider.GetMappedDataModelDocumentToAnimation<IPositionableDataModel>((IPositionableDataModel)targetAnimatableDataModel).Position;
            var sourcePos = ((IPositionableDataModel)sourceAnimatableDataModel).Position;
            var origPos = Matrix34.Identity;
            var posePos = Matrix34.Identity;
            var diff = Matrix34.Identity;
            // Only components a to d are offset, and the rest stay at identity. For example, if a
            // is 5 on the target and 2 on the source, the offset is 3.
            diff.a = targetPos.a - sourcePos.a;
            diff.b = targetPos.b - sourcePos.b;
            diff.c = targetPos.c - sourcePos.c;
            diff.d = targetPos.d - sourcePos.d;

            var dupAnimDM = (IBaseDataModel)dataModel.Clone(true);

            var kfad = dupAnimDM as KeyframedAnimationDataModel;

            if (kfad != null)
            {
                var kfs = new List<IAnimationKeyframeDataModel>(kfad.AnimationKeyframes);
                // The mapped source animatable is used to read each keyframe's pose from its
                // channel data.
                var anim = dataProvider.GetMappedDataModelDocumentToAnimation<IAnimatableDataModel>(sourceAnimatableDataModel);
                foreach (var kf in kfs)
                {
                    kfad.RemoveAnimationKeyframe(kf);
                    // posePos receives the keyframe's pose, and origPos is overwritten on every
                    // pass and never read.
                    ChannelSetApplicator.GetChannelSetPositionData(anim, kf.ChannelData, out posePos, out origPos);
                    // Each new keyframe keeps the old time but gets a fresh channel set. Its data
                    // is written from the target's pose, not copied from the old keyframe.
                    var newKf = new AnimationKeyframeDataModel();
                    var newChannelSet = new AnimationKeyframeChannelSet();
                    newKf.Time = kf.Time;
                    newKf.ChannelData = newChannelSet;
                    var newPosePos = Matrix34.Identity;
                    // Shifts the pose by the offset, so a source pose of 7 in a, with an offset of
                    // 3, becomes 10 on the target.
                    newPosePos.a = posePos.a + diff.a;
                    newPosePos.b = posePos.b + diff.b;
                    newPosePos.c = posePos.c + diff.c;
                    newPosePos.d = posePos.d + diff.d;
                    // The mapped target's Position is overwritten with each shifted pose and keeps
                    // the last keyframe's value after the loop.
                    var targetAnim = dataProvider.GetMappedDataModelDocumentToAnimation<IAnimatableDataModel>(targetAnimatableDataModel);
                    ((PositionableDataModel)targetAnim).Position = newPosePos;
                    // Writes the target's current state into the new keyframe, so this must run
                    // after Position is set.
                    ChannelSetApplicator.ApplyDataModelToChannelSet(targetAnim, newKf.ChannelData);
                    kfad.AddAnimationKeyframe(newKf);
                }
            }
            // The duplicate is detached from its parent, as in Duplicate. This throws if the type
            // has no "Parent" property.
            dupAnimDM.GetType().GetProperties().First(prop => prop.Name.Equals("Parent")).GetSetMethod().Invoke(dupAnimDM, new object[] { null });

            return dupAnimDM;
        }
    }
}
