/*
 * Models the camera a drawing pass renders through: a main frustum plus a fixed 2D orthographic
 * frustum, with flags choosing which one supplies the view and projection matrices. Reset,
 * SetCubeFaceMode and the constructor configure the main frustum inside a
 * DoSuspendRebuildingPlanes scope, so several settings change together. Set2DMode and Set3DMode
 * only toggle the override and leave the main frustum alone, so a 3D setup survives a switch to 2D
 * and back. Helper methods turn a world point into a view width used for size-relative scaling.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.Drawing.Pass
{
    public class DrawingCamera : IDrawingCamera
    {
        public Guid CameraGuid
        {
            get { return cameraGuid; }
            set { cameraGuid = value; }
        }

        public Frustum ViewFrustum
        {
            get { return viewFrustum; }
            set { viewFrustum = value; }
        }

        #region PostProjectionMatrix

        /// <summary>
        /// Write-only; once assigned, the matrix is applied to every later 3D ProjectionMatrix read
        /// until Reset clears the flag, which is the only way to turn it off.
        /// </summary>
        public Matrix44 PostProjectionMatrix
        {
            set
            {
                postProjectionMatrix = value;
                usePostProjectionMatrix = true;
            }
        }

        private bool usePostProjectionMatrix;

        #endregion PostProjectionMatrix

        #region BlockDistanceRecalculation

        public bool BlockDistanceRecalculation
        {
            get { return blockDistanceRecalculation; }
            set { blockDistanceRecalculation = value; }
        }

        #endregion BlockDistanceRecalculation

        #region ViewMatrix

        public Matrix34 ViewMatrix
        {
            get
            {
                // In 2D mode the fixed frustum's view matrix is returned even though the main
                // frustum still holds its own.
                return twoDOverride ? twoDFrustum.ViewMatrix : viewFrustum.ViewMatrix;
            }
        }

        #endregion ViewMatrix

        #region ProjectionMatrix

        public Matrix44 ProjectionMatrix
        {
            get
            {
                // The 2D branch returns before the post-projection matrix is considered, so that
                // matrix never affects 2D drawing.
                if (twoDOverride)
                {
                    // A true blockshift value selects the unshifted projection; false selects the
                    // one using the shift copied in Set2DMode.
                    return twoDBlockShift ? twoDFrustum.ProjectionMatrix : twoDFrustum.ProjectionMatrixWithShift;
                }

                if (usePostProjectionMatrix)
                {
                    // Multiplies the shifted projection by the post matrix; the argument order
                    // matters, since matrix products generally change when swapped.
                    return Matrix44.Multiply(viewFrustum.ProjectionMatrixWithShift, postProjectionMatrix);
                }
                else
                {
                    return viewFrustum.ProjectionMatrixWithShift;
                }
            }
        }

        #endregion ProjectionMatrix

        #region EyePoint

        public Float3 EyePoint
        {
            get { return viewFrustum.OriginPoint; }
        }

        #endregion EyePoint

        #region EyeVector

        public Float3 OrthoEyeVector
        {
            get { return viewFrustum.CameraMatrix.c; }
        }

        #endregion EyeVector

        #region FocalPoint

        /// <summary>
        /// Setting a value marks FocalPointSet; nothing here ever clears that flag, Reset included.
        /// </summary>
        public Float3 FocalPoint
        {
            get { return focalPoint; }
            set
            {
                focalPoint = value;
                focalPointSet = true;
            }
        }

        #endregion FocalPoint

        public bool FocalPointSet
        {
            get { return focalPointSet; }
        }

        public bool EnableDepthOfField { get; set; }

        #region ApertureRadius

        public float ApertureRadius
        {
            get { return apertureRadius; }
            set { apertureRadius = value; }
        }

        #endregion ApertureRadius

        #region DisableFrustumCulling

        public bool DisableFrustumCulling
        {
            get { return disableFrustumCulling; }
            set { disableFrustumCulling = value; }
        }

        #endregion DisableFrustumCulling

        #region TwoDMode

        /// <summary>
        /// Its ortho setup, height 1 with near -1 and far 1, is fixed by the constructor; only the
        /// shift values change later.
        /// </summary>
        private readonly Frustum twoDFrustum = new Frustum();
        private bool twoDOverride;
        private bool twoDBlockShift = true;

        #endregion TwoDMode

        private Guid cameraGuid = Guid.Empty;
        private Frustum viewFrustum = new Frustum();
        private bool blockDistanceRecalculation;
        private float apertureRadius = 0.005f;
        private Matrix44 postProjectionMatrix = Matrix44.Identity;
        private Float3 focalPoint = Float3.Origin;
        private bool focalPointSet = false;
        private bool disableFrustumCulling = false;
        private bool _disposed = false;

        /// <summary>
        /// Reset configures the main frustum; the block then gives the 2D frustum the same unit
        /// ortho defaults.
        /// </summary>
        public DrawingCamera()
        {
            Reset();
            using (viewFrustum.DoSuspendRebuildingPlanes())
            {
                twoDFrustum.AspectRatio = 1.0f;
                twoDFrustum.CameraMatrix = Matrix34.Identity;
                twoDFrustum.NearPlane = -1.0f;
                twoDFrustum.FarPlane = 1.0f;
                twoDFrustum.CameraType = CameraTypes.Ortho;
                twoDFrustum.PerspectiveVFov = 0.0f;
                twoDFrustum.OrthoHeight = 1.0f;
            }
        }

        /// <summary>
        /// Restores the main frustum to a unit orthographic camera and clears the post-projection
        /// and distance-blocking flags. Focal point, aperture, depth of field, culling, camera id
        /// and the 2D override keep their values.
        /// </summary>
        public void Reset()
        {
            using (viewFrustum.DoSuspendRebuildingPlanes())
            {
                viewFrustum.AspectRatio = 1.0f;
                viewFrustum.CameraMatrix = Matrix34.Identity;
                viewFrustum.NearPlane = -1.0f;
                viewFrustum.FarPlane = 1.0f;
                viewFrustum.CameraType = CameraTypes.Ortho;
                viewFrustum.PerspectiveVFov = 0.0f;
                viewFrustum.OrthoHeight = 1.0f;
            }
            postProjectionMatrix = Matrix44.Identity;
            usePostProjectionMatrix = false;
            blockDistanceRecalculation = false;
        }

        public void Set2DMode(bool blockshift)
        {
            twoDOverride = true;
            twoDBlockShift = blockshift;
            // The shift values are copied at this moment; later changes to the main frustum's
            // shift don't reach the 2D frustum until Set2DMode is called again.
            twoDFrustum.ShiftCenter = viewFrustum.ShiftCenter;
            twoDFrustum.ShiftCrop = viewFrustum.ShiftCrop;
        }

        public void Set3DMode()
        {
            twoDOverride = false;
        }

        /// <summary>
        /// Sets up one face of a cube map: a 90 degree field of view with aspect 1 lets six faces
        /// cover every direction from location without gaps or overlap.
        /// </summary>
        public void SetCubeFaceMode(Float3 location, CubeMapFaceEnum face)
        {
            using (viewFrustum.DoSuspendRebuildingPlanes())
            {
                viewFrustum.CameraType = CameraTypes.Perspective;
                viewFrustum.PerspectiveVFov = (float)Math.PI / 2;
                viewFrustum.AspectRatio = 1.0f;
                viewFrustum.NearPlane = 0.01f;
                viewFrustum.FarPlane = 1000000.0f;
                // Set here, so distance recalculation stays blocked after cube-face rendering
                // until Reset clears it.
                blockDistanceRecalculation = true;

                switch (face)
                {
                    case CubeMapFaceEnum.NegativeX:
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.NegXAxis), Float3.YAxis);
                        break;

                    case CubeMapFaceEnum.PositiveX:
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.XAxis), Float3.YAxis);
                        break;

                    case CubeMapFaceEnum.PositiveY:
                        // The Y faces use a Z axis as the up vector, since Y would be parallel to
                        // the look direction and leave LookAtView without a defined orientation.
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.YAxis), Float3.ZAxis);
                        break;

                    case CubeMapFaceEnum.NegativeY:
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.NegYAxis), Float3.NegZAxis);
                        break;

                    case CubeMapFaceEnum.PositiveZ:
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.ZAxis), Float3.YAxis);
                        break;

                    case CubeMapFaceEnum.NegativeZ:
                        viewFrustum.ViewMatrix = Matrix34.LookAtView(location, Float3.Add(location, Float3.NegZAxis), Float3.YAxis);
                        break;

                    // An unknown face keeps the previous view matrix but still gets the
                    // perspective settings above.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns half the visible height at the point's distance for perspective, the full ortho
        /// height for ortho, and 1 for any other type. Example: a field of view of pi/2 and a point
        /// 10 units away give 10 * tan(pi/4) = 10.
        /// </summary>
        public float GetViewWidthAtPoint(Float3 point)
        {
            float quadWidth = 1f; //ensure positivity
            if (viewFrustum.CameraType == CameraTypes.Perspective)
            {
                Float3 camToTarget = EyePoint - point;
                float distance = camToTarget.Magnitude();
                quadWidth = distance * (float)Math.Tan(viewFrustum.PerspectiveVFov / 2);
            }
            else if (viewFrustum.CameraType == CameraTypes.Ortho)
            {
                quadWidth = viewFrustum.OrthoHeight;
            }
            else if (viewFrustum.CameraType == CameraTypes.Spherical)
            {
                Float3 camToTarget = EyePoint - point;
                float distance = camToTarget.Magnitude();
                // Spherical cameras ignore PerspectiveVFov and use a fixed 70 degree angle; at
                // distance 10 this gives about 10 * 0.700 = 7.0.
                quadWidth = distance * (float)Math.Tan(MathHelpers.DegreesToRadians(070.0f) / 2);
            }
            return quadWidth;
        }

        /// <summary>
        /// Scales the view width by a fraction: a width of 10 and a percentage value of 0.05 give
        /// 0.5 world units.
        /// </summary>
        public float GetDistanceScalingAtPoint(Float3 point, float screenSizePercentage)
        {
            return GetViewWidthAtPoint(point) * screenSizePercentage;
        }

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

        /// <summary>
        /// Holds no resources, so disposing only records the flag; repeat calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }

        #endregion IDisposable members
    }
}
