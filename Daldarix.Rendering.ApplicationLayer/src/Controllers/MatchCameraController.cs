/*
 * Turns two or three vanishing points picked on the visible viewport into camera settings and
 * writes them to a camera. Events from the view model drive everything. Becoming visible backs up
 * the animation camera and locks the surrounding UI, each change to the points or reference axes
 * recomputes the camera and previews it on the animation camera, and OK writes the result to the
 * project camera. Hiding restores the backup onto the animation camera and unlocks the UI, unless
 * a successful OK already cleared the backup. The solver is a chain of static steps: pixel to
 * image-plane coordinates, principal point, focal length, rotation matrix, field of view and
 * distance, then decomposition into azimuth, incline and twist.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public class MatchCameraController
    {
        private readonly IMainWindowController _mainWindowController;
        private readonly IAnimationPositionChanger _animationPositionChanger;
        private readonly IAnimationChanger _animationChanger;
        private readonly IUiPositionChanger _uiPositionChanger;
        private readonly IUiChanger _uiChanger;
        private readonly INeurayRenderTargets _neurayRenderTargets;
        /// <summary>
        /// Supplies the picked points, the point count, the axis choices and the rotation lock. Its
        /// PropertyChanged and OkPressed events drive every edit, so Shutdown must detach them.
        /// </summary>
        private readonly MatchCameraViewModel _matchCameraViewModel;
        private readonly IMainWindowProvider _mainWindowProvider;
        private readonly ICameraManipulationManager _cameraManipulationManager;

        /// <summary>
        /// Snapshot of the animation camera taken in StartEditing; while it is non-null an edit
        /// session is open, and EndEditing writes it back. A successful Apply sets it to null, so
        /// the preview is kept and EndEditing returns early.
        /// </summary>
        private CameraManipulationData _cameraDataBackup;
        /// <summary>
        /// Toolbar modes saved by LockUi and put back by UnlockUi; they hold None when no toolbar
        /// was found at lock time.
        /// </summary>
        private ManipulateModes _manipulateModeBackup;
        private ManipulateModes _cameraModeBackup;
        /// <summary>
        /// Last state applied by HandleLockUnlockUi, so asking for the same state twice changes
        /// nothing.
        /// </summary>
        private bool _uiLocked;

        /// <summary>
        /// Tolerance for the determinant check and for treating two coordinates as equal in
        /// ComputeOrthocenter; in image-plane units it is a thousandth of the viewport width.
        /// </summary>
        private const float Epsilon = 0.001f;

        public MatchCameraController(IMainWindowController mainWindowController, 
                                     IAnimationPositionChanger animationPositionChanger,
                                     IAnimationChanger animationChanger, 
                                     IUiPositionChanger uiPositionChanger,
                                     IUiChanger uiChanger, 
                                     INeurayRenderTargets neurayRenderTargets, 
                                     MatchCameraViewModel matchCameraViewModel,
                                     IMainWindowProvider mainWindowProvider, 
                                     ICameraManipulationManager cameraManipulationManager)
        {
            _mainWindowController = mainWindowController;
            _animationPositionChanger = animationPositionChanger;
            _animationChanger = animationChanger;
            _uiPositionChanger = uiPositionChanger;
            _uiChanger = uiChanger;
            _neurayRenderTargets = neurayRenderTargets;

            _matchCameraViewModel = matchCameraViewModel;
            // Subscribing here makes the instance react from construction on; a null view model
            // throws here, while Shutdown tolerates one.
            _matchCameraViewModel.PropertyChanged += OnPropertyChanged;
            _matchCameraViewModel.OkPressed += Apply;

            _mainWindowProvider = mainWindowProvider;
            _cameraManipulationManager = cameraManipulationManager;
        }

        /// <summary>
        /// Detaches the handlers added in the constructor; it neither unlocks the UI nor restores
        /// the backed-up camera.
        /// </summary>
        public void Shutdown()
        {
            if (_matchCameraViewModel != null)
            {
                _matchCameraViewModel.PropertyChanged -= OnPropertyChanged;
                _matchCameraViewModel.OkPressed -= Apply;
            }
        }

        public IViewportViewModel ViewportViewModel
        {
            get { return ViewportContext?.Get<IViewportViewModel>(); }
        }

        public IToolbarViewModel ToolbarViewModel
        {
            get { return ViewportViewModel?.ToolbarViewModel; }
        }

        public IContext ViewportContext
        {
            // Every camera and toolbar lookup below goes through the viewport that is visible at
            // the time of the call, so the camera read and written can differ if the visible
            // viewport changes during a session.
            get { return _mainWindowController?.FindVisibleViewportViewContext(); }
        }

        public ICameraDataModel ProjectCurrentCamera
        {
            get
            {
                IContext context = ViewportContext;
                if (context == null)
                {
                    return null;
                }

                // The project camera is the one OK writes to; the animation camera below is the
                // one previewed and restored.
                IProjectCurrents currents = context.Get<IProjectCurrents>();
                return currents?.CurrentCamera;
            }
        }

        public ICameraDataModel AnimationCurrentCamera
        {
            get
            {
                IContext context = ViewportContext;
                if (context == null)
                {
                    return null;
                }

                IAnimationCurrents currents = context.Get<IAnimationCurrents>();
                return currents?.CurrentCamera;
            }
        }

        public int ViewportWidth
        {
            get 
            {
                // This is 0 when there is no normal-mode render target, and that zero then becomes
                // a divisor in PixelToImagePlaneCoordinates.
                return _neurayRenderTargets.NormalModeTarget?.Width ?? 0;
            }
        }

        public int ViewportHeight
        {
            get 
            { 
                return _neurayRenderTargets.NormalModeTarget?.Height ?? 0;
            }
        }

        public Float3 FirstVanishingPointAxis
        {
            get
            {
                // Any value other than Nx maps to +X; likewise, the second axis is -Z only for Nz
                // and +Z otherwise.
                if (_matchCameraViewModel.FirstVanishingPointAxis == VehicleBuilderOrientation.Nx)
                {
                    return Float3.NegXAxis;
                }

                return Float3.XAxis;
            }
        }

        public Float3 SecondVanishingPointAxis
        {
            get
            {
                if (_matchCameraViewModel.SecondVanishingPointAxis == VehicleBuilderOrientation.Nz)
                {
                    return Float3.NegZAxis;
                }

                return Float3.ZAxis;
            }
        }

        private void StartEditing()
        {
            // A fresh object is kept even with no animation camera, so EndEditing still unlocks
            // later; it simply has nothing to write back.
            _cameraDataBackup = new CameraManipulationData();
            ICameraDataModel cameraDataModel = AnimationCurrentCamera;

            if (cameraDataModel != null)
            {
                _cameraDataBackup.FromCameraData(cameraDataModel);
            }

            LockUi();
        }

        private void EndEditing()
        {
            if (_cameraDataBackup == null)
            {
                return;
            }

            ICameraDataModel cameraDataModel = AnimationCurrentCamera;

            if (cameraDataModel != null)
            {
                // Restores the pre-edit state through the animation changers, undoing every
                // preview write made by Edit.
                _cameraDataBackup.WriteToCamera(cameraDataModel, _animationPositionChanger, _animationChanger);
            }

            // Cleared before unlocking, so a second EndEditing returns at once.
            _cameraDataBackup = null;

            UnlockUi();
        }

        private void Edit()
        {
            ICameraDataModel cameraDataModel = AnimationCurrentCamera;

            if (cameraDataModel == null)
            {
                return;
            }

            bool flipReferenceAxes;
            CameraManipulationData cameraData;

            // Undefined becomes true whenever the solve fails, from missing points or from
            // unusable geometry; Apply reads it to refuse OK.
            _matchCameraViewModel.Undefined = !CameraDataFromVanishingPoints(_matchCameraViewModel.VanishingPoints, _matchCameraViewModel.NumVanishingPoints, cameraDataModel,
                                                                             ViewportWidth, ViewportHeight, FirstVanishingPointAxis, SecondVanishingPointAxis, _matchCameraViewModel.LockRotation,
                                                                             out flipReferenceAxes, out cameraData);

            if (!_matchCameraViewModel.Undefined)
            {
                // Preview only: written to the animation camera, which EndEditing later overwrites
                // with the backup unless Apply clears it first.
                cameraData.WriteToCamera(cameraDataModel, _animationPositionChanger, _animationChanger);
            }
            else if (flipReferenceAxes)
            {
                // The twist check asked for flipped axes, so the first axis is toggled between Nx
                // and Px. If the view model raises PropertyChanged for that change,
                // OnPropertyChanged reruns Edit with the new axis.
                FlipReferenceAxes();
            }
        }

        private void Apply(object sender, EventArgs e)
        {
            // Returns without unlocking, so the UI stays locked while the last solve is undefined.
            if (_matchCameraViewModel.Undefined)
            {
                return;
            }

            ICameraDataModel cameraDataModel = AnimationCurrentCamera;

            if (cameraDataModel == null)
            {
                return;
            }

            CameraManipulationData cameraData;
            bool flipReferenceAxes;

            // Solves again from the current view model state instead of reusing the result from
            // Edit.
            if (CameraDataFromVanishingPoints(_matchCameraViewModel.VanishingPoints, _matchCameraViewModel.NumVanishingPoints, cameraDataModel,
                                              ViewportWidth, ViewportHeight, FirstVanishingPointAxis, SecondVanishingPointAxis, _matchCameraViewModel.LockRotation,
                                              out flipReferenceAxes, out cameraData))
            {
                // The final result goes to the project camera through the UI changers, not the
                // animation changers used for the preview.
                if (ProjectCurrentCamera != null)
                {
                    cameraData.WriteToCamera(ProjectCurrentCamera, _uiPositionChanger, _uiChanger);
                }

                // Dropping the backup stops a later EndEditing from restoring the old animation
                // camera. If the solve fails here the backup stays, yet the UI is still unlocked
                // below.
                _cameraDataBackup = null;
            }

            UnlockUi();
        }

        private void FlipReferenceAxes()
        {
            // Only Nx and Px are toggled; any other value stays as it is.
            if (_matchCameraViewModel.FirstVanishingPointAxis == VehicleBuilderOrientation.Nx)
            {
                _matchCameraViewModel.FirstVanishingPointAxis = VehicleBuilderOrientation.Px;
            }
            else if (_matchCameraViewModel.FirstVanishingPointAxis == VehicleBuilderOrientation.Px)
            {
                _matchCameraViewModel.FirstVanishingPointAxis = VehicleBuilderOrientation.Nx;
            }
        }

        /// <summary>
        /// Returns true only when every step yields a usable result. cameraData always starts as a
        /// copy of the current camera, so on success it holds the old values with angles, distance
        /// and field of view replaced; azimuth keeps its old value when lockRotation is set.
        /// </summary>
        private static bool CameraDataFromVanishingPoints(Point?[] vanishingPoints, NumberOfVanishingPoints perspectiveType, ICameraDataModel cameraDataModel, 
                                                          int width, int height, Float3 firstVanishingPointAxis, Float3 secondVanishingPointAxis, 
                                                          bool lockRotation, out bool flipReferenceAxes, out CameraManipulationData cameraData)
        {
            flipReferenceAxes = false;
            cameraData = new CameraManipulationData();

            if (cameraDataModel == null)
            {
                return false;
            }

            cameraData.FromCameraData(cameraDataModel);

            if (vanishingPoints == null)
            {
                return false;
            }

            // Two-point mode needs the first two entries and any other mode the first three; extra
            // entries are ignored.
            if (perspectiveType == NumberOfVanishingPoints.Two)
            {
                if (vanishingPoints.Length < 2 || vanishingPoints[0] == null || vanishingPoints[1] == null)
                {
                    return false;
                }
            }
            else if (vanishingPoints.Length < 3 || vanishingPoints[0] == null || vanishingPoints[1] == null || vanishingPoints[2] == null)
            {
                return false;
            }

            Float2 vp1 = PixelToImagePlaneCoordinates(vanishingPoints[0].Value, width, height);
            Float2 vp2 = PixelToImagePlaneCoordinates(vanishingPoints[1].Value, width, height);

            Float2 principalPoint;
            if (perspectiveType == NumberOfVanishingPoints.Two)
            {
                // With two points the principal point is taken as the image centre, which is (0,
                // 0) in image-plane coordinates.
                principalPoint = new Float2(0, 0);
            }
            else
            {
                Float2 vp3 = PixelToImagePlaneCoordinates(vanishingPoints[2].Value, width, height);
                // With three mutually perpendicular directions, the principal point is the
                // orthocentre of the triangle their vanishing points form.
                principalPoint = ComputeOrthocenter(vp1, vp2, vp3);
            }

            float focalLength = ComputeFocalLength(vp1, vp2, principalPoint);
            Matrix34 rotationMatrix = ComputeCameraRotationMatrix(vp1, vp2, principalPoint, focalLength);

            // The third direction is the cross product of two unit vectors, so the determinant
            // equals the squared sine of the angle between them. It reaches 1 only when they are
            // perpendicular, which the focal length ensures only if the principal point projects
            // between the two vanishing points. A NaN determinant fails this comparison, so it
            // falls through to the NaN check below.
            if (Math.Abs(rotationMatrix.CalculateDeterminant() - 1) > Epsilon)
            {
                return false;
            }

            float verticalFieldOfView = ComputeVerticalFieldOfView(focalLength, width, height);

            // Catches a negative value under the square root in ComputeFocalLength; its NaN passes
            // the determinant test above.
            if (float.IsNaN(verticalFieldOfView))
            {
                return false;
            }

            // Combines the solved rotation with the selected first and second axes and their cross
            // product, so the chosen axis directions decide the resulting angles.
            rotationMatrix = Matrix34.Multiply(rotationMatrix, new Matrix34(firstVanishingPointAxis, secondVanishingPointAxis,
                                                                            Float3.Cross(firstVanishingPointAxis, secondVanishingPointAxis), Float3.Origin));
            // Uses the previous distance and field of view, taken from the copied camera data.
            float distance = ComputeDistance(cameraData.Distance, cameraData.PerspectiveVFieldOfView, verticalFieldOfView);

            Float3 scaling;
            Float3 shearing;
            float twist;
            float incline;
            float azimuth;

            // Scaling and shearing are unused; only the three angles feed the camera.
            Matrix34.Decompose(rotationMatrix, out scaling, out shearing, out twist, out incline, out azimuth);

            if (float.IsNaN(twist) || float.IsNaN(incline) || float.IsNaN(azimuth))
            {
                return false;
            }

            if (!lockRotation)
            {
                // Angles are stored negated; with lockRotation set, the copied azimuth is kept.
                cameraData.Azimuth = -azimuth;
            }

            // A twist beyond ±π/2 returns false with a flip request after azimuth has already been
            // set; callers discard cameraData when the result is false.
            if (twist < -(float)(Math.PI / 2.0) || twist > (float)(Math.PI / 2.0))
            {
                flipReferenceAxes = true;
                return false;
            }
            
            // Only reached when twist lies in [-π/2, π/2], so a successful solve never stores a
            // larger twist magnitude.
            cameraData.Incline = -incline;
            cameraData.Twist = -twist;
            cameraData.Distance = distance;
            cameraData.PerspectiveVFieldOfView = verticalFieldOfView;

            return true;
        }

        private static Float2 ComputeOrthocenter(Float2 a, Float2 b, Float2 c)
        {
            Float2 orthocenter = Float2.Origin;

            // X and Y are computed separately. When two points share a Y value within Epsilon, the
            // side between them is horizontal, so the altitude from the third point is vertical
            // and its X is the answer; equal X values mirror this for Y.
            if (Math.Abs(b.Y - c.Y) < Epsilon)
            {
                orthocenter.X = a.X;
            }
            else if (Math.Abs(a.Y - c.Y) < Epsilon)
            {
                orthocenter.X = b.X;
            }
            else if (Math.Abs(a.Y - b.Y) < Epsilon)
            {
                orthocenter.X = c.X;
            }
            else
            {
                float k = (c.Y - b.Y);
                float l = (a.Y - c.Y);
                float m = (b.Y - a.Y);

                float numerator = a.Y * a.Y * k + b.X * c.X * k
                                  + b.Y * b.Y * l + a.X * c.X * l
                                  + c.Y * c.Y * m + a.X * b.X * m;
                // This is twice the signed area of the triangle, so collinear points divide by
                // zero and give infinity or NaN.
                float denominator = a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y);

                orthocenter.X = numerator / denominator;
            }

            if (Math.Abs(b.X - c.X) < Epsilon)
            {
                orthocenter.Y = a.Y;
            }
            else if (Math.Abs(a.X - c.X) < Epsilon)
            {
                orthocenter.Y = b.Y;
            }
            else if (Math.Abs(a.X - b.X) < Epsilon)
            {
                orthocenter.Y = c.Y;
            }
            else
            {
                // Example: a = (0, 1), b = (-1, 0), c = (1, 0). Since b and c share a Y value, X =
                // 0. For Y, k = -2, l = 1 and m = 1, so the numerator 2 over the denominator 2
                // gives Y = 1, the right-angle corner a.
                float k = (b.X - c.X);
                float l = (c.X - a.X);
                float m = (a.X - b.X);

                float numerator = a.X * a.X * k + b.Y * c.Y * k
                                  + b.X * b.X * l + a.Y * c.Y * l
                                  + c.X * c.X * m + a.Y * b.Y * m;

                // Same value as the X denominator, twice the signed area.
                float denominator = a.Y * (c.X - b.X) + b.Y * (a.X - c.X) + c.Y * (b.X - a.X);

                orthocenter.Y = numerator / denominator;
            }

            return orthocenter;
        }

        private static float ComputeFocalLength(Float2 vp1, Float2 vp2, Float2 principalPoint)
        {
            // Unit direction from vp2 towards vp1.
            Float2 orthocenterToSecondVP = new Float2(vp1.X - vp2.X, vp1.Y - vp2.Y).Normalize();
            Float2 principalPointTovp2 = new Float2(principalPoint.X - vp2.X, principalPoint.Y - vp2.Y);

            float k = Float2.Dot(orthocenterToSecondVP, principalPointTovp2);
            // h is the foot of the perpendicular from the principal point onto the line through
            // both vanishing points.
            Float2 h = new Float2(k * orthocenterToSecondVP.X + vp2.X, k * orthocenterToSecondVP.Y + vp2.Y);

            float hTOr = new Float2(principalPoint.X - h.X, principalPoint.Y - h.Y).Magnitude();
            float hToVp2 = new Float2(vp2.X - h.X, vp2.Y - h.Y).Magnitude();
            float hToVp1 = new Float2(vp1.X - h.X, vp1.Y - h.Y).Magnitude();
            // f² = |h-vp1|·|h-vp2| - |h-principal|², which makes the two view rays perpendicular
            // when h lies between the points; a negative difference gives NaN. Example: vp1 = (1,
            // 0), vp2 = (-1, 0) and principal point (0, 0) give h = (0, 0) and f = 1.
            float focalLength = (float)Math.Sqrt(hToVp2 * hToVp1 - hTOr * hTOr);

            return focalLength;
        }

        private static Matrix34 ComputeCameraRotationMatrix(Float2 vp1, Float2 vp2, Float2 principalPoint, float focalLength)
        {
            // Each vanishing point minus the principal point, with -focalLength as depth, gives
            // the camera-space direction of one world axis.
            Float3 r1 = new Float3(vp1.X - principalPoint.X, vp1.Y - principalPoint.Y, -focalLength); ;
            float r1n = r1.Magnitude();
            Float3 r1Normal = r1.Normalize();
            Float3 r2 = new Float3(vp2.X - principalPoint.X, vp2.Y - principalPoint.Y, -focalLength);
            float r2n = r2.Magnitude();
            Float3 r2Normal = r2.Normalize();
            Float3 r3 = Float3.Cross(r1Normal, r2Normal);
            
            // The first three arguments hold the X, Y and Z components of the two unit directions
            // and their cross product; the fourth is a zero vector.
            return new Matrix34(new Float3(r1.X / r1n, r2.X / r2n, r3.X), new Float3(r1.Y / r1n, r2.Y / r2n, r3.Y), new Float3(-focalLength / r1n, -focalLength / r2n, r3.Z), new Float3(0, 0, 0));
        }

        private static float ComputeVerticalFieldOfView(float focalLength, int width, int height)
        {
            // Height over width is the image height in image-plane units. Example: 1000 × 500
            // pixels and f = 1 give atan(0.5) ≈ 0.464.
            return (float)Math.Atan(((float)height / (float)width) / focalLength);
        }

        private static float ComputeDistance(float oldDistance, float oldFieldOfView, float newFieldOfView)
        {
            // Scales the distance so an object at the old distance keeps its on-screen size when
            // the field of view changes. Example: distance 10, an old angle of 1.0 and a new angle
            // of 0.5 give 10 × tan(0.5) / tan(0.25) ≈ 21.4.
            return oldDistance * (float)(Math.Tan(oldFieldOfView / 2.0f) / Math.Tan(newFieldOfView / 2.0f));
        }

        /// <summary>
        /// Maps pixels to a plane centred on the image with Y up, both axes in units of the width:
        /// the centre becomes (0, 0) and the top-left (-0.5, 0.5 * height / width). A zero width
        /// gives infinity or NaN.
        /// </summary>
        private static Float2 PixelToImagePlaneCoordinates(Point p, int width, int height)
        {
            // Example: for 1000 × 500 pixels, pixel (750, 125) becomes (0.25, 0.125).
            return new Float2((float)(p.X / width - 0.5), (float)((height / 2.0 - p.Y) / width));
        }

        private void LockUi()
        {
            // Saved before anything changes, so UnlockUi can restore both modes.
            _cameraModeBackup = ToolbarViewModel?.CurrentCameraMode ?? ManipulateModes.None;
            _manipulateModeBackup = ToolbarViewModel?.ManipulationMode ?? ManipulateModes.None;

            // Cleared on the match-camera view model; the toolbar's own modes are left untouched
            // here.
            _matchCameraViewModel.CameraMode = ManipulateModes.None;

            HandleLockUnlockUi(true);
        }

        private void UnlockUi()
        {
            // Restores the modes even if LockUi never ran; in that case they are the field
            // defaults or the values from an earlier session.
            if (ToolbarViewModel != null)
            {
                ToolbarViewModel.CurrentCameraMode = _cameraModeBackup;
                ToolbarViewModel.ManipulationMode = _manipulateModeBackup;
            }

            HandleLockUnlockUi(false);
        }

        private void HandleLockUnlockUi(bool lockUi)
        {
            if (_uiLocked == lockUi)
            {
                return;
            }

            // Flags match mode on the manipulation manager, then hides the viewport toolbar and
            // disables the main menu, the document content and the timeline content; unlocking
            // reverses each of these.
            _cameraManipulationManager.IsMatchCameraMode = lockUi;

            if (ViewportViewModel != null)
            {
                ViewportViewModel.ShowToolbar = !lockUi;
            }

            // Only a MainWindow instance is handled; any other window gets just the manager flag
            // and the toolbar change.
            MainWindow mainWindow = _mainWindowProvider.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                if (mainWindow.MainMenu != null)
                {
                    mainWindow.MainMenu.IsEnabled = !lockUi;
                }

                FrameworkElement mainDocumentControl = mainWindow.DocumentPanel.Content as FrameworkElement;
                if (mainDocumentControl != null)
                {
                    mainDocumentControl.IsEnabled = !lockUi;
                }

                FrameworkElement timelineControl = mainWindow.TimelinePanel.Content as FrameworkElement;
                if (timelineControl != null)
                {
                    timelineControl.IsEnabled = !lockUi;
                }
            }

            // Recorded last, after every control has been updated.
            _uiLocked = lockUi;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Visibility opens and closes an edit session, and changes to the points, their count
            // or either axis trigger a new preview solve; other properties, including
            // LockRotation, do not. Becoming visible twice without hiding backs up the camera
            // again, overwriting the first snapshot.
            if (e.PropertyName == "Visible")
            {
                if (_matchCameraViewModel.Visible)
                {
                    StartEditing();
                }
                else
                {
                    EndEditing();
                }
            }
            else if (e.PropertyName == "VanishingPoints" || e.PropertyName == "NumVanishingPoints" 
                     || e.PropertyName == "FirstVanishingPointAxis" || e.PropertyName == "SecondVanishingPointAxis")
            {
                Edit();
            }
        }
    }
}
