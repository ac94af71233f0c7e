// Stand-in for the native FBX SDK (not to be had), the members 028's exporter calls: it writes no FBX file, so every export fails with its error string before a scene is built.
using System;
using System.Runtime.InteropServices;
using FbxSdkStandIn;

namespace fbxsdk
{
    public static class Constants
    {
        public const string kFbxPropertyCurveNodeTranslationName = "T";
        public const string kFbxPropertyCurveNodeRotationName = "R";
        public const string kFbxPropertyCurveNodeScalingName = "S";
    }

    public unsafe struct FbxManager
    {
        public static FbxManager* Create() => StandIn.New<FbxManager>();

        /// <summary>
        /// Frees only this struct's own memory; the SDK's Destroy also destroys every object the
        /// manager owns.
        /// </summary>
        public void Destroy()
        {
            fixed (FbxManager* self = &this)
            {
                Marshal.FreeHGlobal((IntPtr)self);
            }
        }
    }

    public unsafe struct FbxExporter
    {
        private FbxStatus status;

        public static FbxExporter* Create(FbxManager* manager, sbyte* name) => StandIn.New<FbxExporter>();

        /// <summary>
        /// Opens the file for export: false, no file format is written here.
        /// </summary>
        public bool Initialize(sbyte* fileName)
        {
            // The file name is ignored and GetStatus then reports this fixed error, whereas the
            // SDK opens the file and sets an error only when opening really fails.
            status.errorString = (sbyte*)StandIn.Refusal;
            return false;
        }

        /// <summary>
        /// Throws instead of returning false, unlike the SDK's Export, which reports failure
        /// through its bool result.
        /// </summary>
        public bool Export(FbxScene* scene) => throw StandIn.NoScene();

        public FbxStatus* GetStatus()
        {
            fixed (FbxStatus* self = &status)
            {
                return self;
            }
        }

        public void Destroy()
        {
            fixed (FbxExporter* self = &this)
            {
                Marshal.FreeHGlobal((IntPtr)self);
            }
        }
    }

    public unsafe struct FbxStatus
    {
        internal sbyte* errorString;

        public sbyte* GetErrorString() => errorString;
    }

    public unsafe struct FbxScene
    {
        /// <summary>
        /// Throws, so no scene object ever exists in this stub and every member below that needs
        /// one throws the same way, whereas the SDK creates and returns the object.
        /// </summary>
        public static FbxScene* Create(FbxManager* manager, sbyte* name) => throw StandIn.NoScene();

        public FbxNode* GetRootNode() => throw StandIn.NoScene();
    }

    public struct FbxNodeAttribute
    {
    }

    public unsafe struct FbxNode
    {
        public enum EPivotSet
        {
            eSourcePivot,
            eDestinationPivot
        }

        public FbxPropertyT<FbxDouble3> LclTranslation;

        public FbxPropertyT<FbxDouble3> LclRotation;

        public FbxPropertyT<FbxDouble3> LclScaling;

        public static FbxNode* Create(FbxManager* manager, sbyte* name) => throw StandIn.NoScene();

        public sbyte* GetName() => throw StandIn.NoScene();

        public bool AddChild(FbxNode* node) => throw StandIn.NoScene();

        public FbxNodeAttribute* SetNodeAttribute(FbxNodeAttribute* attribute) => throw StandIn.NoScene();

        public void SetGeometricTranslation(EPivotSet pivotSet, FbxVector4 vector) => throw StandIn.NoScene();

        public void SetGeometricRotation(EPivotSet pivotSet, FbxVector4 vector) => throw StandIn.NoScene();

        public void SetGeometricScaling(EPivotSet pivotSet, FbxVector4 vector) => throw StandIn.NoScene();
    }

    public unsafe struct FbxMesh
    {
        public static FbxMesh* Create(FbxManager* manager, sbyte* name) => throw StandIn.NoScene();

        public void InitControlPoints(int count) => throw StandIn.NoScene();

        public void SetControlPointAt(FbxVector4 controlPoint, int index) => throw StandIn.NoScene();

        public void BeginPolygon() => throw StandIn.NoScene();

        public void AddPolygon(int index) => throw StandIn.NoScene();

        public void EndPolygon() => throw StandIn.NoScene();
    }

