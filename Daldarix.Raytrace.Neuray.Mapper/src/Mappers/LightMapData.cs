/*
 * Maps one light data model into the renderer scene through a transaction API and keeps it in step
 * with later edits. CreateData must run first: it derives the unique names, stores the model and
 * container, and declares the light profile, shader graph, light and instance, in that order,
 * because each later object refers to an earlier one by name. After that, DoRebuildLight,
 * UpdateLocation, UpdateShader and UpdateActive each redo one part of that work. Destroy deletes
 * the declared objects. The generated names, the current shader declaration and the instanceAdded
 * flag are the state these calls share.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    using System;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace.Data;
    using Daldarix.Common.Project.Base;
    using Interfaces;
    using System.IO;
    using Daldarix.Common.DataModel.Asset;
    using Daldarix.Common.DataModel.Interfaces;

    public class LightMapData : ANodeMapData, ILightMapData
    {
        /// <summary>
        /// Receives the light's instance into InstanceContainer, and gives it up again, whenever
        /// the instance's scene membership changes.
        /// </summary>
        private readonly INeuraySceneContents sceneContents;

        private readonly MotionBlurDerivator motionBlurDerivator;

        
        /// <summary>
        /// Read only when building the IES profile path, where it is cast to ProjectAssetAccessor
        /// to get the asset store folder.
        /// </summary>
        private readonly IAssetAccessor assetAccessor;

        public LightMapData(ITransactor transactor, IUniqueNamer uniqueNamer,
            INeuraySceneContents sceneContents, MotionBlurDerivator motionBlurDerivator, IAssetAccessor assetAccessor)
            : base(transactor, uniqueNamer)
        {
            this.sceneContents = sceneContents;
            this.motionBlurDerivator = motionBlurDerivator;
            this.assetAccessor = assetAccessor;
        }

        /// <summary>
        /// Set in CreateData; UpdateActive and Destroy insert and remove the instance against this
        /// same container.
        /// </summary>
        public IBaseDataModel InstanceContainer { get; private set; }

        public ILightDataModel LightDataModel { get; private set; }

        /// <summary>
        /// Set in CreateData, and replaced by a fresh unique name when UpdateShader has to declare
        /// the shader again.
        /// </summary>
        public string LightShaderName { get; private set; }

        public string LightLightName { get; private set; }

        public string LightInstanceName { get; private set; }

        public string LightProfileName { get; private set; }



        /// <summary>
        /// Builds "&lt;asset store path&gt;/&lt;asset guid&gt;.ies" when the model has an asset
        /// handle and an accessor was supplied, and returns an empty string otherwise. CreateData
        /// and UpdateShader pass the result to CreateLightProfile for every light type, not only
        /// IES lights.
        /// </summary>
        public string GetLightProfilePathFromAssetStore()
        {
            if (LightDataModel.AssetHandle != null && assetAccessor != null)
            {
                string assetStorePath = (assetAccessor as ProjectAssetAccessor).GetAssetStorePath();
                string assetFileName = $"{LightDataModel.AssetHandle.Guid}.ies";
                return Path.Combine(assetStorePath, assetFileName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Holds the MDL declaration (ShaderGraphDecl) of the shader graph that was last declared.
        /// UpdateShader compares against it to decide whether to modify the shader in place or to
        /// delete it and declare it again.
        /// </summary>
        private string currentLightShaderName;

        /// <summary>
        /// Each name is the model's name plus a suffix, made unique by UniqueNamer. For example, a
        /// light named "Lamp" asks for "Lamp_shader", "Lamp_light", "Lamp_lightinstance" and
        /// "Lamp_lightprofile". The later steps rely on these names being set first.
        /// </summary>
        public void CreateData(ILightDataModel light, IBaseDataModel instanceContainer,
            ITransactionApi transaction)
        {
            this.LightDataModel = light;
            this.LightShaderName = this.UniqueNamer.MakeUnique($"{this.LightDataModel.Name}_shader");
            this.LightLightName = this.UniqueNamer.MakeUnique($"{this.LightDataModel.Name}_light");
            this.LightInstanceName = this.UniqueNamer.MakeUnique($"{this.LightDataModel.Name}_lightinstance");
            this.LightProfileName = this.UniqueNamer.MakeUnique($"{this.LightDataModel.Name}_lightprofile");

            this.InstanceContainer = instanceContainer;

            // The profile is created before the shader, because an IES shader refers to
            // LightProfileName through its ies_profile attribute.
            transaction.CreateLightProfile(LightProfileName, LightShaderName, GetLightProfilePathFromAssetStore());

            Light l;
            ShaderGraph lightShader;
            this.BuildLightShaderAndLight(out l, out lightShader);

            transaction.DeclareShaderGraph(this.LightShaderName, lightShader);
            this.currentLightShaderName = lightShader.ShaderGraphDecl;
            // Links the light to its shader graph by name, so the shader must already have its
            // final name at this point.
            l.AssignAttribute("material", new Ref { Reference = LightShaderName });

            transaction.DeclareLight(this.LightLightName, l);

            // The instance attaches the light by LightLightName, so the light is declared first.
            // The transform can be set only after the instance exists.
            Instance i = this.BuildInstance();
            transaction.DeclareInstance(this.LightInstanceName, i);
            InstanceTransform t = this.BuildTransform();
            transaction.SetInstanceTransform(this.LightInstanceName, t);
            // Inactive lights are still fully declared but are not placed in the container.
            // instanceAdded records the insertion so that UpdateActive and Destroy remove the
            // instance only if it was added.
            if (this.LightDataModel.Active)
            {
                this.sceneContents.InsertInstance(this.InstanceContainer, this.LightInstanceName);
                this.instanceAdded = true;
            }
        }

        private Instance BuildInstance()
        {
            return new Instance
                       {
                           Attached = this.LightLightName,
                       };
        }

        /// <summary>
        /// IES profile lights use the world matrix multiplied by a rotation of pi about X, with the
        /// D component copied back from the world matrix so that the product keeps it. Every other
        /// light type uses the world matrix unchanged. Because the choice depends on LightType, a
        /// change to or from IES also needs this transform to be rebuilt.
        /// </summary>
        private InstanceTransform BuildTransform()
        {
            var instanceTransform = new InstanceTransform();

            var currentWorldMatrix = this.LightDataModel.GetWorldMatrix();
            // rotate by 180 degrees around the x-axis before multiplying with the world matrix //
            var rotationMatrix = Matrix34.BuildRotationMatrixX((float)Math.PI);
            var instanceMatrix = Matrix34.Multiply(currentWorldMatrix, rotationMatrix);
            instanceMatrix.D = currentWorldMatrix.D;
            if (this.LightDataModel.LightType == LightTypes.IESProfile)
                instanceTransform.Transform = instanceMatrix;
            else
                instanceTransform.Transform = currentWorldMatrix;

            return instanceTransform;
        }

        /// <summary>
        /// Creates a new Light and ShaderGraph on every call. Both always get visible from the
        /// model and matte set to true. The shader declaration, colour, intensity and light shape
        /// then depend on the type and shape. A type and shape pair that matches no branch leaves
        /// both objects with only visible and matte set.
        /// </summary>
        private void BuildLightShaderAndLight(out Light l, out ShaderGraph lightShader)
        {
            l = new Light();
            lightShader = new ShaderGraph();
            l.AssignAttribute("visible", this.LightDataModel.Visible);
            l.AssignAttribute("matte", true);
            
            Color3F lightIntensity = this.LightDataModel.GetOverallLightIntensity();

            // Splits the colour into a unit colour and a scalar. For example, an intensity of (2,
            // 1, 0.5) gives defaultIntensity 2 and mult (1, 0.5, 0.25). The floor of 0.001 keeps
            // the division finite, so black gives mult (0, 0, 0).
            float defaultIntensity = Math.Max(lightIntensity.Max(), 0.001f);
            Color3F mult = lightIntensity * (1.0f / defaultIntensity);


            if (this.LightDataModel.LightType == LightTypes.Spot)
            {
                // The cone's solid angle as a fraction of the full sphere is 2π(1 − cos θ)/4π. For
                // example, θ = π/3 gives cos θ = 0.5 and a fraction of 0.25. With size 1, area is
                // π, so the intensity is defaultIntensity × 0.25. The spread is the full cone
                // angle, twice the half-angle.
                float size = (float)Math.Max(this.LightDataModel.AreaLightSize, 0.001);
                float area = (float)(Math.PI * size * size);
                float maxAngle = (float)Math.Cos(this.LightDataModel.SpotLightMaxAngle);

                float solidAngle = (float)(2.0 * Math.PI * (1.0 - maxAngle) / (4.0 * Math.PI));
                lightShader.ShaderGraphDecl = "mdl::lights::Light_spot";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * solidAngle * (float)Math.PI / area);
                lightShader.AssignAttribute("spread", this.LightDataModel.SpotLightMaxAngle * 2);
                
                l.AreaSize = size;
                l.LightShape = Light.LightShapes.AreaSphere;
                l.LightType = Light.LightTypes.Point; // spotlight actually //
            }
            else if (this.LightDataModel.LightType == LightTypes.Area && this.LightDataModel.AreaLightShape == AreaLightShapes.Sphere)
            {
                // A sphere of size 0.5 has area π × 0.25, so the intensity becomes
                // defaultIntensity × π / (π × 0.25), which is 4 × defaultIntensity. A size of 0 is
                // clamped to 0.001 so that the area never reaches zero.
                float size = (float)Math.Max(this.LightDataModel.AreaLightSize, 0.001);
                float area = (float)(Math.PI * size * size);

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * (float)Math.PI / area);

                l.AreaSize = size;
                l.LightShape = Light.LightShapes.AreaSphere;
                l.LightType = Light.LightTypes.Point;
            }
            else if (this.LightDataModel.LightType == LightTypes.Directional)
            {

                // Uses the point-light declaration, but the light type is set to Infinite with no
                // area shape. The intensity is scaled by π with no division by area.
                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";    
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * (float)Math.PI);

                l.AreaSize = 0;
                l.LightShape = Light.LightShapes.AreaNone;
                l.LightType = Light.LightTypes.Infinite;
            }
            else if (this.LightDataModel.LightType == LightTypes.Area && this.LightDataModel.AreaLightShape == AreaLightShapes.Rectangle)
            {
                // Each side is clamped to at least 0.001. Unlike the sphere and disc, AreaSize
                // here receives the area rather than the size, and x and y carry the two sides.
                // For example, sides of 2 × 0.5 give area 1 and an intensity of defaultIntensity ×
                // π.
                float width = (float)Math.Max(this.LightDataModel.AreaLightWidth, 0.001);
                float length = (float)Math.Max(this.LightDataModel.AreaLightLength, 0.001);
                float area = width * length;

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * (float)Math.PI / area);

                l.x = width;
                l.y = length;
                l.AreaSize = area;
                l.LightShape = Light.LightShapes.AreaRectangle;
                l.LightType = Light.LightTypes.Point;

            }
            else if (this.LightDataModel.LightType == LightTypes.Area && this.LightDataModel.AreaLightShape == AreaLightShapes.Disc)
            {
                // Same formula as the sphere: area is π × size², and AreaSize takes the size. Only
                // the light shape differs.
                float diskSize = (float)Math.Max(this.LightDataModel.AreaLightSize, 0.001);
                float area = (float)(Math.PI * diskSize * diskSize);

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";

                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * (float)Math.PI / area);

                l.AreaSize = diskSize;
                l.LightShape = Light.LightShapes.AreaDisc;
                l.LightType = Light.LightTypes.Point;
            }
            else if (this.LightDataModel.LightType == LightTypes.Area && this.LightDataModel.AreaLightShape == AreaLightShapes.Cylinder)
            {
                // The area is the side surface, 2πrl. AreaSize carries the radius and x carries
                // the length. For example, r = 0.5 and l = 1 give area π, so the intensity equals
                // defaultIntensity.
                float length = (float)Math.Max(this.LightDataModel.AreaLightLengthCylinder, 0.001);
                float radius = (float)Math.Max(this.LightDataModel.AreaLightRadiusCylinder, 0.001);
                float area = (float)(2 * Math.PI * radius * length);

                lightShader.ShaderGraphDecl = "mdl::lights::Light_point";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";

                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * (float)Math.PI / area);

                l.AreaSize = radius;
                l.x = length;
                l.LightShape = Light.LightShapes.AreaCylinder;
                l.LightType = Light.LightTypes.Point;
            }
            else if (this.LightDataModel.LightType == LightTypes.IESProfile)
            {
                // A fixed factor of 0.01 multiplies the intensity here instead of dividing it by a
                // geometric area. The profile is referenced by LightProfileName, which CreateData
                // and UpdateShader create.
                float area = 0.01f; 

                lightShader.ShaderGraphDecl = "mdl::lights::Light_ies";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("light_color", mult);
                lightShader.AssignAttribute("intensity", defaultIntensity * area);
                lightShader.AssignAttribute("ies_profile", new Ref { Reference = LightProfileName });

                l.LightShape = Light.LightShapes.AreaNone;
                l.LightType = Light.LightTypes.Point;
            }
        }

        /// <summary>
        /// Sends the instance and its transform again without touching the shader or the light.
        /// </summary>
        public void DoRebuildLight(ITransactionApi neuray)
        {
            Instance i = this.BuildInstance();
            neuray.ModifyInstance(this.LightInstanceName, i);
            InstanceTransform t = this.BuildTransform();
            neuray.SetInstanceTransform(this.LightInstanceName, t);
        }

        /// <summary>
        /// Changes only the instance transform; the shader, light and instance objects are left as
        /// they are.
        /// </summary>
        public void UpdateLocation(ITransactionApi neuray)
        {
            InstanceTransform t = this.BuildTransform();
            neuray.SetInstanceTransform(this.LightInstanceName, t);
        }

        /// <summary>
        /// Rebuilds both objects from the current model. If the new declaration differs from
        /// currentLightShaderName (for example, a sphere area light that became a spot light, going
        /// from Light_point to Light_spot), the old shader is deleted and declared again under a
        /// new unique name. Otherwise the existing shader is modified in place. The light's
        /// material reference is then reset to whichever name is current.
        /// </summary>
        public void UpdateShader(ITransactionApi neuray)
        {
            Light l;
            ShaderGraph lightShader;
            this.BuildLightShaderAndLight(out l, out lightShader);

            if (currentLightShaderName != lightShader.ShaderGraphDecl)
            {
                neuray.Delete(this.LightShaderName);
                this.LightShaderName = this.UniqueNamer.MakeUnique($"{this.LightDataModel.Name}_shader");
                neuray.DeclareShaderGraph(this.LightShaderName, lightShader);
                this.currentLightShaderName = lightShader.ShaderGraphDecl;
            }
            else
            {
                neuray.ModifyShaderGraph(this.LightShaderName, lightShader);
            }
            
            l.AssignAttribute("material", new Ref { Reference = LightShaderName });
            
            // The profile is created again on every shader update, with the current shader name
            // and asset path, before the light is modified.
            neuray.CreateLightProfile(LightProfileName, LightShaderName, GetLightProfilePathFromAssetStore());
            neuray.ModifyLight(this.LightLightName, l);
        }

        /// <summary>
        /// True while the instance is in InstanceContainer. Only CreateData and UpdateActive change
        /// it.
        /// </summary>
        private bool instanceAdded;

        /// <summary>
        /// Acts only when the flag and Active disagree, so repeated calls never insert or remove
        /// twice. For example, a flag of false with Active true inserts the instance and sets the
        /// flag to true.
        /// </summary>
        public void UpdateActive()
        {
            if (this.instanceAdded != this.LightDataModel.Active)
            {
                this.instanceAdded = this.LightDataModel.Active;
                if (this.instanceAdded)
                {
                    this.sceneContents.InsertInstance(this.InstanceContainer, this.LightInstanceName);
                }
                else
                {
                    this.sceneContents.RemoveInstance(this.InstanceContainer, this.LightInstanceName);
                }
            }
        }

        /// <summary>
        /// Deletes the instance, light and shader by their current names. The instance is removed
        /// from the container only if it was inserted.
        /// </summary>
        public override void Destroy(ITransactionApi neuray)
        {
            neuray.Delete(this.LightInstanceName);
            neuray.Delete(this.LightLightName);
            neuray.Delete(this.LightShaderName);
            if (this.instanceAdded)
            {
                this.sceneContents.RemoveInstance(this.InstanceContainer, this.LightInstanceName);
            }
        }
    }
}
