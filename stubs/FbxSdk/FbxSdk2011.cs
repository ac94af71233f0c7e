// Stand-in for the native FBX SDK 2011.3 (not to be had), the members 029's importer calls: it reads no FBX file, so every import fails with its error string and no scene is ever filled.
using System;
using System.Runtime.InteropServices;
using FbxSdkStandIn;

namespace fbxsdk_2011_3
{
    public unsafe struct KFbxSdkManager
    {
        public static KFbxSdkManager* Create() => StandIn.New<KFbxSdkManager>();

        public void Destroy()
        {
            fixed (KFbxSdkManager* self = &this)
            {
                Marshal.FreeHGlobal((IntPtr)self);
            }
        }
    }

    public unsafe struct KFbxImporter
    {
        public static KFbxImporter* Create(KFbxSdkManager* manager, sbyte* name) => StandIn.New<KFbxImporter>();

        /// <summary>
        /// Opens the file for import: false, no file format is read here.
        /// </summary>
        public bool Initialize(sbyte* fileName) => false;

        public bool Import(KFbxScene* scene) => false;

        public sbyte* GetLastErrorString() => (sbyte*)StandIn.Refusal;

        public void Destroy()
        {
            fixed (KFbxImporter* self = &this)
            {
                Marshal.FreeHGlobal((IntPtr)self);
            }
        }
    }

    public unsafe struct KFbxScene
    {
        /// <summary>
        /// The FBX SDK's KFbxScene::Create returns a new empty scene owned by the manager, but this
        /// stub throws instead, so no scene object can ever be made.
        /// </summary>
        public static KFbxScene* Create(KFbxSdkManager* manager, sbyte* name) => throw StandIn.NoScene();

        public KFbxNode* GetRootNode() => throw StandIn.NoScene();

        public KFbxAnimEvaluator* GetEvaluator() => throw StandIn.NoScene();
    }

    public unsafe struct KFbxAnimEvaluator
    {
        public KFbxXMatrix* GetNodeLocalTransform(KFbxNode* node) => throw StandIn.NoScene();
    }

    public unsafe struct KFbxNode
    {
        public sbyte* GetName() => throw StandIn.NoScene();

        public int GetNodeAttributeCount() => throw StandIn.NoScene();

        public KFbxNodeAttribute* GetNodeAttributeByIndex(int index) => throw StandIn.NoScene();

        public int GetChildCount(bool recursive) => throw StandIn.NoScene();

        public KFbxNode* GetChild(int index) => throw StandIn.NoScene();

        public KFbxMesh* GetMesh() => throw StandIn.NoScene();

        public KFbxCamera* GetCamera() => throw StandIn.NoScene();
    }

    public unsafe struct KFbxNodeAttribute
    {
        public sbyte* GetName() => throw StandIn.NoScene();
    }

    public unsafe struct KFbxMesh
    {
        public int GetControlPointsCount() => throw StandIn.NoScene();

        public KFbxVector4* GetControlPoints() => throw StandIn.NoScene();

        public int GetPolygonCount() => throw StandIn.NoScene();

        public int GetPolygonSize(int polygon) => throw StandIn.NoScene();

        public int GetPolygonVertex(int polygon, int position) => throw StandIn.NoScene();
    }

    public struct KFbxCamera
    {
        public enum ECameraProjectionType
        {
            ePERSPECTIVE,
            eORTHOGONAL
        }

        public KFbxTypedProperty<fbxDouble3> Position;

        public KFbxTypedProperty<fbxDouble3> InterestPosition;

        public KFbxTypedProperty<fbxDouble3> UpVector;

        public KFbxTypedProperty<double> FieldOfViewY;

        public KFbxTypedProperty<ECameraProjectionType> ProjectionType;
    }

    public struct KFbxTypedProperty<T> where T : unmanaged
    {
        public T Get() => throw StandIn.NoScene();
    }

    public unsafe struct KFbxXMatrix
    {
        public ref KFbxVector4 Get(int row) => throw StandIn.NoScene();
    }

    public unsafe struct KFbxVector4
    {
        public fixed double Buffer[4];
    }

    public unsafe struct fbxDouble3
    {
        public fixed double Buffer[3];
    }
}
