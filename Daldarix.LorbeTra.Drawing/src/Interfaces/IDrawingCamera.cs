namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Common.Base.GeometryMath;
    using Common.Base.Types;
    using System;

    using Common.Graphics.Interfaces.Draw;

    /// <summary>
    /// This interface defines the drawing camera access methods... accessible by the drawing strategy to manipulate the camera paramters for a particular render.
    /// </summary>
    public interface IDrawingCamera : IDisposable
    {
        /// <summary>
        /// This property defines or gets the guid of the drawing camera, which leads to cache entry collaboration throughout the rest of drawing.
        /// </summary>
        Guid CameraGuid
        { get; set; }

        /// <summary>
        /// This property defines the current view frustum for a given camera.
        /// </summary>
        Frustum ViewFrustum
        { get; set; }

        /// <summary>
        /// A write-only property to allow for thingsl ike tile rendering and other similar effects.
        /// </summary>
        Matrix44 PostProjectionMatrix
        { set; }

        /// <summary>
        /// This property defines or gets whether or not the current camera should block distance recalculation
        /// </summary>
        bool BlockDistanceRecalculation
        { get; set; }

        /// <summary>
        /// This property returns the view matrix
        /// </summary>
        Matrix34 ViewMatrix
        {get;}

        /// <summary>
        /// This property returns the projection matrix
        /// </summary>
        Matrix44 ProjectionMatrix
        { get; }

        /// <summary>
        /// This property returns the eye point in worldspace coordinates
        /// </summary>
        Float3 EyePoint
        { get; }

        /// <summary>
        /// This property returns the eye point when a camera is in ortho mode.
        /// </summary>
        Float3 OrthoEyeVector
        { get; }

        /// <summary>
        /// This property defines or gets the focal point in worldspace coordinates
        /// </summary>
        Float3 FocalPoint
        { get; set; }

        /// <summary>
        /// This property returns wether a focal point has been set.
        /// </summary>
        bool FocalPointSet
        { get; }

        /// <summary>
        /// This property defines or gets if depth of field should be used for the render.
        /// it's use as a various jitter idea in general.
        /// </summary>
        bool EnableDepthOfField
        { get; set; }

        /// <summary>
        /// This property defines or gets the aperture radius.  With 0.5 at 50% of the distance to the focal point, the aperture will be in focus.
        /// </summary>
        float ApertureRadius
        { get; set; }

        /// <summary>
        /// This property defines or gets whether frustum culling is allowed
        /// </summary>
        bool DisableFrustumCulling
        { get; set; }

        /// <summary>
        /// This method resets the matrices to the identity
        /// </summary>
        void Reset();

        /// <summary>
        /// This method prepares the camera for 2d operation
        /// </summary>
        void Set2DMode(bool blockshift);

        /// <summary>
        /// This method prepares the camera for 3d operation
        /// </summary>
        void Set3DMode();

        /// <summary>
        /// This method prepares the camera for rendering a cubemap environment face in object/view space matrices
        /// </summary>
        /// <param name="location">Relative eye location</param>
        /// <param name="face">The face for which the cubemap is being constructed.</param>
        void SetCubeFaceMode(Float3 location, CubeMapFaceEnum face);

        /// <summary>
        /// This method gets the view width of the camera at a point in space.
        /// </summary>
        /// <param name="point">The point in space</param>
        /// <returns>The view width</returns>
        float GetViewWidthAtPoint(Float3 point);

        /// <summary>
        /// Thismethod returns the scale to appliy to thins to get a particular screenspace size
        /// </summary>
        /// <param name="point">The point at which the camera is to be compared</param>
        /// <param name="screenSizePercentage">The screen size 0.0 - 1.0</param>
        /// <returns>The scalar to apply to 'world' based items to get the target size in screenspace.</returns>
        float GetDistanceScalingAtPoint(Float3 point, float screenSizePercentage);
    }

}
