/*
 * Bundles what one rendering pass needs: its own camera, state, draw list, lighting and target,
 * plus device access forwarded from a shared frame context. The constructor builds the owned parts
 * so the draw list and lighting share one state object and the target can reach back to the pass.
 * Matrix properties combine the state's world matrix with the camera's current view and projection
 * on each read. Dispose releases the owned parts but leaves the frame context and pass generation
 * to whoever supplied them.
 */
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using SharpDX.Direct3D11;
using System;
using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Pass
{
    [Obfuscation(Exclude = true)]
    public class DrawingPass : IDrawingPass
    {
        public event EventHandler<DataLoadedEventArgs> DataLoadedEvent;
        public event EventHandler PassDrawingComplete;

        #region Properties

        public DrawingPassTypes DrawingPassType => drawingPassType;

        /// <summary>
        /// These forward to the frame context on every read, so they reflect whatever device and
        /// context it holds at that time.
        /// </summary>
        public Device Device => frameContext.Device;
        public DeviceContext ImmediateContext => frameContext.DeviceContext.ImmediateContext;
        public IDrawStateManager DrawStateManager => frameContext.DeviceContext.DrawStateManager;
        public IDeviceContext DeviceContext => frameContext.DeviceContext;

        public BaseFrameContext FrameContext => frameContext;
        public IDrawingLighting DrawingLighting => drawingLighting;

        public IDrawingCamera DrawingCamera => drawingCamera;
        public IDrawingState DrawingState => drawingState;
        public IDrawingTarget DrawingTarget => drawingTarget;

        public IDrawList DrawList => drawList;
        public IPassGeneration PassGeneration => passGeneration;

        /// <summary>
        /// Computed on each read from world, view and projection, so camera changes such as
        /// Set2DMode are picked up immediately.
        /// </summary>
        public Matrix44 CompositeMatrix => Matrix44.Multiply(Matrix34.Multiply(drawingState.WorldMatrix, drawingCamera.ViewMatrix), drawingCamera.ProjectionMatrix);

        public Matrix44 FullCameraMatrix => Matrix44.Multiply(drawingCamera.ViewMatrix, drawingCamera.ProjectionMatrix);

        /// <summary>
        /// The determinant of a product is the product of determinants, so a negative result means
        /// exactly one of world and view mirrors space; for example a world scale of (-1, 1, 1)
        /// with an unmirrored view gives -1 * 1 &lt; 0.
        /// </summary>
        public bool CameraSpaceIsInverted => drawingState.WorldMatrix.CalculateDeterminant() * drawingCamera.ViewMatrix.CalculateDeterminant() < 0;
        #endregion Properties

        #region Private Members

        private readonly DrawingPassTypes drawingPassType = DrawingPassTypes.Unlabelled;
        private readonly IDrawingLighting drawingLighting;
        private readonly IDrawingCamera drawingCamera;
        private readonly IDrawingTarget drawingTarget;
        private readonly IDrawingState drawingState;
        private readonly DrawList drawList;
        private readonly IPassGeneration passGeneration;
        private readonly BaseFrameContext frameContext;

        private bool _disposed = false;
        #endregion Private Members

        #region Constructor

        public DrawingPass(BaseFrameContext frame, IPassGeneration passGeneration, DrawingPassTypes type)
        {
            frameContext = frame;
            this.passGeneration = passGeneration;
            drawingPassType = type;
            drawingCamera = new DrawingCamera();
            drawingState = new DrawingState();
            // Draw list and lighting get the same state instance that the pass's matrix properties
            // read from.
            drawList = new DrawList(drawingState);
            drawingLighting = new DrawingLighting(drawingState);
            drawingTarget = new DrawingTarget(this);
        }
        #endregion Constructor

        public override string ToString()
        {
            // Reads the draw list's object count at call time, so the text reflects its current
            // content.
            return "DrawingPass: " + DrawingPassType.ToString() + ", " + drawList.NumberOfTotalObjects.ToString() + " drawables";
        }

        #region Event Invocators

        public void OnDataLoaded()
        {
            // The null-conditional call makes raising the event with no subscribers a no-op; the
            // args carry this pass.
            DataLoadedEvent?.Invoke(this, new DataLoadedEventArgs(this));
        }

        public void OnPassDrawingComplete()
        {
            PassDrawingComplete?.Invoke(this, new EventArgs());
        }
        #endregion Event Invocators

        #region IDisposable members

        // Dispose() calls Dispose(true)!!!
        public void Dispose()
        {
            Dispose(true);
            // If disposing equals false, the method has been called by the
            // runtime from inside the finalizer and you should not reference
            // other objects. Only unmanaged resources can be disposed.
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Only the parts built in the constructor are disposed; frameContext and
            // passGeneration were passed in and stay alive. The early return above means a second
            // Dispose doesn't dispose them again.
            if (disposing)
            {
                drawingLighting?.Dispose();
                drawingCamera?.Dispose();
                drawingTarget?.Dispose();
                drawingState?.Dispose();
                drawList?.Dispose();
            }
            _disposed = true;
        }

        #endregion IDisposable members

    }
}
