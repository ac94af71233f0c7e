/*
 * Groups scene edits into a transaction, with Commit and Cancel finishing it. Objects are declared
 * and modified by string name and linked to each other through those names. Images, textures,
 * cameras, instances, lights, decals, meshes, groups, scenes, shaders, shader graphs and materials
 * each have declare and modify calls, and Delete removes any object by name.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
    using Texture = Daldarix.Common.Interfaces.Raytrace.Data.Texture;

    [Obfuscation(Exclude = true)]
    public interface ITransactionApi : IDisposable
    {
        void DeclareImage(string imageName, Image image);

        void DeclareTexture(string textureName, Texture texture);

        void DeclareCamera(string cameraName, Camera camera);

        void Reshape(string cameraName, int width, int height);

        void ModifyCamera(string cameraName, Camera camera);

        void ModifyCameraWindow(string cameraName, Camera camera);

        /// <summary>
        /// Backplate calls address the camera by name. SetBackplateColor takes four separate floats
        /// in r, g, b, a order.
        /// </summary>
        void SetBackplateFunction(string cameraName, string backplateFn);

        void SetBackplateColor(string cameraName, float r, float g, float b, float a);

        void DeclareInstance(string instanceName, Instance instance);

        void ModifyInstance(string instanceName, Instance instance);

        /// <summary>
        /// SetInstanceTransform takes an InstanceTransform rather than a full Instance, unlike
        /// ModifyInstance.
        /// </summary>
        void SetInstanceTransform(string instanceName, InstanceTransform instance);

        void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath);

        void DeclareOptions(string optionsName, Options options);

        void ModifyOptions(string optionsName, Options options);

        void DeclareDecal(string decalName, Decal decal);

        void ModifyDecal(string decalName, Decal decal);

        /// <summary>
        /// DeclareProjector links an instance and a coordinate-transform shader by their names.
        /// SetCameraShutterTime is keyed by an options name, not a camera name, and takes a minimum
        /// and a maximum time.
        /// </summary>
        void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName);
        void SetCameraShutterTime(string optionsName, float minTime, float maxTime);

        void DeclareShader(string functionName, Function function);
        void ModifyShader(string functionName, Function function);

        void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph);
        void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph);

        /// <summary>
        /// Distills material to a aggregated material definition with a number of standard fields
        /// </summary>
        void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData);

        void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh);
        void ModifyTriangleMeshDisplacability(string meshName, bool displacable);
        void LoadMesh(string meshName, string filename);
        void ModifyMeshUVs(string meshName, TriangleMesh mesh);
        void DeleteTriangleMesh(string meshName);

        void DeclareLight(string lightName, Light light);
        void ModifyLight(string lightName, Light light);

        void DeclareGroup(string groupName, Group group);
        void ModifyGroup(string groupName, Group group);
        /// <summary>
        /// Group membership changes one instance name at a time, on a group addressed by name.
        /// </summary>
        void GroupInstanceInsert(string groupName, string instance);
        void GroupInstanceDelete(string groupName, string instance);

        void DeclareScene(string sceneName, Scene scene);
        void ModifyScene(string sceneName, Scene scene);

        void ModifyAttributes(string sceneName, AttributeSet attributes);
        void DeleteAttribute(string attributeSetName, string attribute);

        /// <summary>
        /// CreateShaderConnection wires one function into a named parameter of a target function,
        /// and resultParameter is optional. RemoveShaderConnection needs only the target and the
        /// parameter to undo it.
        /// </summary>
        void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter = "");
        void RemoveShaderConnection(string targetFunction, string parameterLinked);

        void Delete(string objectName);
        /// <summary>
        /// ExportToMI writes to the given filename using the world, camera instance and options
        /// names.
        /// </summary>
        void ExportToMI(string filename, string worldName, string cameraInstanceName, string optionsName);
        void Commit();
        void Cancel();

        void DeclareMaterial(string materialName, Material material);
        void ModifyMaterial(string materialName, Material material);
    }
}
