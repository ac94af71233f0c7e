/*
 * Collects forests of SceneNodeId trees from one or more import sources into a single index. Each
 * Assimilate call attaches the new trees under an existing node or as extra roots. It then walks
 * them to register every node in the id dictionary and every node's Uri in a set, and ORs the
 * source's capability flags into the accumulated ones. The coordinate system matrix comes from the
 * first call that finds the dictionary empty. NodeCount and FindParentSceneNodeIdOf rely on that
 * dictionary, so nodes become visible only after passing through Assimilate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Scene;

namespace Daldarix.Common.Asset.Import
{
  public class ImportDataSourceInfo : IImportDataSourceInfo
  {
    /// <summary>
    /// Identity lasts only until a merge finds the dictionary empty and replaces it.
    /// CreateAllTransformData starts false, and only a merge can turn it on.
    /// </summary>
    public ImportDataSourceInfo()
    {
      CoordinateSystemMatrix = Matrix34.Identity;
      CreateAllTransformData = false;
    }

    public bool ProvidesGeometryData { get; set; }
    public bool ProvidesTessellatableGeometryData { get; set; }
    public bool ProvidesInternalTessellation { get; set; }
    public bool ProvidesMaterialData { get; set; }
    public bool ProvidesTextureReferenceData { get; set; }
    public bool ProvidesAnimationData { get; set; }
    public bool ProvidesCameraData { get; set; }
    public bool ProvidesLightingData { get; set; }
    public bool ProvidesEnvironmentData { get; set; }
    public bool ProvidesDecalData { get; set; }
    public bool CreateAllTransformData { get; set; }
    public Matrix34 CoordinateSystemMatrix { get; set; }

    /// <summary>
    /// Counts distinct ids across all nodes, children included; a repeated id is counted once.
    /// </summary>
    public int NodeCount
    {
      get { return sceneNodeIdDict.Count; }
    }

    /// <summary>
    /// Returns the live root list rather than a copy, unlike the two getters below, so a caller
    /// that edits it changes the stored roots.
    /// </summary>
    public IList<ITreeNode<SceneNodeId>> GetSceneNodeIdTrees()
    {
      return sceneNodeIdTreeRoots;
    }

    public IList<Uri> GetReferencedUris()
    {
      return new List<Uri>(referencedUris);
    }

    public IList<SceneNodeId> GetSceneNodeIds()
    {
      return new List<SceneNodeId>(sceneNodeIdDict.Keys);
    }

    public void Assimilate(IImportDataSourceInfo that, SceneNodeId parent)
    {
      Assimilate(that.GetSceneNodeIdTrees(), parent,
          that.ProvidesGeometryData,
          that.ProvidesTessellatableGeometryData,
          that.ProvidesInternalTessellation,
          that.ProvidesMaterialData,
          that.ProvidesTextureReferenceData,
          that.ProvidesAnimationData,
          that.ProvidesCameraData,
          that.ProvidesLightingData,
          that.ProvidesEnvironmentData,
          that.ProvidesDecalData,
          that.CoordinateSystemMatrix,
          that.CreateAllTransformData);
    }

    public void Assimilate(IEnumerable<SceneNodeId> sceneNodeIdsToAssimilate, IEnumerable<ITreeNode<SceneNodeId>> sceneNodeIdTrees, SceneImporterInfo sceneImporterInfo, Matrix34 coordinateSystemMatrix)
    {
      // Passes a null parent, so every tree given here is added as a new root. The matrix comes
      // from the caller, not from the importer info.
      Assimilate(sceneNodeIdTrees, null,
          sceneImporterInfo.ProvidesGeometryData,
          sceneImporterInfo.ProvidesTessellatableGeometryData,
          sceneImporterInfo.ProvidesInternalTessellation,
          sceneImporterInfo.ProvidesMaterialData,
          sceneImporterInfo.ProvidesTextureReferenceData,
          sceneImporterInfo.ProvidesAnimationData,
          sceneImporterInfo.ProvidesCameraData,
          sceneImporterInfo.ProvidesLightData,
          sceneImporterInfo.ProvidesEnvironmentData,
          sceneImporterInfo.ProvidesDecalData,
          coordinateSystemMatrix,
          sceneImporterInfo.CreateAllTransformData);
    }

    private void Assimilate(IEnumerable<ITreeNode<SceneNodeId>> sceneNodeIdTrees, SceneNodeId parent, bool providesGeometryData, bool providesTessellatableGeometryData, bool providesInternalTessellation,
        bool providesMaterialData, bool providesTextureReferenceData, bool providesAnimationData, bool providesCameraData, bool providesLightingData, bool providesEnvironmentData,
        bool providesDecalData, Matrix34 coordinateSystemMatrix, bool createAllTransforms)
    {
      using (new FunctionTimer("Assimilate"))
      {
        // The sequence is materialized once because it is walked twice below, once to attach and
        // once to index, and both passes must see the same nodes.
        sceneNodeIdTrees = sceneNodeIdTrees.ToList();
        ITreeNode<SceneNodeId> parentTreeNode = FindSceneIdTreeNode(parent);

        // A null parent and an id that is not yet indexed both give null here, so in either case
        // the trees silently become roots.
        if (parentTreeNode == null)
        {
          sceneNodeIdTreeRoots.AddRange(sceneNodeIdTrees);
        }
        else
        {
          foreach (ITreeNode<SceneNodeId> sceneNodeIdTree in sceneNodeIdTrees)
          {
            parentTreeNode.AddChild(sceneNodeIdTree);
          }
        }

        // Only a merge that finds no indexed nodes sets the matrix. A merge of empty trees leaves
        // the dictionary empty, so the next merge still sets it.
        if (sceneNodeIdDict.Count == 0)
        {
          CoordinateSystemMatrix = coordinateSystemMatrix;
        }

        foreach (ITreeNode<SceneNodeId> sceneNodeIdTree in sceneNodeIdTrees)
        {
          UpdateDictAndSetupDataRecursive(sceneNodeIdTree);
        }

        // Flags are ORed, so once any source provides something, the flag stays true.
        ProvidesGeometryData |= providesGeometryData;
        ProvidesTessellatableGeometryData |= providesTessellatableGeometryData;
        ProvidesInternalTessellation |= providesInternalTessellation;
        ProvidesMaterialData |= providesMaterialData;
        ProvidesTextureReferenceData |= providesTextureReferenceData;
        ProvidesAnimationData |= providesAnimationData;
        ProvidesCameraData |= providesCameraData;
        ProvidesLightingData |= providesLightingData;
        ProvidesEnvironmentData |= providesEnvironmentData;
        ProvidesDecalData |= providesDecalData;
        CreateAllTransformData |= createAllTransforms;
      }
    }

    private ITreeNode<SceneNodeId> FindSceneIdTreeNode(SceneNodeId sceneNodeId)
    {
      if (sceneNodeId == null)
        return null;

      ITreeNode<SceneNodeId> treeNode;
      return sceneNodeIdDict.TryGetValue(sceneNodeId, out treeNode) ? treeNode : null;
    }

    /// <summary>
    /// Returns null for a null or unknown id and for a root node.
    /// </summary>
    public SceneNodeId FindParentSceneNodeIdOf(SceneNodeId nodeId)
    {
      ITreeNode<SceneNodeId> nodeData = FindSceneIdTreeNode(nodeId);
      if (nodeData == null)
        return null;

      if (nodeData.Parent == null)
        return null;

      return nodeData.Parent.Data;
    }

    private void UpdateDictAndSetupDataRecursive(ITreeNode<SceneNodeId> sceneNodeIdTreeNode)
    {
      // Assigning through the indexer lets a later node with an equal id replace the earlier entry
      // instead of throwing.
      sceneNodeIdDict[sceneNodeIdTreeNode.Data] = sceneNodeIdTreeNode;
      if (!referencedUris.Contains(sceneNodeIdTreeNode.Data.Uri))
      {
        referencedUris.Add(sceneNodeIdTreeNode.Data.Uri);
      }

      foreach (ITreeNode<SceneNodeId> child in sceneNodeIdTreeNode.GetChildren())
      {
        UpdateDictAndSetupDataRecursive(child);
      }
    }

    private readonly List<ITreeNode<SceneNodeId>> sceneNodeIdTreeRoots = new List<ITreeNode<SceneNodeId>>();
    private readonly Dictionary<SceneNodeId, ITreeNode<SceneNodeId>> sceneNodeIdDict = new Dictionary<SceneNodeId, ITreeNode<SceneNodeId>>();
    private readonly HashSet<Uri> referencedUris = new HashSet<Uri>();
  }
}
