/*
 * Turns the lights of a light set into per-pass light records for drawing. UseCurrentLighting
 * forwards the strategy's current light set to UseLightSet, which walks the lights in order and
 * hands each one within the active-light limit to CreateLightFromLightDataModel. That method
 * resolves a light ID through the shared LightIDMapping and builds a LightData with type,
 * transform, normalized intensity and an optional area sample offset. It then requests a shadow
 * map when shadows are on and adds the result to the pass lighting. Lights that are inactive,
 * disabled or have no positive intensity add nothing.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class LightUser
    {
        /// <summary>
        /// Supplies shadow maps for lights whose data model has shadows enabled; it is asked once
        /// per added light.
        /// </summary>
        private readonly IShadowPassGenerator shadowPassGenerator;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Shared mapping that keeps a Guid per light and model set, so a light can keep the same
        /// ID across passes.
        /// </summary>
        private readonly LightIDMapping lightMapping;

        public LightUser(IShadowPassGenerator shadowPassGenerator, LightIDMapping lightMapping, IUserSettings userSettings)
        {
            this.shadowPassGenerator = shadowPassGenerator;
            this.userSettings = userSettings;
            this.lightMapping = lightMapping;
        }

        public void UseCurrentLighting(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
        {
            // A null current light set is handled by UseLightSet, which then returns without
            // adding lights.
            UseLightSet(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentLightSet);
        }

        public void UseLightSet(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, ILightSetDataModel lightSetDataModel)
        {
            if (lightSetDataModel == null) return;
            // Counts the active lights seen so far; once it passes 3, every later light is
            // skipped, whether active or not.
            int activeLights = 0;
            foreach (ILightDataModel light in lightSetDataModel.Lights)
            {
                // The shader only supports the first 3 active lights.
                if (light.Active)
                    activeLights++;

                // Example: A active, B inactive, then C, D and E active gives counts 1, 1, 2, 3,
                // 4, so A, C and D are built, B is dropped inside by its Active check, and E is
                // skipped.
                if (activeLights <= 3)
                    CreateLightFromLightDataModel(drawingStrategy, pass, light);
            }
        }

        private void CreateLightFromLightDataModel(IProjectDrawingStrategy strategy, IDrawingPass pass, ILightDataModel lightDataModel)
        {
            // Rechecked here because UseLightSet also passes inactive lights while under the
            // limit; disabled lights are filtered only here.
            if (!lightDataModel.Active || !lightDataModel.Enabled)
                return;

            // World transform at the strategy's motion-blur sample time, so the light follows the
            // blur sampling.
            Matrix34 world = lightDataModel.GetWorldMatrixWithMotionOffset(strategy.MotionBlurSampleTime);

            // Looks up the ID for this light in the current model set and creates one only when
            // the lookup gives Guid.Empty; this runs before the intensity check, so a
            // zero-intensity light still gets an ID.
            Guid lightID = lightMapping.FindLightMappingID(lightDataModel, strategy.SimpleCurrents.CurrentModelSet);
            if (lightID == Guid.Empty)
                lightID = lightMapping.CreateLightMappingID(lightDataModel, strategy.SimpleCurrents.CurrentModelSet);

            ILightData lightData = new LightData();

            // Assign transform based on type.
            lightData.LightID = lightID;
            lightData.LightAttenuation = lightDataModel.LightAttenuation;


            // Maps project light types to shader light types; directional lights take world.c, the
            // others take world.d as position, and aimed lights take their direction as the
            // normalized vector from that position to the aim target's d.
            if (lightDataModel.LightType == Common.Project.Base.LightTypes.Directional)
            {
                lightData.LightType = Drawing.Shader.Base.LightType.Directional;
                lightData.LightDirection = world.c;
                lightData.LightPosition = world.c;
            }
            else if (lightDataModel.LightType == Common.Project.Base.LightTypes.Area && lightDataModel.AreaLightShape == Common.Project.Base.AreaLightShapes.Point)
            {
                // Point-shaped area lights carry a position only; no direction is set.
                lightData.LightType = Drawing.Shader.Base.LightType.Point;
                lightData.LightPosition = world.d;
            }
            else if (lightDataModel.LightType == Common.Project.Base.LightTypes.Spot)
            {
                // Spot lights also carry the aim target position as focus and the cone angles
                // copied from the data model.
                Matrix34 aimTargetMatrix = lightDataModel.GetAimTargetMatrixWithMotionOffset(strategy.MotionBlurSampleTime); 
                lightData.LightType = Drawing.Shader.Base.LightType.Spot;
                lightData.LightFocus = aimTargetMatrix.d;
                lightData.LightPosition = world.d;
                lightData.LightDirection = (aimTargetMatrix.d - world.d).Normalize();
                lightData.SpotLightMinAngle = lightDataModel.SpotLightMinAngle;
                lightData.SpotLightMaxAngle = lightDataModel.SpotLightMaxAngle;
            }
            else if ((lightDataModel.LightType == Common.Project.Base.LightTypes.Area && lightDataModel.AreaLightShape == Common.Project.Base.AreaLightShapes.Rectangle) ||
                lightDataModel.LightType == Common.Project.Base.LightTypes.Area)
            {
                Matrix34 aimTargetMatrix = lightDataModel.GetAimTargetMatrixWithMotionOffset(strategy.MotionBlurSampleTime);
                lightData.LightType = Drawing.Shader.Base.LightType.Rectangle;
                lightData.LightPosition = world.d;
                lightData.LightDirection = (aimTargetMatrix.d - world.d).Normalize();
            }
            else if (lightDataModel.LightType == Common.Project.Base.LightTypes.Area && lightDataModel.AreaLightShape == Common.Project.Base.AreaLightShapes.Disc)
            {
                Matrix34 aimTargetMatrix = lightDataModel.GetAimTargetMatrixWithMotionOffset(strategy.MotionBlurSampleTime);
                lightData.LightType = Drawing.Shader.Base.LightType.Disc;
                lightData.LightPosition = world.d;
                lightData.LightDirection = (aimTargetMatrix.d - world.d).Normalize();
            }
            else if (lightDataModel.LightType == Common.Project.Base.LightTypes.Area && lightDataModel.AreaLightShape == Common.Project.Base.AreaLightShapes.Cylinder)
            {
                Matrix34 aimTargetMatrix = lightDataModel.GetAimTargetMatrixWithMotionOffset(strategy.MotionBlurSampleTime);

                lightData.LightType = Drawing.Shader.Base.LightType.Cylinder;
                lightData.LightPosition = world.d;
            }

            // Intensity is split into a colour and a scale: each channel is divided by the largest
            // channel, and that maximum goes in W. Example: R=2, G=4, B=1 gives max 4 and
            // LightIntensity (0.5, 1, 0.25, 4).
            var intensity = lightDataModel.GetOverallLightIntensity();
            var intensityMax = intensity.Max();
            // Returning here avoids dividing by zero or by a negative maximum; such a light is
            // never added to the pass.
            if (intensityMax <= 0) return;

            lightData.LightIntensity = new Float4(intensity.R / intensityMax, intensity.G / intensityMax, intensity.B / intensityMax, intensityMax);
            
            // The sample point stays at the light centre unless accumulation is on, post-move area
            // light sampling is enabled and the pass is one of the two diffuse global illumination
            // types.
            lightData.LightSamplePoint = Float2.Origin;
            if (pass.FrameContext.AccumulationMode != AccumulationModes.None)
            {
                if (pass.DeviceContext.GlobalDrawingSettings.EnablePostMoveAccumulationAreaLightSampling &&
                    (pass.DrawingPassType == Daldarix.LorbeTra.Drawing.Base.DrawingPassTypes.DiffuseGlobalIllumination ||
                    pass.DrawingPassType == Daldarix.LorbeTra.Drawing.Base.DrawingPassTypes.CurlyHairDiffuseGlobalIllumination))
                {
                    // Each accumulation frame index picks a point from a stratified disc sequence,
                    // scaled by the area light size, so successive frames sample different points
                    // on the light.
                    Float2 disc = Drawing.Low.SamplingPatterns.StratifiedDiscSequence(pass.FrameContext.AccumulationFrame);
                    lightData.LightSamplePoint = disc * lightDataModel.AreaLightSize;
                }
            }           

            IShadowMapSet shadowMaps = null;
            if (lightDataModel.ShadowEnabled)
            {
                // Requested only after LightData is filled in, since the generator receives it;
                // shadowMaps stays null when shadows are off and is passed to AddLight as null.
                shadowMaps = this.shadowPassGenerator.RequestShadowMap(lightData, pass.DeviceContext);
            }

            pass.DrawingLighting.AddLight(lightData, shadowMaps);
            
        }


    }
}
