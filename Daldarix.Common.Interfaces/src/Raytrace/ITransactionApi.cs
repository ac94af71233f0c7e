/*
 * Carries named scene edits to the renderer, and is created through IRendererApi.CreateTransaction
 * with an optional contextId. The named objects are scenes, groups, meshes, images, textures,
 * instances, options, decals, cameras, lights, shaders, shader graphs, light profiles and
 * materials. Most kinds come as a Declare and Modify pair taking the same name and data type.
 * Commit and Cancel sit alongside deletion and attribute edits, and the transaction is disposable.
 */
using System;
using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Raytrace
{
    using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
    using Texture = Daldarix.Common.Interfaces.Raytrace.Data.Texture;

    [Obfuscation(Exclude = true)]
    public interface ITransactionApi : IDisposable
    {
        // scene
        void DeclareScene(string sceneName, Scene scene);

        void ModifyScene(string sceneName, Scene scene);

        // group
        void DeclareGroup(string groupName, Group group);

        void ModifyGroup(string groupName, Group group);

        /// <summary>
        /// Group membership is edited one instance name at a time, by insert or delete.
        /// </summary>
        void GroupInstanceInsert(string groupName, string instance);

        void GroupInstanceDelete(string groupName, string instance);

        // meshes
        void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh);

        /// <summary>
        /// After declaration, a mesh is changed in narrower ways: its displacement flag, its
        /// approximation maximum edge length, or UVs taken from a TriangleMesh.
        /// </summary>
        void ModifyTriangleMeshDisplacability(string meshName, bool displacable);

        void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength);

        /// <summary>
        /// LoadMesh fills a named mesh from a file instead of from TriangleMesh data.
        /// </summary>
        void LoadMesh(String meshName, String filename);

        void ModifyMeshUVs(String meshName, TriangleMesh mesh);

        void DeleteTriangleMesh(String meshName);

        // texture/image
        void DeclareImage(String imageName, Image image);

        void DeclareTexture(String textureName, Texture texture);

        // backplate
        void SetBackplateFunction(string cameraName, string backplateFn);

        /// <summary>
        /// Backplate color is set per camera as separate r, g, b and a floats.
        /// </summary>
        void SetBackplateColor(string cameraName, float r, float g, float b, float a);

        // instance
        void DeclareInstance(string instanceName, Instance instance);

        void ModifyInstance(string instanceName, Instance instance);

        /// <summary>
        /// SetInstanceTransform takes an InstanceTransform rather than a full Instance.
        /// </summary>
        void SetInstanceTransform(string instanceName, InstanceTransform instance);

        // options
        void DeclareOptions(String optionsName, Options options);

        void ModifyOptions(String optionsName, Options options);

        // decal
        void DeclareDecal(String decalName, Decal decal);

        void ModifyDecal(string decalName, Decal decal);

        // camera
        void DeclareCamera(string cameraName, Camera camera);

        /// <summary>
        /// Reshape sets a camera's width and height as ints.
        /// </summary>
        void Reshape(string cameraName, int width, int height);

        void ModifyCamera(String cameraName, Camera camera);

        /// <summary>
        /// ModifyCameraWindow takes a full Camera, just as ModifyCamera does.
        /// </summary>
        void ModifyCameraWindow(String cameraName, Camera camera);

        // projector
        void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName);

        /// <summary>
        /// Shutter time is set on an options object by name, not on a camera, as a minimum and
        /// maximum time pair.
        /// </summary>
        void SetCameraShutterTime(String optionsName, float minTime, float maxTime);

        /// <summary>
        /// UpdateStereo, like the toon updates below, takes no object name.
        /// </summary>
        void UpdateStereo(bool on);

        // light
        void DeclareLight(string lightName, Light light);

        void ModifyLight(string lightName, Light light);

        // shader
        void DeclareShader(string functionName, Function function);

        void ModifyShader(string functionName, Function function);

        // shader graph
        void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph);

        void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph);

        /// <summary>
        /// A shader connection names a source function, a target function, the linked parameter on
        /// the target, and a result parameter; removal needs only the target and the parameter.
        /// </summary>
        void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked,
                                    string resultParameter);

        void RemoveShaderConnection(string targetFunction, string parameterLinked);

        // light profiles
        void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath);

        // toon properties
        void UpdateToon(bool enabled, RenderLayers baseCanvas, Base.Types.Color3F edgeColor, float detailLevel);

        /// <summary>
        /// Each toon value can also be updated alone.
        /// </summary>
        void UpdateToonBaseCanvas(RenderLayers baseCanvas);

        void UpdateToonEdgeColor(Base.Types.Color3F edgeColor);

        void UpdateToonDetailLevel(float detailLevel);

        // Distiller
        void ProcessMDLDistiller(string materialInstanceName,
                                 int distillerTextureWidth,
                                 int distillerTextureHeight,
                                 ref MDLDistillerData mdlDistillerData);

        // other
        void ModifyAttributes(String objectName, AttributeSet attributes);

        /// <summary>
        /// DeleteAttribute removes one attribute from a named attribute set; Delete below removes a
        /// whole object by name.
        /// </summary>
        void DeleteAttribute(String attributeSetName, String attribute);

        void Commit();

        void Cancel();

        void Delete(String objectName);

        // materials
        void DeclareMaterial(string materialName, Material material);

        void ModifyMaterial(string materialName, Material material);
    }
}
