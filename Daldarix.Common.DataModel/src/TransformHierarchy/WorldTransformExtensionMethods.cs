/*
 * Computes world-space Matrix34 transforms for the data-model types by combining each model's
 * local matrix with the world matrix of whatever it is attached to. A local matrix is always
 * multiplied on the left of its parent's world matrix, and the parent's matrix comes from a
 * recursive call, so a chain is resolved from the leaf up to a root. Part instances with no parent
 * attach to their model through the model's MeshOffset. Decals attach to their part unless they
 * are detached, and aimable models are turned toward a target by ResolveAimedMatrix. The
 * WithMotionOffset variants repeat the same walk but first advance each local Position by its
 * instantaneous velocity and rotation.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Project.Base;
using System;
using System.Linq;

namespace Daldarix.Common.DataModel.TransformHierarchy
{
    public static class WorldTransformExtensionMethods
    {
        public static Matrix34 GetWorldMatrix(this IWorldPositionableDataModel positionable)
        {
            // The type tests run in this order, so a model that implements several of these
            // interfaces takes the first branch that matches. An unmatched type gets the identity
            // matrix.
            if (positionable is IPartInstanceDataModel)
            {
                return GetJointWorldMatrix(positionable as IPartInstanceDataModel);
            }
            else if (positionable is IAimableDataModel)
            {
                return GetAimableWorldMatrix(positionable as IAimableDataModel);
            }
            else if (positionable is IPositionableDataModel)
            {
                return GetBasicPositionableWorldMatrix(positionable as IPositionableDataModel);
            }
            else if (positionable is IAnimationKeyframeDataModel)
            {
                return GetKeyframeWorldMatrix(positionable as IAnimationKeyframeDataModel);
            }
            else if (positionable is IDecalDataModel)
            {
                return GetDecalWorldMatrix(positionable as IDecalDataModel);
            }

            return Matrix34.Identity;

        }
        public static Matrix34 GetParentWorldMatrix(this IPositionableDataModel positionable)
        {
            if (positionable.Parent != null)
            {
                var parentMatrix = GetWorldMatrix(positionable.Parent);

                // TranslationOnly resets the a, b and c rows to the identity values, so the parent
                // passes on its translation d but not its rotation or scale.
                if (positionable.ParentTransformType == PositionableHierarchyType.TranslationOnly)
                {
                    parentMatrix.a = Matrix34.Identity.a;
                    parentMatrix.b = Matrix34.Identity.b;
                    parentMatrix.c = Matrix34.Identity.c;
                }
                return parentMatrix;
            }
            else
            {
                // A root part instance's parent frame is its model placed through MeshOffset,
                // which matches what GetJointWorldMatrix applies to root joints.
                if (positionable is IPartInstanceDataModel)
                {
                    var part = positionable as IPartInstanceDataModel;

                    return part.Model.MeshOffset * GetWorldMatrix(part.Model);
                }
            }
            return Matrix34.Identity;
        }


        private static Matrix34 GetDecalWorldMatrix(IDecalDataModel positionable)
        {
            var decal = positionable;
            // A detached decal, or one without a Part, uses LocalSpaceProjection directly as its
            // world matrix.
            if (!decal.DetachedDecal && decal.Part != null)
            {
                return decal.LocalSpaceProjection * decal.Part.GetWorldMatrix();
            }
            return decal.LocalSpaceProjection;
        }

        private static Matrix34 GetKeyframeWorldMatrix(IAnimationKeyframeDataModel keyframe)
        {
            // With no "Position" channel the result is the identity even if "Target" exists; both
            // channels fall back to the identity matrix if a read fails.
            if (!keyframe.ChannelData.HasMatrixData("Position"))
                return Matrix34.Identity;

            // for Aimable positionables not actually in context of a camera
            // if the Target is set, use it.
            if (keyframe.ChannelData.HasMatrixData("Target"))
            {
                var targetMatrix = keyframe.ChannelData.GetMatrix34("Target", Matrix34.Identity);
                var positionMatrix = keyframe.ChannelData.GetMatrix34("Position", Matrix34.Identity);

                return ResolveAimedMatrix(positionMatrix, targetMatrix);
            }
            return keyframe.ChannelData.GetMatrix34("Position", Matrix34.Identity);
        }

        private static Matrix34 GetBasicPositionableWorldMatrix(IPositionableDataModel positionable)
        {
            // A root positionable's Position is already in world space.
            if (positionable.Parent == null)
            {
                return positionable.Position;
            }

            var parentMatrix = GetWorldMatrix(positionable.Parent);

                if (positionable.ParentTransformType == PositionableHierarchyType.CompleteTransform ||
                    positionable.ParentTransformType == PositionableHierarchyType.MateTo)
                {

                // Other hierarchy types fall through to the identity matrix at the end.
                return positionable.Position * parentMatrix;
            }
                else if(positionable.ParentTransformType == PositionableHierarchyType.TranslationOnly)
                {
                    //For statue we only want the parents position matrix (no rotation nor scale)
                    Matrix34 localPosOnly = positionable.Position;
                    // Only translations are added. For example, a local d of (1,0,0) under a
                    // parent with d (0,2,0) and any rotation gives d (1,2,0), and the local a, b
                    // and c rows are kept unchanged.
                    localPosOnly.d += parentMatrix.d;
                    return localPosOnly;
            }

            return Matrix34.Identity;
        }

        private static Matrix34 GetAimableWorldMatrix(IAimableDataModel aimable)
        {
            if (!aimable.IsAimable)
            {
                return GetBasicPositionableWorldMatrix(aimable);
            }

            // For cameras, AdditionalOffset is added both to this base translation and, in
            // GetAimTargetMatrix, to the target translation, so both ends of the aim shift
            // together.
            var basePosition = GetBasicPositionableWorldMatrix(aimable);
            if(aimable is ICameraDataModel)
            {
                basePosition.d += (aimable as ICameraDataModel).AdditionalOffset;
            }

            var aimPosition = GetAimTargetMatrix(aimable);


            return ResolveAimedMatrix(basePosition, aimPosition);
        }

        private static Matrix34 GetJointWorldMatrix(IPartInstanceDataModel joint)
        {
            // A child joint's parent is resolved through GetWorldMatrix, which brings in the root
            // joint's model transform, so only the root applies the model matrix here.
            var localMatrix = GetBasicPositionableWorldMatrix(joint);
            if (joint.Parent != null)
            {
                return localMatrix;
            }
            else if (joint.Model == null)
            {
                // can happen at the beginning of time sorta..
                return localMatrix;
            }

            // The model's MeshOffset sits between the root joint's local matrix and the model's
            // world matrix.
            var meshMatrix = joint.Model.MeshOffset * joint.Model.GetWorldMatrix();
            return localMatrix * meshMatrix;
        }

        public static Matrix34 GetAimTargetMatrix(this IWorldAimableDataModel worldAimable)
        {
            if (worldAimable is IAnimationKeyframeDataModel)
            {
                // A keyframe's target is read from its "Target" channel, with the identity matrix
                // as the default.
                return (worldAimable as IAnimationKeyframeDataModel).ChannelData.GetMatrix34("Target", Matrix34.Identity);
            }
            else if (worldAimable is ICameraDataModel)
            {
                var camera = worldAimable as ICameraDataModel;
                var matrix = camera.Target;

                if(camera.AimParentTransform != null)
                {
                    // The target is given in the aim parent's space; AdditionalOffset is then
                    // added after it is moved into world space.
                    matrix *= camera.AimParentTransform.GetWorldMatrix();
                }

                matrix.d += camera.AdditionalOffset;

                return matrix;
            }
            else if (worldAimable is IAimableDataModel)
            {
                var aimable = worldAimable as IAimableDataModel;
                if (aimable.AimParentTransform == null)
                {
                    return aimable.Target;
                }

                var parentMatrix = aimable.AimParentTransform.GetWorldMatrix();
                return aimable.Target * parentMatrix;
            }

            return Matrix34.Identity;
        }

        public static Matrix34 GetWorldMatrixWithMotionOffset(this IPositionableDataModel positionable, float motionoffset)
        {
            // Cameras are tested before the general aimable branch, so here AdditionalOffset is
            // added to the translation of the already-aimed matrix rather than to the base before
            // aiming.
            if (positionable is IPartInstanceDataModel)
            {
                return GetJointWorldMatrixWithMotionOffset(positionable as IPartInstanceDataModel, motionoffset);
            }
            else if(positionable is ICameraDataModel)
            {
                var cameraMatrix = GetAimableWorldMatrixWithMotionOffset(positionable as IAimableDataModel, motionoffset);
                cameraMatrix.d += (positionable as ICameraDataModel).AdditionalOffset;
                return cameraMatrix;
            }
            else if (positionable is IAimableDataModel)
            {
                return GetAimableWorldMatrixWithMotionOffset(positionable as IAimableDataModel, motionoffset);
            }

            return GetBasicPositionableWorldMatrixWithMotionOffset(positionable, motionoffset);
        }
        private static Matrix34 GetBasicPositionableWorldMatrixWithMotionOffset(IPositionableDataModel positionable, float motionoffset)
        {
            // The local Position is advanced by InstantaneousVelocity and InstantaneousRotation
            // over motionoffset, and the parent is resolved with the same offset, so every level
            // of the chain is advanced.
            var localMatrix = Matrix34.AdvanceBy(positionable.Position, positionable.InstantaneousVelocity, positionable.InstantaneousRotation, motionoffset);
            if (positionable.Parent == null)
            {
                return localMatrix;
            }

            var parentMatrix = GetWorldMatrixWithMotionOffset(positionable.Parent, motionoffset);

            if (positionable.ParentTransformType == PositionableHierarchyType.CompleteTransform ||
                positionable.ParentTransformType == PositionableHierarchyType.MateTo)
            {
                return localMatrix * parentMatrix;
            }
            else if (positionable.ParentTransformType == PositionableHierarchyType.TranslationOnly)
            {
                //For statue we only want the parents position matrix (no rotation nor scale)
                localMatrix.d += parentMatrix.d;
                return localMatrix;
            }

            return Matrix34.Identity;
        }

        private static Matrix34 GetAimableWorldMatrixWithMotionOffset(IAimableDataModel aimable, float motionoffset)
        {
            if(!aimable.IsAimable)
            {
                return GetBasicPositionableWorldMatrixWithMotionOffset(aimable, motionoffset);
            }

            var basePosition = GetBasicPositionableWorldMatrixWithMotionOffset(aimable, motionoffset);
            var aimPosition = GetAimTargetMatrixWithMotionOffset(aimable, motionoffset);

            return ResolveAimedMatrix(basePosition, aimPosition);
        }

        private static Matrix34 GetJointWorldMatrixWithMotionOffset(IPartInstanceDataModel joint, float motionoffset)
        {
            var localMatrix = GetBasicPositionableWorldMatrixWithMotionOffset(joint, motionoffset);
            if (joint.Parent != null)
            {
                return localMatrix;
            }

            // The model's world matrix is advanced by the same motionoffset as the joint.
            var meshMatrix = joint.Model.MeshOffset * joint.Model.GetWorldMatrixWithMotionOffset(motionoffset);
            return localMatrix * meshMatrix;
        }

        public static Matrix34 GetAimTargetMatrixWithMotionOffset(this IAimableDataModel aimable, float motionoffset)
        {
            // Without an aim parent, Target is returned as it is, and a camera's AdditionalOffset
            // is not added.
            if (aimable.AimParentTransform == null)
            {
                return aimable.Target;
            }

            var parentMatrix = aimable.AimParentTransform.GetWorldMatrixWithMotionOffset(motionoffset);
            var matrix = aimable.Target * parentMatrix;

            if (aimable is ICameraDataModel)
            {
                matrix.d += (aimable as ICameraDataModel).AdditionalOffset;
            }

            return matrix;
        }


        public static Matrix34 GetPivotPointMatrix(this IWorldPositionableDataModel positionable)
        {
            // The pivot point is currently the model's world matrix itself.
            return positionable.GetWorldMatrix();
        }

        public static Matrix34 GetMeshWorldMatrix(this IPartInstanceDataModel joint)
        {
            if (joint == null)
            {
                return Matrix34.Identity;
            }

            // The joint's own MeshOffset is applied on the left of its world matrix, which places
            // the mesh relative to the joint's pivot.
            return joint.MeshOffset * joint.GetWorldMatrix();
        }

        public static Matrix34 GetMeshWorldMatrix(this IDecalDataModel decal)
        {
            var matrix = decal.LocalSpaceProjection;
            if (!decal.DetachedDecal && decal.Part != null)
            {
                // Unlike GetWorldMatrix for decals, this uses the part's mesh world matrix, so the
                // part's MeshOffset is included.
                matrix *= decal.Part.GetMeshWorldMatrix();
            }

            return matrix;
        }

        public static Matrix34 GetMeshModelMatrix(this IPartInstanceDataModel joint)
        {
            if (joint == null)
            {
                return Matrix34.Identity;
            }

            // Multiplying by the inverse of the model's world matrix removes the model's
            // placement. What remains is the mesh transform in model space, made up of the joint's
            // MeshOffset, the joint hierarchy and the model's MeshOffset.
            return joint.GetMeshWorldMatrix() * joint.Model.GetWorldMatrix().Invert();
        }

        public static Matrix34 GetMeshWorldMatrixWithMotionOffset(this IPartInstanceDataModel joint, float motionoffset)
        {
            if (joint == null)
            {
                return Matrix34.Identity;
            }

            return joint.MeshOffset * joint.GetWorldMatrixWithMotionOffset(motionoffset);
        }

        public static Matrix34 ResolveAimedMatrix(this Matrix34 basePosition, Matrix34 aimPosition)
        {
            basePosition.Orthonormalize();

            var baseWorldUp = Float3.YAxis;
            // The base looks along its negative c axis.
            var baseToTargetDir = -basePosition.c;

            // By the vector triple product this equals world up minus its component along the aim
            // direction, scaled by the square of the direction's length. When the direction is
            // nearly vertical it almost vanishes, and the base's own b axis is used instead.
            var potentialBaseSideways = Float3.Cross(baseToTargetDir, Float3.Cross(baseWorldUp, baseToTargetDir));

            var baseSideways = basePosition.b;
            if (potentialBaseSideways.Magnitude() > 1e-8f)
            {
                baseSideways = potentialBaseSideways.Normalize();
            }

            // aim.direct = baseSideways
            // aim.upish = Normalized( Cross(baseToTargetDir, aim.direct) )
            var aimUpish = (Float3.Cross(baseToTargetDir, baseSideways)).Normalize();


            var target = basePosition.b;
            // world to local...
            var aimZ = Float3.Dot(baseSideways, target);
            var aimY = -Float3.Dot(aimUpish, target);

            // yawPitchToRotation...
            var unyawedY = -aimY;
            var unyawedZ = aimZ;

            // Now construct a matrix which points at target, starting from the identity matrix
            var lookAtMatrix = Matrix34.LookAt(basePosition.d, aimPosition.d);

            // now yaw/pitch it and return it
            return new Matrix34(lookAtMatrix.a * unyawedZ + lookAtMatrix.b * aimY, lookAtMatrix.a * unyawedY + lookAtMatrix.b * aimZ, lookAtMatrix.c, lookAtMatrix.d);
        }
    }

}
