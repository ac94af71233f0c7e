/*
 * Turns held keys into camera motion by adding and removing velocity contributions on a camera
 * velocity manager. CameraKeyActors sets up three actors: W/S for forward movement, Q/E for
 * strafing, and D/A for turning around the focus. Each actor remembers what it has contributed per
 * key. A key press adds its speed once, and the release subtracts exactly that amount, so the
 * manager's target velocities return to where they were.
 */
using System.Windows.Input;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.Reflection;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraKeyActors
    {
        public MoveAroundCameraKeyActors MoveForwardWS { get; }
        public MoveAroundCameraKeyActors StrafeQE { get; }
        public MoveAroundCameraKeyActors TurnAD { get; }

        public CameraKeyActors(ICameraManipulationManager cameraManipulationManager, ICameraVelocityManager cameraVelocityManager)
        {
            MoveForwardWS = new MoveAroundCameraKeyActors(cameraManipulationManager, cameraVelocityManager);
            MoveForwardWS.SetKeys(Key.W, Key.S);
            MoveForwardWS.SetSpeed(0.2f);
            MoveForwardWS.SetMotionType(MoveAroundCameraKeyActors.MoveAroundType.Forward);
            StrafeQE = new MoveAroundCameraKeyActors(cameraManipulationManager, cameraVelocityManager);
            StrafeQE.SetKeys(Key.Q, Key.E);
            StrafeQE.SetSpeed(0.2f);
            StrafeQE.SetMotionType(MoveAroundCameraKeyActors.MoveAroundType.Strafe);
            TurnAD = new MoveAroundCameraKeyActors(cameraManipulationManager, cameraVelocityManager);
            // D is the forward key here, so with FocusTurn's negation D adds -0.02 and A adds
            // +0.02 to the focus azimuth rotation velocity.
            TurnAD.SetKeys(Key.D, Key.A);
            // Turning uses a tenth of the movement speed.
            TurnAD.SetSpeed(0.02f);
            TurnAD.SetMotionType(MoveAroundCameraKeyActors.MoveAroundType.FocusTurn);
        }
    }

    public class MoveAroundCameraKeyActors : IKeyActor
    {
        private ICameraManipulationManager cameraManipulationManager;
        private readonly ICameraVelocityManager cameraVelocityManager;
        private float speed = 0.2f;
        private Key forward = Key.W;
        private Key backward = Key.S;
        /// <summary>
        /// The contribution currently applied by each key: speed while the key is held, 0 after
        /// release.
        /// </summary>
        private float currentForward;
        private float currentBackward;
        private MoveAroundType movementType;

        [Obfuscation(Exclude = true)]
        public enum MoveAroundType
        {
            Forward,
            Strafe,
            EyeTurn,
            FocusTurn
        }

        public MoveAroundCameraKeyActors(ICameraManipulationManager cameraManipulationManager, ICameraVelocityManager cameraVelocityManager)
        {
            this.cameraManipulationManager = cameraManipulationManager;
            this.cameraVelocityManager = cameraVelocityManager;
        }

        public void SetKeys(Key forward, Key backward)
        {
            this.forward = forward;
            this.backward = backward;
        }

        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }

        public void SetMotionType(MoveAroundType type)
        {
            this.movementType = type;
        }

        public bool KeyDown(KeyEventArgs eventArgs)
        {
            // Presses with any modifier held are ignored and return false. Releases are not
            // filtered this way, so lifting a key always removes its contribution.
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return false;
            }
            if (eventArgs.Key == forward)
            {
                // Only the difference from what is already applied is added, so keyboard
                // auto-repeat adds nothing: with speed 0.2 the first W press adds 0.2, and repeats
                // add 0.2 - 0.2 = 0.
                ApplyDiff(speed - currentForward);
                currentForward = speed;
                return true;
            }
            else if (eventArgs.Key == backward)
            {
                // The backward key contributes negatively: the first press adds -0.2, and repeats
                // add 0.
                ApplyDiff(-(speed - currentBackward));
                currentBackward = speed;
                return true;
            }
            return false;
        }

        public bool KeyUp(KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == forward)
            {
                ApplyDiff(-currentForward);
                currentForward = 0;
                return true;
            }
            else if (eventArgs.Key == backward)
            {
                // Releasing the backward key adds back +currentBackward, which undoes its negative
                // contribution.
                ApplyDiff(-(-currentBackward));
                currentBackward = 0;
                return true;
            }
            return false;
        }

        private void ApplyDiff(float val)
        {
            // Strafe and FocusTurn negate the value before passing it on, so their forward key
            // pushes the right or focus azimuth velocity negative.
            switch (movementType)
            {
                case MoveAroundType.Forward:
                    cameraVelocityManager.AddForwardFlattenedVelocity(val);
                    break;
                case MoveAroundType.Strafe:
                    cameraVelocityManager.AddRightFlattenedVelocity(-val);
                    break;
                case MoveAroundType.EyeTurn:
                    cameraVelocityManager.AddEyeAzimuthRotationVelocity(val);
                    break;
                case MoveAroundType.FocusTurn:
                    cameraVelocityManager.AddFocusAzimuthRotationVelocity(-val);
                    break;
            }
        }
    }
}
