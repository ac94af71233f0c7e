/*
 * Turns mouse drags into orbit-camera parameters (azimuth, incline, twist, distance, focus and
 * vertical field of view) and publishes the resulting world matrix. A mouse-down handler picks a
 * drag state, but only when no drag is active. HandleMouseMove then applies the movement since the
 * last event to the parameter that state names and calls UpdateCamera. UpdateCamera rebuilds the
 * matrix with Matrix34.PolarCamera, raises CameraUpdated, and stores the matrix as
 * lastWorldMatrix, whose axes the next focus pan moves along. HandleMouseUp ends the drag, and
 * Initialize seeds every parameter from an existing camera matrix.
 */
using System;
using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.Cloud.Common.Viewer
{
    /// <summary>
    /// Carries the matrix, focus and vertical field of view computed by UpdateCamera to
    /// CameraUpdated handlers.
    /// </summary>
    public class CameraUpdatedEventArgs : EventArgs
    {
        public Matrix34 WorldMatrix { get; }
        public Float3 Focus { get; }
        public float PerspectiveFieldOfView { get; }

        public CameraUpdatedEventArgs(Matrix34 worldMatrix, Float3 focus, float perspectiveFOV)
        {
            WorldMatrix = worldMatrix;
            Focus = focus;
            PerspectiveFieldOfView = perspectiveFOV;
        }
    }

    public class SimpleCameraController
    {
        Point lastMouseLocation;
        Point mouseDownLocation;
        /// <summary>
        /// Used only by the perspective drag: each horizontal pixel changes the distance ratio by
        /// 0.5 percent.
        /// </summary>
        const double distanceRate = 0.005f;
        Modes mode;
        OverrideModes overrideMode;

        MouseButtonStates mouseButtonState;
        Matrix34 lastWorldMatrix;

        public event EventHandler<CameraUpdatedEventArgs> CameraUpdated;

        public double Azimuth { get; set; }
        public double Incline { get; set; }
        public double Twist { get; set; }
        public double Distance { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Float3 Focus { get; set; }

        public double PerspectiveVFieldOfView { get; set; }

        public Modes Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Defaults give a 10-unit orbit around the origin with a 15 degree vertical field of view,
        /// about 0.2618 radians.
        /// </summary>
        public SimpleCameraController()
        {
            Azimuth = .5f;
            Incline = .5f;
            Twist = 0;

            Distance = 10;
            Width = 100;
            Height = 100;
            Focus = new Float3(0f, 0f, 0f);
            lastWorldMatrix = Matrix34.Identity;
            PerspectiveVFieldOfView = 15 / 180d * Math.PI; // 15 degrees
        }

        /// <summary>
        /// Width and Height must each be at least 1, because the perspective drag divides Width by
        /// Height. The rotation is negated on X and Y so that the values match the Azimuth and
        /// Incline sign convention used by PolarCamera.
        /// </summary>
        public void Initialize(Matrix34 worldMatrix, Float3 focus, Size size, double perspectiveVFOV)
        {
            if(size.Width < 1 || size.Height < 1)
            {
                throw new ArgumentException("size");
            }

            Float3 translation;
            Float3 scale;
            Matrix34.Decompose(worldMatrix, out translation, out scale, out var rotation);

            // Distance is taken from the translation's offset from the focus.
            Distance = translation.Subtract(focus).Magnitude();
            Azimuth = -rotation.Y;
            Incline = -rotation.X;
            Twist = rotation.Z;
            Focus = focus;
            Width = size.Width;
            Height = size.Height;
            PerspectiveVFieldOfView = perspectiveVFOV;
            lastWorldMatrix = worldMatrix;
        }

        void PickFocus(Point position)
        {
            Console.WriteLine("PickFocus - {0},{1}", position.X, position.Y);
        }

        void PickObject(Point position)
        {
            Console.WriteLine("PickObject - {0},{1}", position.X, position.Y);
        }

        /// <summary>
        /// Ignored while another drag is active, so a second button cannot switch the drag midway.
        /// </summary>
        public void HandleRightMouseDown(Point position)
        {
            if(mouseButtonState != MouseButtonStates.NotDragging)
            {
                return;
            }

            lastMouseLocation = position;
            mouseDownLocation = position;
            mouseButtonState = MouseButtonStates.DraggingCameraDistance;
        }

        public void HandleMiddleMouseDown(Point position)
        {
            if(mouseButtonState != MouseButtonStates.NotDragging)
            {
                return;
            }

            lastMouseLocation = position;
            mouseDownLocation = position;
            mouseButtonState = MouseButtonStates.DraggingCameraFocus;
        }

        /// <summary>
        /// A pending pick override is consumed by this one click and reset to None without starting
        /// a drag. Otherwise Alt forces an orbit drag whatever Mode is set to.
        /// </summary>
        public void HandleLeftMouseDown(Point position, bool alt, bool ctrl, bool shift)
        {
            if(mouseButtonState != MouseButtonStates.NotDragging)
            {
                return;
            }

            lastMouseLocation = position;
            mouseDownLocation = position;

            switch(overrideMode)
            {
                case OverrideModes.PickFocus:
                    PickFocus(position);
                    overrideMode = OverrideModes.None;
                    break;
                
                case OverrideModes.PickObject:
                    PickObject(position);
                    overrideMode = OverrideModes.None;
                    break;
                
                case OverrideModes.None:
                    if(alt)
                    {
                        mouseButtonState = MouseButtonStates.DraggingCameraAzimuthIncline;
                        return;
                    }

                    switch(mode)
                    {
                        case Modes.CameraAzimuthIncline:
                            mouseButtonState = MouseButtonStates.DraggingCameraAzimuthIncline;
                            break;

                        case Modes.MoveCameraFocus:
                            mouseButtonState = MouseButtonStates.DraggingCameraFocus;
                            break;

                        case Modes.CameraDistance:
                            mouseButtonState = MouseButtonStates.DraggingCameraDistance;
                            break;

                        case Modes.CameraPerspective:
                            mouseButtonState = MouseButtonStates.DraggingCameraPerspective;
                            break;

                        case Modes.CameraTwist:
                            mouseButtonState = MouseButtonStates.DraggingCameraTwist;
                            break;

                        case Modes.ObjectTumble:
                            mouseButtonState = MouseButtonStates.DraggingObjectTumble;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Deltas are taken from lastMouseLocation, which is updated after every move. Each call
        /// therefore applies only the motion since the previous event, not the motion since
        /// mouse-down.
        /// </summary>
        public void HandleMouseMove(Point position)
        {
            double deltax;
            double deltay;

            if(mouseButtonState == MouseButtonStates.NotDragging)
            {
                return;
            }

            deltax = position.X - lastMouseLocation.X;
            deltay = position.Y - lastMouseLocation.Y;

            Vector vd = new Vector(position.X - lastMouseLocation.X, position.Y - lastMouseLocation.Y);

            switch(mouseButtonState)
            {
                case MouseButtonStates.DraggingCameraAzimuthIncline:
                    // Rotates by 0.01 radian per pixel, so a 50-pixel drag turns the camera 0.5
                    // radian.
                    Azimuth += deltax * .01f;
                    Incline += deltay * .01f;
                    UpdateCamera();
                    break;

                case MouseButtonStates.DraggingCameraFocus:
                    // Pans the focus in the last camera's screen plane at 1 unit per 100 pixels.
                    // Dragging right moves the focus along minus axis A, and dragging down moves
                    // it along axis B.
                    Focus = Focus.Add(
                        Float3.Add(Float3.Scale(lastWorldMatrix.A, -(float)vd.X / 100f),
                        Float3.Scale(lastWorldMatrix.B, (float)vd.Y / 100f)));
                    UpdateCamera();
                    break;

                case MouseButtonStates.DraggingCameraDistance:
                    // A 100-pixel drag to the right scales the distance by 0.9. The clamp stops
                    // the distance reaching zero or going negative once a single move exceeds 1000
                    // pixels.
                    Distance *= 1.0 - deltax * 0.001;
                    if(Distance < .01)
                    {
                        Distance = .01;
                    }

                    UpdateCamera();
                    break;

                case MouseButtonStates.DraggingCameraPerspective:
                    {
                        // The viewing height at the focus is measured before the distance changes.
                        Size vlookat = GetViewingSizeAtFocusDistance(Width / Height);

                        var saveR = 1.0 - vd.X * distanceRate;
                        if(saveR < .5)
                        {
                            saveR = .5;
                        }

                        if(saveR > 1.5)
                        {
                            saveR = 1.5;
                        }

                        // Recomputes the field of view so that the old viewing height fits at the
                        // new distance, which keeps the focus framing fixed while the perspective
                        // changes. For example, a 20-pixel drag right gives a ratio of 0.9: the
                        // distance shrinks by 10 percent and the angle widens.
                        PerspectiveVFieldOfView = (float)(2 * Math.Atan2(vlookat.Height / 2, Distance * saveR));

                        Distance *= (float)saveR;
                        UpdateCamera();
                        break;
                    }

                case MouseButtonStates.DraggingCameraTwist:
                    {
                        Point screenCenter = new Point(Width / 2, Height / 2);

                        // Angle between the previous and current cursor directions around the
                        // screen center. At the exact center there is no direction, so the move
                        // does not twist.
                        Float3 toMouseDown = new Float3(lastMouseLocation.X - screenCenter.X, lastMouseLocation.Y - screenCenter.Y, 0);
                        Float3 toMouse = new Float3(position.X - screenCenter.X, position.Y - screenCenter.Y, 0.0f);

                        if(toMouseDown.Magnitude() == 0 || toMouse.Magnitude() == 0)
                        {
                            break;
                        }

                        toMouseDown = toMouseDown.Normalize();
                        toMouse = toMouse.Normalize();

                        Float3 cross = Float3.Cross(toMouseDown, toMouse);

                        // For unit vectors, the cross product's Z is the sine of the signed angle
                        // between them, so each move twists by at most a quarter turn in either
                        // direction.
                        Twist -= (float)Math.Asin(cross.Z);
                        UpdateCamera();
                        break;
                    }

                // Tumble drags are accepted but change nothing yet, and they do not trigger
                // UpdateCamera.
                case MouseButtonStates.DraggingObjectTumble:
                case MouseButtonStates.NotDragging:
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }

            lastMouseLocation = position;
        }

        /// <summary>
        /// With distance 10 and a 15 degree field of view, the height is 2 × 10 × tan(7.5°), about
        /// 2.633. The width scales that by the aspect ratio.
        /// </summary>
        Size GetViewingSizeAtFocusDistance(double aspectRatio)
        {
            // Height at the focus is twice the distance times tan of half the vertical angle.
            var atFocusHeight = 2 * Distance * Math.Tan(PerspectiveVFieldOfView / 2);

            var atFocusWidth = aspectRatio * atFocusHeight;

            return new Size(atFocusWidth, atFocusHeight);
        }

        /// <summary>
        /// Ends any drag whatever the button, and the position is not used.
        /// </summary>
        public void HandleMouseUp(Point position)
        {
            mouseButtonState = MouseButtonStates.NotDragging;
        }

        /// <summary>
        /// Public so that callers who set the properties directly can publish the change.
        /// lastWorldMatrix is stored after the event is raised, so handlers run before the next pan
        /// basis changes.
        /// </summary>
        public void UpdateCamera()
        {
            var worldMatrix = Matrix34.PolarCamera(Focus, (float)Distance, (float)Azimuth, (float)Incline, (float)Twist);
            CameraUpdated?.Invoke(this, new CameraUpdatedEventArgs(worldMatrix, Focus, (float) PerspectiveVFieldOfView));
            lastWorldMatrix = worldMatrix;
        }
    }
}
