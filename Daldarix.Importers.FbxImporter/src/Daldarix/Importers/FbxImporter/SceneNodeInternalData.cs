using fbxsdk_2011_3;

namespace Daldarix.Importers.FbxImporter
{
  /// <summary>
  /// What FetchTreeRecursively keeps on each SceneNode: the node of the loaded FBX scene it stands
  /// for, valid until Unload.
  /// </summary>
  internal unsafe class SceneNodeInternalData
  {
    public SceneNodeInternalData(KFbxNode* fbxNode)
    {
      FbxNode = fbxNode;
    }

    public KFbxNode* FbxNode { get; private set; }
  }
}
