namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Base;
    using Common.Base.Types;

    using Common.Interfaces.Framework;
    using Drawing.Low;
    using SharpDX.Direct3D11;
    using System;
    using System.Reflection;


    /// <summary>
    /// This interface defines the public accessible parts of a drawing pass
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawingPass : IDisposable
    {
        /// <summary>
        /// This event occurs when the underlying drawing lists data is complete
        /// </summary>
        event EventHandler<DataLoadedEventArgs> DataLoadedEvent;

        /// <summary>
        /// This event occurs when the complete drawing finishes for a given drawing pass
        /// </summary>
        event EventHandler PassDrawingComplete;

        /// <summary>
        /// This property returns the pass type of a given drawing pass.
        /// </summary>
        DrawingPassTypes DrawingPassType
        { get;}

        /// <summary>
        /// This property returns the underlying device for accessing any of the DX structures associated with a pass
        /// </summary>
        Device Device
        { get; }

        /// <summary>
        /// This property returns the device context
        /// </summary>
        DeviceContext ImmediateContext
        { get; }

        /// <summary>
        /// This property returns the draw state manager associated with the given drawing manager.
        /// </summary>
        IDrawStateManager DrawStateManager
        { get; }

        /// <summary>
        /// This property returns the device context for a given drawing pass
        /// </summary>
        IDeviceContext DeviceContext
        { get; }

        /// <summary>
        /// This property returns the frame context upon which a the rendering for this pass will occur.
        /// </summary>
        BaseFrameContext FrameContext
        { get; }

        /// <summary>
        /// This property returns a draw pass's lighting manager
        /// </summary>
        IDrawingLighting DrawingLighting
        { get; }

        /// <summary>
        /// This property returns a draw pass's camera manager
        /// </summary>
        IDrawingCamera DrawingCamera
        { get; }
        
        /// <summary>
        /// This property returns a draw pass's current applied state
        /// </summary>
        IDrawingState DrawingState
        { get; }

        /// <summary>
        /// This property returns a draw pass's manager for targets
        /// </summary>
        IDrawingTarget DrawingTarget
        { get; }

        /// <summary>
        /// This property returns a drawing pass's list of drawables
        /// </summary>
        IDrawList DrawList
        { get;}

        /// <summary>
        /// This property returns the pass generation object for a given pas.
        /// </summary>
        IPassGeneration PassGeneration
        {get;}

        /// <summary>
        /// This property returns the composite matrix required by the renderer.
        /// </summary>
        Matrix44 CompositeMatrix
        { get; }

        /// <summary>
        /// This property returns the entire 'camera space' projection with cached inversion applie if necessary.
        ///
        /// This takes into account the need for a correctly oriented frustum as well!
        /// </summary>
        Matrix44 FullCameraMatrix
        { get; }

        /// <summary>
        /// This property returns if camera space is inverted for this pass
        /// </summary>
        bool CameraSpaceIsInverted
        { get; }

        /// <summary>
        /// This method fires off on the data being pulled off of the tllist and processed into the submittable drawables.
        /// </summary>
        void OnDataLoaded();

        /// <summary>
        /// This method is executed when the drawing of a given pass is complete.
        /// </summary>
        void OnPassDrawingComplete();
    }

}
