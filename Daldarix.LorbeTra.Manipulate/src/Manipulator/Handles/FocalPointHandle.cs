/*
 * A pickable sphere handle that owns a ManipulatorHandleDrawingData holding its mesh, color and
 * transform. The constructor sets the toolkit's solid sphere and plain yellow color, hovering
 * swaps the color to the outline variant, and Position reads and writes the drawing data's matrix
 * directly. OnDraw renders only while the handle is not selected, and Dispose releases the drawing
 * data once.
 */
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    public class FocalPointHandle : IPickable, IDisposable
    {
        #region Constructors

        public FocalPointHandle(IManipulatorDrawingToolkit manipulatorDrawingToolkit)
        {
            drawingdata = new ManipulatorHandleDrawingData(this);

            _manipulatorDrawingToolkit = manipulatorDrawingToolkit;

            drawingdata.DrawableMesh = manipulatorDrawingToolkit.SolidSphere;
            drawingdata.DrawMeshColor = manipulatorDrawingToolkit.YellowManipColor;
        }

        #endregion Constructors

        #region Properties and class level members

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        private bool _mouseOver;

        public bool MouseOver
        {
            get
            {
                return _mouseOver;
            }

            set
            {
                // Skipping unchanged values avoids reassigning the color on every repeated hover
                // update.
                if (_mouseOver == value)
                {
                    return;
                }

                _mouseOver = value;

                // True picks the outline color and false restores plain yellow, so the color
                // always follows the last hover state.
                drawingdata.DrawMeshColor = _mouseOver ? _manipulatorDrawingToolkit.YellowManipColorOutline : _manipulatorDrawingToolkit.YellowManipColor;
            }
        }

        private object tag;
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public Matrix34 Position
        {
            // No separate position is stored, so moving the handle moves what is drawn.
            get { return drawingdata.Matrix; }
            set
            {
                drawingdata.Matrix = value;
            }
        }

        private readonly ManipulatorHandleDrawingData drawingdata;

        public ManipulatorHandleDrawingData DrawingData
        {
            get { return drawingdata; }
        }

        private readonly IManipulatorDrawingToolkit _manipulatorDrawingToolkit;

        #endregion Properties and class level members

        #region IPickable members

        public void OnDraw(IDrawingPass pass)
        {
            // A selected handle is hidden rather than recolored; the Selected setter itself
            // changes nothing visual.
            if (!selected)
            {
                drawingdata.Draw(pass);
            }
        }

        #endregion IPickable members

        #region IDisposable Support

        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, and the drawing data is released
            // only on the explicit disposing path.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    drawingdata?.Dispose();
                }               

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