    public unsafe struct FbxLayerContainer
    {
        public FbxLayer* GetLayer(int index) => throw StandIn.NoScene();

        public int CreateLayer() => throw StandIn.NoScene();
    }

    public unsafe struct FbxLayer
    {
        public void SetNormals(FbxLayerElementNormal* normals) => throw StandIn.NoScene();

        public void SetUVs(FbxLayerElementUV* uvs) => throw StandIn.NoScene();
    }

    public struct FbxLayerElement
    {
        public enum EMappingMode
        {
            eNone,
            eByControlPoint,
            eByPolygonVertex,
            eByPolygon,
            eAllSame
        }

        public enum EReferenceMode
        {
            eDirect,
            eIndexToDirect
        }
    }

    public unsafe struct FbxLayerElementNormal
    {
        public static FbxLayerElementNormal* Create(FbxLayerContainer* owner, sbyte* name) => throw StandIn.NoScene();

        public void SetMappingMode(FbxLayerElement.EMappingMode mode) => throw StandIn.NoScene();

        public void SetReferenceMode(FbxLayerElement.EReferenceMode mode) => throw StandIn.NoScene();

        public FbxLayerElementArrayTemplate<FbxVector4>* GetDirectArray() => throw StandIn.NoScene();

        public FbxLayerElementArrayTemplate<int>* GetIndexArray() => throw StandIn.NoScene();
    }

    public unsafe struct FbxLayerElementUV
    {
        public static FbxLayerElementUV* Create(FbxLayerContainer* owner, sbyte* name) => throw StandIn.NoScene();

        public void SetMappingMode(FbxLayerElement.EMappingMode mode) => throw StandIn.NoScene();

        public void SetReferenceMode(FbxLayerElement.EReferenceMode mode) => throw StandIn.NoScene();

        public FbxLayerElementArrayTemplate<FbxVector2>* GetDirectArray() => throw StandIn.NoScene();

        public FbxLayerElementArrayTemplate<int>* GetIndexArray() => throw StandIn.NoScene();
    }

    public struct FbxLayerElementArrayTemplate<T> where T : unmanaged
    {
        public int Add(T item) => throw StandIn.NoScene();
    }

    public struct FbxTexture
    {
        public enum ETextureUse
        {
            eStandard
        }

        public enum EMappingType
        {
            eUV
        }
    }

    public unsafe struct FbxFileTexture
    {
        public enum EMaterialUse
        {
            eModelMaterial
        }

        public static FbxFileTexture* Create(FbxManager* manager, sbyte* name) => throw StandIn.NoScene();

        public bool SetFileName(sbyte* fileName) => throw StandIn.NoScene();

        public void SetTextureUse(FbxTexture.ETextureUse use) => throw StandIn.NoScene();

        public void SetMappingType(FbxTexture.EMappingType type) => throw StandIn.NoScene();

        public void SetMaterialUse(EMaterialUse use) => throw StandIn.NoScene();

        public void SetSwapUV(bool swapUV) => throw StandIn.NoScene();

        public void SetTranslation(double u, double v) => throw StandIn.NoScene();

        public void SetScale(double u, double v) => throw StandIn.NoScene();

        public void SetRotation(double u, double v, double w) => throw StandIn.NoScene();
    }

    public unsafe struct FbxCamera
    {
        public enum EProjectionType
        {
            ePerspective,
            eOrthogonal
        }

        public FbxPropertyT<FbxDouble3> Position;

        public FbxPropertyT<FbxDouble3> InterestPosition;

        public FbxPropertyT<FbxDouble3> UpVector;

        public FbxPropertyT<double> FieldOfViewY;

        public FbxPropertyT<EProjectionType> ProjectionType;

        public static FbxCamera* Create(FbxManager* manager, sbyte* name) => throw StandIn.NoScene();
    }

    public struct FbxPropertyT<T> where T : unmanaged
    {
        public bool Set(T value) => throw StandIn.NoScene();
    }

    public struct FbxDouble3
    {
        public double X, Y, Z;

        public FbxDouble3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct FbxVector4
    {
        public double X, Y, Z, W;

        public FbxVector4(double x, double y, double z, double w = 1.0)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct FbxVector2
    {
        public double X, Y;

        public FbxVector2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
