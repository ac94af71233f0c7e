/*
 * Forwards scene edits into one native transaction, identified by a handle. Most Declare and
 * Modify calls build a native attribute set from the managed object with WithAttributes, which
 * owns that set only while the call runs. They then convert the same object with ToStruct and pass
 * both to the matching native method together with the handle. Calls that take only names and
 * plain values, or a struct without attributes, go to the native method directly. Commit also
 * touches the owning NeurayApi, and Dispose releases the native transaction once, so it belongs
 * after the last call.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
namespace Daldarix.Raytrace.Neuray.Adapter
{
    /// <summary>
    /// Wraps one native transaction. Each call converts its data to the native struct and its
    /// attributes to a native attribute set, which is deleted again once the call returns.
    /// </summary>
    public class TransactionApi : ITransactionApi
    {
        /// <summary>
        /// Native transaction pointer; not readonly because Dispose sets it to IntPtr.Zero to mark
        /// it released.
        /// </summary>
        private IntPtr handle;
        /// <summary>
        /// The API that created this transaction; only Commit uses it.
        /// </summary>
        private readonly NeurayApi _api;

        /// <summary>
        /// The native transaction behind handle is destroyed by this object's Dispose, so this
        /// object owns it from here on.
        /// </summary>
        public TransactionApi(IntPtr handle, NeurayApi api)
        {
            this.handle = handle;
            _api = api;
        }

        public void Dispose()
        {
            // A zero handle means the transaction was already released or never given, so a second
            // Dispose does nothing.
            if (handle != IntPtr.Zero)
            {
                NativeMethods.TransactionApi_Destructor(handle);
                // Zeroing after destroying keeps a repeated Dispose from destroying the same
                // native object twice.
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs one native call with a temporary native attribute set made from attributes. The set
        /// is created first, handed to call as its IntPtr, and deleted in finally. It is therefore
        /// freed even when the native call, or the ToStruct inside the lambda, throws. Any pointer
        /// to it the native side kept is invalid once this returns.
        /// </summary>
        private static void WithAttributes(AttributeSet attributes, Action<IntPtr> call)
        {
            var attributeSet = NativeMethods.CreateUnmanagedAttributeSet(attributes);
            try
            {
                // An exception from call propagates to the caller once the finally has run.
                call(attributeSet);
            }
            finally
            {
                NativeMethods.DeleteUnmanagedAttributeSet(attributeSet);
            }
        }

        public void DeclareImage(string imageName, Image image)
        {
            // The image is both the data and the attribute source: its attributes become the
            // native set, and ToStruct runs inside the lambda after the set exists. Every Declare
            // and Modify method below that passes its data to WithAttributes follows this same
            // shape.
            WithAttributes(image, a => NativeMethods.TransactionApi_DeclareImage(handle, imageName, image.ToStruct(), a));
        }

        public void DeclareTexture(string textureName, Texture texture)
        {
            WithAttributes(texture, a => NativeMethods.TransactionApi_DeclareTexture(handle, textureName, texture.ToStruct(), a));
        }

        public void DeclareCamera(string cameraName, Camera camera)
        {
            WithAttributes(camera, a => NativeMethods.TransactionApi_DeclareCamera(handle, cameraName, camera.ToStruct(), a));
        }

        public void Reshape(string cameraName, int width, int height)
        {
            // Only the camera name and the new pixel size go across; no attribute set is built.
            NativeMethods.TransactionApi_Reshape(handle, cameraName, width, height);
        }

        public void ModifyCamera(string cameraName, Camera camera)
        {
            WithAttributes(camera, a => NativeMethods.TransactionApi_ModifyCamera(handle, cameraName, camera.ToStruct(), a));
        }

        /// <summary>
        /// Sends the whole camera struct and its attributes exactly as ModifyCamera does; only the
        /// native method differs.
        /// </summary>
        public void ModifyCameraWindow(string cameraName, Camera camera)
        {
            WithAttributes(camera, a => NativeMethods.TransactionApi_ModifyCameraWindow(handle, cameraName, camera.ToStruct(), a));
        }

        public void SetBackplateFunction(string cameraName, string backplateFn)
        {
            NativeMethods.TransactionApi_SetBackplateFunction(handle, cameraName, backplateFn);
        }

        public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
        {
            NativeMethods.TransactionApi_SetBackplateColor(handle, cameraName, r, g, b, a);
        }

        public void DeclareInstance(string instanceName, Instance instance)
        {
            WithAttributes(instance, a => NativeMethods.TransactionApi_DeclareInstance(handle, instanceName, instance.ToStruct(), a));
        }

        public void ModifyInstance(string instanceName, Instance instance)
        {
            WithAttributes(instance, a => NativeMethods.TransactionApi_ModifyInstance(handle, instanceName, instance.ToStruct(), a));
        }

        public void SetInstanceTransform(string instanceName, InstanceTransform instance)
        {
            // Transforms carry no attributes, so the struct is passed alone.
            NativeMethods.TransactionApi_SetInstanceTransform(handle, instanceName, instance.ToStruct());
        }

        public void CreateLightProfile(string lightProfileName, string lightShaderName, string profileFilepath)
        {
            NativeMethods.TransactionApi_CreateLightProfile(handle, lightProfileName, lightShaderName, profileFilepath);
        }

        public void DeclareOptions(string optionsName, Options options)
        {
            WithAttributes(options, a => NativeMethods.TransactionApi_DeclareOptions(handle, optionsName, options.ToStruct(), a));
        }

        public void ModifyOptions(string optionsName, Options options)
        {
            WithAttributes(options, a => NativeMethods.TransactionApi_ModifyOptions(handle, optionsName, options.ToStruct(), a));
        }

        public void DeclareDecal(string decalName, Decal decal)
        {
            WithAttributes(decal, a => NativeMethods.TransactionApi_DeclareDecal(handle, decalName, decal.ToStruct(), a));
        }

        public void ModifyDecal(string decalName, Decal decal)
        {
            WithAttributes(decal, a => NativeMethods.TransactionApi_ModifyDecal(handle, decalName, decal.ToStruct(), a));
        }

        public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            // Names only: the instance and the shader are referred to by name rather than passed
            // as data.
            NativeMethods.TransactionApi_DeclareProjector(handle, projectorName, instanceName, coordinateTransformShaderName);
        }

        public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
        {
            NativeMethods.TransactionApi_SetCameraShutterTime(handle, optionsName, minTime, maxTime);
        }

        public void DeclareShader(string functionName, Function function)
        {
            WithAttributes(function, a => NativeMethods.TransactionApi_DeclareShader(handle, functionName, function.ToStruct(), a));
        }

        public void ModifyShader(string functionName, Function function)
        {
            WithAttributes(function, a => NativeMethods.TransactionApi_ModifyShader(handle, functionName, function.ToStruct(), a));
        }

        public void DeclareShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
            WithAttributes(shaderGraph, a => NativeMethods.TransactionApi_DeclareShaderGraph(handle, graphName, shaderGraph.ToStruct(), a));
        }

        public void ModifyShaderGraph(string graphName, ShaderGraph shaderGraph)
        {
            WithAttributes(shaderGraph, a => NativeMethods.TransactionApi_ModifyShaderGraph(handle, graphName, shaderGraph.ToStruct(), a));
        }

        /// <summary>
        /// The native distiller struct receives the results and is read back into the managed data
        /// before it is deleted.
        /// </summary>
        public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref MDLDistillerData mdlDistillerData)
        {
            // The native distiller struct is allocated before the call so the native side has
            // somewhere to write its results.
            var distiller = NativeMethods.CreateMDLDistiller();
            try
            {
                NativeMethods.TransactionApi_ProcessMDLDistiller(handle, materialInstanceName, distillerTextureWidth, distillerTextureHeight, distiller);
                // A null reference gets a new object; otherwise the caller's object is overwritten
                // in place, which is why the parameter is ref.
                if (mdlDistillerData == null)
                    mdlDistillerData = new MDLDistillerData();
                // Copies the native struct's fields into the managed object; this has to happen
                // before the finally deletes the native memory.
                Marshal.PtrToStructure(distiller, mdlDistillerData);
            }
            finally
            {
                // Always runs, so the native distiller is freed even when the native call throws;
                // in that case mdlDistillerData is left as the caller passed it.
                NativeMethods.DeleteMDLDistiller(distiller);
            }
        }

        public void DeclareTriangleMesh(string meshName, TriangleMesh triangleMesh)
        {
            WithAttributes(triangleMesh, a => NativeMethods.TransactionApi_DeclareTriangleMesh(handle, meshName, triangleMesh.ToStruct(), a));
        }

        public void ModifyTriangleMeshDisplacability(string meshName, bool displacable)
        {
            // A flag change only; the mesh data is not sent again.
            NativeMethods.TransactionApi_ModifyTriangleMeshDisplacability(handle, meshName, displacable);
        }

        /// <summary>
        /// The native library has no call that loads a mesh from a file.
        /// </summary>
        public void LoadMesh(string meshName, string filename)
        {
            throw new NotSupportedException();
        }

        public void ModifyMeshUVs(string meshName, TriangleMesh mesh)
        {
            // The whole TriangleMesh is converted with ToStruct and sent with its attributes, the
            // same conversion DeclareTriangleMesh uses.
            WithAttributes(mesh, a => NativeMethods.TransactionApi_ModifyMeshUVs(handle, meshName, mesh.ToStruct(), a));
        }

        public void DeleteTriangleMesh(string meshName)
        {
            NativeMethods.TransactionApi_DeleteTriangleMesh(handle, meshName);
        }

        public void DeclareLight(string lightName, Light light)
        {
            WithAttributes(light, a => NativeMethods.TransactionApi_DeclareLight(handle, lightName, light.ToStruct(), a));
        }

        public void ModifyLight(string lightName, Light light)
        {
            WithAttributes(light, a => NativeMethods.TransactionApi_ModifyLight(handle, lightName, light.ToStruct(), a));
        }

        public void DeclareGroup(string groupName, Group group)
        {
            WithAttributes(group, a => NativeMethods.TransactionApi_DeclareGroup(handle, groupName, group.ToStruct(), a));
        }

        public void ModifyGroup(string groupName, Group group)
        {
            WithAttributes(group, a => NativeMethods.TransactionApi_ModifyGroup(handle, groupName, group.ToStruct(), a));
        }

        public void GroupInstanceInsert(string groupName, string instance)
        {
            NativeMethods.TransactionApi_GroupInstanceInsert(handle, groupName, instance);
        }

        public void GroupInstanceDelete(string groupName, string instance)
        {
            NativeMethods.TransactionApi_GroupInstanceDelete(handle, groupName, instance);
        }

        public void DeclareScene(string sceneName, Scene scene)
        {
            // Scenes are sent without an attribute set, unlike most declared objects.
            NativeMethods.TransactionApi_DeclareScene(handle, sceneName, scene.ToStruct());
        }

        public void ModifyScene(string sceneName, Scene scene)
        {
            NativeMethods.TransactionApi_ModifyScene(handle, sceneName, scene.ToStruct());
        }

        public void ModifyAttributes(string sceneName, AttributeSet attributes)
        {
            // Only the attribute set goes across, applied to the object named by the first
            // argument.
            WithAttributes(attributes, a => NativeMethods.TransactionApi_ModifyAttributes(handle, sceneName, a));
        }

        public void DeleteAttribute(string attributeSetName, string attribute)
        {
            NativeMethods.TransactionApi_DeleteAttribute(handle, attributeSetName, attribute);
        }

        public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
            NativeMethods.TransactionApi_CreateShaderConnection(handle, functionName, targetFunction, parameterLinked, resultParameter);
        }

        public void RemoveShaderConnection(string targetFunction, string parameterLinked)
        {
            NativeMethods.TransactionApi_RemoveShaderConnection(handle, targetFunction, parameterLinked);
        }

        public void Delete(string objectName)
        {
            NativeMethods.TransactionApi_Delete(handle, objectName);
        }

        public void ExportToMI(string filename, string worldName, string cameraInstanceName, string optionsName)
        {
            // Passes the file name and the names of the world, camera instance and options; no
            // file is written by managed code here.
            NativeMethods.TransactionApi_ExportToMI(handle, filename, worldName, cameraInstanceName, optionsName);
        }

        /// <summary>
        /// A committed change touches the API, so every renderer invalidates on its next render.
        /// </summary>
        public void Commit()
        {
            // The native commit runs first; if it throws, the API is not touched.
            NativeMethods.TransactionApi_Commit(handle);
            _api.Touch();
        }

        public void Cancel()
        {
            // Cancel does not touch the API, so a cancelled transaction triggers no invalidation.
            NativeMethods.TransactionApi_Cancel(handle);
        }

        public void DeclareMaterial(string materialName, Material material)
        {
            WithAttributes(material, a => NativeMethods.TransactionApi_DeclareMaterial(handle, materialName, material.ToStruct(), a));
        }

        public void ModifyMaterial(string materialName, Material material)
        {
            WithAttributes(material, a => NativeMethods.TransactionApi_ModifyMaterial(handle, materialName, material.ToStruct(), a));
        }
    }
}
