/*
 * Collects camera velocity requests as accumulated target values and switches continuous camera
 * editing on and off. Each Add method adds to one target value and then re-evaluates activity.
 * While any current or target velocity is above a small threshold, continuous drawing is forced
 * and the camera manipulation manager stays in an editing session.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraVelocityManager : ICameraVelocityManager
    {
        private readonly ICameraManipulationManager cameraManipulationManager;
        private readonly IContinuousDrawDriver continuousDrawDriver;

        private Float3 targetFocusVelocity = Float3.Origin;
        private Float3 currentFocusVelocity = Float3.Origin;
        private float targetFocusForwardFlattenedVelocity;
        private float targetFocusRightFlattenedVelocity;
        private float targetFocusAzimuthRotationVelocity;
        private float targetEyeAzimuthRotationVelocity;
        private float currentFocusForwardFlattenedVelocity;
        private float currentFocusRightFlattenedVelocity;
        private float currentFocusAzimuthRotationVelocity;
        private float currentEyeAzimuthRotationVelocity;
        private bool active;

        public CameraVelocityManager(ICameraManipulationManager cameraManipulationManager, IContinuousDrawDriver continuousDrawDriver)
        {
            this.continuousDrawDriver = continuousDrawDriver;
            this.cameraManipulationManager = cameraManipulationManager;
        }

        public void AddFocusVelocity(Float3 velocity)
        {
            // Values accumulate, so a caller cancels its input by adding the negated amount, as
            // the key actors do on key release.
            targetFocusVelocity += velocity;
            CheckActivation();
        }

        public void AddForwardFlattenedVelocity(float intensity)
        {
            targetFocusForwardFlattenedVelocity += intensity;
            CheckActivation();
        }

        public void AddRightFlattenedVelocity(float intensity)
        {
            targetFocusRightFlattenedVelocity += intensity;
            CheckActivation();
        }

        public void AddFocusAzimuthRotationVelocity(float intensity)
        {
            targetFocusAzimuthRotationVelocity += intensity;
            CheckActivation();
        }

        public void AddEyeAzimuthRotationVelocity(float intensity)
        {
            targetEyeAzimuthRotationVelocity += intensity;
            CheckActivation();
        }

        /// <summary>
        /// The thresholds are 1e-6 on squared vector magnitude (a magnitude of about 0.001) and
        /// 1e-5 on each scalar. For example, a W press adds 0.2 and, with everything else at zero,
        /// starts activity. The matching release adds -0.2, the target returns to zero, and
        /// activity stops if no current velocity remains.
        /// </summary>
        private void CheckActivation()
        {
            var isMoving =
                currentFocusVelocity.Magnitude2() > 1e-6f
                || Math.Abs(currentFocusForwardFlattenedVelocity) > 1e-5f
                || Math.Abs(currentFocusRightFlattenedVelocity) > 1e-5f
                || Math.Abs(currentFocusAzimuthRotationVelocity) > 1e-5f
                || Math.Abs(currentEyeAzimuthRotationVelocity) > 1e-5f
                || targetFocusVelocity.Magnitude2() > 1e-6f
                || Math.Abs(targetFocusForwardFlattenedVelocity) > 1e-5f
                || Math.Abs(targetFocusRightFlattenedVelocity) > 1e-5f
                || Math.Abs(targetFocusAzimuthRotationVelocity) > 1e-5f
                || Math.Abs(targetEyeAzimuthRotationVelocity) > 1e-5f;
            // The active flag keeps BeginEditing and FinishEditing paired: each is called only on
            // a change of state, never twice in a row.
            if (active && !isMoving)
            {
                Deactivate();
            }
            else if (!active & isMoving)
            {
                Activate();
            }
        }

        private void Activate()
        {
            active = true;
            // Forced continuous drawing keeps frames rendering while motion is in progress.
            continuousDrawDriver.ForcedContinuousDrawing = true;
            cameraManipulationManager.BeginEditing();
        }

        private void Deactivate()
        {
            active = false;
            continuousDrawDriver.ForcedContinuousDrawing = false;
            cameraManipulationManager.FinishEditing();
        }
    }
}
