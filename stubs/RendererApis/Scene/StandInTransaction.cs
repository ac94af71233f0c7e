// Stand-in for a transaction of the renderers behind IRendererApi (Stellar, ProRender), which are not rebuilt: its changes reach the context's SceneStore on Commit.
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
using Texture = Daldarix.Common.Interfaces.Raytrace.Data.Texture;

namespace Daldarix.Raytrace.RendererApis.Scene
{
    /// <summary>
    /// Collects the declarations and changes in order; Commit applies them to the store, Cancel drops them.
    /// The MDL distiller is part of the renderer and is not rebuilt: ProcessMDLDistiller leaves the data as given.
    /// </summary>
    public class StandInTransaction : ITransactionApi
    {
        /// <summary>
        /// The name under which the toon and stereo settings of the context are kept.
        /// </summary>
        public const string SettingsName = "__settings";

        private readonly SceneStore store;
        private readonly List<Action> changes = new List<Action>();

        public StandInTransaction(SceneStore store)
        {
            this.store = store;
        }

        private void Add(Action change)
        {
            lock (changes)
            {
                changes.Add(change);
            }
        }

        private void Declare(string name, object value) => Add(() => store.Declare(name, value));

        private void Modify(string name, object value) => Add(() => store.Modify(name, value));

        private void Setting(string name, object value)
        {
            var set = new AttributeSet();
            set.AssignAttribute(name, value);
            ModifyAttributes(SettingsName, set);
        }

        public void DeclareScene(string sceneName, Common.Interfaces.Raytrace.Data.Scene scene) => Declare(sceneName, scene);

        public void ModifyScene(string sceneName, Common.Interfaces.Raytrace.Data.Scene scene) => Modify(sceneName, scene);

        public void DeclareGroup(string groupName, Group group) => Declare(groupName, group);

        public void ModifyGroup(string groupName, Group group) => Modify(groupName, group);

        public void GroupInstanceInsert(string groupName, string instance) => Add(() => store.Get<Group>(groupName)?.Attached.Add(instance));

        public void GroupInstanceDelete(string groupName, string instance) => Add(() => store.Get<Group>(groupName)?.Attached.Remove(instance));

        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh) => Declare(meshName, triangleMesh);

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable) => AssignAttribute(meshName, "displacable", displacable);

        public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength) => AssignAttribute(meshName, "approx_max_edge_length", maxEdgeLength);

        public void LoadMesh(string meshName, string filename) => AssignAttribute(meshName, "filename", filename);

        public void ModifyMeshUVs(string meshName, TriangleMesh mesh) => Add(() =>
        {
            var old = store.Get<TriangleMesh>(meshName);
            if (old != null)
            {
                old.UVs = mesh.UVs;
            }
        });

        public void DeleteTriangleMesh(string meshName) => Delete(meshName);

        public void DeclareImage(string imageName, Image image) => Declare(imageName, image);

        public void DeclareTexture(string textureName, Texture texture) => Declare(textureName, texture);

        public void SetBackplateFunction(string cameraName, string backplateFn) => AssignAttribute(cameraName, "backplate_function", backplateFn);

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a) => Add(() => store.BackplateColors[cameraName] = new Color4F(r, g, b, a));

        public void DeclareInstance(string instanceName, Instance instance) => Declare(instanceName, instance);

        public void ModifyInstance(string instanceName, Instance instance) => Modify(instanceName, instance);

        public void SetInstanceTransform(string instanceName, InstanceTransform instance) => Add(() => store.Transforms[instanceName] = instance);

        public void DeclareOptions(string optionsName, Options options) => Declare(optionsName, options);

        public void ModifyOptions(string optionsName, Options options) => Add(() => store.ModifyAttributes(optionsName, options));

        public void DeclareDecal(string decalName, Decal decal) => Declare(decalName, decal);

        public void ModifyDecal(string decalName, Decal decal) => Modify(decalName, decal);

        public void DeclareCamera(string cameraName, Camera camera) => Declare(cameraName, camera);

        public void Reshape(string cameraName, int width, int height) => Add(() =>
        {
            var camera = store.Get<Camera>(cameraName);
            if (camera != null)
            {
                camera.ResolutionX = width;
                camera.ResolutionY = height;
            }
        });

        public void ModifyCamera(string cameraName, Camera camera) => Modify(cameraName, camera);

        public void ModifyCameraWindow(string cameraName, Camera camera) => Modify(cameraName, camera);

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            var projector = new AttributeSet();
            projector.AssignAttribute("instance", instanceName);
            projector.AssignAttribute("coordinate_transform", coordinateTransformShaderName);
            Declare(projectorName, projector);
        }

        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
            AssignAttribute(optionsName, "shutter_open", minTime);
            AssignAttribute(optionsName, "shutter_close", maxTime);
        }

        public void UpdateStereo(bool on) => Setting("stereo", on);

        public void DeclareLight(string lightName, Light light) => Declare(lightName, light);

        public void ModifyLight(string lightName, Light light) => Modify(lightName, light);

        public void DeclareShader(string functionName, Function function) => Declare(functionName, function);

        public void ModifyShader(string functionName, Function function) => Modify(functionName, function);

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph) => Declare(graphName, shaderGraph);

        public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph) => Modify(graphName, shaderGraph);

        /// <summary>
        /// The linked parameter of the target function holds the name of the function that feeds it.
        /// </summary>
        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter) =>
            AssignAttribute(targetFunction, parameterLinked, functionName);

        public void RemoveShaderConnection(string targetFunction, string parameterLinked) => DeleteAttribute(targetFunction, parameterLinked);

        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
        {
            var profile = new AttributeSet();
            profile.AssignAttribute("light_shader", lightShaderName);
            profile.AssignAttribute("filename", profileFilepath);
            Declare(lightProfileName, profile);
        }

        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            UpdateToonBaseCanvas(baseCanvas);
            UpdateToonEdgeColor(edgeColor);
            UpdateToonDetailLevel(detailLevel);
            Setting("toon", enabled);
        }

        public void UpdateToonBaseCanvas(RenderLayers baseCanvas) => Setting("toon_base_canvas", baseCanvas);

        public void UpdateToonEdgeColor(Color3F edgeColor) => Setting("toon_edge_color", edgeColor);

        public void UpdateToonDetailLevel(float detailLevel) => Setting("toon_detail_level", detailLevel);

        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
        }

        public void ModifyAttributes(string objectName, AttributeSet attributes) => Add(() => store.ModifyAttributes(objectName, attributes));

        public void DeleteAttribute(string attributeSetName, string attribute) => Add(() => store.DeleteAttribute(attributeSetName, attribute));

        public void Commit()
        {
            lock (store.SyncRoot)
            lock (changes)
            {
                changes.ForEach(c => c());
                changes.Clear();
            }
        }

        public void Cancel()
        {
            lock (changes)
            {
                changes.Clear();
            }
        }

        public void Delete(string objectName) => Add(() => store.Delete(objectName));

        public void DeclareMaterial(string materialName, Material material) => Declare(materialName, material);

        public void ModifyMaterial(string materialName, Material material) => Modify(materialName, material);

        public void Dispose()
        {
            Cancel();
        }

        private void AssignAttribute(string name, string attribute, object value)
        {
            var set = new AttributeSet();
            set.AssignAttribute(attribute, value);
            ModifyAttributes(name, set);
        }
    }
}
