/*
 * Adapts the transaction interface onto the context's scene. Declare calls map to the scene's Add
 * methods and Modify calls to its Update methods, and some separate interface calls share a single
 * scene method. Because every forwarded edit lands on the scene as it is made, the order of calls
 * is the order in which the scene changes.
 */
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Hands each scene edit straight to the context's scene, which applies it at once; Commit and
    /// Cancel have nothing left to do. Edits the scene has no counterpart for are ignored.
    /// </summary>
    public class RprVizTransactionApi : ITransactionApi
    {
        private RprVizContext Context { get; }
        /// <summary>
        /// The scene is read through the context on every call, so if the context's scene is
        /// replaced, later edits go to the new one.
        /// </summary>
        private RprVizScene Scene => Context.Scene;

        public RprVizTransactionApi(RprVizContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Nothing is held to release; the context belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        public void DeclareImage(string imageName, Image image) => Scene.AddImage(imageName, image);

        public void DeclareTexture(string textureName, Texture texture) => Scene.AddTexture(textureName, texture);

        public void DeclareCamera(string cameraName, Camera camera) => Scene.AddCamera(cameraName, camera);

        public void Reshape(string cameraName, int width, int height)
        {
        }

        public void ModifyCamera(string cameraName, Camera camera) => Scene.UpdateCamera(cameraName, camera);

        /// <summary>
        /// A window change goes through the same full camera update as ModifyCamera, so the scene
        /// receives the whole camera either way.
        /// </summary>
        public void ModifyCameraWindow(string cameraName, Camera camera) => Scene.UpdateCamera(cameraName, camera);

        public void SetBackplateFunction(string cameraName, string backplateFn)
        {
        }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
        {
        }

        public void DeclareInstance(string instanceName, Instance instance) => Scene.AddInstance(instanceName, instance);

        public void ModifyInstance(string instanceName, Instance instance) => Scene.UpdateInstance(instanceName, instance);

        public void SetInstanceTransform(string instanceName, InstanceTransform instance) => Scene.SetInstanceTransform(instanceName, instance);

        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
            => Scene.AddLightProfile(lightProfileName, lightShaderName, profileFilepath);

        /// <summary>
        /// Declaring options and modifying them are the same call, so the scene cannot tell a first
        /// declaration from a change.
        /// </summary>
        public void DeclareOptions(string optionsName, Options options) => Scene.UpdateOptions(optionsName, options);

        public void ModifyOptions(string optionsName, Options options) => Scene.UpdateOptions(optionsName, options);

        public void DeclareDecal(string decalName, Decal decal) => Scene.AddDecal(decalName, decal);

        public void ModifyDecal(string decalName, Decal decal) => Scene.UpdateDecal(decalName, decal);

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
            => Scene.AddProjector(projectorName, instanceName, coordinateTransformShaderName);

        /// <summary>
        /// The exposure is the time the shutter stays open.
        /// </summary>
        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
            => Scene.SetCameraShutterTime(optionsName, maxTime - minTime);

        public void DeclareShader(string functionName, Function function) => Scene.AddShader(functionName, function);

        public void ModifyShader(string functionName, Function function) => Scene.UpdateShader(functionName, function);

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph) => Scene.AddShaderGraph(graphName, shaderGraph);

        public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph) => Scene.UpdateShaderGraph(graphName, shaderGraph);

        /// <summary>
        /// The ref data is left exactly as the caller passed it.
        /// </summary>
        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
        }

        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh) => Scene.AddTriangleMesh(meshName, triangleMesh);

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
        {
        }

        public void LoadMesh(string meshName, string filename)
        {
        }

        /// <summary>
        /// A UV edit goes through the general mesh update with the whole mesh.
        /// </summary>
        public void ModifyMeshUVs(string meshName, TriangleMesh mesh) => Scene.UpdateTriangleMesh(meshName, mesh);

        public void DeleteTriangleMesh(string meshName) => Scene.RemoveTriangleMesh(meshName);

        public void DeclareLight(string lightName, Light light) => Scene.AddLight(lightName, light);

        public void ModifyLight(string lightName, Light light) => Scene.UpdateLight(lightName, light);

        public void DeclareGroup(string groupName, Group group) => Scene.AddGroup(groupName, group);

        public void ModifyGroup(string groupName, Group group) => Scene.UpdateGroup(groupName, group);

        /// <summary>
        /// The argument order is swapped here. The interface passes the group first, while the
        /// scene takes the instance first.
        /// </summary>
        public void GroupInstanceInsert(string groupName, string instance) => Scene.AddInstanceToGroup(instance, groupName);

        /// <summary>
        /// This is the same swap as in GroupInstanceInsert.
        /// </summary>
        public void GroupInstanceDelete(string groupName, string instance) => Scene.RemoveInstanceFromGroup(instance, groupName);

        public void DeclareScene(string sceneName, Scene scene) => Scene.AddScene(sceneName, scene);

        public void ModifyScene(string sceneName, Scene scene) => Scene.UpdateScene(sceneName, scene);

        /// <summary>
        /// The sceneName parameter names the attribute set to update.
        /// </summary>
        public void ModifyAttributes(string sceneName, AttributeSet attributes) => Scene.UpdateAttributes(sceneName, attributes);

        public void DeleteAttribute(string attributeSetName, string attribute) => Scene.DeleteAttribute(attributeSetName, attribute);

        /// <summary>
        /// The four names are forwarded in the order they arrive.
        /// </summary>
        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
            => Scene.AddShaderConnection(functionName, targetFunction, parameterLinked, resultParameter);

        /// <summary>
        /// This call removes nothing, so a connection made through CreateShaderConnection stays in
        /// the scene.
        /// </summary>
        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
        }

        /// <summary>
        /// Deletion by name goes to the scene's general Delete, while meshes also have their own
        /// DeleteTriangleMesh path.
        /// </summary>
        public void Delete(string objectName) => Scene.Delete(objectName);

        public void ExportToMI(string filename, string worldName, string cameraInstanceName, string optionsName)
        {
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Edits have already reached the scene by this point, so Cancel does not undo them.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Materials follow the same Declare-to-Add and Modify-to-Update pairing as the other kinds
        /// of scene object.
        /// </summary>
        public void DeclareMaterial(string materialName, Material material) => Scene.AddMaterial(materialName, material);

        public void ModifyMaterial(string materialName, Material material) => Scene.UpdateMaterial(materialName, material);
    }
}
