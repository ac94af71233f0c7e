/*
 * Computes local and world transform matrices of scene objects at a given time, and picks the path
 * by the object's interface type: part instance, camera, aimable, plain positionable, animation
 * keyframe or decal. World matrices are built recursively by combining each local matrix with its
 * parent's world matrix, always written child-first as local * parentWorld. Local positions and
 * aim targets come from the poser of the object's last current animation when that animation is
 * active and the pose succeeds. Otherwise they come from the stored Position or Target.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Project.Base;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Math = System.Math;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.DataModel.TransformHierarchy
{
    public class AnimatedWorldTransformCalculator
    {
        #region Public Members

        /// <summary>
        /// The document context is searched again on every timed lookup for its first view context,
        /// whose project currents decide which animations count as current.
        /// </summary>
        public AnimatedWorldTransformCalculator(IDocumentBaseContext documentContext, IAnimationPoserManager animationPoserManager, IAnimationDataProvider animationDataProvider)
        {
            this.animationPoserManager = animationPoserManager;
            this.animationDataProvider = animationDataProvider;
            _documentContext = documentContext;
        }

        /// <summary>
        /// Returns the local matrix for a positionable.
        /// </summary>
        /// <param name="positionable">The positionable.</param>
        /// <param name="time">The time.</param>
        /// <returns>The local matrix.</returns>
        public Matrix34 GetLocalMatrix(IWorldPositionableDataModel positionable, float time)
        {
            // An active aimable derives its local matrix from its world matrix, with the parent transform removed.
            if (positionable is IAimableDataModel
                && (positionable as IAimableDataModel).IsAimable)
            {
                // An aimable's stored local position does not include its aim, so the local matrix
                // is recovered from the full aimed world matrix instead.
                return GetLocalMatrixFromWorldDerivative(positionable, time);
            }

            var timedLocalMatrix = GetTimedLocalPosition(positionable, time);

            // Multiply the local matrix of the owner by the world offset if it
            // doesn't have a parent.
            if (positionable is IPartInstanceDataModel
                && ((IPartInstanceDataModel)positionable).Parent == null
                && ((IPartInstanceDataModel)positionable).Model != null)
            {
                // A root part instance is post-multiplied by its model's MeshOffset.
                // GetJointWorldMatrix builds that joint's world matrix as local * MeshOffset *
                // modelWorld, so this local times the model's world gives the same result.
                timedLocalMatrix *= ((IPartInstanceDataModel)positionable).Model.MeshOffset;
            }

            return timedLocalMatrix;
        }

        /// <summary>
        /// Returns the local matrix for a positionable derived from the world matrix.
        /// </summary>
        /// <param name="positionable">The positionable.</param>
        /// <param name="time">The time.</param>
        /// <returns>The local matrix.</returns>
        private Matrix34 GetLocalMatrixFromWorldDerivative(IWorldPositionableDataModel positionable, float time)
        {
            var worldMatrix = GetWorldMatrix(positionable, time);

            // The parent is the positionable's Parent, or, for a part instance without one, its
            // Model. If neither applies, this stays null, GetWorldMatrix returns Identity for it,
            // and the local matrix equals the world matrix.
            IPositionableDataModel parentDataModel = null;

            if (positionable is IPositionableDataModel)
            {
                parentDataModel = (positionable as IPositionableDataModel).Parent;
            }

            if (positionable is IPartInstanceDataModel && parentDataModel == null)
            {
                parentDataModel = (positionable as IPartInstanceDataModel).Model;
            }

            var parentWorldMatrix = GetWorldMatrix(parentDataModel, time);

            var parentWorldMatrixInv = parentWorldMatrix.Invert();

            // Because world = local * parentWorld, multiplying on the right by the parent's
            // inverse gives back the local matrix. For example, local T under parent P gives (T *
            // P) * P⁻¹ = T.
            var localMatrix = worldMatrix * parentWorldMatrixInv;

            return localMatrix;
        }

        /// <summary>
        /// Returns the world transform for the given positionable.
        /// </summary>
        /// <param name="positionable">The positionable.</param>
        /// <param name="time">The time.</param>
        /// <returns>The world transform.</returns>
        public Matrix34 GetWorldMatrix(IWorldPositionableDataModel positionable, float time)
        {
            // The order of the branches decides the path for an object that implements several
            // interfaces: part instance first, then camera, then aimable, then positionable,
            // keyframe and decal. Null or any other type yields Identity.
            if (positionable is IPartInstanceDataModel)
            {
                return GetJointWorldMatrix((IPartInstanceDataModel)positionable, time);
            }
            else if (positionable is ICameraDataModel)
            {
                var camera = (ICameraDataModel)positionable;

                Matrix34 result;

                if (camera.IsAimable)
                {
                    result = GetAimableWorldMatrix(camera, time);
                }
                else
                {
                    result = GetBasicPositionableWorldMatrix(camera, time);
                }

                // AdditionalOffset is added to the d component after aiming and parenting, so
                // neither of them changes it.
                result.d += camera.AdditionalOffset;
                return result;
            }
            else if (positionable is IAimableDataModel)
            {
                var aimable = (IAimableDataModel)positionable;

                if (aimable.IsAimable)
                {
                    return GetAimableWorldMatrix(aimable, time);
                }
                else
                {
                    // There is no return here, so a non-aimable aimable goes on to the plain
                    // positionable branch below.
                    Log.Debug("Aimable is not aimable: {0}", aimable);
                }
            }

            if (positionable is IPositionableDataModel)
            {
                return GetBasicPositionableWorldMatrix((IPositionableDataModel)positionable, time);
            }
            else if (positionable is IAnimationKeyframeDataModel)
            {
                return GetKeyframeWorldMatrix((IAnimationKeyframeDataModel)positionable, time);
            }
            else if (positionable is IDecalDataModel)
            {
                return GetDecalWorldMatrix((IDecalDataModel)positionable, time);
            }

            return Matrix34.Identity;
        }

        private Matrix34 GetDecalWorldMatrix(IDecalDataModel positionable, float time)
        {
            // An attached decal that has a part is combined with the part's world matrix at this
            // time. A detached decal, or one without a part, returns its projection unchanged.
            if (!positionable.DetachedDecal && positionable.Part != null)
            {
                // The local space projecion matrix is currently an absolute
                // world space matrix.  Set it to be attached to the part.
                return positionable.LocalSpaceProjection * GetWorldMatrix(positionable.Part, time);
            }
            return positionable.LocalSpaceProjection;
        }

        private Matrix34 GetKeyframeWorldMatrix(IAnimationKeyframeDataModel keyframe, float time)
        {
            // Keyframe matrices are read from channel data and ignore time. Without a Position
            // channel the result is Identity, even if a Target channel exists.
            if (!keyframe.ChannelData.HasMatrixData("Position"))
            {
                return Matrix34.Identity;
            }

            if (keyframe.ChannelData.HasMatrixData("Target"))
            {
                var targetMatrix = keyframe.ChannelData.GetMatrix34("Target", Matrix34.Identity);
                var cameraLookAt = keyframe.ChannelData.GetMatrix34("Position", Matrix34.Identity);
                return cameraLookAt.ResolveAimedMatrix(targetMatrix);
            }
            
            return keyframe.ChannelData.GetMatrix34("Position", Matrix34.Identity);
        }

        private Matrix34 GetBasicPositionableWorldMatrix(IPositionableDataModel positionable, float time)
        {
            var localMatrix = GetTimedLocalPosition(positionable, time);

            // A root positionable's world matrix is simply its local matrix.
            if (positionable.Parent == null)
                return localMatrix;

            var parentWorldMatrix = GetWorldMatrix(positionable.Parent, time);

            // CompleteTransform and MateTo both apply the full parent world matrix.
            // TranslationOnly keeps the local matrix and only adds the parent's d component. Any
            // other hierarchy type returns Identity and drops the local matrix as well.
            var matrixType = positionable.ParentTransformType;

            if (matrixType == PositionableHierarchyType.CompleteTransform
                || matrixType == PositionableHierarchyType.MateTo)
            {
                return localMatrix * parentWorldMatrix;
            }
            else if (matrixType == PositionableHierarchyType.TranslationOnly)
            {
                var matrix = localMatrix;
                matrix.d += parentWorldMatrix.d;
                return matrix;
            }
            return Matrix34.Identity;
        }

        private Matrix34 GetAimableWorldMatrix(IAimableDataModel aimable, float time)
        {
            // GetWorldMatrix calls this only for aimables, so a non-aimable reaching here takes
            // its plain positionable or joint path there and does not loop back.
            if (!aimable.IsAimable)
            {
                return GetWorldMatrix(aimable, time);
            }

            // The aim is resolved in world space: the unaimed world matrix from the parent chain
            // is turned toward the world-space target.
            var basicWorldPos = GetBasicPositionableWorldMatrix(aimable, time);
            var lookAtMatrix = GetAimTargetMatrix(aimable, time);

            return basicWorldPos.ResolveAimedMatrix(lookAtMatrix);
        }

        private Matrix34 GetJointWorldMatrix(IPartInstanceDataModel joint, float time)
        {
            // A parented joint gets its parent chain through GetBasicPositionableWorldMatrix. Only
            // a root joint with a Model has MeshOffset * modelWorld appended, so local L gives L *
            // MeshOffset * modelWorld.
            var worldMatrix = GetBasicPositionableWorldMatrix(joint, time);

            if (joint.Parent != null)
            {
                return worldMatrix;
            }
            if (joint.Model == null)
            {
                return worldMatrix;
            }
            var modelMatrix = joint.Model.MeshOffset * GetWorldMatrix(joint.Model, time);

            return worldMatrix * modelMatrix;
        }

        /// <summary>
        /// Returns a world-space aim target. For an aimable, its timed local target is combined
        /// with the world matrix of AimParentTransform, and without one the local target is used as
        /// the world target. Types other than keyframes and aimables give Identity.
        /// </summary>
        public Matrix34 GetAimTargetMatrix(IWorldAimableDataModel worldAimable, float time)
        {
            if (worldAimable is IAnimationKeyframeDataModel)
            {
                // keyframes are weird, static aimables. They have position pulled from
                // the channel data, and the target matrix must be set vs their parent
                // as if they were a regular aimable.
                return ((IAnimationKeyframeDataModel) worldAimable).ChannelData.GetMatrix34(
                    "Target", Matrix34.Identity);
            }

            if (worldAimable is IAimableDataModel)
            {
                var aimable = (IAimableDataModel)worldAimable;

                var localTarget = GetTimedLocalTarget(aimable, time);

                if (aimable.AimParentTransform == null)
                {
                    return localTarget;
                }

                var targetParentWorldTransform = GetWorldMatrix(aimable.AimParentTransform, time);

                return localTarget * targetParentWorldTransform;
            }
            return Matrix34.Identity;
        }

        /// <summary>
        /// The project currents come from the first IViewBaseContext under the document context, or
        /// are null if there is none. Only the last current animation is used, and only while it is
        /// Active. A failed or missing pose falls back to the stored Position, read through
        /// GetMappedDataModelDocumentToAnimation, the opposite mapping, or from the model itself
        /// when that mapping returns null.
        /// </summary>
        private Matrix34 GetTimedLocalPosition(IBaseDataModel baseDataModel, float time)
        {
            IPoser poser = null;
            if (baseDataModel is IAnimatableDataModel)
            {
                var projectCurrents = _documentContext
                    .FindAllDescendentsInclusive<IViewBaseContext>()
                    .FirstOrDefault()?.Get<IProjectCurrents>();
                var animatable = (IAnimatableDataModel)(animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel);
                var animation = animatable.GetCurrentAnimations(projectCurrents).LastOrDefault();
                if (animation != null && animation.Active)
                {
                    poser = animationPoserManager.GetPoserForAnimation(animation);
                }
            }

            if (poser != null)
            {
                var interpolationValues = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel;
                
                var success = poser.GetPositionAtTime(interpolationValues, time, out var translation, out var target);
                if (success)
                {
                    return translation;
                }
            }

            if (baseDataModel is IPositionableDataModel storedPosition)
            {
                var position = animationDataProvider.GetMappedDataModelDocumentToAnimation(storedPosition) ?? storedPosition;
                return position.Position;
            }

            return Matrix34.Identity;
        }

        /// <summary>
        /// Follows the same steps as GetTimedLocalPosition, but it returns the poser's target
        /// output and falls back to the aimable's stored Target. Anything that is not an aimable
        /// gives Identity.
        /// </summary>
        private Matrix34 GetTimedLocalTarget(IBaseDataModel baseDataModel, float time)
        {
            IPoser poser = null;
            if (baseDataModel is IAnimatableDataModel)
            {
                var projectCurrents = _documentContext
                    .FindAllDescendentsInclusive<IViewBaseContext>()
                    .FirstOrDefault()?.Get<IProjectCurrents>();
                var animatable = (IAnimatableDataModel)(animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel);
                var animation = animatable.GetCurrentAnimations(projectCurrents).LastOrDefault();
                if (animation != null && animation.Active)
                {
                    poser = animationPoserManager.GetPoserForAnimation(animation);
                }
            }

            if (poser != null)
            {
                var interpolationValues = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel;

                var success = poser.GetPositionAtTime(interpolationValues, time, out var translation, out var target);
                if (success)
                {
                    return target;
                }
            }

            if (baseDataModel is IAimableDataModel storedAim)
            {
                var aim = animationDataProvider.GetMappedDataModelDocumentToAnimation(storedAim) ?? storedAim;
                return aim.Target;
            }

            return Matrix34.Identity;
        }

        #endregion

        #region Member Data

        /// <summary>
        /// All three are assigned only in the constructor.
        /// </summary>
        private IAnimationPoserManager animationPoserManager;
        private IAnimationDataProvider animationDataProvider;
        private IDocumentBaseContext _documentContext;


        #endregion
    }
}
