/*
 * Creates one instance of every camera manipulation actor and exposes each through a read-only
 * property, so callers pick an actor by property instead of constructing one. Every actor receives
 * the same camera manipulation manager, so they all read and change the same camera data. The
 * look-at actors, LookatAndZoomToPickedCameraActor, DepthOfFieldCenterCameraActor and
 * SetCameraFocus also receive the progress manager. The set is fixed once the constructor has run.
 */
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraActors
    {
        #region Instance Constructors & Finalizers


        /// <summary>
        /// Both managers are passed on to the actors as given; nothing is checked for null here.
        /// </summary>
        public CameraActors(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
        {
            // The polar actors work through azimuth, incline and focus changes on the shared
            // camera data.
            PolarRotate = new PolarRotateCameraActor(cameraManipulationManager);
            PolarAzimuthalRotate = new PolarAzimuthalRotateCameraActor(cameraManipulationManager);
            PolarMoveAround = new PolarMoveAroundCameraActor(cameraManipulationManager);
            PolarLookAround = new PolarLookAroundCameraActor(cameraManipulationManager);

            // The dolly and zoom actors scale or shift the camera from drag distance.
            DollyZoom = new DollyZoomCameraActor(cameraManipulationManager);
            AngleZoom = new AngleZoomCameraActor(cameraManipulationManager);
            DollyPan = new DollyPanCameraActor(cameraManipulationManager);
            PanMoveAround = new PanMoveAroundCameraActor(cameraManipulationManager);

            // These three take the progress manager as well as the camera manager.
            LookAt = new LookatCameraActor(progressManager, cameraManipulationManager);
            LookAtFaceOnly = new LookatCameraActorFaceOnly(progressManager, cameraManipulationManager);
            LookAtObjectCenter = new LookatCenterCameraActor(progressManager, cameraManipulationManager);

            ScreenShift = new ScreenShiftPanCameraActor(cameraManipulationManager);
            ScreenZoom = new ScreenShiftZoomActor(cameraManipulationManager);

            TwistAbsolute = new TwistCameraAbsoluteActor(cameraManipulationManager);
            TwistRotationally = new TwistCameraRotationallyActor(cameraManipulationManager);

            // These constructions are independent of each other, so their order in the constructor
            // does not matter.
            DollyAndAngleZoom = new DollyAndAngleZoomCameraActor(cameraManipulationManager);
            LookatAndZoomToPickedCameraActor = new LookatAndZoomToPickedCameraActor(progressManager, cameraManipulationManager);

            DepthOfFieldCenterCameraActor = new DepthOfFieldCenterCameraActor(progressManager, cameraManipulationManager);
            DollyWheel = new DollyWheelCameraActor(cameraManipulationManager);
            SolidworksZoomActor = new SolidworksZoomCameraActor(cameraManipulationManager);
            SetCameraFocus = new SetCameraFocusCameraActor(progressManager, cameraManipulationManager);

            // The spherical actors size their motion from the models' bounding sphere or rotate
            // the camera through the manager's rotation changer. They differ from the polar
            // actors, which use fixed rates.
            SphericalFly = new SphericalFlyCameraActor(cameraManipulationManager);
            SphericalPan = new SphericalPanCameraActor(cameraManipulationManager);
            SphericalLookAround = new SphericalLookAround(cameraManipulationManager);
        }


        /// <summary>
        /// Each property has a getter only. It returns the instance created in the constructor, so
        /// repeated reads give the same actor object.
        /// </summary>
        public PolarRotateCameraActor PolarRotate { get; }

        public PolarAzimuthalRotateCameraActor PolarAzimuthalRotate { get; }

        public PolarMoveAroundCameraActor PolarMoveAround { get; }

        public PolarLookAroundCameraActor PolarLookAround { get; }

        public DollyZoomCameraActor DollyZoom { get; }

        public AngleZoomCameraActor AngleZoom { get; }

        public DollyPanCameraActor DollyPan { get; }

        public PanMoveAroundCameraActor PanMoveAround { get; }

        public LookatCameraActor LookAt { get; }

        public LookatCameraActorFaceOnly LookAtFaceOnly { get; }

        public LookatCenterCameraActor LookAtObjectCenter { get; }

        public SetCameraFocusCameraActor SetCameraFocus { get; }

        public ScreenShiftPanCameraActor ScreenShift { get; }

        public ScreenShiftZoomActor ScreenZoom { get; }

        public TwistCameraAbsoluteActor TwistAbsolute { get; }

        public TwistCameraRotationallyActor TwistRotationally { get; }

        public DollyAndAngleZoomCameraActor DollyAndAngleZoom { get; }

        public LookatAndZoomToPickedCameraActor LookatAndZoomToPickedCameraActor { get; }

        public DepthOfFieldCenterCameraActor DepthOfFieldCenterCameraActor { get; }

        public DollyWheelCameraActor DollyWheel { get; }

        public SolidworksZoomCameraActor SolidworksZoomActor { get; }

        /// <summary>
        /// The SphericalLookAround type name has no CameraActor suffix. The property name matches
        /// the type name.
        /// </summary>
        public SphericalLookAround SphericalLookAround { get; }
        public SphericalFlyCameraActor SphericalFly { get; }
        public SphericalPanCameraActor SphericalPan { get; }


        #endregion
    }
}
