/*
 * Draws pickable marker meshes for the lights of the current light set. GenerateLightObjects hands
 * each light to GenerateLightObject, which skips lights that are inactive, disabled or hidden, and
 * does nothing when there is no current camera. For each remaining light it picks a toolkit mesh
 * by light type and shape and scales it from the camera's distance scaling at the light, never
 * below the area light size. It then adds the mesh to the pass draw list with a LightPickable
 * carrying the light. Spot and unlisted types also get a translucent cone when their max angle is
 * in range.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class LightVisualization
    {
        /// <summary>
        /// Source of every light marker mesh drawn here.
        /// </summary>
        private readonly IToolKit toolkit;
        
        public LightVisualization(IToolKit toolkit)
        {
            this.toolkit = toolkit;
        }

        public void GenerateLightObjects(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            // With no light set there is nothing to draw, and the loop below needs no null check
            // of its own.
            if (drawingStrategy.SimpleCurrents.CurrentLightSet == null)
                return;

            foreach (ILightDataModel light in drawingStrategy.SimpleCurrents.CurrentLightSet.Lights)
            {
                GenerateLightObject(drawingStrategy, pass, light);
            }
        }

        public void GenerateLightObject(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, ILightDataModel light)
        {
            if (!light.Active || !light.Enabled || !light.Visible)
                return;

            if (drawingStrategy.SimpleCurrents.CurrentCamera == null)
                return;

            Common.Graphics.Material.ColorMaterial mat = new Common.Graphics.Material.ColorMaterial();
            // Marker colour is the light colour made opaque, with RGB multiplied by 2.6 while
            // alpha stays 1.
            var color = light.Color.ToColor4F(1f);
            color.r *= 2.6f;
            color.g *= 2.6f;
            color.b *= 2.6f;
            mat.Color = color;
            mat.UseVertexColor = false;
            Matrix34 matrix = light.GetWorldMatrix();

            // The motion-blur offset is used only when the strategy has motion blur enabled;
            // otherwise the plain world matrix is kept.
            if (drawingStrategy.EnableMotionBlur)
                matrix = light.GetWorldMatrixWithMotionOffset(drawingStrategy.MotionBlurSampleTime);

            // Camera-based size at the light position with factor 0.024, raised to AreaLightSize
            // when smaller, so a marker is never drawn smaller than the light's area size.
            float adjustedScale = pass.DrawingCamera.GetDistanceScalingAtPoint(matrix.d, 0.024f);
            if (adjustedScale < light.AreaLightSize)
                adjustedScale = light.AreaLightSize;

            Common.Graphics.Material.DrawState neutralState = new Common.Graphics.Material.DrawState();
            // With cutting planes off, markers are not clipped away by them.
            neutralState.EnableCuttingPlanes = false; //clip planes disable

            // Base the mesh off of the type, shape.
            Common.Asset.Direct3DWrapper.MeshWrapper mesh;
            if (light.LightType == LightTypes.Directional)
                mesh = toolkit.LightDirectionMesh;
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Point)
                mesh = toolkit.LightMesh;
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Rectangle)
                mesh = toolkit.LightRectangleMesh;
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Disc)
                mesh = toolkit.LightDiscMesh;
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Cylinder)
                mesh = toolkit.LightCylinderMesh;
            else
            {
                // Spot lights and any type not matched above use the point mesh; the cone is drawn
                // only for max angles above 0.001 and below 1.5393804, a range below pi/2 where
                // the tangent stays positive and finite.
                mesh = toolkit.LightMesh;
                if (light.SpotLightMaxAngle > 0.001f && light.SpotLightMaxAngle < 1.5393804f)
                {
                    // Compute the radius.
                    float targetRadius = 5f * (float)Math.Tan(light.SpotLightMaxAngle);
                    // The factor 5 cancels, so ratio equals tan(SpotLightMaxAngle).
                    float ratio = (targetRadius / 5f);

                    Matrix34 scaleRadius = Matrix34.ScaleOnAxis(Float3.ZAxis, 1f / ratio, Float3.Origin);
                    // Together, X and Y are scaled by ratio*adjustedScale and Z by adjustedScale,
                    // since the Z factors ratio and 1/ratio cancel. Example: tan 0.5 and
                    // adjustedScale 2 give X=Y=1 and Z=2, so the cone width follows the spot
                    // angle.
                    Matrix34 scaleMatrix = Matrix34.Scale(ratio * adjustedScale);
                    
                    Matrix34 final = scaleMatrix * scaleRadius * matrix;
                    Common.Graphics.Material.ColorMaterial coneMaterial = new Common.Graphics.Material.ColorMaterial();
                    // The cone is white at 0.2 alpha and shares the marker's pickable and draw
                    // state.
                    coneMaterial.Color = new Color4F(1, 1, 1, 0.2f);

                    pass.DrawList.AddDrawable(coneMaterial, toolkit.LightConeMesh, final,
                        new LightPickable { Data = light }, null, false, Guid.Empty, Guid.Empty,
                        neutralState);
                }
            }
            // Override the scale
            Float3 scale = new Float3();
            // Lights that match no branch keep a zero scale vector.
            if ((light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Point) ||
                light.LightType == LightTypes.Spot || light.LightType == LightTypes.Directional)
            {
                // Point, spot and directional markers scale uniformly by the camera-based size.
                scale.Z = scale.Y = scale.X = adjustedScale;
            }
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Disc)
            {
                // Disc markers keep the camera-based size in X and Y and are flattened to zero in
                // Z.
                scale.X = adjustedScale;
                scale.Y = adjustedScale;
                scale.Z = 0;
            }
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Rectangle)
            {
                // Rectangle markers take half the area light width and length and do not use
                // adjustedScale; Z is flattened.
                scale.X = light.AreaLightWidth / 2.0f;
                scale.Y = light.AreaLightLength / 2.0f;
                scale.Z = 0;
            }
            else if (light.LightType == LightTypes.Area && light.AreaLightShape == AreaLightShapes.Cylinder)
            {
                // Cylinder markers use twice the cylinder length on X and the cylinder radius on Y
                // and Z.
                scale.X = light.AreaLightLengthCylinder * 2.0f;
                scale.Y = light.AreaLightRadiusCylinder;
                scale.Z = light.AreaLightRadiusCylinder;
            }

            // The shape scale is combined with the light's world or motion-offset matrix to place
            // the marker mesh.
            Matrix34 extraScale = Matrix34.Scale(scale);
            extraScale *= matrix;

            pass.DrawList.AddDrawable(mat, mesh, extraScale,
               new LightPickable{Data = light}, null, false, Guid.Empty, Guid.Empty,
               neutralState);

        }
    }
}
