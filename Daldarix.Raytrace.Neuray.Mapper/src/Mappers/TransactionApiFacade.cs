/*
 * Wraps a transaction api so a unit of scene work can be scoped with a using block: every declare,
 * modify, delete and export call goes straight to the wrapped api, and disposing the wrapper calls
 * PopTransaction on the transactor instead of committing. The transactor and the wrapped api are
 * both held as given by the constructor and never replaced. Commit and Cancel on the wrapper
 * always throw, so the only way to finish with a facade is to dispose it and leave the outcome to
 * the transactor. GetTransactionApi exposes the wrapped api for callers that need it directly.
 */
using System;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Implements ITransactionApi itself, so code written against the interface can receive the
    /// facade in place of the wrapped api without knowing about the transactor.
    /// </summary>
    public class TransactionApiFacade : ITransactionApi
    {
        /// <summary>
        /// Target of every forwarding method below; the facade never calls Commit or Cancel on it.
        /// </summary>
        private readonly ITransactionApi transactionApi;
        /// <summary>
        /// Only used by Dispose; the facade reads no other state from it.
        /// </summary>
        private readonly ITransactor transactor;

        /// <summary>
        /// Neither argument is checked for null: a null api fails on the first forwarded call, and
        /// a null transactor fails only at Dispose.
        /// </summary>
        public TransactionApiFacade(ITransactor transactor, ITransactionApi transactionApi)
        {
            this.transactor = transactor;
            this.transactionApi = transactionApi;
        }

        /// <summary>
        /// Hands back the wrapped api itself, so calls made through the returned object bypass the
        /// facade, including Commit and Cancel, which the facade would otherwise reject.
        /// </summary>
        public ITransactionApi GetTransactionApi()
        {
            return transactionApi;
        }

        /// <summary>
        /// Pops once per call and does nothing else; disposing the same facade twice pops the
        /// transactor twice, and the wrapped api is not disposed here.
        /// </summary>
        public void Dispose()
        {
            transactor.PopTransaction();
        }

        /// <summary>
        /// From here through ExportToMI each method forwards its arguments unchanged to the wrapped
        /// api and adds nothing of its own, so any validation, naming rule or error comes from that
        /// api.
        /// </summary>
        public void DeclareImage(string imageName, Image image)
        {
            transactionApi.DeclareImage(imageName, image);
        }

        public void DeclareTexture(string textureName, Texture texture)
        {
            transactionApi.DeclareTexture(textureName, texture);
        }

        public void DeclareCamera(String cameraName, Camera camera)
        {
            transactionApi.DeclareCamera(cameraName, camera);
        }

        public void Reshape(String cameraName, int width, int height)
        {
            transactionApi.Reshape(cameraName, width, height);
        }

        public void ModifyCamera(String cameraName, Camera camera)
        {
            transactionApi.ModifyCamera(cameraName, camera);
        }

        public void ModifyCameraWindow(string cameraName, Camera camera)
        {
            transactionApi.ModifyCameraWindow(cameraName, camera);
        }

        public void SetBackplateFunction(string cameraName, string backplateFn)
        {
            transactionApi.SetBackplateFunction(cameraName, backplateFn);
        }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
        {
            transactionApi.SetBackplateColor(cameraName, r, g, b, a);
        }

        public void DeclareInstance(string instanceName, Instance instance)
        {
            transactionApi.DeclareInstance(instanceName, instance);
        }

        public void ModifyInstance(string instanceName, Instance instance)
        {
            transactionApi.ModifyInstance(instanceName, instance);
        }

        /// <summary>
        /// TransformMapData calls SetInstanceTransform both on creation and on each location update
        /// to push the instance's transform.
        /// </summary>
        public void SetInstanceTransform(string instanceName, InstanceTransform instance)
        {
            transactionApi.SetInstanceTransform(instanceName, instance);
        }

        public void CreateLightProfile(string lightProfilename, string lightShaderName, string profileFilepath)
        {
            transactionApi.CreateLightProfile(lightProfilename, lightShaderName, profileFilepath);
        }

        public void DeclareOptions(string optionsName, Options options)
        {
            transactionApi.DeclareOptions(optionsName, options);
        }

        public void ModifyOptions(string optionsName, Options options)
        {
            transactionApi.ModifyOptions(optionsName, options);
        }

        public void DeclareDecal(string decalName, Decal decal)
        {
            transactionApi.DeclareDecal(decalName, decal);
        }

        public void ModifyDecal(string decalName, Decal decal)
        {
            transactionApi.ModifyDecal(decalName, decal);
        }

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            transactionApi.DeclareProjector(projectorName, instanceName, coordinateTransformShaderName);
        }

        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
            transactionApi.SetCameraShutterTime(optionsName, minTime, maxTime);
        }

        public void DeclareShader(string functionName, Function function)
        {
            transactionApi.DeclareShader(functionName, function);
        }

        public void ModifyShader(string functionName, Function function)
        {
            transactionApi.ModifyShader(functionName, function);
        }

        public void DeclareMaterial(string materialName, Material material)
        {
            transactionApi.DeclareMaterial(materialName, material);
        }

        public void ModifyMaterial(string materialName, Material material)
        {
            transactionApi.ModifyMaterial(materialName, material);
        }

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
            transactionApi.DeclareShaderGraph(graphName, shaderGraph);
        }

        public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
            transactionApi.ModifyShaderGraph(graphName, shaderGraph);
        }

        /// <summary>
        /// The ref argument is passed through, so whatever the wrapped api writes into
        /// mdlDistillerData is visible to the caller once this returns.
        /// </summary>
        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
            transactionApi.ProcessMDLDistiller(materialInstanceName, distillerTextureWidth, distillerTextureHeight, ref mdlDistillerData);
        }

        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh)
        {
            transactionApi.DeclareTriangleMesh(meshName, triangleMesh);
        }

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
        {
            transactionApi.ModifyTriangleMeshDisplacability(meshName, displacable);
        }

        public void LoadMesh(string meshName, string filename)
        {
            transactionApi.LoadMesh(meshName, filename);
        }

        public void ModifyMeshUVs(string meshName, TriangleMesh mesh)
        {
            transactionApi.ModifyMeshUVs(meshName, mesh);
        }

        public void DeleteTriangleMesh(string meshName)
        {
            transactionApi.DeleteTriangleMesh(meshName);
        }

        public void DeclareLight(string lightName, Light light)
        {
            transactionApi.DeclareLight(lightName, light);
        }

        public void ModifyLight(string lightName, Light light)
        {
            transactionApi.ModifyLight(lightName, light);
        }

        public void DeclareGroup(string groupName, Group group)
        {
            transactionApi.DeclareGroup(groupName, group);
        }

        public void ModifyGroup(string groupName, Group group)
        {
            transactionApi.ModifyGroup(groupName, group);
        }

        /// <summary>
        /// Insert and delete both take the group's name and the instance's name; TransformMapData
        /// pairs them so an instance is removed from its old group before it is inserted into a new
        /// one.
        /// </summary>
        public void GroupInstanceInsert(string groupName, string instance)
        {
            transactionApi.GroupInstanceInsert(groupName, instance);
        }

        public void GroupInstanceDelete(string groupName, string instance)
        {
            transactionApi.GroupInstanceDelete(groupName, instance);
        }

        public void DeclareScene(string sceneName, Scene scene)
        {
            transactionApi.DeclareScene(sceneName, scene);
        }

        public void ModifyScene(string sceneName, Scene scene)
        {
            transactionApi.ModifyScene(sceneName, scene);
        }

        public void ModifyAttributes(string sceneName, AttributeSet attributes)
        {
            transactionApi.ModifyAttributes(sceneName, attributes);
        }

        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
            transactionApi.CreateShaderConnection(functionName, targetFunction, parameterLinked, resultParameter);
        }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
            transactionApi.RemoveShaderConnection(targetFunction, parameterLinked);
        }

        /// <summary>
        /// Deletes by name only; TransformMapData uses it to remove its group and then its instance
        /// after replacing the instance with an empty one.
        /// </summary>
        public void Delete(string objectName)
        {
            transactionApi.Delete(objectName);
        }

        public void DeleteAttribute(string attributeSetName, string attribute)
        {
            transactionApi.DeleteAttribute(attributeSetName, attribute);
        }

        public void ExportToMI(string filename, string worldName, string cameraInstanceName, string optionsName)
        {
            transactionApi.ExportToMI(filename, worldName, cameraInstanceName, optionsName);
        }

        /// <summary>
        /// Always throws, so code holding the facade cannot commit early; ending the scope with
        /// Dispose is the only supported finish.
        /// </summary>
        public void Commit()
        {
            throw new ApplicationException("Cannot commit transaction facades: The Transactor will commit it when fully popped.");
        }

        /// <summary>
        /// Always throws as well, so a facade cannot abandon its work; the exception type matches
        /// Commit's, so callers can handle both the same way.
        /// </summary>
        public void Cancel()
        {
            throw new ApplicationException("Cannot cancel transaction facades: The Transactor will commit it when fully popped.");
        }
    }
}
