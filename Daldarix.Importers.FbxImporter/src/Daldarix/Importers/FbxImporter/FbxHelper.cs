using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using fbxsdk_2011_3;

namespace Daldarix.Importers.FbxImporter
{
  /// <summary>
  /// Creation and destruction of the FBX SDK objects of one loaded file.
  /// </summary>
  internal static unsafe class FbxHelper
  {
    /// <summary>
    /// Imports the file into a new scene of the manager; null when the SDK cannot read it.
    /// </summary>
    public static KFbxScene* ImportScene(KFbxSdkManager* sdkManager, sbyte* fileName)
    {
      KFbxImporter* importer = KFbxImporter.Create(sdkManager, null);
      KFbxScene*    scene = null;

      if(importer->Initialize(fileName))
      {
        scene = KFbxScene.Create(sdkManager, null);

        if(!importer->Import(scene))
        {
          scene = null;
        }
      }

      if(scene == null)
      {
        Debug.WriteLine("FBX import failed: " + Marshal.PtrToStringAnsi((IntPtr) importer->GetLastErrorString()));
      }

      importer->Destroy();

      return scene;
    }

    /// <summary>
    /// Destroys the manager and with it every object it created.
    /// </summary>
    public static void DestroySdkObjects(KFbxSdkManager* sdkManager)
    {
      if(sdkManager != null)
      {
        sdkManager->Destroy();
      }
    }
  }
}
