/*
 * Holds a camera pose as orbit parameters (azimuth, incline and twist angles, plus a distance from
 * a focus point) so the pose can be edited numerically and then rebuilt. The pose is read from an
 * aimable model's world and aim-target matrices, or from two points. It can then be clamped by
 * ConstrainToSettings. WriteToAimable turns it back into matrices with Matrix34.PolarCamera. The
 * From methods store the angles from Matrix34.Decompose negated.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.LorbeTra.Manipulate.Manage;
using System;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class AimableManipulationData
    {
        /// <summary>
        /// Each angle holds the negated value from Matrix34.Decompose, and ConstrainToSettings
        /// treats Incline as radians.
        /// </summary>
        public float Azimuth { get; set; }
        public float Incline { get; set; }
        public float Twist { get; set; }

        public Float3 Focus { get; set; } = Float3.Origin;
        /// <summary>
        /// Defaults to 15 until a From method sets it to the straight-line distance between focus
        /// and eye.
        /// </summary>
        public float Distance { get; set; } = 15f;

        public void FromAimableData(IAimableDataModel aimable)
        {
            // The model's world matrix is the eye and its aim-target matrix is the focus;
            // FromMatrices takes the target first, so the order is swapped here.
            var eyeMatrix = aimable.GetWorldMatrix();
            var focusMatrix = aimable.GetAimTargetMatrix();
            FromMatrices(focusMatrix, eyeMatrix);

        }
        public void FromPoints(Float3 targetPos, Float3 eyePos)
        {
            Focus = targetPos;
            var eyePosition = eyePos;

            Distance = Float3.Distance(Focus, eyePosition);
            // Twist is not written here, so it keeps whatever value the instance already had; only
            // azimuth and incline come from the look-at matrix.
            Matrix34 dir = Matrix34.LookAt(eyePos, targetPos);
            Matrix34.Decompose(dir, out var _translation, out var _scale, out var _twist, out var _incline, out var _azimuth);

            Azimuth = -_azimuth;
            Incline = -_incline;
        }
        public void FromMatrices(Matrix34 targetPos, Matrix34 eyePos)
        {

            // Only the translation part d of each matrix is used for focus and distance, while all
            // angles, twist included, come from decomposing the full eye matrix.
            Focus = targetPos.d;
            var eyePosition = eyePos.d;

            Distance = Float3.Distance(Focus, eyePosition);
            Matrix34.Decompose(eyePos, out var _translation, out var _scale, out var _twist, out var _incline, out var _azimuth);

            Azimuth = -_azimuth;
            Incline = -_incline;
            Twist = -_twist;
        }

        public void ConstrainToSettings()
        {
            // Settings are in degrees and are converted to radians before comparing; a maximum of
            // 90 degrees, for example, becomes about 1.571. The minimum check runs last, so it
            // decides the value if the two limits cross.
            if (Incline > CameraActorSettings.MaximumPolarIncline * (float)(Math.PI / 180f))
            {
                Incline = CameraActorSettings.MaximumPolarIncline * (float)(Math.PI / 180f);
            }

            if (Incline < CameraActorSettings.MinimumPolarIncline * (float)(Math.PI / 180f))
            {
                Incline = CameraActorSettings.MinimumPolarIncline * (float)(Math.PI / 180f);
            }
        }

        public void WriteToAimable(IAimableDataModel camera, IPositionChanger positionChanger, IChanger changer)
        {
            // The composite command groups every position change below into one undo step.
            using (changer.BeginCompositeCommand())
            {
                var focusMatrix = Matrix34.Translation(Focus);
                // The eye is rebuilt from the orbit parameters around Focus, while the focus
                // matrix carries only a translation.
                var eyeMatrix = Matrix34.PolarCamera(Focus, Distance, Azimuth, Incline, Twist);
                var eyeMatrixBefore = camera.GetWorldMatrix();
                var focusMatrixBefore = camera.GetAimTargetMatrix();

                UiChanger uiChangerCasted = changer as UiChanger;
                // In ProRender mode, a change to both positions goes through one combined call
                // instead of two separate ones.
                if (uiChangerCasted != null && uiChangerCasted.IsProRenderActive)
                {
                    var eyePosChanged = !eyeMatrixBefore.Matches(eyeMatrix); //This conditional check isn't really necessary, but reduces the number of undo operations
                    var aimPosChanged = !focusMatrixBefore.Matches(focusMatrix);
                    if (aimPosChanged && eyePosChanged)
                    {
                        positionChanger.ChangeAimTargetPosition(camera, focusMatrix, eyeMatrix);
                    }
                    else if (aimPosChanged)
                    {
                        positionChanger.ChangeAimTargetPosition(camera, focusMatrix);
                    }
                    else if (eyePosChanged)
                    {
                        positionChanger.ChangeWorldPosition(camera, eyeMatrix);
                    }
                }
                else
                {
                    // Otherwise the aim target is written before the world position, and each
                    // write happens only when its matrix differs from the camera's current one.
                    if (!focusMatrixBefore.Matches(focusMatrix))
                    {
                        positionChanger.ChangeAimTargetPosition(camera, focusMatrix);
                    }

                    if (!eyeMatrixBefore.Matches(eyeMatrix))
                    {
                        positionChanger.ChangeWorldPosition(camera, eyeMatrix);
                    }

                }
            }
        }
    }
}
