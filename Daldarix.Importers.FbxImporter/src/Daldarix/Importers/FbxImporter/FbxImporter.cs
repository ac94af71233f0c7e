/*
 * Exposes an FBX scene to the scene exchange framework as a tree of SceneNodes plus per-node data,
 * through the ISceneImporter contract. The static constructor declares the importer's capabilities
 * and file pattern once for all instances. FetchTreeRecursively mirrors the native FBX node
 * hierarchy into SceneNodes, storing each native node pointer on its SceneNode and in a
 * pointer-to-node dictionary. FetchData later reads that pointer back to gather transform, mesh
 * and camera data. Unload destroys the SDK objects through m_SdkManager and clears the root and
 * file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using fbxsdk_2011_3;

using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Importers.FbxImporter
{
  [PlugIn("Autodesk FBX Importer",Version="1.0.0.0")]
  public partial class FbxImporter : ISceneImporter
  {
    /// <summary>
    /// Runs once per type, so every instance returns the same SceneImporterInfo object.
    /// </summary>
    static FbxImporter()
    {
      sceneImporterInfo = new SceneImporterInfo();
      
      sceneImporterInfo.ProvidesGeometryData = true;
      sceneImporterInfo.ProvidesMaterialData = true;
      sceneImporterInfo.ProvidesTextureReferenceData = true;
      sceneImporterInfo.ProvidesCameraData = true;
      sceneImporterInfo.ProvidesAnimationData = true;

      sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("Autodesk FBX Scene", "*.fbx");
    }
  
    public FbxImporter()
    {
      // No axis conversion is applied unless this matrix is changed elsewhere.
      coordinateSystemMatrix = Matrix34.Identity;
    }
    
    // ISceneImporter
    
    public virtual void Unload()
    {
      unsafe
      { 
        // Native pointers taken from this manager, including those stored in SceneNode internal
        // data, must not be used after this call.
        FbxHelper.DestroySdkObjects(m_SdkManager);
      }
     
      rootNode = null;

      m_Filename = string.Empty;
    }

    public virtual SceneImporterInfo SceneImporterInfo
    {
      get
      {
        return sceneImporterInfo;
      }
    }

    public virtual Matrix34 CoordinateSystemMatrix
    {
      get 
      { 
        return coordinateSystemMatrix; 
      }
    }

    public virtual SceneNode FetchTree()
    {
      return rootNode;
    }

    /// <summary>
    /// Uses Dictionary.Add, so two nodes with the same NodeId make this throw an ArgumentException.
    /// </summary>
    public virtual IDictionary<SceneNodeId,SceneNodeData> FetchData(IList<SceneNode> nodes)
    {
      Dictionary<SceneNodeId,SceneNodeData> nodeToData = null;    
      
      nodeToData = new Dictionary<SceneNodeId,SceneNodeData>();
    
      foreach(SceneNode node in nodes)
      {
        nodeToData.Add(node.NodeId,FetchData(node));
      }
      
      return nodeToData;
    }
    
    public virtual unsafe SceneNodeData FetchData(SceneNode n)
    {
      SceneNodeData data = null;
      KFbxNode*  fbxNode = null;   
      SceneNodeInternalData internalData = null;   
      
      // The cast requires a node built by FetchTreeRecursively, whose InternalData holds the
      // native node; any other node fails here.
      internalData = (SceneNodeInternalData) n.InternalData;
     
      fbxNode = internalData.FbxNode;
           
      Debug.WriteLine("Node: " + ToDotNetString(fbxNode->GetName()));
      
      data = new SceneNodeData(n.NodeId);
    
      // Only the root gets ModelData, named from the loaded file: "C:\scenes\car.fbx" gives "car".
      if(n.NodeId.IsRoot)
      {
        data.ModelData = new ModelData();
        data.ModelData.Name = Path.GetFileNameWithoutExtension(m_Filename);
      }
    
      data.LocalTransformationData = FetchLocalTransformationData(fbxNode);
      data.MeshData = FetchMeshData(fbxNode);
      data.CameraData = FetchCameraData(fbxNode);
      
      return data;
    }     

    // Private Methods
    
    private unsafe void FetchTreeRecursively(SceneNode parentNode, KFbxNode* fbxNode)
    {
      int                    numChildren;
      int                    i;
      SceneNode              node = null;
      String                 name = null;
      
      // Recurses depth-first, so a parent SceneNode is created before any of its children.
      node = SceneNode.CreateNode(this.ToDotNetString(fbxNode->GetName()),parentNode);
      name = "default";

      if(fbxNode->GetNodeAttributeCount() > 0)
      {
        name = ToDotNetString(fbxNode->GetNodeAttributeByIndex(0)->GetName());
      }
        
      node.InternalData = new SceneNodeInternalData(fbxNode);

      IntPtr fbxNodeIntPtr = (IntPtr) fbxNode;

      // Add throws if the same native node is reached twice, so each FBX node must appear once in
      // the hierarchy.
      fbxNodeIntPtrToSceneNodeDictionary.Add(fbxNodeIntPtr,node);

      // The false argument is passed through to GetChildCount, and its result bounds the GetChild
      // loop below.
      numChildren = fbxNode->GetChildCount(false);
      
      for(i = 0; i < numChildren; i++)
      {
        FetchTreeRecursively(node,fbxNode->GetChild(i));
      }
    }

    /// <summary>
    /// Copies the first three components of each of the four rows and narrows each double to float,
    /// dropping the fourth column.
    /// </summary>
    private unsafe Matrix34 ConvertFbxMatrixToMatrix34(KFbxXMatrix* fbxMatrix)
    {      
      Matrix34 mtx;
    
      mtx = new Matrix34();

      mtx.A.X = (float) (fbxMatrix->Get(0).Buffer[0]);
      mtx.A.Y = (float) (fbxMatrix->Get(0).Buffer[1]);
      mtx.A.Z = (float) (fbxMatrix->Get(0).Buffer[2]);
      
      mtx.B.X = (float) (fbxMatrix->Get(1).Buffer[0]);
      mtx.B.Y = (float) (fbxMatrix->Get(1).Buffer[1]);
      mtx.B.Z = (float) (fbxMatrix->Get(1).Buffer[2]);
      
      mtx.C.X = (float) (fbxMatrix->Get(2).Buffer[0]);
      mtx.C.Y = (float) (fbxMatrix->Get(2).Buffer[1]);
      mtx.C.Z = (float) (fbxMatrix->Get(2).Buffer[2]);
      
      mtx.D.X = (float) (fbxMatrix->Get(3).Buffer[0]);
      mtx.D.Y = (float) (fbxMatrix->Get(3).Buffer[1]);
      mtx.D.Z = (float) (fbxMatrix->Get(3).Buffer[2]);
      
      return mtx;
    }
  
    unsafe sbyte* ToCString(String @string)
    {
      // The HGlobal memory belongs to the caller and must be released with Marshal.FreeHGlobal.
      IntPtr ipString = Marshal.StringToHGlobalAnsi(@string);
      
      return (sbyte*)(ipString.ToPointer());
    }
    
    unsafe String ToDotNetString(sbyte* @string)
    {
      // A null native name becomes an empty string rather than null, so the name always has a
      // value.
      if(@string == null)
      {
        return string.Empty;
      }
      
      return Marshal.PtrToStringAnsi((IntPtr) @string);
    }    

    /// Members

    private static SceneImporterInfo sceneImporterInfo;
    private string                   m_Filename;
    private Matrix34                 coordinateSystemMatrix;
    private SceneNode                rootNode;
    private unsafe KFbxSdkManager*   m_SdkManager;
    private unsafe KFbxScene*        m_Scene;
    private Single                   originalScaleFactor;
    private Dictionary<string,AnimationInfo> 
                                     animationTakeNameToInfoDictionary;
    /// <summary>
    /// Keyed by native node address, so a SceneNode can be found from a KFbxNode pointer.
    /// </summary>
    private Dictionary<IntPtr,SceneNode>
                                     fbxNodeIntPtrToSceneNodeDictionary;
                                     
  }
}
