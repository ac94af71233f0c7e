/*
 * Draws a pickable marker mesh for each active, enabled camera in the current world, except the
 * camera being viewed through. ShowCameras walks the world's cameras and passes each one to
 * ShowCamera. ShowCamera places the mesh at the camera's world matrix, moved for motion blur when
 * that is on, and scales it by a factor that depends on its distance from the viewing camera.
 */
using System;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using System.Linq;


namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class CameraVisualization
    {
        private readonly IToolKit toolkit;

        public CameraVisualization(IToolKit toolkit)
        {
            this.toolkit = toolkit;
        }

        public void ShowCameras(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            if (drawingStrategy.SimpleCurrents.CurrentWorld == null)
                return;

            // ToList copies the camera collection before the loop, so the loop runs over that
            // copy. The current camera is skipped because it is the one being viewed through.
            foreach (ICameraDataModel camera in drawingStrategy.SimpleCurrents.CurrentWorld.Cameras.ToList())
                if (camera != drawingStrategy.SimpleCurrents.CurrentCamera)
                    ShowCamera(drawingStrategy, pass, camera);
        }

        public void ShowCamera(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, ICameraDataModel camera)
        {
            // Cameras that are inactive or disabled get no marker.
            if (!camera.Active || !camera.Enabled)
                return;

            Matrix34 m = camera.GetWorldMatrix();

            if (drawingStrategy.EnableMotionBlur)
                m = Matrix34.AdvanceBy(m, camera.InstantaneousVelocity, camera.InstantaneousRotation, drawingStrategy.MotionBlurSampleTime);

            // The scale factor is taken at the camera's position (m.d) from the pass camera.
            float distanceScaling = pass.DrawingCamera.GetDistanceScalingAtPoint(m.d, 0.12f);

            Matrix34 scale = Matrix34.Scale(distanceScaling);
            m = scale * m;
            // Spherical cameras use their own mesh. The pickable carries the camera model so a
            // picked marker maps back to it. Cutting planes are turned off, and the drawable goes
            // into the separate-depth-objects sub-list.
            pass.DrawList.AddDrawable(toolkit.EyeShadingMaterial, camera.CameraType == CameraTypes.Spherical ? (IMeshWrapper)toolkit.SphericalCameraMesh : toolkit.CameraMesh, m, new CameraPickable { Data = camera }, null, false, Guid.Empty, Guid.Empty, new DrawState { EnableCuttingPlanes = false }, DrawableSubListCategories.SeparateDepthObjects);
        }
    }
}
