/*
 * Maps one light data model to renderer entities through a transaction: a light profile, a shader
 * graph, a light that carries the graph as its "material" attribute, and an instance attached to
 * the light with its world transform. CreateData must run first, since it sets LightDataModel and
 * the unique names that every other method reads. The update methods later rebuild parts from the
 * current data model: UpdateLocation only the transform, DoRebuildLight the instance and
 * transform, and UpdateShader the graph, profile and light. UpdateActive and Destroy keep the
 * instance's place in the scene contents in step with the light's Active flag, tracked by
 * instanceAdded.
 */
using System;
using System.IO;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Project.Base;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

using SRT = Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class LightMapData : ANodeMapData, ILightMapData
    {
        private readonly ISceneContents    sceneContents;
        private readonly MotionBlurDerivator    motionBlurDerivator;
        private readonly IAssetAccessor    assetAccessor;
        /// <summary>
        /// Holds the ShaderGraphDecl of the last declared graph, not its entity name; UpdateShader
        /// compares it with the rebuilt graph to choose between redeclaring and modifying.
        /// </summary>
        private string                     currentLightShaderName;
        /// <summary>
        /// True while the instance is inserted into the scene contents; UpdateActive and Destroy
        /// read it so that insertion and removal follow only a change of state.
        /// </summary>
        private bool                       instanceAdded;
        public LightMapData(ITransactor transactor, IUniqueNamer uniqueNamer, ISceneContents sceneContents, MotionBlurDerivator motionBlurDerivator, IAssetAccessor assetAccessor)
        : base(transactor, uniqueNamer)
        {
            this.sceneContents = sceneContents;
            this.motionBlurDerivator = motionBlurDerivator;
            this.assetAccessor = assetAccessor;
        }

        public IBaseDataModel InstanceContainer { get; private set; }
        public ILightDataModel LightDataModel { get; private set; }
        public string LightShaderName { get; private set; }
        public string LightLightName { get; private set; }
        public string LightInstanceName { get; private set; }
        public string LightProfileName { get; private set; }

        /// <summary>
        /// Builds the IES file path by joining the asset store folder with the asset handle's Guid
        /// plus ".ies"; returns an empty string when the light has no asset handle or no asset
        /// accessor was given.
        /// </summary>
        public string GetLightProfilePathFromAssetStore()
        {
            if (LightDataModel.AssetHandle != null && assetAccessor != null)
            {
                string assetStorePath = (assetAccessor as ProjectAssetAccessor).GetAssetStorePath();
                string profileName = LightDataModel.AssetHandle.Guid + ".ies";
                return Path.Combine(assetStorePath, profileName);
            }
            return string.Empty;
        }

        public void CreateData(ILightDataModel light, IBaseDataModel instanceContainer, ITransactionApi transaction)
        {
            LightDataModel = light;
            // Each entity name comes from the light's name plus a suffix, passed through the
            // unique namer, so two lights with the same name still get distinct entities.
            LightShaderName = this.UniqueNamer.MakeUnique(LightDataModel.Name + "_shader");
            LightLightName = this.UniqueNamer.MakeUnique(LightDataModel.Name + "_light");
            LightInstanceName = this.UniqueNamer.MakeUnique(LightDataModel.Name + "_lightinstance");
            LightProfileName = this.UniqueNamer.MakeUnique(LightDataModel.Name + "_lightprofile");
            InstanceContainer = instanceContainer;

            // The profile is created before the shader graph is declared, and the IES branch of
            // BuildLightShaderAndLight refers to it by LightProfileName.
            transaction.CreateLightProfile(LightProfileName, LightShaderName, GetLightProfilePathFromAssetStore());

            // construct and declare the shader graph
            Light l;
            ShaderGraph lightShader;
            BuildLightShaderAndLight(out l, out lightShader);
            transaction.DeclareShaderGraph(LightShaderName, lightShader);
            currentLightShaderName = lightShader.ShaderGraphDecl;

            // add it to the light as an attribute
            l.AssignAttribute("material", new Ref { Reference = LightShaderName });

            // declare the light data
            transaction.DeclareLight(LightLightName, l);

            // construct and declare the instance
            SRT.Instance instance = BuildInstance();
            // The instance attaches to LightLightName, which is declared just above.
            transaction.DeclareInstance(LightInstanceName, instance);

            // construct and apply the transform
            SRT.InstanceTransform xform = BuildTransform();
            transaction.SetInstanceTransform(LightInstanceName, xform);

            // Inactive lights are still declared in full but left out of the scene contents, so
            // UpdateActive can insert them later without rebuilding anything.
            if (LightDataModel.Active)
            {
                sceneContents.InsertInstance(InstanceContainer, LightInstanceName);
                instanceAdded = true;
            }
        }

        private SRT.Instance BuildInstance()
        {
            return new SRT.Instance { Attached = LightLightName };
        }
        private SRT.InstanceTransform BuildTransform()
        {
            var xform = new SRT.InstanceTransform();

            Matrix34 m = LightDataModel.GetWorldMatrix();

            // IES profile lights get their world matrix rotated 180 degrees about X; every other
            // light type uses the world matrix unchanged.
            if (LightDataModel.LightType is LightTypes.IESProfile)
            {
                xform.Transform = m.RotateOrientation180AboutX();
            }
            else
            {
                xform.Transform = m;
            }

            return xform;
        }

        /// <summary>
        /// Fills a new light and shader graph from LightDataModel, with one branch per light type
        /// and, for area lights, per shape. A type or shape that matches no branch leaves only
        /// visible and matte set and no ShaderGraphDecl assigned. CreateData and UpdateShader both
        /// use the result.
        /// </summary>
        private void BuildLightShaderAndLight(out Light l, out ShaderGraph lightShader)
        {
            l = new Light();
            lightShader = new ShaderGraph();

            l.AssignAttribute("visible", LightDataModel.Visible);
            l.AssignAttribute("matte", true); // Enable shadowcatcher everywhere

            Color3F col = LightDataModel.GetOverallLightIntensity();
            // Splits the overall intensity into a scalar and a normalized color: for (2, 1, 0.5),
            // lightInt is 2 and lightCol is (1, 0.5, 0.25). The 0.001 floor keeps the division
            // finite for a black or negative color, which gives a zero color with a tiny
            // intensity.
            float lightInt = Math.Max(col.Max(), 0.001f);
            Color3F lightCol = col * (1.0f / lightInt);

            if (LightDataModel.LightType is LightTypes.Spot)
            {
                // Sizes are floored at 0.001 so the divisions by area below stay finite.
                float areaSize = Math.Max(LightDataModel.AreaLightSize, 0.001f);
                float lightArea = MathHelpers.PI * areaSize * areaSize;
                float angle = LightDataModel.SpotLightMaxAngle;
                // The cone's solid angle 2π(1 − cos θ) as a fraction of the full sphere 4π, with θ
                // in radians as Math.Cos expects; for θ = π/3 it is 0.25.
                float solidangle = 2 * MathHelpers.PI * (1 - (float)Math.Cos(angle)) / (4 * MathHelpers.PI);

                lightShader.ShaderGraphDecl = "mdl::lights::Light_spot";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                // Intensity is scaled by the cone fraction and divided by the sphere radius's disc
                // area π·r².
                lightShader.AssignAttribute("intensity", lightInt * solidangle * MathHelpers.PI / lightArea);
                // The spread is the full cone angle, twice the half-angle used for the solid
                // angle.
                lightShader.AssignAttribute("spread", LightDataModel.SpotLightMaxAngle * 2);

                l.AreaSize = areaSize;
                l.LightShape = SRT.Light.LightShapes.AreaSphere;
                l.LightType = SRT.Light.LightTypes.Point;
            }
            else if (LightDataModel.LightType is LightTypes.Area && LightDataModel.AreaLightShape is AreaLightShapes.Point)
            {
                float areaSize = Math.Max(LightDataModel.AreaLightSize, 0.001f);
                float lightArea = MathHelpers.PI * areaSize * areaSize;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * MathHelpers.PI / lightArea);

                l.AreaSize = areaSize;
                l.LightShape = SRT.Light.LightShapes.AreaSphere;
                l.LightType = SRT.Light.LightTypes.Point;
            }
            else if (LightDataModel.LightType is LightTypes.Directional)
            {
                // Directional lights reuse the point-light graph with intensity lightInt·π and no
                // area, and they are declared as an infinite light.
                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * MathHelpers.PI);

                l.AreaSize = 0f;
                l.LightShape = SRT.Light.LightShapes.AreaNone;
                l.LightType = SRT.Light.LightTypes.Infinite;
            }
            else if (LightDataModel.LightType is LightTypes.Area && LightDataModel.AreaLightShape is AreaLightShapes.Rectangle)
            {
                float x = Math.Max(LightDataModel.AreaLightWidth, 0.001f);
                float y = Math.Max(LightDataModel.AreaLightLength, 0.001f);
                // For width 2 and length 3 the area is 6, so the intensity is lightInt·π/6. Unlike
                // the other shapes, AreaSize here holds the area, while x and y carry the sides.
                float lightArea = x * y;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * MathHelpers.PI / lightArea);

                l.x = x;
                l.y = y;
                l.AreaSize = lightArea;
                l.LightShape = SRT.Light.LightShapes.AreaRectangle;
                l.LightType = SRT.Light.LightTypes.Point;
            }
            else if (LightDataModel.LightType is LightTypes.Area && LightDataModel.AreaLightShape is AreaLightShapes.Disc)
            {
                float areaSize = Math.Max(LightDataModel.AreaLightSize, 0.001f);
                float lightArea = MathHelpers.PI * areaSize * areaSize;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * MathHelpers.PI / lightArea);

                l.AreaSize = areaSize;
                l.LightShape = SRT.Light.LightShapes.AreaDisc;
                l.LightType = SRT.Light.LightTypes.Point;
            }
            else if (LightDataModel.LightType is LightTypes.Area && LightDataModel.AreaLightShape is AreaLightShapes.Cylinder)
            {
                float z = Math.Max(LightDataModel.AreaLightLengthCylinder, 0.001f);
                float r = Math.Max(LightDataModel.AreaLightRadiusCylinder, 0.001f);
                // The lateral area 2πrz of the cylinder; AreaSize carries the radius and x the
                // length.
                float lightArea = 2 * MathHelpers.PI * r * z;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * MathHelpers.PI / lightArea);

                l.AreaSize = r;
                l.x = z;
                l.LightShape = SRT.Light.LightShapes.AreaCylinder;
                l.LightType = SRT.Light.LightTypes.Point;
            }
            else if (LightDataModel.LightType is LightTypes.IESProfile)
            {
                // IES intensity uses a fixed factor of 0.01 instead of a size-based area, and the
                // shader reads its distribution through a reference to the profile by name.
                float solidangle = 0.01f;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_ies";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", lightCol);
                lightShader.AssignAttribute("intensity", lightInt * solidangle);
                lightShader.AssignAttribute("ies_profile", new Ref { Reference = LightProfileName });

                l.LightShape = SRT.Light.LightShapes.AreaNone;
                l.LightType = SRT.Light.LightTypes.Point;
            }

        }

        /// <summary>
        /// Rebuilds only the instance and its transform; the light and shader stay as declared.
        /// </summary>
        public void DoRebuildLight(ITransactionApi trans)
        {
            // rebuild the instance and declare
            SRT.Instance instance = BuildInstance();
            trans.ModifyInstance(LightInstanceName, instance);

            // rebuild the instance transform and declare
            SRT.InstanceTransform xform = BuildTransform();
            trans.SetInstanceTransform(LightInstanceName, xform);
        }

        /// <summary>
        /// For moves, only the transform is recomputed from the current world matrix.
        /// </summary>
        public void UpdateLocation(ITransactionApi trans)
        {
            // rebuild the transform and declare
            SRT.InstanceTransform xform = BuildTransform();
            trans.SetInstanceTransform(LightInstanceName, xform);
        }

        public void UpdateShader(ITransactionApi trans)
        {
            // rebuild the shader
            Light lprim;
            ShaderGraph lightShader;
            BuildLightShaderAndLight(out lprim, out lightShader);

            // A changed declaration, for example after the light type switches from spot to IES,
            // is handled by deleting the old graph and declaring a new one under a fresh unique
            // name. The same declaration only modifies the parameters. The material reference and
            // profile below are redone because LightShaderName may have changed.
            if (currentLightShaderName != lightShader.ShaderGraphDecl)
            {
                trans.Delete(LightShaderName);
                LightShaderName = this.UniqueNamer.MakeUnique(LightDataModel.Name + "_shader");
                trans.DeclareShaderGraph(LightShaderName, lightShader);
                currentLightShaderName = lightShader.ShaderGraphDecl;
            }
            else
            {
                // modify
                trans.ModifyShaderGraph(LightShaderName, lightShader);
            }

            // add it to the light as an attribute
            lprim.AssignAttribute("material", new Ref { Reference = LightShaderName });

            // light profile
            trans.CreateLightProfile(LightProfileName, LightShaderName, GetLightProfilePathFromAssetStore());

            // modify the light
            trans.ModifyLight(LightLightName, lprim);
        }

        /// <summary>
        /// Acts only when Active differs from instanceAdded, so repeated calls with no change do
        /// nothing.
        /// </summary>
        public void UpdateActive()
        {
            if (instanceAdded != LightDataModel.Active)
            {
                instanceAdded = LightDataModel.Active;
                if (instanceAdded)
                {
                    sceneContents.InsertInstance(InstanceContainer, LightInstanceName);
                }
                else
                {
                    sceneContents.RemoveInstance(InstanceContainer, LightInstanceName);
                }
            }
        }

        /// <summary>
        /// Deletes the instance, light and shader graph entities, then removes the instance from
        /// the scene contents only if it had been inserted.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            trans.Delete(LightInstanceName);
            trans.Delete(LightLightName);
            trans.Delete(LightShaderName);

            if (instanceAdded)
            {
                sceneContents.RemoveInstance(InstanceContainer, LightInstanceName);
            }
        }
    }
}
