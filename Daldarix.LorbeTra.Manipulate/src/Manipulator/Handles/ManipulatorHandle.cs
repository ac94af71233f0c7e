/*
 * Base for manipulator handles that holds a handle's transform, selection, enabled and hover state
 * and passes on drag results. Setting Position calls RepositionHandle. Setting Selected, Enabled
 * or MouseOver calls RecolorHandle, so derived handles update their look at once. Derived handles
 * report each incremental transform through ChangePositionBy, which raises
 * ManipulatorPositionChanged. OnSelected is raised on every Selected assignment, even when the
 * value does not change.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.ObjectBuilder;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;


namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    /// <summary>
    ///  Base component type for handles; dumb version...
    /// </summary>
    public abstract class ManipulatorHandle : IBuilderAware, IPickable
    {
        public class ManipulatorHandleChangedEventArgs : EventArgs
        {
            public ManipulatorHandle ManipulatorHandle { get; set; }
            /// <summary>
            /// Holds only one step's change, such as the per-move scale matrix from the axial scale
            /// handle, not the total since the pick.
            /// </summary>
            public Matrix34 IncrementalChange { get; set; } = Matrix34.Identity;

            public ManipulatorHandleChangedEventArgs(ManipulatorHandle handle, Matrix34 change)
            {
                this.IncrementalChange = change;
                this.ManipulatorHandle = handle;
            }
        }

        #region Events

        public event EventHandler<ManipulatorHandleChangedEventArgs> ManipulatorPositionChanged;
        public event EventHandler OnSelected;


        #endregion


        #region Properties

        private Matrix34 position = Matrix34.Identity;

        public Matrix34 Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
                this.RepositionHandle();
            }
        }

        private bool selected = false;

        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;

                // Raised with null args before recoloring, on every assignment including repeats.
                this.OnSelected?.Invoke(this, null);

                this.RecolorHandle();
            }
        }

        protected bool enabled = true;
        /// <summary>
        /// Taken from the toolkit's faded gray in the constructor; derived RecolorHandle uses it
        /// for both colors when disabled.
        /// </summary>
        protected Color4F _disabledColor;

        public virtual bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
                this.RecolorHandle();
            }
        }

        private bool _mouseOver;
        public bool MouseOver
        {
            get
            {
                return this._mouseOver;
            }
            set
            {
                // Unlike Selected and Enabled, repeated assignments skip the recolor.
                if (this._mouseOver == value)
                {
                    return;
                }
                this._mouseOver = value;
                this.RecolorHandle();
            }
        }

        public string Tag { get; set; }
        public virtual IViewBaseContext CurrentViewContext { get; set; }

        #endregion


        #region Constructors

        public ManipulatorHandle(IManipulatorDrawingToolkit manipulatorDrawingToolkit)
        {
            this._disabledColor = manipulatorDrawingToolkit.FadedGrayColor;
        }

        #endregion


        /// <summary>
        /// Listeners receive the diff wrapped with this handle as sender and as the args' handle.
        /// </summary>
        protected virtual void ChangePositionBy(Matrix34 diff)
        {
            this.ManipulatorPositionChanged?.Invoke(this, new ManipulatorHandleChangedEventArgs(this, diff));
        }



        // get*axisValue are meant to be able to return the "*" axis component of a vector if you supply its
        // X/Y/Z axis...
        protected static float GetAxisValue(Float3 vals, Float3 axisWanted)
        {
            // Exact comparison against the signed world axes; any other direction, including a
            // normalized diagonal, gives 0. Example: vals (3,4,5) with axis -Y gives 4.
            if ((axisWanted == Float3.XAxis)
                || (axisWanted == -Float3.XAxis))
            {
                return vals.X;
            }

            if ((axisWanted == Float3.YAxis)
                || (axisWanted == -Float3.YAxis))
            {
                return vals.Y;
            }

            if ((axisWanted == Float3.ZAxis)
                || (axisWanted == -Float3.ZAxis))
            {
                return vals.Z;
            }

            return 0;
        }

        // ... note that this can return in garbage on invalid input..
        protected static void GetTangentAxisValues(Float3 vals, Float3 axisToRemove, out Float2 outVals)
        {
            // Drops the named axis and keeps the other two in X, Y, Z order; example: vals (3,4,5)
            // removing Y gives (3,5). For a non-axis direction outVals is left as a freshly
            // created Float2.
            outVals = new Float2();
            if ((axisToRemove == Float3.XAxis)
                || (axisToRemove == -Float3.XAxis))
            {
                outVals.X = vals.Y;
                outVals.Y = vals.Z;
            }
            else if ((axisToRemove == Float3.YAxis)
                     || (axisToRemove == -Float3.YAxis))
            {
                outVals.X = vals.X;
                outVals.Y = vals.Z;
            }
            else if ((axisToRemove == Float3.ZAxis)
                     || (axisToRemove == -Float3.ZAxis))
            {
                outVals.X = vals.X;
                outVals.Y = vals.Y;
            }
        }



        public abstract void OnBuiltUp(string id);
        public abstract void OnTearingDown();

        public abstract void OnDraw(IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner);
        protected abstract void RepositionHandle();
        protected abstract void RecolorHandle();

        /// <summary>
        /// Two entry points for a pick, one with mouse event args and one without; the generic
        /// subclass sends both to a point-based overload.
        /// </summary>
        public abstract void OnPicked(IDrawControl drawControl, MouseEventArgs eventArgs);
        public abstract void OnPicked(IDrawControl drawControl);
        public abstract void OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs);
    }
}
