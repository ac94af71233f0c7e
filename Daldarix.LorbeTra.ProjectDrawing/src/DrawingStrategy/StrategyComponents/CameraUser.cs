/*
 * Copies a camera data model's settings onto a drawing pass's camera. It first builds a view
 * frustum sized to the full viewport and then changes that frustum's fields in turn: a spherical
 * camera is drawn as perspective, the aspect ratio can be overridden, projection offset and skew
 * are applied, motion blur moves the camera, and snapshot tiling shifts the view. Depth of field
 * is set last. That step reads the camera matrix after any motion-blur advance. UseCurrentCamera
 * is a guard that does nothing when there is no current camera.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class CameraUser
    {
        public CameraUser()
        {
        }

        /// <summary>
        /// Leaves the pass camera unchanged when SimpleCurrents has no current camera, so the pass
        /// keeps whatever camera it already had.
        /// </summary>
        public void UseCurrentCamera(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            if (drawingStrategy.SimpleCurrents.CurrentCamera != null)
                UseCamera(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentCamera);
        }

        public void UseCamera(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, ICameraDataModel cameraDataModel)
        {
            pass.DrawingCamera.CameraGuid = cameraDataModel.Guid;
            // Every later step changes this freshly generated frustum, so it must be built first
            // or those changes would be lost.
            pass.DrawingCamera.ViewFrustum = CameraHelpers.GenerateFrustum(cameraDataModel, pass.FrameContext.FullViewportSize);

            // A spherical camera cannot be drawn directly, so the frustum is swapped for a
            // perspective one with a fixed 70° vertical field of view, converted to radians.
            if (pass.DrawingCamera.ViewFrustum.CameraType == CameraTypes.Spherical)
            {
                pass.DrawingCamera.ViewFrustum.CameraType = CameraTypes.Perspective;
                pass.DrawingCamera.ViewFrustum.PerspectiveVFov = MathHelpers.DegreesToRadians(70);
            }

            // When enabled, the override replaces the aspect ratio that was derived from the
            // viewport size.
            if (pass.FrameContext.DrawingSettings.EnableAspectRatioOverride)
                pass.DrawingCamera.ViewFrustum.AspectRatio = pass.FrameContext.DrawingSettings.AspectRatioOverride;

            pass.DrawingCamera.ViewFrustum.ProjectionOffset = cameraDataModel.ProjectionOffset;
            pass.DrawingCamera.ViewFrustum.ProjectionSkew = cameraDataModel.ProjectionSkew;

            // The camera matrix is pushed forward along the camera's instantaneous velocity and
            // rotation for the motion-blur sample time. Each blur sample therefore sees a slightly
            // moved camera.
            if (drawingStrategy.EnableMotionBlur)
            {
                Matrix34 m = pass.DrawingCamera.ViewFrustum.CameraMatrix;
                m = Matrix34.AdvanceBy(m, cameraDataModel.InstantaneousVelocity, cameraDataModel.InstantaneousRotation, drawingStrategy.MotionBlurSampleTime);
                pass.DrawingCamera.ViewFrustum.CameraMatrix = m;
            }

            // Tiling narrows the view to one tile of the camera's own crop region. For example,
            // with scalars, a base center of 0, tile center of 0.5 and crop of 2 give a center of
            // 1. A tile crop of 0.25 then gives a crop of 0.5.
            if (pass.FrameContext.DrawingSettings.EnableSnapshotTiling)
            {
                pass.DrawingCamera.ViewFrustum.ShiftCenter = cameraDataModel.ShiftCenter + pass.FrameContext.DrawingSettings.TilingShiftCenter * cameraDataModel.ShiftCrop;
                pass.DrawingCamera.ViewFrustum.ShiftCrop = cameraDataModel.ShiftCrop * pass.FrameContext.DrawingSettings.TilingShiftCrop;
            }
            else
            {
                pass.DrawingCamera.ViewFrustum.ShiftCenter = cameraDataModel.ShiftCenter;
                pass.DrawingCamera.ViewFrustum.ShiftCrop = cameraDataModel.ShiftCrop;
            }

            // This tests the data model's type, not the frustum's. A spherical camera whose
            // frustum was turned into a perspective one above still gets no depth-of-field
            // settings.
            if (cameraDataModel.CameraType == CameraTypes.Perspective)
            {
                pass.DrawingCamera.ApertureRadius = cameraDataModel.ApertureRadius;
                // The focal point lies DepthOfFieldDistance units along the negative c axis of the
                // camera matrix, measured from the eye point. It uses the matrix as it stands
                // after any motion-blur advance.
                pass.DrawingCamera.FocalPoint = pass.DrawingCamera.EyePoint + pass.DrawingCamera.ViewFrustum.CameraMatrix.c * -cameraDataModel.DepthOfFieldDistance;
                pass.DrawingCamera.EnableDepthOfField = cameraDataModel.EnableDepthOfField;

                // The focal point is shifted by the same velocity times sample time as the camera,
                // so focus moves with the blurred camera.
                if (drawingStrategy.EnableMotionBlur)
                    pass.DrawingCamera.FocalPoint += cameraDataModel.InstantaneousVelocity * drawingStrategy.MotionBlurSampleTime;
            }
        }
    }
}
