/*
 * Hands out the transaction that Transactor shares among nested pushes, and forwards every
 * ITransactionApi call unchanged to it. Each facade stands for one push: disposing it calls
 * PopTransaction once, and the transactor commits the shared transaction when the outermost facade
 * is disposed. Commit and Cancel throw, so ending the transaction is left to the transactor's
 * count. Typical use is a using block around one batch of Declare, Modify and Delete calls.
 */
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
   public class TransactionApiFacade : ITransactionApi
   {
      /// <summary>
      /// The transaction shared by every facade open at the same time; it may be null when
      /// Transactor handed out a facade before the renderer provider was initialized.
      /// </summary>
      private readonly ITransactionApi transactionApi;
      /// <summary>
      /// Receives the single pop this facade owes; when null, disposal pops nothing.
      /// </summary>
      private readonly ITransactor transactor;

      public TransactionApiFacade(ITransactor transactor, ITransactionApi transactionApi)
      {
         this.transactor = transactor;
         this.transactionApi = transactionApi;
      }

      /// <summary>
      /// Returns the wrapped transaction itself, so calls made on it skip the facade but still land
      /// in the same shared transaction.
      /// </summary>
      public ITransactionApi GetTransactionApi()
      {
         return transactionApi;
      }

      #region IDisposable Support
      /// <summary>
      /// Set on the first disposal so that a second Dispose does not pop again; otherwise one
      /// facade could lower the count owed to another still-open facade and cause an early commit.
      /// </summary>
      private bool _disposedValue = false;

      protected virtual void Dispose(bool disposing)
      {
         if (!_disposedValue)
         {
            // Only the disposing path pops; with disposing false the facade is only marked
            // disposed.
            if (disposing)
            {
               if (transactor != null)
               {
                  // With a count of 2 this leaves 1 and nothing is committed; the pop that reaches
                  // 0 releases the renderer mutex, commits, and may raise TransactionComplete.
                  transactor.PopTransaction();
               }
            }

            _disposedValue = true;
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      #endregion

      /// <summary>
      /// None of the forwarders below validates or changes its arguments, so null names or data
      /// reach the wrapped transaction exactly as passed, and every call joins the calls of the
      /// other open facades.
      /// </summary>
      public void DeclareImage(string imageName, Daldarix.Common.Interfaces.Raytrace.Data.Image image)
      {
         transactionApi.DeclareImage(imageName, image);
      }

      public void DeclareTexture(string textureName, Daldarix.Common.Interfaces.Raytrace.Data.Texture texture)
      {
         transactionApi.DeclareTexture(textureName, texture);
      }

      public void DeclareCamera(string cameraName, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
      {
         transactionApi.DeclareCamera(cameraName, camera);
      }

      public void Reshape(string cameraName, int width, int height)
      {
         transactionApi.Reshape(cameraName, width, height);
      }

      public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
      {
         transactionApi.UpdateToon(enabled, baseCanvas, edgeColor, detailLevel);
      }

      public void UpdateToonBaseCanvas(RenderLayers baseCanvas)
      {
         transactionApi.UpdateToonBaseCanvas(baseCanvas);
      }

      public void UpdateToonEdgeColor(Color3F edgeColor)
      {
         transactionApi.UpdateToonEdgeColor(edgeColor);
      }

      public void UpdateToonDetailLevel(float detailLevel)
      {
         transactionApi.UpdateToonDetailLevel(detailLevel);
      }

      public void UpdateStereo(bool on)
      {
         transactionApi.UpdateStereo(on);
      }

      public void ModifyCamera(string cameraName, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
      {
         transactionApi.ModifyCamera(cameraName, camera);
      }

      public void ModifyCameraWindow(string cameraName, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
      {
         transactionApi.ModifyCameraWindow(cameraName, camera);
      }

      /// <summary>
      /// The backplate is set per camera name, either as a function name or as a colour given as
      /// four floats.
      /// </summary>
      public void SetBackplateFunction(string cameraName, string backplateFn)
      {
         transactionApi.SetBackplateFunction(cameraName, backplateFn);
      }

      public void SetBackplateColor(string cameraName, float r, float g, float b, float a)
      {
         transactionApi.SetBackplateColor(cameraName, r, g, b, a);
      }

      /// <summary>
      /// TransformMapData uses the instance calls: it declares an instance attached to its group,
      /// sets its transform, and on Destroy replaces it with a blank Instance before deleting it.
      /// </summary>
      public void DeclareInstance(string instanceName, Daldarix.Common.Interfaces.Raytrace.Data.Instance instance)
      {
         transactionApi.DeclareInstance(instanceName, instance);
      }

      public void ModifyInstance(string instanceName, Daldarix.Common.Interfaces.Raytrace.Data.Instance instance)
      {
         transactionApi.ModifyInstance(instanceName, instance);
      }

      public void SetInstanceTransform(string instanceName, Daldarix.Common.Interfaces.Raytrace.Data.InstanceTransform instance)
      {
         transactionApi.SetInstanceTransform(instanceName, instance);
      }

      public void CreateLightProfile(string lightProfilename, string lightShaderName, string profileFilepath)
      {
         transactionApi.CreateLightProfile(lightProfilename, lightShaderName, profileFilepath);
      }

      public void DeclareOptions(string optionsName, Daldarix.Common.Interfaces.Raytrace.Data.Options options)
      {
         transactionApi.DeclareOptions(optionsName, options);
      }

      public void ModifyOptions(string optionsName, Daldarix.Common.Interfaces.Raytrace.Data.Options options)
      {
         transactionApi.ModifyOptions(optionsName, options);
      }

      public void DeclareDecal(string decalName, Daldarix.Common.Interfaces.Raytrace.Data.Decal decal)
      {
         transactionApi.DeclareDecal(decalName, decal);
      }

      public void ModifyDecal(string decalName, Daldarix.Common.Interfaces.Raytrace.Data.Decal decal)
      {
         transactionApi.ModifyDecal(decalName, decal);
      }

      public void DeclareProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
      {
         transactionApi.DeclareProjector(projectorName, instanceName, coordinateTransformShaderName);
      }

      /// <summary>
      /// Shutter time is keyed by options name rather than camera name.
      /// </summary>
      public void SetCameraShutterTime(string optionsName, float minTime, float maxTime)
      {
         transactionApi.SetCameraShutterTime(optionsName, minTime, maxTime);
      }
      public void DeclareShader(string functionName, Daldarix.Common.Interfaces.Raytrace.Data.Function function)
      {
         transactionApi.DeclareShader(functionName, function);
      }

      public void ModifyShader(string functionName, Daldarix.Common.Interfaces.Raytrace.Data.Function function)
      {
         transactionApi.ModifyShader(functionName, function);
      }

      public void DeclareMaterial(string materialName, Daldarix.Common.Interfaces.Raytrace.Data.Material material)
      {
         transactionApi.DeclareMaterial(materialName, material);
      }

      public void ModifyMaterial(string materialName, Daldarix.Common.Interfaces.Raytrace.Data.Material material)
      {
         transactionApi.ModifyMaterial(materialName, material);
      }

      public void DeclareShaderGraph(string graphName, Daldarix.Common.Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
      {
         transactionApi.DeclareShaderGraph(graphName, shaderGraph);
      }

      public void ModifyShaderGraph(string graphName, Daldarix.Common.Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
      {
         transactionApi.ModifyShaderGraph(graphName, shaderGraph);
      }

      /// <summary>
      /// The distiller data is passed by ref through to the wrapped call, so whatever that call
      /// assigns to it reaches the caller.
      /// </summary>
      public void ProcessMDLDistiller(string materialInstanceName, int distillerTextureWidth, int distillerTextureHeight, ref Daldarix.Common.Interfaces.Raytrace.Data.MDLDistillerData mdlDistillerData)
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

      public void ModifyTriangleMeshApprox(string meshName, float maxEdgeLength)
      {
         transactionApi.ModifyTriangleMeshApprox(meshName, maxEdgeLength);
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

      public void DeclareLight(string lightName, Daldarix.Common.Interfaces.Raytrace.Data.Light light)
      {
         transactionApi.DeclareLight(lightName, light);
      }

      public void ModifyLight(string lightName, Daldarix.Common.Interfaces.Raytrace.Data.Light light)
      {
         transactionApi.ModifyLight(lightName, light);
      }

      /// <summary>
      /// TransformMapData declares its group through this call before declaring the instance that
      /// attaches the group.
      /// </summary>
      public void DeclareGroup(string groupName, Daldarix.Common.Interfaces.Raytrace.Data.Group group)
      {
         transactionApi.DeclareGroup(groupName, group);
      }

      public void ModifyGroup(string groupName, Daldarix.Common.Interfaces.Raytrace.Data.Group group)
      {
         transactionApi.ModifyGroup(groupName, group);
      }

      /// <summary>
      /// TransformMapData inserts and removes its instance here when joining or leaving a parent's
      /// transform group; the group name comes first, then the instance name.
      /// </summary>
      public void GroupInstanceInsert(string groupName, string instance)
      {
         transactionApi.GroupInstanceInsert(groupName, instance);
      }

      public void GroupInstanceDelete(string groupName, string instance)
      {
         transactionApi.GroupInstanceDelete(groupName, instance);
      }

      public void DeclareScene(string sceneName, Daldarix.Common.Interfaces.Raytrace.Data.Scene scene)
      {
         transactionApi.DeclareScene(sceneName, scene);
      }

      public void ModifyScene(string sceneName, Daldarix.Common.Interfaces.Raytrace.Data.Scene scene)
      {
         transactionApi.ModifyScene(sceneName, scene);
      }

      public void ModifyAttributes(string objectName, Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet attributes)
      {
         transactionApi.ModifyAttributes(objectName, attributes);
      }

      /// <summary>
      /// Removing a connection needs only the target function and the linked parameter, not the
      /// source function.
      /// </summary>
      public void CreateShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
      {
         transactionApi.CreateShaderConnection(functionName, targetFunction, parameterLinked, resultParameter);
      }

      public void RemoveShaderConnection(string targetFunction, string parameterLinked)
      {
         transactionApi.RemoveShaderConnection(targetFunction, parameterLinked);
      }

      /// <summary>
      /// Takes any object name; TransformMapData.Destroy deletes its group and then its instance
      /// through it.
      /// </summary>
      public void Delete(string objectName)
      {
         transactionApi.Delete(objectName);
      }

      public void DeleteAttribute(string attributeSetName, string attribute)
      {
         transactionApi.DeleteAttribute(attributeSetName, attribute);
      }

      /// <summary>
      /// Throws on every call, so code handed a facade must dispose it instead; the commit happens
      /// in Transactor.PopTransaction when the count reaches zero.
      /// </summary>
      public void Commit()
      {
         throw new ApplicationException("Cannot commit transaction facades: The Transactor will commit it when fully popped.");
      }

      /// <summary>
      /// Also throws on every call: the shared transaction is committed on the last pop, and a
      /// facade offers no way to abandon it.
      /// </summary>
      public void Cancel()
      {
         throw new ApplicationException("Cannot cancel transaction facades: The Transactor will commit it when fully popped.");
      }
   }
}
