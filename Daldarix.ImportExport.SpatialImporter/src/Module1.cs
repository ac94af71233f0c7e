/*
 * Static helpers that turn native visualization data into scene materials, meshes and nodes for
 * the spatial importer. Colors become PBR materials cached per color. Material names and node
 * names get a numeric suffix from a per-name counter dictionary. Meshes are sorted into groups by
 * material and visibility. Each group's meshes can then be merged into one target mesh by
 * appending vertices, shifted triangle indices, normals and texture coordinates. Native calls read
 * node types and material iterator values, and further helpers map texture mapping modes and build
 * conversion parameters for a child node.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.ImportExport.SpatialImporter;
using Daldarix.LocalizationResources.CommonResources;

internal class Module1
{
	/// <summary>
	/// Reads the value of a native material iterator; GetMaterialIterValue passes its record
	/// pointer here.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int VisuMaterialIterValue(SPAIopVisuMaterialIter* p0);

	/// <summary>
	/// Returns the native node type that IsGeometryNodeType and IsOtherNodeType test.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe SPAIopVisuNode.SPAIopVisuNodeType GetVisuNodeType(SPAIopVisuNode* p0);

	/// <summary>
	/// A negative red component means there is no color and yields null. Otherwise the dictionary
	/// holds one material per distinct Float4, so equal colors get the same instance back.
	/// </summary>
	internal static MaterialData GetOrCreateMaterial(Dictionary<Float4, MaterialData> colorMaterialDict, Dictionary<string, int> materialNames, ref Float4 color)
	{
		if (color.X < 0f)
		{
			return null;
		}
		MaterialData material = null;
		if (colorMaterialDict.TryGetValue(color, out material))
		{
			return material;
		}
		DsPBRMaterialData dsPBRMaterialData = new DsPBRMaterialData();
		// The material is cached before its fields are set, and the cached entry is the same
		// object that is filled in below.
		colorMaterialDict.Add(color, dsPBRMaterialData);
		dsPBRMaterialData.MaterialSubType = "basic";
		// The first material gets the plain appearance resource string, the second gets that
		// string with "-2", and so on.
		dsPBRMaterialData.Name = GetUniqueName(CommonResource.C_Appearance, materialNames);
		dsPBRMaterialData.BaseColor.DefaultValue = color;
		dsPBRMaterialData.PbrRoughness.DefaultValue = 0.3f;
		return dsPBRMaterialData;
	}

	/// <summary>
	/// Each channel is divided by 255 in double and narrowed to float, so 255 gives 1.0 and 128
	/// gives about 0.502. Inputs above 255 give channels above 1.
	/// </summary>
	internal static Float3 MakeFloat3FromBytes(ushort red, ushort green, ushort blue)
	{
		return new Float3((float)(red / 255.0), (float)(green / 255.0), (float)(blue / 255.0));
	}

	/// <summary>
	/// Uses the same channel scaling as MakeFloat3FromBytes, with alpha fixed at 1.
	/// </summary>
	internal static Float4 MakeFloat4FromBytes(ushort red, ushort green, ushort blue)
	{
		return new Float4((float)(red / 255.0), (float)(green / 255.0), (float)(blue / 255.0), 1f);
	}

	/// <summary>
	/// A candidate that is null or has no material never replaces. It replaces when there is no
	/// current material or the current flag is false. Otherwise it replaces only if its own flag is
	/// true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldReplaceMaterial(Tuple<MaterialData, bool> currentMaterial, Tuple<MaterialData, bool> newMaterial)
	{
		if (newMaterial != null && newMaterial.Item1 != null)
		{
			if (currentMaterial != null && currentMaterial.Item1 != null)
			{
				if (!currentMaterial.Item2)
				{
					return true;
				}
				return newMaterial.Item2;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Casts the record pointer to the iterator type and passes it straight to the native call.
	/// </summary>
	internal static unsafe int GetMaterialIterValue(ObjectRecord* record)
	{
		return VisuMaterialIterValue((SPAIopVisuMaterialIter*)record);
	}

	/// <summary>
	/// Gathers the meshes whose flag equals isVisible into one group tagged with that flag and
	/// material. A group with no meshes is not added to result.
	/// </summary>
	internal static void AddMeshGroup(List<Tuple<MeshData, bool>> meshVisibilityList, MaterialData material, [MarshalAs(UnmanagedType.U1)] bool isVisible, List<Tuple<List<MeshData>, bool, MaterialData>> result)
	{
		Tuple<List<MeshData>, bool, MaterialData> group = new Tuple<List<MeshData>, bool, MaterialData>(new List<MeshData>(), isVisible, material);
		foreach (Tuple<MeshData, bool> meshVisibility in meshVisibilityList)
		{
			if (meshVisibility.Item2 == isVisible)
			{
				group.Item1.Add(meshVisibility.Item1);
			}
		}
		if (group.Item1.Count > 0)
		{
			result.Add(group);
		}
	}

	/// <summary>
	/// The visible group is added before the hidden one.
	/// </summary>
	internal static void AddMeshGroup(List<Tuple<MeshData, bool>> meshVisibilityList, MaterialData material, List<Tuple<List<MeshData>, bool, MaterialData>> result)
	{
		AddMeshGroup(meshVisibilityList, material, isVisible: true, result);
		AddMeshGroup(meshVisibilityList, material, isVisible: false, result);
	}

	/// <summary>
	/// Result order is meshes without material (visible, then hidden), followed by each material in
	/// dictionary enumeration order. A null material marks the groups that have no material.
	/// </summary>
	internal static List<Tuple<List<MeshData>, bool, MaterialData>> BuildMaterialGroups(List<Tuple<MeshData, bool>> meshesNoMaterial, Dictionary<MaterialData, List<Tuple<MeshData, bool>>> meshesWithMaterial)
	{
		List<Tuple<List<MeshData>, bool, MaterialData>> groups = new List<Tuple<List<MeshData>, bool, MaterialData>>();
		AddMeshGroup(meshesNoMaterial, null, isVisible: true, groups);
		AddMeshGroup(meshesNoMaterial, null, isVisible: false, groups);
		foreach (KeyValuePair<MaterialData, List<Tuple<MeshData, bool>>> item in meshesWithMaterial)
		{
			MaterialData material = item.Key;
			List<Tuple<MeshData, bool>> meshes = item.Value;
			AddMeshGroup(meshes, material, isVisible: true, groups);
			AddMeshGroup(meshes, material, isVisible: false, groups);
		}
		return groups;
	}

	/// <summary>
	/// When material is not null, target must have at least one geometry layer, because the
	/// material is set on the last layer with AllSame mapping so it covers the whole merged mesh.
	/// </summary>
	internal static void MergeMeshesIntoTarget(MeshData target, List<MeshData> meshes, MaterialData material)
	{
		foreach (MeshData mesh in meshes)
		{
			AppendMeshData(target, mesh);
		}
		if (material != null)
		{
			GeometryLayerData geometryLayerData = target.GeometryLayerData[target.GeometryLayerData.Count - 1];
			geometryLayerData.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);
			geometryLayerData.Materials.Data.Capacity = 1;
			geometryLayerData.Materials.Data.Add(material);
		}
	}

	/// <summary>
	/// Falls back to descriptor when base is null, empty, or an integer whose absolute value
	/// exceeds 9,999,999. For example, "12345678" is replaced and "1234567" is kept. The chosen
	/// name is then made unique.
	/// </summary>
	internal static string ResolveNodeName(string @base, string descriptor, Dictionary<string, int> existingNames)
	{
		string nodeName = @base;
		int result;
		if (string.IsNullOrEmpty(@base) || (int.TryParse(@base, out result) && Math.Abs(result) > 9999999))
		{
			nodeName = descriptor;
		}
		return GetUniqueName(nodeName, existingNames);
	}

	/// <summary>
	/// The node is created under params.Parent, and fresh SceneNodeData keyed by the new node id is
	/// attached before the transform and visibility are set.
	/// </summary>
	internal static SceneNode CreateSceneNodeWithData(string name, [MarshalAs(UnmanagedType.U1)] bool isVisible, LocalTransformationData transform, ConvertVisuParams @params)
	{
		SceneNode sceneNode = SceneNode.CreateNode(name, @params.Parent);
		SceneNodeData internalData = new SceneNodeData(sceneNode.NodeId);
		sceneNode.InternalData = internalData;
		internalData.LocalTransformationData = transform;
		internalData.IsVisible.DefaultValue = isVisible;
		return sceneNode;
	}

	/// <summary>
	/// Native type values 1 through 4 inclusive count as geometry, and any other value returns
	/// false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsGeometryNodeType(SPAIopVisuNode* node)
	{
		SPAIopVisuNode.SPAIopVisuNodeType nodeType = GetVisuNodeType(node);
		int typeValue = (int)nodeType;
		if (typeValue >= 1 && typeValue <= 4)
		{
			return true;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsOtherNodeType(SPAIopVisuNode* node)
	{
		return GetVisuNodeType(node) == SPAIopVisuNode.SPAIopVisuNodeType.Mesh;
	}

	/// <summary>
	/// Builds parameters for a new parent, assigning every other listed field from other.
	/// </summary>
	internal static ConvertVisuParams CloneConvertParams(ConvertVisuParams other, SceneNode newParent)
	{
		ConvertVisuParams convertVisuParams = new ConvertVisuParams();
		convertVisuParams.Parent = newParent;
		convertVisuParams.Color = other.Color;
		convertVisuParams.ColorToMaterialDict = other.ColorToMaterialDict;
		convertVisuParams.MaterialNameToMaterialDict = other.MaterialNameToMaterialDict;
		convertVisuParams.MaterialNames = other.MaterialNames;
		convertVisuParams.NodeNames = other.NodeNames;
		convertVisuParams.CurrentMaterial = other.CurrentMaterial;
		convertVisuParams.Log = other.Log;
		return convertVisuParams;
	}

	/// <summary>
	/// Uses the same threshold as ResolveNodeName. The input "-2147483648" parses, and Math.Abs
	/// then throws OverflowException.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLargeNumericString(string str)
	{
		int result;
		if (int.TryParse(str, out result) && Math.Abs(result) > 9999999)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Polygon indices are shifted by the target's vertex count before the append. If the target
	/// has 10 vertices, triangle (0,1,2) becomes (10,11,12). Only the first three indices of each
	/// polygon are copied, so polygons are treated as triangles.
	/// </summary>
	internal static void AppendMeshData(MeshData assimilatingMesh, MeshData addedMesh)
	{
		int vertexOffset = assimilatingMesh.Vertices.Count;
		for (int i = 0; i < addedMesh.Vertices.Count; i++)
		{
			assimilatingMesh.Vertices.Add(addedMesh.Vertices[i]);
		}
		for (int j = 0; j < addedMesh.Polygons.Count; j++)
		{
			PolygonData polygonData = new PolygonData();
			polygonData.VertexIndices.Capacity = 3;
			polygonData.VertexIndices.Add(addedMesh.Polygons[j].VertexIndices[0] + vertexOffset);
			polygonData.VertexIndices.Add(addedMesh.Polygons[j].VertexIndices[1] + vertexOffset);
			polygonData.VertexIndices.Add(addedMesh.Polygons[j].VertexIndices[2] + vertexOffset);
			assimilatingMesh.Polygons.Add(polygonData);
		}
		// Layer 0 normals are appended. If the target has no layer yet, one is created with
		// control-point normals.
		if (addedMesh.GeometryLayerData.Count > 0)
		{
			if (assimilatingMesh.GeometryLayerData.Count == 0)
			{
				assimilatingMesh.GeometryLayerData.Add(new GeometryLayerData());
				assimilatingMesh.GeometryLayerData[0].Normals = new LayerElementData<Float4>(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
			}
			for (int k = 0; k < addedMesh.GeometryLayerData[0].Normals.Data.Count; k++)
			{
				assimilatingMesh.GeometryLayerData[0].Normals.Data.Add(addedMesh.GeometryLayerData[0].Normals.Data[k]);
			}
		}
		// Texture coordinates are copied only when the added mesh has them. The target's list is
		// created on demand and its capacity reserved for the combined count.
		if (addedMesh.GeometryLayerData.Count <= 0 || addedMesh.GeometryLayerData[0].TextureCoordinates == null)
		{
			return;
		}
		if (assimilatingMesh.GeometryLayerData[0].TextureCoordinates == null)
		{
			assimilatingMesh.GeometryLayerData[0].TextureCoordinates = new LayerElementData<Float2>(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
		}
		assimilatingMesh.GeometryLayerData[0].TextureCoordinates.Data.Capacity = assimilatingMesh.GeometryLayerData[0].TextureCoordinates.Data.Count + addedMesh.GeometryLayerData[0].TextureCoordinates.Data.Count;
		for (int l = 0; l < addedMesh.GeometryLayerData[0].TextureCoordinates.Data.Count; l++)
		{
			assimilatingMesh.GeometryLayerData[0].TextureCoordinates.Data.Add(addedMesh.GeometryLayerData[0].TextureCoordinates.Data[l]);
		}
	}

	/// <summary>
	/// Keeps a use count per base name and stores the incremented count. Calling it three times
	/// with "Part" gives "Part", "Part-2" and "Part-3".
	/// </summary>
	internal static string GetUniqueName(string name, Dictionary<string, int> existingNames)
	{
		int useCount = 0;
		existingNames.TryGetValue(name, out useCount);
		useCount++;
		string result = GetUniqueName(name, useCount);
		existingNames[name] = useCount;
		return result;
	}

	internal static string GetUniqueName(string name, int numExisting)
	{
		// A count of 1 or less returns the name unchanged.
		if (numExisting <= 1)
		{
			return name;
		}
		return name + "-" + numExisting;
	}

	internal static unsafe TextureData.ProceduralMappingType MapProceduralMappingType(SPAIopVisuTextureMappingMode* mappingMode)
	{
		// Converts native mapping-mode values to procedural mapping types. Modes 3 and 5 both
		// become Box, and unlisted values become None.
		switch ((int)(*mappingMode))
		{
		case 2:
			return TextureData.ProceduralMappingType.Center;
		case 3:
		case 5:
			return TextureData.ProceduralMappingType.Box;
		case 4:
			return TextureData.ProceduralMappingType.Sphere;
		case 6:
			return TextureData.ProceduralMappingType.Cylinder;
		case 10:
			return TextureData.ProceduralMappingType.Screen;
		default:
			return TextureData.ProceduralMappingType.None;
		}
	}
}
