/*
 * Renders still frames for a VR viewer by orbiting the camera around its aim target, then builds a
 * web page for them. Perform reads the camera and aim-target positions and turns aiming off.
 * RenderFrames tilts the camera-to-target offset once per orbit and calls RenderOrbit, which turns
 * that offset through a full circle and saves one image per step. Every camera move goes through
 * the transient changer, and frame numbers run on across orbits.
 */
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;

namespace Daldarix.Rendering.ApplicationLayer.RasterRender
{
    internal class VrRasterRenderer : PanoRasterRenderer
    {
        public VrRasterRenderer(string jobOutputPath, RenderingOptionsViewModel renderOptions, RenderDefinition renderDef, IProjectDocument projectDocument, ITransientDataChanger transientChanger, ICameraDataModel camera, IProgressState ps) : base(jobOutputPath, renderOptions, renderDef, projectDocument, transientChanger, camera, ps)
        {
        }

        protected override void Perform()
        {
            Float3 startPosition = camera.GetWorldMatrix().d;
            Float3 targetPosition = camera.GetAimTargetMatrix().d;
            // Aiming is switched off before any frame is placed, since RenderOrbit sets both the
            // aim target and the world matrix itself for each frame.
            transientChanger.ChangeProperty(camera, "IsAimable", false);
            RenderFrames(targetPosition, startPosition);
            // The result page is opened for viewing only when CreateWebPage reports success.
            if (RenderVrHelper.CreateWebPage(base.jobOutputPath, base.renderDef.ToRenderOutputSettings()))
            {
                ViewResult(RenderVrHelper.HtmlName);
            }
        }

        private void RenderFrames(Float3 targetPosition, Float3 startPosition)
        {
            PanoTurntableRenderDefinitionCommand panoTurntableRenderDefinitionCommand = base.renderDef.Command as PanoTurntableRenderDefinitionCommand;
            float orbitCount = panoTurntableRenderDefinitionCommand.NumOrbits;
            // The tilt range is split evenly by the orbit count, so the end angle itself is never
            // reached: start 0, end 90 and 3 orbits give 30° steps and orbits at 0°, 30° and 60°.
            float angleStep = (panoTurntableRenderDefinitionCommand.EndAngle - panoTurntableRenderDefinitionCommand.StartAngle) / orbitCount;
            float angle = panoTurntableRenderDefinitionCommand.StartAngle;
            // Both values are turned from degrees into radians before use, so 30° becomes about
            // 0.524.
            angleStep = angleStep / 180f * (float)Math.PI;
            angle = angle / 180f * (float)Math.PI;
            // The offset points along negative Z with the starting camera-to-target distance as
            // its length, so every frame keeps that distance from the target.
            Float3 offset = new Float3(0f, 0f, 0f - (targetPosition - startPosition).Magnitude());
            // With zero orbits this loop does not run and no frames are rendered.
            for (int i = 0; i < panoTurntableRenderDefinitionCommand.NumOrbits; i++)
            {
                using (ps.CreateTask(i + 1, panoTurntableRenderDefinitionCommand.NumOrbits))
                {
                    RenderOrbit(offset.RotateAroundX(angle), targetPosition, i);
                    angle += angleStep;
                }
            }
        }

        private void RenderOrbit(Float3 offset, Float3 target, int orbitNumber)
        {
            PanoTurntableRenderDefinitionCommand panoTurntableRenderDefinitionCommand = base.renderDef.Command as PanoTurntableRenderDefinitionCommand;
            // Frame numbers follow on across orbits: with 12 images per orbit, orbit 0 uses frames
            // 1 to 12 and orbit 2 starts at 25.
            int frameNumber = 1 + orbitNumber * panoTurntableRenderDefinitionCommand.NumOrbitalImages;
            // A full turn is split into equal steps, and k stops one short of NumOrbitalImages, so
            // the starting position is not rendered twice.
            float angleStep = (float)Math.PI * 2f / panoTurntableRenderDefinitionCommand.NumOrbitalImages;
            // The angle is taken from an image index, so each orbit renders exactly
            // NumOrbitalImages frames.
            for (int k = 0; k < panoTurntableRenderDefinitionCommand.NumOrbitalImages; k++)
            {
                float angle = k * angleStep;
                Float3 position = offset.RotateAroundY(angle) + target;
                transientChanger.ChangeAimTargetPosition(camera, Matrix34.Translation(target));
                transientChanger.ChangeWorldPosition(camera, Matrix34.LookAt(position, target));
                string path = RenderOutputNamingHelper.BuildVrOutputFilename(base.jobOutputPath, base.renderDef.ToRenderOutputSettings(), frameNumber);
                RenderAndSave(path);
                frameNumber++;
            }
        }
    }
}
