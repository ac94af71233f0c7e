/*
 * Holds an editable copy of a camera's settings and polar aim state (Focus, Distance, Azimuth,
 * Incline, Twist from the base class) while it is being manipulated. FromCameraData fills it from
 * an ICameraDataModel, the manipulation methods change the polar values, and WriteToCamera or
 * WriteToCamera360 push the result back through the changer. Eye point and axis vectors are
 * rebuilt from a polar camera matrix on every call rather than cached. ConstrainToCameraSettings
 * and the two focus-turning methods keep the state within CameraActorSettings limits and above
 * ground when the camera forbids going under it.
 */
using System;

using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class CameraManipulationData : AimableManipulationData
    {
        private CameraTypes cameraType = CameraTypes.Perspective;
        /// <summary>
        /// Vertical field of view in radians: ConstrainToCameraSettings compares it with degree
        /// limits converted to radians, and GetViewingSizeAtFocusDistance takes the tangent of its
        /// half.
        /// </summary>
        private float perspectiveVFieldOfView = 1.00f;
        private float orthoHeight = 10.0f;
        private Float2 shiftCenter = Float2.Origin;
        private Float2 shiftCrop = new Float2(1.0f, 1.0f);
        /// <summary>
        /// Set only by FromCameraData and read by the two focus-turning methods;
        /// ConstrainToCameraSettings reads camera.AllowUnderGround directly instead.
        /// </summary>
        private bool allowBelowGround;
        /// <summary>
        /// Copied from and written back to the camera's EnableFocus and FocusPoint.
        /// </summary>
        public bool EnableManipulationFocus { get; set; }
        public Float3 ManipulationFocus { get; set; }

        public CameraTypes CameraType
        {
            get => cameraType;
            set => cameraType = value;
        }

        public float PerspectiveVFieldOfView
        {
            get => perspectiveVFieldOfView;
            set => perspectiveVFieldOfView = value;
        }

        public float OrthoHeight
        {
            get => orthoHeight;
            set => orthoHeight = value;
        }

        public Float2 ShiftCenter
        {
            get => shiftCenter;
            set => shiftCenter = value;
        }

        public Float2 ShiftCrop
        {
            get => shiftCrop;
            set => shiftCrop = value;
        }

        public float DepthOfFieldDistance { get; set; }

        public void FromCameraData(ICameraDataModel camera)
        {
            // The inherited aim state is loaded first, then the camera-specific values are copied
            // over it.
            FromAimableData(camera);
            cameraType = camera.CameraType;

            perspectiveVFieldOfView = camera.PerspectiveVFieldOfView;
            orthoHeight = camera.OrthoHeight;
            shiftCenter = camera.ShiftCenter;
            shiftCrop = camera.ShiftCrop;
            DepthOfFieldDistance = camera.DepthOfFieldDistance;
            EnableManipulationFocus = camera.EnableFocus;
            ManipulationFocus = camera.FocusPoint;
            allowBelowGround = camera.AllowUnderGround;
        }
        public void WriteToCamera(ICameraDataModel camera, IPositionChanger positionChanger, IChanger changer)
        {
            // The property changes below and those made by WriteToAimable are all issued inside
            // one composite command.
            using (changer.BeginCompositeCommand())
            {
                // Each property is sent only when it differs, so unchanged values produce no
                // change calls.
                if (camera.CameraType != cameraType)
                {
                    changer.ChangeProperty(camera, nameof(camera.CameraType), cameraType);
                }
                if (camera.PerspectiveVFieldOfView != perspectiveVFieldOfView)
                {
                    changer.ChangeProperty(camera, nameof(camera.PerspectiveVFieldOfView), perspectiveVFieldOfView);
                }
                if (camera.OrthoHeight != orthoHeight)
                {
                    changer.ChangeProperty(camera, nameof(camera.OrthoHeight), orthoHeight);
                }
                if (camera.ShiftCenter != shiftCenter)
                {
                    changer.ChangeProperty(camera, nameof(camera.ShiftCenter), shiftCenter);
                }
                if (camera.ShiftCrop != shiftCrop)
                {
                    changer.ChangeProperty(camera, nameof(camera.ShiftCrop), shiftCrop);
                }
                if (camera.DepthOfFieldDistance != DepthOfFieldDistance)
                {
                    changer.ChangeProperty(camera, nameof(camera.DepthOfFieldDistance), DepthOfFieldDistance);
                }
                if (camera.EnableFocus != EnableManipulationFocus)
                {
                    changer.ChangeProperty(camera, nameof(camera.EnableFocus), EnableManipulationFocus);
                }
                // The focus point is compared with a 0.00001 tolerance, so tiny float differences
                // are not written back.
                if (!camera.FocusPoint.Matches(ManipulationFocus, 0.00001f))
                {
                    changer.ChangeProperty(camera, nameof(camera.FocusPoint), ManipulationFocus);
                }
                
                WriteToAimable(camera, positionChanger, changer);
            }
        }
        
        internal void WriteRotPositions(ICameraDataModel camera, IPositionChanger currentPositionChanger, Matrix34 Incrematrix, ITransformMath transformMath)
        {
            // Both the camera's world matrix and its aim target matrix are rotated by the
            // increment about the camera's position point.
            currentPositionChanger.ChangeWorldPosition(camera, transformMath.RotateAroundPoint(camera.GetWorldMatrix(), Incrematrix, camera.Position.d));
            currentPositionChanger.ChangeAimTargetPosition(camera, transformMath.RotateAroundPoint(camera.GetAimTargetMatrix(), Incrematrix, camera.Position.d), null);
            // The polar state is then rebuilt from the camera's new target position and the eye
            // point computed from this object's current polar values.
            FromPoints(camera.Target.d, GetEyePoint());
        }

        public void ConstrainToCameraSettings(ICameraDataModel camera)
        {
            // Incline and field of view limits are stored in degrees and converted here; distance
            // limits are used as they are.
            if (Incline > MathHelpers.DegreesToRadians(CameraActorSettings.MaximumPolarIncline))
            {
                Incline = MathHelpers.DegreesToRadians(CameraActorSettings.MaximumPolarIncline);
            }
            if (Incline < MathHelpers.DegreesToRadians(CameraActorSettings.MinimumPolarIncline))
            {
                Incline = MathHelpers.DegreesToRadians(CameraActorSettings.MinimumPolarIncline);
            }
            if (perspectiveVFieldOfView > MathHelpers.DegreesToRadians(CameraActorSettings.MaximumFOV))
            {
                perspectiveVFieldOfView = MathHelpers.DegreesToRadians(CameraActorSettings.MaximumFOV);
            }
            if (perspectiveVFieldOfView < MathHelpers.DegreesToRadians(CameraActorSettings.MinimumFOV))
            {
                perspectiveVFieldOfView = MathHelpers.DegreesToRadians(CameraActorSettings.MinimumFOV);
            }
            if (Distance > CameraActorSettings.MaximumDistance)
            {
                Distance = CameraActorSettings.MaximumDistance;
            }
            if (Distance < CameraActorSettings.MinimumDistance)
            {
                Distance = CameraActorSettings.MinimumDistance;
            }
            if (!camera.AllowUnderGround)
            {
                
                // The focus height is first raised to at least Distance times this factor, for
                // example 0.005 when Distance is 50.
                float th = 0.0001f;

                var tempFocus = Focus;
                if (tempFocus.Y < (Distance * th))
                {
                    tempFocus = new Float3(Focus.X, Distance * th, Focus.Z);
                    Focus = tempFocus;
                }
                tempFocus = Focus;
                // Inside this branch Distance and focus Y are both positive, so the Asin argument
                // lies between about -0.87 and 0. For example Y 2 and Distance 10 give
                // asin(-2/11.5), about -0.175 rad, and any lower Incline is raised to that.
                if (tempFocus.Y < Distance)
                {
                    tempFocus = Focus;
                    float minImcline = (float)Math.Asin((-tempFocus.Y / (Distance * 1.15f)));
                    if (Incline < minImcline )
                        Incline = minImcline;
                }
            }
        }

        public Float2 GetViewingSizeAtFocusDistance(float aspectratio)
        {
            // For example Distance 10 and a field of view of 1.0 rad give a height of about 10.93,
            // and aspect ratio 1.5 gives a width of about 16.39.
            if (cameraType == CameraTypes.Perspective)
            {
                // The height is taken as twice Distance times tan of half the vertical field of view,
                // for the view at the focus distance.
                float Height = 2.0f * Distance * (float)Math.Tan(perspectiveVFieldOfView * 0.5f);
                return new Float2(aspectratio * Height, Height);
            }
            else
            {
                // Orthographic size does not depend on Distance; only the stored height and the
                // aspect ratio are used.
                return new Float2(aspectratio * orthoHeight, orthoHeight);
            }
        }

        internal Float3 GetRightVector()
        {
            // The matrix columns a, b and d give right, up and eye point; forward is the negated c
            // column.
            Matrix34 m = Matrix34.PolarCamera(Focus, Distance, Azimuth, Incline, Twist);
            return m.a;
        }
        internal Float3 GetUpVector()
        {
            Matrix34 m = Matrix34.PolarCamera(Focus, Distance, Azimuth, Incline, Twist);
            return m.b;
        }
        internal Float3 GetForwardVector()
        {
            Matrix34 m = Matrix34.PolarCamera(Focus, Distance, Azimuth, Incline, Twist);
            return -m.c;
        }
        internal Float3 GetEyePoint()
        {
            Matrix34 m = Matrix34.PolarCamera(Focus, Distance, Azimuth, Incline, Twist);
            return m.d;
        }
        /// <summary>
        /// Turns the focus about world Y by theta while keeping the eye where it is, then reduces
        /// Azimuth by theta so the polar frame matches the new direction.
        /// </summary>
        internal void RotateFocusAroundEye(float theta)
        {
            // The eye is taken before any polar value changes, so it reflects the pre-rotation
            // state.
            Float3 eye = GetEyePoint();
            Float3 focusDelta = Focus - eye;
            Matrix34 focusRotation = Matrix34.RotationY(theta);
            Focus = eye + focusRotation.Transform(focusDelta);
            
            if (!allowBelowGround)
            {
                // When the new focus falls below 0.001, it is moved to where the eye-to-focus ray
                // meets that height, and Distance is shortened by the length of that move.
                if (Focus.y < 0.001f)
                {
                    Daldarix.Common.Base.GeometryMath.Ray tempRay = new Daldarix.Common.Base.GeometryMath.Ray(eye, Float3.FromTo(eye, Focus));
                    Float3 gr = tempRay.XZIntercept(0.001f);
                    float xz = Float3.FromTo(Focus, gr).Magnitude();
                    Focus = gr;
                    Distance -= xz;
                }
            }
            Azimuth -= theta;

        }
        internal void InclineFocusAroundEye(float inc)
        {
            // If the resulting incline would leave the configured limits, the call returns without
            // changing anything.
            if ((Incline - inc) > MathHelpers.DegreesToRadians(CameraActorSettings.MaximumPolarIncline) || (Incline - inc) < MathHelpers.DegreesToRadians(CameraActorSettings.MinimumPolarIncline))
                return;
            Float3 eye = GetEyePoint();
            Float3 focusDelta = Focus - eye;
            // An X rotation wrapped in the azimuth rotation and its inverse, so the tilt axis
            // follows the current azimuth.
            Matrix34 focusRotation = Matrix34.RotationY(Azimuth) * Matrix34.RotationX(inc) * Matrix34.RotationY(-Azimuth);
            Focus = eye + focusRotation.Transform(focusDelta);
            if (!allowBelowGround)
            {
                if (Focus.y < 0.001f)
                {
                    Daldarix.Common.Base.GeometryMath.Ray tempRay = new Daldarix.Common.Base.GeometryMath.Ray(eye, Float3.FromTo(eye, Focus));
                    Float3 gr = tempRay.XZIntercept(0.001f);
                    float xz = Float3.FromTo(Focus, gr).Magnitude();
                    Focus = gr;
                    Distance -= xz;
                }
            }
            // As in RotateFocusAroundEye, the polar angle is adjusted after the focus has moved
            // and any ground correction is done.
            Incline -= inc;
        }

        internal void LookAt(Float3 eye, Float3 focus, Float3 up)
        {
            Matrix34 lookAt = Matrix34.LookAt(eye, focus, up);
            // The focus position, as a translation, becomes the aim target matrix and the look-at
            // matrix gives the orientation.
            FromMatrices(Matrix34.Translation(focus), lookAt);
        }

        public void ClearManipulationFocus()
        {
            // Only the flag is cleared; ManipulationFocus keeps its last value.
            EnableManipulationFocus = false;
        }

        internal void WriteToCamera360(ICameraDataModel camera, IPositionChanger positionChanger, IChanger changer)
        {
            // A spherical camera that is previewing its projected image gets no writes at all,
            // including the aimable part.
            if (CameraType == CameraTypes.Spherical && camera.PreviewProjectedImage)
            {
                return;
            }
            // The spherical orientation is a Y rotation by minus Azimuth, written only when it
            // differs beyond a 0.0001 tolerance; no composite command is opened here.
            Matrix33 sph = Matrix33.RotationY(-Azimuth);
            if (!Matrix33.Matches(camera.SphericalCameraOrientation, sph, 0.0001f))
            {
                changer.ChangeProperty(camera, nameof(camera.SphericalCameraOrientation), sph);
            }
            WriteToAimable(camera, positionChanger, changer);
        }
    }
}
