using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using fbxsdk_2011_3;

using ImporterHint = Daldarix.Common.Base.Types.ImporterHint;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Importers.FbxImporter
{
  public partial class FbxImporter
  {
    // ISceneImporter

    public virtual List<string> AssemblySubfiles
    {
      get
      {
        return new List<string>();
      }
    }

    public virtual bool AcceptsHint(ImporterHint hint)
    {
      return hint == ImporterHint.Priority;
    }

    /// <summary>
    /// False: there is no pre-load pass, the host goes straight to Load.
    /// </summary>
    public virtual bool preLoad(string filename)
    {
      return false;
    }

    /// <summary>
    /// Imports the file through the FBX SDK and builds the node tree. False when the SDK cannot
    /// read the file; nothing stays loaded then.
    /// </summary>
    public virtual unsafe bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate)
    {
      sbyte* fileName = null;

      m_Filename = filename;
      m_SdkManager = KFbxSdkManager.Create();

      fileName = ToCString(filename);
      m_Scene = FbxHelper.ImportScene(m_SdkManager, fileName);
      Marshal.FreeHGlobal((IntPtr) fileName);

      if(m_Scene == null)
      {
        Unload();
        m_SdkManager = null;

        return false;
      }

      // The scene's root node becomes the root of the tree.
      fbxNodeIntPtrToSceneNodeDictionary = new Dictionary<IntPtr,SceneNode>();
      FetchTreeRecursively(null, m_Scene->GetRootNode());
      rootNode = fbxNodeIntPtrToSceneNodeDictionary[(IntPtr) m_Scene->GetRootNode()];

      return true;
    }

    public virtual void Shutdown()
    {
    }

    public virtual List<ImportWarning> GetWarningMessages()
    {
      return new List<ImportWarning>();
    }

    // ISceneProvider

    /// <summary>
    /// An FBX file has one tree; every configuration name gives it.
    /// </summary>
    public virtual SceneNode FetchTree(string configName)
    {
      return FetchTree();
    }

    public virtual IDictionary<string,SceneNode> FetchRootNodeList()
    {
      return new Dictionary<string,SceneNode> { { "Default", FetchTree() } };
    }

    // Private Methods

    private unsafe LocalTransformationData FetchLocalTransformationData(KFbxNode* fbxNode)
    {
      LocalTransformationData data = new LocalTransformationData();

      data.InheritableTransformationMatrix.DefaultValue = ConvertFbxMatrixToMatrix34(m_Scene->GetEvaluator()->GetNodeLocalTransform(fbxNode));

      return data;
    }

    /// <summary>
    /// The node's mesh as its control points and polygons; null for a node without a mesh.
    /// </summary>
    private unsafe MeshData FetchMeshData(KFbxNode* fbxNode)
    {
      KFbxMesh*    mesh = fbxNode->GetMesh();
      KFbxVector4* controlPoints = null;
      MeshData     meshData = null;
      PolygonData  polygon = null;
      int          numVertices;
      int          numPolygons;
      int          polygonSize;
      int          i;
      int          j;

      if(mesh == null)
      {
        return null;
      }

      numVertices = mesh->GetControlPointsCount();
      numPolygons = mesh->GetPolygonCount();
      controlPoints = mesh->GetControlPoints();
      meshData = new MeshData(numVertices, numPolygons);

      for(i = 0; i < numVertices; i++)
      {
        meshData.Vertices.Add(new Float4((float) controlPoints[i].Buffer[0], (float) controlPoints[i].Buffer[1], (float) controlPoints[i].Buffer[2], 1.0f));
      }

      for(i = 0; i < numPolygons; i++)
      {
        polygonSize = mesh->GetPolygonSize(i);
        polygon = new PolygonData(polygonSize);

        for(j = 0; j < polygonSize; j++)
        {
          polygon.VertexIndices.Add(mesh->GetPolygonVertex(i, j));
        }

        meshData.Polygons.Add(polygon);
      }

      return meshData;
    }

    /// <summary>
    /// The node's camera; null for a node without one.
    /// </summary>
    private unsafe CameraData FetchCameraData(KFbxNode* fbxNode)
    {
      KFbxCamera* camera = fbxNode->GetCamera();
      CameraData  data = null;

      if(camera == null)
      {
        return null;
      }

      data = new CameraData();
      data.Name = ToDotNetString(fbxNode->GetName());
      data.EyePoint = ConvertFbxDouble3ToFloat3(camera->Position.Get());
      data.CenterOfInterestPoint = ConvertFbxDouble3ToFloat3(camera->InterestPosition.Get());
      data.UpVector = ConvertFbxDouble3ToFloat3(camera->UpVector.Get());
      // FBX gives the field of view in degrees.
      data.VerticalFieldOfView.DefaultValue = (float) (camera->FieldOfViewY.Get() * Math.PI / 180.0);
      data.IsOrthographic = camera->ProjectionType.Get() == KFbxCamera.ECameraProjectionType.eORTHOGONAL;

      return data;
    }

    private unsafe Float3 ConvertFbxDouble3ToFloat3(fbxDouble3 value)
    {
      return new Float3((float) value.Buffer[0], (float) value.Buffer[1], (float) value.Buffer[2]);
    }
  }
}
