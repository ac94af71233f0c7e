/*
 * Generic handle base that owns a drawing-data object of type TData and connects the handle to
 * user settings and the document context. The constructor creates TData, passing the handle in,
 * and hooks OnSelected to switch the overlay cursor, hiding the overlay on deselect. OnBuiltUp
 * applies the absolute-manipulation setting and subscribes to setting and context changes, and
 * OnTearingDown removes those subscriptions. Both public OnPicked overloads go to the abstract
 * point overload with the current pixel mouse position, and ChangePositionBy repositions the
 * handle before raising the change event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;

using Daldarix.ObjectPanarchy.Panarchy;

using Daldarix.Presentation.BasicControls.Helpers;

using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    public abstract class ManipulatorHandle<TData> : ManipulatorHandle where TData : ManipulatorHandleDrawingData
    {
        private readonly IDocumentBaseContext _documentContext;
        private readonly IUserSettings _userSettings;

        #region Members, Properties

        private TData drawingdata = null;
        public TData DrawingData
        {
            get { return this.drawingdata; }
            protected set { this.drawingdata = value; }
        }

        /// <summary>
        /// Text offset is 110 units at a 540-unit-high viewport and scales linearly with the actual
        /// height.
        /// </summary>
        private const double DefaultTextSpacing = 110;
        private const double DefaultViewportHeight = 540;
        
        #endregion


        /// <summary>
        /// Derived handles start a drag here with the cursor already converted to pixel
        /// coordinates.
        /// </summary>
        protected abstract void OnPicked(IDrawControl drawControl, Point mousePos);

        protected ManipulatorHandle(IDocumentBaseContext documentContext,
                                    IUserSettings userSettings,
                                    IManipulatorDrawingToolkit manipulatorDrawingToolkit,
                                    ManipulateModes cursorOverride = ManipulateModes.None) : base(manipulatorDrawingToolkit)
        {
            // TData is built by reflection with this handle as its only constructor argument, so
            // TData needs a public constructor that accepts it, or Activator throws.
            this.DrawingData = Activator.CreateInstance(typeof(TData), this) as TData;
            _documentContext = documentContext;
            _userSettings = userSettings;
            // Switches the overlay cursor to this handle's mode on select and back to None on
            // deselect; the overlay is hidden only on deselect.
            OnSelected += (sender, args) =>
                          {
                              bool show = (sender as ManipulatorHandle)
                                         .Selected;
                              IViewBaseContext viewContext = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
                              TextOverlayHelper_Manipulator
                                 .SetCursor(show ? cursorOverride : ManipulateModes.None,
                                            viewContext);
                              if (!show)
                              {
                                  TextOverlayHelper_Manipulator
                                     .SetVisibility(show,
                                                    show ? cursorOverride : ManipulateModes.None,
                                                    viewContext);
                              }
                          };
        }

        private bool useAbsoluteAxis = true;
        private bool followManipulationPositionMode = true;

        #region Public Methods

        /// <summary>
        /// Follows the setting only while FollowManipulationPositionMode is true; otherwise
        /// UseAbsoluteAxis keeps its last value.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (followManipulationPositionMode)
            {
                if (e.PropertyName == nameof(this._userSettings.UseAbsoluteManipulation))
                {
                    UseAbsoluteAxis = this._userSettings.UseAbsoluteManipulation;
                }
            }
        }

        private void DocumentContextContextsChanged(object sender, EventArgs e)
        {
            // Dropping the view context makes AnimationCurrents return null until something sets
            // CurrentViewContext again.
            CurrentViewContext = null;
        }

        public override void OnBuiltUp(string id)
        {
            // The setting is applied once here even when FollowManipulationPositionMode is false;
            // only later changes are filtered.
            UseAbsoluteAxis = this._userSettings.UseAbsoluteManipulation;
            this._userSettings.PropertyChanged += UserSettingsPropertyChanged;
            _documentContext.ContextsChanged += DocumentContextContextsChanged;
        }

        public override void OnTearingDown()
        {
            this._userSettings.PropertyChanged -= UserSettingsPropertyChanged;
            _documentContext.ContextsChanged -= DocumentContextContextsChanged;
        }

        /// <summary>
        /// Null when no view context is set, or when that context returns no IAnimationCurrents.
        /// </summary>
        protected IAnimationCurrents AnimationCurrents => this.CurrentViewContext?.Get<IAnimationCurrents>();

        #endregion


        public bool UseAbsoluteAxis
        {
            get
            {
                return this.useAbsoluteAxis;
            }
            set
            {
                this.useAbsoluteAxis = value;
                // Switching between absolute and object-relative axes rebuilds the handle matrix
                // at once.
                this.RepositionHandle();
            }
        }

        public bool FollowManipulationPositionMode
        {
            get
            {
                return this.followManipulationPositionMode;
            }
            set
            {
                this.followManipulationPositionMode = value;
            }
        }

        #region Public Methods

        public override void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner)
        {
            this.DrawingData.Draw(pass);
        }
        #endregion

        protected override void ChangePositionBy(Matrix34 diff)
        {
            // The handle is rebuilt before listeners see the change, so it is already redrawn in
            // place when they update the object.
            this.RepositionHandle();
            base.ChangePositionBy(diff);
        }


        #region Helper Methods


        /// <summary>
        /// Uses the third row of the camera's world matrix; with no project camera it falls back to
        /// -Z.
        /// </summary>
        protected Float3 GetCameraViewDirection()
        {
            if (this.CurrentViewContext?.Get<IProjectCurrents>()?.CurrentCamera == null)
                return Float3.NegZAxis;

            return this.CurrentViewContext
                       .Get<IProjectCurrents>()
                       .CurrentCamera
                       .GetWorldMatrix().c;
        }

        public virtual ValueTuple<Point, bool> DetermineTextPosition(IDrawControl drawControl)
        {
            // Builds the frustum from the animation camera, which needs CurrentViewContext to be
            // set.
            Frustum cameraFrustum = CameraHelpers.GenerateFrustum(this.AnimationCurrents.CurrentCamera, drawControl.PixelBounds.Size);
            return this.DetermineTextPosition(drawControl,  cameraFrustum);
        }
        public virtual ValueTuple<Point, bool> DetermineTextPosition(IDrawControl drawControl, Frustum cameraFrustum)
        {
            Float3 positionInDeviceSpace = cameraFrustum.Project(this.Position.d);
            Float2 positionOnScreen = ScreenHelpers.DeviceSpaceToScreenSpace(positionInDeviceSpace, drawControl.Bounds);

            // left is the horizontal center of the control. A handle left of center puts its text
            // to the right and returns false, and at or right of center it puts the text to the
            // left and returns true.
            float left = (float)(drawControl.Bounds.Left + drawControl.Bounds.Width * 0.5);
            // by default the value of our vector from this handle Position.c will be drawn 
            // to the right of it at some offset; we need to check for when the screen space position 
            // for this handle is past a given threshold and offset our text to the left so it is always on-screen...
            double verticalScale = drawControl.Bounds.Height / DefaultViewportHeight;

            // Example: a 1080-high control gives a scale of 2 and an offset of 220; at a DPI scale
            // of 1.5 the text then shifts about 146.7 horizontally.
            double textOffset = (DefaultTextSpacing * verticalScale);

            if (positionOnScreen.X < left)
            {
                return new ValueTuple<Point, bool>(new Point(positionOnScreen.X + textOffset / DpiHelper.GetDpiScale().DpiScaleX, (int)positionOnScreen.Y), false);
            }
            else
            {
                return new ValueTuple<Point, bool>(new Point(positionOnScreen.X - textOffset / DpiHelper.GetDpiScale().DpiScaleX, (int)positionOnScreen.Y), true);
            }
        }

        #endregion

        protected Point DetermineMousePos(IDrawControl dc)
        {
            // The mouse position relative to the control is converted to a pixel position by the
            // control, which OnPicked and OnMouseMove then compare in pixels.
            return dc.GetPixelPosition(System.Windows.Input.Mouse.PrimaryDevice.GetPosition(dc));
        }

    

       

        public override void OnPicked(IDrawControl drawControl, MouseEventArgs eventArgs)
        {
            this.OnPicked(drawControl);
        }

        public override void OnPicked(IDrawControl drawControl)
        {
            this.OnPicked(drawControl, this.DetermineMousePos(drawControl));
        }
    }
}
