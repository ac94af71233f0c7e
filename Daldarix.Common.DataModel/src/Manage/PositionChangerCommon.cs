/*
 * Turns a requested world-space matrix into the local value each kind of model stores, and writes
 * it through the injected changer. ChangeWorldPosition dispatches on the runtime type in a fixed
 * order, and each helper removes the transform the stored value is relative to: a parent, an aim
 * target or a decal's part. ChangeAimTargetPosition does the same for aim targets.
 * ChangePivotPoint moves the pivot, then rewrites the mesh offset and child positions so that the
 * mesh and children appear unmoved. Keyframe channel sets are cloned, edited and passed to the
 * changer as a new value.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Manage
{
    public class PositionChangerCommon
    {
        private readonly IDataProvider dataProvider;
        private readonly IChanger changer;

        /// <summary>
        /// Protected, so only derived classes can create instances; both dependencies are stored
        /// unchecked.
        /// </summary>
        protected PositionChangerCommon(IChanger changer, IDataProvider dataProvider)
        {
            this.changer = changer;
            this.dataProvider = dataProvider;
        }

        public void ChangeWorldPosition(IWorldPositionableDataModel positionable, Matrix34 worldMatrix)
        {
            //compensate for the offset applied to this transform
            if (positionable is ICameraDataModel cameraDataModel)
            {
                // The camera's additional offset is taken off the translation before dispatch, so
                // every branch below sees the matrix without it.
                worldMatrix.d -= cameraDataModel.AdditionalOffset;
            }

            // Order matters: part instances and aimables are also IPositionableDataModel, so
            // checking the plain positionable case first would skip joint handling and aim
            // resolution. A type matching no branch is left unchanged.
            if (positionable is IPartInstanceDataModel partInstanceDataModel)
            {
                ChangeJointWorldPosition(partInstanceDataModel, worldMatrix);
                return;
            }


            if (positionable is IAimableDataModel aimableDataModel)
            {
                ChangeAimableWorldPosition(aimableDataModel, worldMatrix);
                return;
            }


            if (positionable is IPositionableDataModel basicPositionable)
            {
                ChangeBasicWorldPosition(basicPositionable, worldMatrix);
                return;
            }

            if (positionable is IAnimationKeyframeDataModel keyframeDataModel)
            {
                ChangeKeyframePosition(keyframeDataModel, worldMatrix);
                return;
            }


            if (positionable is IDecalDataModel decalDataModel)
            {
                ChangeDecalPosition(decalDataModel, worldMatrix);
                return;
            }
        }

        private void ChangeKeyframePosition(IAnimationKeyframeDataModel keyframe, Matrix34 worldMatrix)
        {
            // Without a Target channel, the keyframe stores the world matrix as its Position
            // unchanged.
            if (!keyframe.ChannelData.HasMatrixData("Target"))
            {
                var channels = keyframe.ChannelData.Clone() as IAnimationKeyframeChannelSet;
                channels.SetMatrix34("Position", worldMatrix);
                changer.ChangeProperty(keyframe, nameof(IAnimationKeyframeDataModel.ChannelData), channels);
                return;
            }


            var lookAtMatrix = keyframe.GetAimTargetMatrix();
            // With a Target channel, the rotation is re-resolved to face the keyframe's aim target
            // before it is stored.
            var finalMatrix = worldMatrix.ResolveAimedMatrix(lookAtMatrix);

            var channelsWithLookAt = keyframe.ChannelData.Clone() as IAnimationKeyframeChannelSet;
            channelsWithLookAt.SetMatrix34("Position", finalMatrix);

            changer.ChangeProperty(keyframe, nameof(IAnimationKeyframeDataModel.ChannelData), channelsWithLookAt);
        }


        private void ChangeBasicWorldPosition(IPositionableDataModel positionable, Matrix34 worldMatrix)
        {
            //check if this is a root positionable
            if (positionable.Parent == null && positionable is not IPartInstanceDataModel)
            {
                changer.ChangeProperty(positionable, nameof(IPositionableDataModel.Position), worldMatrix);
            }
            else
            {
                var parentWorldMatrix = positionable.GetParentWorldMatrix();

                if (positionable.ParentTransformType == PositionableHierarchyType.CompleteTransform ||
                    positionable.ParentTransformType == PositionableHierarchyType.MateTo)
                {
                    // Multiplying by the inverse parent world matrix removes the parent's full
                    // transform, giving a value local to the parent.
                    changer.ChangeProperty(positionable, nameof(IPositionableDataModel.Position), worldMatrix * parentWorldMatrix.Invert());
                }
                else
                {
                    //remove the parent translation from the world matrix
                    var worldMatrixWithoutScale = worldMatrix;
                    // Other hierarchy types inherit only translation, so only the parent's offset
                    // is removed. For example, world d (5,0,0) with parent d (2,0,0) is stored as
                    // (3,0,0), with rotation and scale kept in world terms.
                    worldMatrixWithoutScale.d -= parentWorldMatrix.d;

                    changer.ChangeProperty(positionable, nameof(IPositionableDataModel.Position), worldMatrixWithoutScale);
                }
            }
        }

        private void ChangeDecalPosition(IDecalDataModel decalDataModel, Matrix34 worldMatrix)
        {

            // A detached decal, or one with no part, keeps its projection in the space it was
            // given.
            if (decalDataModel.DetachedDecal || decalDataModel.Part == null)
            {
                changer.ChangeProperty(decalDataModel, nameof(IDecalDataModel.LocalSpaceProjection), worldMatrix);
                return;
            }

            var partWorldMatrix = decalDataModel.Part.GetWorldMatrix();
            // Otherwise the projection is stored relative to the part's current world matrix.
            changer.ChangeProperty(decalDataModel, nameof(IDecalDataModel.LocalSpaceProjection), worldMatrix * partWorldMatrix.Invert());

        }

        private void ChangeAimableWorldPosition(IAimableDataModel aimable, Matrix34 worldMatrix)
        {
            // When aiming is off, the matrix is stored as given, with no look-at resolution.
            if (!aimable.IsAimable)
            {
                ChangeBasicWorldPosition(aimable, worldMatrix);
                return;
            }

            //get the world space matrix of the thing we are aiming at
            var lookAtMatrix = aimable.GetAimTargetMatrix();

            //now resolve the world matrix of the object to be looking at the target
            var finalMatrix = worldMatrix.ResolveAimedMatrix(lookAtMatrix);

            ChangeBasicWorldPosition(aimable, finalMatrix);

        }
        /// <summary>
        /// Joints use the plain positionable path; that path never treats them as roots.
        /// </summary>
        private void ChangeJointWorldPosition(IPartInstanceDataModel joint, Matrix34 worldMatrix)
        {
            ChangeBasicWorldPosition(joint, worldMatrix);
        }

        /// <summary>
        /// worldMatrix lets the caller supply the anchor matrix; when it is null, the aimable's
        /// current world matrix is used.
        /// </summary>
        public void ChangeAimTargetPosition(IWorldAimableDataModel worldAimable, Matrix34 targetMatrix, Matrix34? worldMatrix = null)
        {
            if (worldAimable is IAimableDataModel)
            {
                if (worldAimable is ICameraDataModel cameraDataModel)
                {
                    targetMatrix.d -= cameraDataModel.AdditionalOffset;
                }

                var aimable = (IAimableDataModel)worldAimable;

                // Without an aim parent, the target is stored in world space. The anchor is then
                // passed back through ChangeWorldPosition, whose aimable branch resolves the
                // rotation against a target.
                if (aimable.AimParentTransform == null)
                {
                    changer.ChangeProperty(aimable, nameof(IAimableDataModel.Target), targetMatrix);
                    //force the anchor position change to get parsed
                    if (aimable.IsAimable)
                    {
                        ChangeWorldPosition(aimable, worldMatrix ?? aimable.GetWorldMatrix());
                    }
                }
                else
                {
                    var aimParentWorldMatrix = aimable.AimParentTransform.GetWorldMatrix();
                    // With an aim parent, the target is stored relative to that parent's world
                    // matrix.
                    changer.ChangeProperty(aimable, nameof(IAimableDataModel.Target), targetMatrix * aimParentWorldMatrix.Invert());
                }
            }

            else if (worldAimable is IAnimationKeyframeDataModel keyframeDataModel)
            {
                // Keyframes without a Target channel have no aim target to move, so the call does
                // nothing.
                if (!keyframeDataModel.ChannelData.HasMatrixData("Target"))
                {
                    return;
                }

                var channels = keyframeDataModel.ChannelData.Clone() as IAnimationKeyframeChannelSet;
                channels.SetMatrix34("Target", targetMatrix);

                changer.ChangeProperty(keyframeDataModel, nameof(IAnimationKeyframeDataModel.ChannelData), channels);
            }
        }

        public void ChangePivotPoint(IPositionableDataModel positionable, Matrix34 pivotMatrix)
        {
            var existingPivotMatrix = positionable.GetPivotPointMatrix();

            //if it isn't actually changing (due to rounding so not bothering to do it
            if (Matrix34.Matches(existingPivotMatrix, pivotMatrix, 1e-06f))
            {
                return;
            }

            //store the existing world matrix
            var oldWorldPosition = positionable.MeshOffset * existingPivotMatrix;

            //set the world position to the new pivot position
            ChangeWorldPosition(positionable, pivotMatrix);

            //this will be the new mesh offset to keep the rotation the same
            var meshOffset = oldWorldPosition * pivotMatrix.Invert();

            //adjust the world offsets of all children, so they stay in the same position
            var invertMeshOffset = meshOffset.Invert() * positionable.MeshOffset;
            // Algebraically, childOffset equals the inverse of the old mesh offset times the new
            // mesh offset. If the mesh offset did not change, it is the identity and children stay
            // put.
            var childOffset = invertMeshOffset.Invert();

            // oldWorldPosition was read before ChangeWorldPosition, so it still reflects the old
            // pivot and old mesh offset.
            changer.ChangeProperty(positionable, nameof(IPositionableDataModel.MeshOffset), meshOffset);

            // This is the only place the data provider is used; it supplies the child transforms
            // to compensate.
            var allChildren = positionable.FindChildTransforms(dataProvider);

            foreach (var child in allChildren)
            {
                // Each child's Position is post-multiplied by childOffset, cancelling the pivot
                // change so the child stays where it appeared.
                changer.ChangeProperty(child, nameof(IPositionableDataModel.Position), child.Position * childOffset);
            }

        }
    }
}
