/*
 * Builds one combined triangle mesh for a set of scene nodes from an import data source,
 * optionally keeping only faces of one material and cutting the result to a requested portion.
 * GenerateMeshInstanceInfo visits each visible node. It turns polygon mesh data into meshes placed
 * relative to the node's part root through ComputeGeometryTransformationMatrix, and copies NURBS
 * surfaces with transformed control points for a tessellator manager. Trim curve copies are
 * gathered in one mapping shared across all nodes, so neighbor links can be pointed at the copies
 * once every node is done. Symmetry is either kept as a single plane on the result, when the whole
 * mesh is requested and every geometry uses the same plane, or baked in by adding a mirrored copy
 * per node. The work runs as three progress tasks in order: gathering, tessellation, then merging,
 * cleanup and portion extraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.LocalizationResources.ImportResources;
using Float2 = Daldarix.Exchange.Common.Types.Float2;
using Float3 = Daldarix.Common.Base.Types.Float3;
using Float4 = Daldarix.Exchange.Common.Types.Float4;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;
using Plane = Daldarix.Common.Base.GeometryMath.Plane;

namespace Daldarix.Common.Import.Processors
{
  /// <summary>
  /// Provides generation of mesh information based an scene data source.
  /// </summary>
  public class GeometryImportDataProcessor
  {
    /// <summary>
    /// Receives a warning when NURBS surfaces were collected but no tessellator is registered;
    /// additions are made under a lock on this instance.
    /// </summary>
    private readonly IUserWarnings userWarnings;

    /// <summary>
    /// Turns the collected per-node NURBS surfaces into mesh data; only called after
    /// HasRegisteredTessellators returns true.
    /// </summary>
    private readonly INurbsSurfaceDataTessellatorManager tessellatorManager;

    /// <summary>
    /// Used to warn when a material layer selects polygon indices past the end of the polygon list.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger();

    /// <summary>
    /// Initializes a new instance of the <see cref="GeometryImportDataProcessor"/> class.
    /// </summary>
    /// <param name="tessellatorManager">A manager for tessellator plugins</param>
    /// <param name="userWarnings">A notifier for user warnings during import</param>
    public GeometryImportDataProcessor(INurbsSurfaceDataTessellatorManager tessellatorManager, IUserWarnings userWarnings)
    {
      // Both dependencies are stored as given; tessellatorManager is only touched when at least
      // one NURBS surface was collected.
      this.tessellatorManager = tessellatorManager;
      this.userWarnings = userWarnings;
    }

    /// <summary>
    /// Generates <see cref="MeshInstanceInfo"/> based an <see cref="IImportDataSource"/> entries.
    /// </summary>
    /// <param name="importDataSource">An data source of scene information</param>
    /// <param name="sceneNodeIds">A collection of sceneNodeIds used for Mesh</param>
    /// <param name="importDataProcessorSettings">Settings applied to mesh generation</param>
    /// <param name="materialName">Sets a filter for using scene node data based on MaterialName</param>
    /// <param name="portion">Gets only some portion of the mesh</param>
    /// <param name="progressState">An context used to tracking progress</param>
    /// <returns>An instance of a MeshInstanceInfo</returns>
    public MeshInstanceInfo GenerateMeshInstanceInfo(
      IImportDataSource importDataSource,
      ICollection<SceneNodeId> sceneNodeIds,
      ImportDataProcessorSettings importDataProcessorSettings,
      string materialName,
      MeshOperator.PortionType portion,
      IProgressState progressState)
    {
      // A null node collection yields null rather than an empty result.
      if (sceneNodeIds == null)
      {
        return null;
      }

      IMesh mesh = null;
      // Per node, the transformed surface and, when that node's symmetry is baked in, its mirrored
      // copy; the whole dictionary is handed to the tessellator in one call.
      Dictionary<SceneNodeId, IList<NurbsSurfaceData>> nurbsSurfacesByNode = new Dictionary<SceneNodeId, IList<NurbsSurfaceData>>();
      // Stays null whenever portion is not Entirety, because the symmetry check below is then
      // short-circuited and never assigns it.
      Plane symmetryPlane = null;
      bool usesConsistentSymmetry;
      using (ProgressTask progressTask = progressState.CreateTask(0.4f))
      {
        // ToDictionary throws on duplicate ids. Data is fetched once per node here, but the
        // transform helpers fetch the node and its ancestors again from importDataSource.
        Dictionary<SceneNodeId, SceneNodeData> dataDictionary = sceneNodeIds.ToDictionary(nodeId => nodeId, nodeId => importDataSource.GetData(nodeId));

        // if symmetrical, check that all nodes match with the same plane
        usesConsistentSymmetry = (portion == MeshOperator.PortionType.Entirety) && UsesConsistentSymmetrySetting(dataDictionary, out symmetryPlane);

        // map from source trimloops to new trimloops to hook up prev/next
        Dictionary<NurbsSurfaceData.NurbsCurveData, NurbsSurfaceData.NurbsCurveData> trimLoopMapping = new Dictionary<NurbsSurfaceData.NurbsCurveData, NurbsSurfaceData.NurbsCurveData>();

        // Nodes are processed in the collection's order, which is also the order their meshes are
        // appended to the combined mesh.
        foreach (SceneNodeId sceneNodeId in sceneNodeIds)
        {
          SceneNodeData sceneNodeData = dataDictionary[sceneNodeId];
          // Skips nodes that are hidden or have a hidden ancestor; ancestors outside the requested
          // set end the walk and count as visible.
          if (!IsSceneNodeIdHierarchyVisible(sceneNodeId, dataDictionary))
          {
            continue;
          }

          // A node may contribute both NURBS and polygon data; NURBS is collected only when the
          // source reports tessellatable geometry.
          if (importDataSource.Info.ProvidesTessellatableGeometryData && (sceneNodeData.NurbsSurfaceData != null))
          {
            if (!nurbsSurfacesByNode.ContainsKey(sceneNodeId))
            {
              nurbsSurfacesByNode.Add(sceneNodeId, new List<NurbsSurfaceData>());
            }

            Matrix34 transformationMatrix = ComputeGeometryTransformationMatrix(sceneNodeId, importDataSource);
            // Only the primary copy registers its trim curves in trimLoopMapping; the mirrored
            // copy below passes null, so the neighbor relinking after the loop never touches its
            // curves.
            NurbsSurfaceData nurbsSurfaceData = CreateTransformedNurbsSurfaceData(sceneNodeData.NurbsSurfaceData, transformationMatrix, trimLoopMapping);
            nurbsSurfacesByNode[sceneNodeId].Add(nurbsSurfaceData);
            if (sceneNodeData.NurbsSurfaceData.ApplySymmetry && !usesConsistentSymmetry)
            {
              // The flip matrix is combined with the node's transform so the mirrored surface is
              // built from the source data in one pass rather than by mirroring the first copy.
              Matrix34 symmetryTransformationMatrix = BuildFlipMatrix(sceneNodeData.NurbsSurfaceData.SymmetryPlane);
              nurbsSurfacesByNode[sceneNodeId].Add(CreateTransformedNurbsSurfaceData(sceneNodeData.NurbsSurfaceData, transformationMatrix * symmetryTransformationMatrix, null));
            }
          }

          // Nodes without polygon data stop here, after any NURBS data has been collected.
          if (sceneNodeData.MeshData == null)
          {
            continue;
          }

          Mesh nodeMesh;
          // With no material name the whole polygon list is converted and material layers are
          // ignored; otherwise only faces whose material entry matches the name are kept.
          if (string.IsNullOrEmpty(materialName))
          {
            nodeMesh = BuildSimpleMesh(sceneNodeData.MeshData, 0);
          }
          else
          {
            nodeMesh = BuildMeshFromFacesWithMaterial(sceneNodeData.MeshData, materialName, 0);
          }

          // Null when the material filter finds no material layer or no matching triangles; such
          // nodes add nothing.
          if (nodeMesh == null)
          {
            continue;
          }

          // Moves the node mesh into the part root's space, the same transform used for its NURBS
          // data.
          Matrix34 geometryTransformationMatrix = ComputeGeometryTransformationMatrix(sceneNodeData.SceneNodeId, importDataSource);
          MeshTranslator.TranslateMesh(nodeMesh, geometryTransformationMatrix, false);
          // Vertices moved, so the bounding box computed during construction is stale.
          nodeMesh.RecalculateBoundingBox();
          // Tangents are built per node before merging, so only nodes that request them get them.
          if (sceneNodeData.MeshData.ComputeTangents)
          {
            MeshOperator.BuildTangentsFromUVs(nodeMesh);
          }

          // The first non-empty node mesh becomes the accumulator; later ones are assimilated into
          // it.
          if (mesh == null)
          {
            mesh = nodeMesh;
          }
          else
          {
            MeshCombiner.Assimilate(mesh, nodeMesh);
          }

          if (sceneNodeData.MeshData.ApplySymmetry && !usesConsistentSymmetry)
          {
            // Reflects only this node's mesh, nodeMesh, which is already transformed, not the
            // accumulated result.
            MeshCombiner.Assimilate(mesh, MeshOperator.GetReflection(nodeMesh, ExchangeBasicTypesConverter.Convert(sceneNodeData.MeshData.SymmetryPlane)));
          }
        }

        // Points each copied curve's Neighbor at the copy of its source neighbor. If source curves
        // A and B are neighbors and both were copied to A2 and B2, A2.Neighbor becomes B2; when
        // the source neighbor was not copied, the copy's Neighbor is left as its constructor set
        // it.
        foreach (KeyValuePair<NurbsSurfaceData.NurbsCurveData, NurbsSurfaceData.NurbsCurveData> item in trimLoopMapping)
        {
          NurbsSurfaceData.NurbsCurveData key = item.Key;
          NurbsSurfaceData.NurbsCurveData value = item.Value;
          if (key.Neighbor != null && trimLoopMapping.TryGetValue(key.Neighbor, out var copiedNeighbor))
          {
            value.Neighbor = copiedNeighbor;
          }
        }

        // Returning inside the using block still disposes the first progress task.
        if (nurbsSurfacesByNode.Count == 0 && mesh == null)
        {
          return null;
        }
      }

      IMesh tessellatedMesh = null;
      using (ProgressTask progressTask = progressState.CreateTask(0.9f))
      {
        if (nurbsSurfacesByNode.Count > 0)
        {
          if (tessellatorManager.HasRegisteredTessellators)
          {
            // The tessellator's output is converted with BuildSimpleMesh at layer 0, so only its
            // control-point-mapped normals, tangents and texture coordinates are kept.
            tessellatedMesh = BuildSimpleMesh(tessellatorManager.Tessellate(nurbsSurfacesByNode, importDataProcessorSettings.MeshRefinementSettings, materialName, progressState), 0);
          }
          else
          {
            // Serializes this warning with any other code that locks the same warnings instance;
            // tessellation is skipped and only polygon meshes remain.
            lock (userWarnings)
            {
              userWarnings.AddWarning(ImportResource.GeometryImportDataProcessor_NURBS_surface_processing_Warning, ImportResource.GeometryImportDataProcessor_A_tessellator_plugin_Warning);
            }
          }
        }
      }

      using (ProgressTask progressTask = progressState.CreateTask(1f))
      {
        // Merge cases: neither mesh gives null, only the tessellated one is used as is, both means
        // the tessellated mesh is appended to the polygon mesh.
        if (mesh == null)
        {
          if (tessellatedMesh == null)
          {
            return null;
          }

          mesh = tessellatedMesh;
        }
        else if (tessellatedMesh != null)
        {
          MeshCombiner.Assimilate(mesh, tessellatedMesh);
        }

        // Cleanup can leave a mesh with no vertices, which is reported as null rather than an
        // empty result.
        MeshOperator.CleanupMesh(mesh);
        if (!mesh.HasVertices)
        {
          return null;
        }

        if (symmetryPlane != null)
        {
          // Rebuilds the plane with a unit normal through the same center point.
          symmetryPlane = Plane.FromNormalAndPoint(symmetryPlane.Normal.Normalize(), symmetryPlane.CenterPoint);
        }

        mesh.CompactMemory();
        // With consistent symmetry the full mesh is returned with its plane and without portion
        // extraction or normal generation.
        if (usesConsistentSymmetry)
        {
          return new MeshInstanceInfo(mesh, symmetryPlane);
        }

        // Reached for every non-Entirety portion and for Entirety when symmetry was mixed or
        // absent and therefore already baked in.
        IMesh meshPortion = MeshOperator.ComputeMeshPortion(mesh, portion);
        // Normals are only generated when neither the source nor the portion step supplied them.
        if (!meshPortion.HasNormals)
        {
          MeshOperator.BuildNormals(meshPortion);
        }

        meshPortion.EnforceArrayLengthMatching();
        return new MeshInstanceInfo(meshPortion);
      }
    }

    /// <summary>
    /// Converts a MeshData structure of data to a structure of mesh data.
    /// </summary>
    private static Mesh BuildSimpleMesh(MeshData meshData, int layerIndex)
    {
      // Layer 0 is accepted even when there are no layers; any other index must exist in
      // GeometryLayerData.
      if (layerIndex != 0 && layerIndex >= meshData.GeometryLayerData.Count)
      {
        throw new ArgumentOutOfRangeException("layerIndex");
      }

      Mesh mesh = new Mesh();
      mesh.CreateVertexList(meshData.Vertices.Count);
      mesh.CreateFacesList(meshData.Polygons.Count);
      // The fourth vertex component is dropped; only X, Y and Z reach the mesh.
      foreach (Float4 vertex in meshData.Vertices)
      {
        mesh.AddVertex(new Float3(vertex.X, vertex.Y, vertex.Z), false);
      }

      mesh.RecalculateBoundingBox();
      foreach (PolygonData polygon in meshData.Polygons)
      {
        // Fan triangulation: n indices give n-2 triangles, so [4,5,6,7] becomes (4,5,6) and
        // (4,6,7). Polygons with fewer than three indices add none.
        for (int i = 2; i < polygon.VertexIndices.Count; i++)
        {
          mesh.AddTriangle(new Int3(polygon.VertexIndices[0], polygon.VertexIndices[i - 1], polygon.VertexIndices[i]));
        }
      }

      // Attributes come from the chosen layer only and only when mapped per control point; other
      // mapping modes leave the mesh without that attribute.
      if (meshData.GeometryLayerData.Count > 0)
      {
        GeometryLayerData geometryLayerData = meshData.GeometryLayerData[layerIndex];
        if ((geometryLayerData.Normals != null) && (geometryLayerData.Normals.MappingMode == LayerMappingModeType.ControlPoint))
        {
          List<Float4> normals = new List<Float4>();
          // The list holds one entry per resolved index of the layer element, which need not match
          // the vertex count.
          CopyResolvedLayerElementDataToList(geometryLayerData.Normals, normals);
          mesh.CreateNormalList(normals.Count);
          foreach (Float4 normal in normals)
          {
            mesh.AddNormal(new Float3(normal.X, normal.Y, normal.Z));
          }
        }

        if ((geometryLayerData.Tangents != null) && (geometryLayerData.Tangents.MappingMode == LayerMappingModeType.ControlPoint))
        {
          List<Float4> tangents = new List<Float4>();
          CopyResolvedLayerElementDataToList(geometryLayerData.Tangents, tangents);
          mesh.CreateTangentList(tangents.Count);
          foreach (Float4 tangent in tangents)
          {
            mesh.AddTangent(new Float3(tangent.X, tangent.Y, tangent.Z));
          }
        }

        if ((geometryLayerData.TextureCoordinates != null) && (geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.ControlPoint))
        {
          List<Float2> textureCoordinates = new List<Float2>();
          CopyResolvedLayerElementDataToList(geometryLayerData.TextureCoordinates, textureCoordinates);
          // A new two-component channel is created and its index used to fetch it.
          int channelIndex = mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
          IMeshTextureCoordinateChannel channel = mesh.TextureCoordinates.GetChannel(channelIndex);
          channel.Tex2.Capacity = textureCoordinates.Count;
          foreach (Float2 textureCoordinate in textureCoordinates)
          {
            channel.Tex2.Add(ExchangeBasicTypesConverter.Convert(textureCoordinate));
          }
        }
      }

      return mesh;
    }

    /// <summary>
    /// Builds a mesh holding only the polygons whose material entry matches materialName, fanned
    /// into triangles; returns null when nothing matches or no triangles result.
    /// </summary>
    public static Mesh BuildMeshFromFacesWithMaterial(MeshData meshData, string materialName, int layerIndex)
    {
      if (meshData == null)
      {
        return null;
      }

      // An out-of-range layer yields null here, whereas BuildSimpleMesh throws for it.
      if (layerIndex >= meshData.GeometryLayerData.Count)
      {
        return null;
      }

      GeometryLayerData geometryLayerData = meshData.GeometryLayerData[layerIndex];

      // Without material entries no polygon can be selected, so there is nothing to build.
      if (geometryLayerData.Materials == null ||
          geometryLayerData.Materials.Data == null ||
          geometryLayerData.Materials.Data.Count == 0)
      {
        return null;
      }

      List<Int2> polygonRanges = new List<Int2>();
      bool allPolygonsAdded = false;
      // In Polygon mode entry i belongs to polygon i, so with entries A, B, A and name A the
      // ranges are (0,0) and (2,2). In any other mode a matching entry selects all polygons, and
      // the flag keeps that range from being added twice.
      for (int i = 0; i < geometryLayerData.Materials.IndexCount; i++)
      {
        // string.Equals is an ordinal, case-sensitive comparison.
        if (geometryLayerData.Materials.GetData(i).Name.Equals(materialName))
        {
          if (geometryLayerData.Materials.MappingMode == LayerMappingModeType.Polygon)
          {
            polygonRanges.Add(new Int2(i, i));
            continue;
          }

          if (!allPolygonsAdded)
          {
            polygonRanges.Add(new Int2(0, meshData.Polygons.Count - 1));
            allPolygonsAdded = true;
          }
        }
      }

      Mesh mesh = new Mesh();
      mesh.CreateVertexList();
      mesh.CreateFacesList();
      List<Float4> normals = new List<Float4>();
      List<Float4> tangents = new List<Float4>();
      List<Float2> textureCoordinates = new List<Float2>();
      int textureChannelIndex = -1;
      // If any of normals, tangents or texture coordinates is mapped per polygon vertex, every
      // polygon corner gets its own mesh vertex instead of sharing source vertices; this switches
      // both vertex emission and triangulation below.
      bool isPolygonVertexMapped = (geometryLayerData.Normals != null && geometryLayerData.Normals.MappingMode == LayerMappingModeType.PolygonVertex) ||
                   (geometryLayerData.Tangents != null && geometryLayerData.Tangents.MappingMode == LayerMappingModeType.PolygonVertex) ||
                   (geometryLayerData.TextureCoordinates != null && geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.PolygonVertex);
      if (isPolygonVertexMapped)
      {
        Base.Diagnostics.Log.Debug("Input is mapped by POLYGON_VERTEX, duplicating vertices!");
      }

      // Attribute lists are filled only for ControlPoint or PolygonVertex mapping; otherwise they
      // stay empty, so the Count guards below never add that attribute.
      if (geometryLayerData.Normals != null)
      {
        if (geometryLayerData.Normals.MappingMode == LayerMappingModeType.ControlPoint || geometryLayerData.Normals.MappingMode == LayerMappingModeType.PolygonVertex)
        {
          if (mesh.Normals == null)
          {
            mesh.CreateNormalList();
          }

          CopyResolvedLayerElementDataToList(geometryLayerData.Normals, normals);
        }
      }

      if (geometryLayerData.Tangents != null)
      {
        if (geometryLayerData.Tangents.MappingMode == LayerMappingModeType.ControlPoint || geometryLayerData.Tangents.MappingMode == LayerMappingModeType.PolygonVertex)
        {
          if (mesh.Tangents == null)
          {
            mesh.CreateTangentList();
          }

          CopyResolvedLayerElementDataToList(geometryLayerData.Tangents, tangents);
        }
      }

      if (geometryLayerData.TextureCoordinates != null)
      {
        if (geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.ControlPoint || geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.PolygonVertex)
        {
          if (!mesh.HasAnyTextureCoordinates)
          {
            // textureChannelIndex stays -1 when no channel is created here.
            textureChannelIndex = mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
          }

          CopyResolvedLayerElementDataToList(geometryLayerData.TextureCoordinates, textureCoordinates);
        }
      }
      // Counts vertices added to the mesh across all selected polygons; PolygonVertex
      // triangulation uses it to find the current polygon's vertices.
      int emittedVertexCount = 0;
      // cornerOffsets[p] is the position of polygon p's first corner in per-corner attribute data:
      // polygon sizes 3, 4, 3 give offsets 0, 3, 7.
      int[] cornerOffsets = new int[meshData.Polygons.Count];
      for (int p = 1; p < cornerOffsets.Length; p++)
      {
        cornerOffsets[p] = cornerOffsets[p - 1] + meshData.Polygons[p - 1].VertexIndices.Count;
      }

      // Maps a source vertex index to its mesh vertex index in shared mode so each source vertex
      // is added once; unused in PolygonVertex mode.
      Dictionary<int, int> meshVertexIndices = new Dictionary<int, int>();
      foreach (Int2 item in polygonRanges)
      {
        for (int i = item.X; i <= item.Y; i++)
        {
          // Ends only the current range; later ranges are still processed.
          if (i >= meshData.Polygons.Count)
          {
            (Log).Warn("Material layer references polygons out of range.");
            break;
          }

          PolygonData polygonData = meshData.Polygons[i];
          // In shared mode corner is not advanced for reused vertices, but it is read only for
          // PolygonVertex attributes, which never occur in that mode.
          int corner = cornerOffsets[i];
          foreach (int vertexIndex in polygonData.VertexIndices)
          {
            // Shared mode reuses an already emitted vertex; the map entry is recorded before
            // AddVertex, so it equals the index the new vertex receives.
            if (!isPolygonVertexMapped && (meshVertexIndices.ContainsKey(vertexIndex)))
            {
              continue;
            }

            if (!isPolygonVertexMapped && !meshVertexIndices.ContainsKey(vertexIndex))
            {
              meshVertexIndices.Add(vertexIndex, mesh.Vertices.Count);
            }

            // As in BuildSimpleMesh, the fourth component is dropped.
            Float4 vertex = meshData.Vertices[vertexIndex];
            mesh.AddVertex(new Float3(vertex.X, vertex.Y, vertex.Z), false);
            // The guards compare against the source vertex index even in PolygonVertex mode, where
            // the list is read at the polygon corner index instead. An attribute is skipped whenever the list is
            // shorter than that source index.
            if (normals.Count > vertexIndex)
            {
              if (geometryLayerData.Normals.MappingMode == LayerMappingModeType.ControlPoint)
              {
                Float4 normal = normals[vertexIndex];
                mesh.AddNormal(new Float3(normal.X, normal.Y, normal.Z));
              }
              else if (geometryLayerData.Normals.MappingMode == LayerMappingModeType.PolygonVertex)
              {
                Float4 normal = normals[corner];
                mesh.AddNormal(new Float3(normal.X, normal.Y, normal.Z));
              }
            }

            if (tangents.Count > vertexIndex)
            {
              if (geometryLayerData.Tangents.MappingMode == LayerMappingModeType.ControlPoint)
              {
                Float4 tangent = tangents[vertexIndex];
                mesh.AddTangent(new Float3(tangent.X, tangent.Y, tangent.Z));
              }
              else if (geometryLayerData.Tangents.MappingMode == LayerMappingModeType.PolygonVertex)
              {
                Float4 tangent = tangents[corner];
                mesh.AddTangent(new Float3(tangent.X, tangent.Y, tangent.Z));
              }
            }

            if (textureCoordinates.Count > vertexIndex)
            {
              // Fetched per vertex from the channel created above.
              IMeshTextureCoordinateChannel channel = mesh.TextureCoordinates.GetChannel(textureChannelIndex);
              if (geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.ControlPoint)
              {
                Float2 textureCoordinate = textureCoordinates[vertexIndex];
                channel.Tex2.Add(ExchangeBasicTypesConverter.Convert(textureCoordinate));
              }
              else if (geometryLayerData.TextureCoordinates.MappingMode == LayerMappingModeType.PolygonVertex)
              {
                Float2 textureCoordinate = textureCoordinates[corner];
                channel.Tex2.Add(ExchangeBasicTypesConverter.Convert(textureCoordinate));
              }
            }

            // Both counters advance once per emitted vertex, keeping corner aligned with
            // per-corner attribute data.
            emittedVertexCount++;
            corner++;
          }

          if (!isPolygonVertexMapped)
          {
            // Shared mode fans through the map, which holds every index of this polygon because
            // the loop above just added or found each one.
            for (int i2 = 2; i2 < polygonData.VertexIndices.Count; i2++)
            {
              mesh.AddTriangle(new Int3(meshVertexIndices[polygonData.VertexIndices[0]],
                                        meshVertexIndices[polygonData.VertexIndices[i2 - 1]],
                                        meshVertexIndices[polygonData.VertexIndices[i2]]));
            }
          }
          else
          {
            // Vertices here are duplicated per polygon corner, so this polygon's corners are the
            // last VertexIndices.Count entries, ending at emittedVertexCount. Fan from the first of them: 4
            // corners with emittedVertexCount = 10 gives (6,7,8) and (6,8,9).
            for (int i2 = emittedVertexCount - polygonData.VertexIndices.Count + 2; i2 < emittedVertexCount; i2++)
            {
              mesh.AddTriangle(new Int3(emittedVertexCount - polygonData.VertexIndices.Count, i2 - 1, i2));
            }
          }
        }
      }

      // No triangles arise when no polygon matched, all selected indices were out of range, or
      // every polygon had fewer than three corners.
      if (!mesh.HasFaces)
      {
        return null;
      }

      return mesh;
    }

    /// <summary>
    /// Appends one entry per resolved index, from 0 up to IndexCount, without clearing the list;
    /// callers pass empty lists.
    /// </summary>
    private static void CopyResolvedLayerElementDataToList<T>(LayerElementData<T> layerElementData, List<T> list)
    {
      int indexCount = layerElementData.IndexCount;
      list.Capacity = list.Count + indexCount;
      for (int i = 0; i < indexCount; i++)
      {
        list.Add(layerElementData.GetData(i));
      }
    }

    /// <summary>
    /// Computes the total transformation matrix for the given scene node.
    /// </summary>
    private static Matrix34 ComputeGeometryTransformationMatrix(SceneNodeId sceneNodeId, IImportDataSource importDataSource)
    {
      // Result is offset times model space times the inverse of the part root's model space,
      // expressing geometry relative to its part root. When the node is its own part root the last
      // two cancel and only the offset matrix remains.
      Matrix34 modelSpaceMatrix = CalculateModelSpaceMatrix(sceneNodeId, importDataSource);
      Matrix34 meshOffsetMatrix = CalculateMeshOffsetMatrix(sceneNodeId, importDataSource);
      SceneNodeId partRootId = FindAncestorPartRoot(sceneNodeId, importDataSource);
      Matrix34 partRootMatrix = CalculateModelSpaceMatrix(partRootId, importDataSource);
      return meshOffsetMatrix * modelSpaceMatrix * partRootMatrix.Invert();
    }

    /// <summary>
    /// Calculates the model-space transformation matrix by accumulating the inheritable transform of the scene node with the inheritable transform matrices of its ancestors.
    /// </summary>
    /// <param name="sceneNodeId">Scene node id to calculate the model-space matrix for.</param>
    /// <param name="importDataSource">The data source that provides the scene data.</param>
    /// <returns>The model-space transformation matrix.</returns>
    private static Matrix34 CalculateModelSpaceMatrix(SceneNodeId sceneNodeId, IImportDataSource importDataSource)
    {
      // Multiplies the node's inheritable matrix first, then each ancestor's up to the root; nodes
      // without transformation data contribute identity.
      Matrix34 modelSpaceMatrix = Matrix34.Identity;
      SceneNodeId currentId = sceneNodeId;
      while (true)
      {
        SceneNodeData data = importDataSource.GetData(currentId);
        if (data.LocalTransformationData != null)
        {
          modelSpaceMatrix *= ExchangeBasicTypesConverter.Convert(data.LocalTransformationData.InheritableTransformationMatrix.DefaultValue);
        }

        if (currentId.IsRoot)
        {
          break;
        }

        currentId = currentId.CreateParentId();
      }

      return modelSpaceMatrix;
    }

    /// <summary>
    /// Determines whether the given scene node and all its ancestors in the scene hierarchy are visible.
    /// </summary>
    /// <param name="sceneNodeId">The scene node id of the node to check.</param>
    /// <param name="dataDict">A dictionary to lookup the scene node data.</param>
    /// <returns>Returns true if the scene node and all its ancestors are visible, otherwise false.</returns>
    private static bool IsSceneNodeIdHierarchyVisible(SceneNodeId sceneNodeId, IDictionary<SceneNodeId, SceneNodeData> dataDict)
    {
      // Walks up from the node. A missing dictionary entry ends the walk as visible, null data or
      // an invisible node at any level gives false, and reaching a visible root gives true. With
      // requested ids A/B and A/B/C, and B hidden, C is hidden too; A is not in the set, so the
      // walk would stop there.
      SceneNodeId currentId = sceneNodeId;
      while (true)
      {
        if (!dataDict.TryGetValue(currentId, out var nodeData))
        {
          return true;
        }

        if (nodeData == null || !nodeData.IsVisible.DefaultValue)
        {
          break;
        }

        if (currentId.IsRoot)
        {
          return true;
        }

        currentId = currentId.CreateParentId();
      }

      return false;
    }

    /// <summary>
    /// Calculates the mesh offset transformation matrix by using the uninheritable transform matrix of the scene node.
    /// </summary>
    /// <param name="sceneNodeId">The Scene Node Id to get the transformation matrix for.</param>
    /// <param name="importDataSource">The data source that contains the scene node data to process.</param>
    /// <returns>The resulting offset matrix.</returns>
    private static Matrix34 CalculateMeshOffsetMatrix(SceneNodeId sceneNodeId, IImportDataSource importDataSource)
    {
      // Only this node's own uninheritable matrix is used; ancestors' offsets are not accumulated.
      SceneNodeData data = importDataSource.GetData(sceneNodeId);
      if (data.LocalTransformationData == null)
      {
        return Matrix34.Identity;
      }

      return ExchangeBasicTypesConverter.Convert(data.LocalTransformationData.UninheritableTransformationMatrix.DefaultValue);
    }

    /// <summary>
    /// Traverses the scene graph upwards to find the scene node that is used as a part root. The part root is often the bottom-most scene node with transformation data.
    /// With the exception of the animation scene node that is on top of this node and some streaming scenes, where the root node has to provide the transformation data for the separation of Part, Body and Mesh to work.
    /// </summary>
    /// <param name="sceneNodeId">The scene node to start the search with.</param>
    /// <param name="importDataSource">The data source that contains the scene node data to process.</param>
    /// <returns>The scene node id of the found part root, may return the passed in scene node id if no more the ancestor providing the part can be found.</returns>
    private static SceneNodeId FindAncestorPartRoot(SceneNodeId sceneNodeId, IImportDataSource importDataSource)
    {
      // Returns the first node upward that has transformation data; when the source does not
      // create all transform data, that data must also contain animation. Otherwise the root is
      // returned.
      for (SceneNodeId currentId = sceneNodeId; currentId != null; currentId = currentId.CreateParentId())
      {
        SceneNodeData data = importDataSource.GetData(currentId);
        bool isPartRoot = data.LocalTransformationData != null;
        if (!importDataSource.Info.CreateAllTransformData && isPartRoot)
        {
          isPartRoot = data.LocalTransformationData.ContainsAnimationData;
        }

        if (isPartRoot)
        {
          return currentId;
        }

        if (currentId.IsRoot)
        {
          return currentId;
        }
      }

      // Reached only if CreateParentId yields null before a root is found.
      return sceneNodeId;
    }

    /// <summary>
    /// Builds a new surface from the source: knots, flags and trim curves are copied, control
    /// points are moved by the matrix, and layer normals and tangents are passed through it.
    /// Symmetry settings are not copied. Each trim curve copy is recorded in trimloopMapping under
    /// its source curve when the mapping is given.
    /// </summary>
    private static NurbsSurfaceData CreateTransformedNurbsSurfaceData(NurbsSurfaceData nurbsSurfaceDataIn, Matrix34 transformationMatrix, Dictionary<NurbsSurfaceData.NurbsCurveData, NurbsSurfaceData.NurbsCurveData> trimloopMapping)
    {
      NurbsSurfaceData nurbsSurfaceData = new NurbsSurfaceData(nurbsSurfaceDataIn.CvCountU, nurbsSurfaceDataIn.CvCountV, nurbsSurfaceDataIn.DegreeU, nurbsSurfaceDataIn.DegreeV);
      nurbsSurfaceData.ChangeOrientation = nurbsSurfaceDataIn.ChangeOrientation;
      nurbsSurfaceData.IsPeriodicU = nurbsSurfaceDataIn.IsPeriodicU;
      nurbsSurfaceData.IsPeriodicV = nurbsSurfaceDataIn.IsPeriodicV;
      for (int i = 0; i < nurbsSurfaceDataIn.KnotCountU; i++)
      {
        nurbsSurfaceData.SetKnotU(i, nurbsSurfaceDataIn.GetKnotU(i));
      }

      for (int j = 0; j < nurbsSurfaceDataIn.KnotCountV; j++)
      {
        nurbsSurfaceData.SetKnotV(j, nurbsSurfaceDataIn.GetKnotV(j));
      }

      // Translation is taken out and zeroed so Transform3x3 applies only the linear part; it is
      // added back per control point, while the weight W is kept unchanged.
      Float3 d = transformationMatrix.d;
      Matrix34 matrix = transformationMatrix;
      matrix.D = Float3.Origin;
      for (int k = 0; k < nurbsSurfaceDataIn.CvCountU; k++)
      {
        for (int l = 0; l < nurbsSurfaceDataIn.CvCountV; l++)
        {
          Base.Types.Float4 cv = ExchangeBasicTypesConverter.Convert(nurbsSurfaceDataIn.GetCv(k, l));
          Float3 result = matrix.Transform3x3(new Float3(cv.x, cv.y, cv.z));
          result.X += d.X;
          result.Y += d.Y;
          result.Z += d.Z;
          Base.Types.Float4 transformedCv = new Base.Types.Float4(result.X, result.Y, result.Z, cv.W);
          nurbsSurfaceData.SetCv(k, l, ExchangeBasicTypesConverter.Convert(transformedCv));
        }
      }

      foreach (NurbsSurfaceData.TrimRegionData trimRegion in nurbsSurfaceDataIn.TrimRegions)
      {
        NurbsSurfaceData.TrimRegionData trimRegionData = new NurbsSurfaceData.TrimRegionData();
        foreach (NurbsSurfaceData.TrimBoundaryData trimBoundary in trimRegion.TrimBoundaries)
        {
          NurbsSurfaceData.TrimBoundaryData trimBoundaryData = new NurbsSurfaceData.TrimBoundaryData();
          foreach (NurbsSurfaceData.NurbsCurveData trimCurve in trimBoundary.TrimCurves)
          {
            // Trim curve knots and control points are copied unchanged; only the surface's own
            // control points are transformed.
            NurbsSurfaceData.NurbsCurveData nurbsCurveData = new NurbsSurfaceData.NurbsCurveData(trimCurve.Cvs.Length, trimCurve.Degree, trimCurve.ParamStart, trimCurve.ParamEnd);
            for (int m = 0; m < trimCurve.Knots.Length; m++)
            {
              nurbsCurveData.Knots[m] = trimCurve.Knots[m];
            }

            for (int n = 0; n < trimCurve.Cvs.Length; n++)
            {
              nurbsCurveData.Cvs[n] = trimCurve.Cvs[n];
            }

            nurbsCurveData.ChangeOrientation = trimCurve.ChangeOrientation;
            if (trimloopMapping != null)
            {
              trimloopMapping[trimCurve] = nurbsCurveData;
            }

            trimBoundaryData.TrimCurves.Add(nurbsCurveData);
          }

          trimRegionData.TrimBoundaries.Add(trimBoundaryData);
        }

        nurbsSurfaceData.TrimRegions.Add(trimRegionData);
      }

      if (nurbsSurfaceDataIn.GeometryLayerData != null)
      {
        foreach (GeometryLayerData geometryLayerDatum in nurbsSurfaceDataIn.GeometryLayerData)
        {
          GeometryLayerData geometryLayerData = new GeometryLayerData();
          if (geometryLayerDatum.Normals != null && geometryLayerDatum.Normals.Data != null)
          {
            geometryLayerData.Normals = new LayerElementData<Float4>(geometryLayerDatum.Normals.MappingMode, geometryLayerDatum.Normals.ReferenceMode);
            for (int normalIndex = 0; normalIndex < geometryLayerDatum.Normals.Data.Count; normalIndex++)
            {
              Base.Types.Float4 normal = ExchangeBasicTypesConverter.Convert(geometryLayerDatum.Normals.Data[normalIndex]);
              // Normals and tangents go through the full Transform on four components, unlike
              // control points, which use the 3x3 part plus translation.
              Base.Types.Float4 transformedNormal = transformationMatrix.Transform(normal);
              geometryLayerData.Normals.Data.Add(ExchangeBasicTypesConverter.Convert(transformedNormal));
            }

            if (geometryLayerDatum.Normals.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.Normals.DataIndices)
              {
                geometryLayerData.Normals.DataIndices.Add(dataIndex);
              }
            }
          }

          if (geometryLayerDatum.Tangents != null && geometryLayerDatum.Tangents.Data != null)
          {
            geometryLayerData.Tangents = new LayerElementData<Float4>(geometryLayerDatum.Tangents.MappingMode, geometryLayerDatum.Tangents.ReferenceMode);
            for (int tangentIndex = 0; tangentIndex < geometryLayerDatum.Tangents.Data.Count; tangentIndex++)
            {
              Base.Types.Float4 tangent = ExchangeBasicTypesConverter.Convert(geometryLayerDatum.Tangents.Data[tangentIndex]);
              Base.Types.Float4 transformedTangent = transformationMatrix.Transform(tangent);
              geometryLayerData.Tangents.Data.Add(ExchangeBasicTypesConverter.Convert(transformedTangent));
            }

            if (geometryLayerDatum.Tangents.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.Tangents.DataIndices)
              {
                geometryLayerData.Tangents.DataIndices.Add(dataIndex);
              }
            }
          }

          if (geometryLayerDatum.Groups != null && geometryLayerDatum.Groups.Data != null)
          {
            geometryLayerData.Groups = new LayerElementData<GroupData>(geometryLayerDatum.Groups.MappingMode, geometryLayerDatum.Groups.ReferenceMode);
            foreach (GroupData groupData in geometryLayerDatum.Groups.Data)
            {
              // Groups are rebuilt carrying only their Name; materials below are added as the same
              // objects, and texture coordinates and vertex colors are copied value by value.
              geometryLayerData.Groups.Data.Add(new GroupData { Name = groupData.Name });
            }

            if (geometryLayerDatum.Groups.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.Groups.DataIndices)
              {
                geometryLayerData.Groups.DataIndices.Add(dataIndex);
              }
            }
          }

          if (geometryLayerDatum.Materials != null && geometryLayerDatum.Materials.Data != null)
          {
            geometryLayerData.Materials = new LayerElementData<MaterialData>(geometryLayerDatum.Materials.MappingMode, geometryLayerDatum.Materials.ReferenceMode);
            foreach (MaterialData materialData in geometryLayerDatum.Materials.Data)
            {
              geometryLayerData.Materials.Data.Add(materialData);
            }

            if (geometryLayerDatum.Materials.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.Materials.DataIndices)
              {
                geometryLayerData.Materials.DataIndices.Add(dataIndex);
              }
            }
          }

          if (geometryLayerDatum.TextureCoordinates != null && geometryLayerDatum.TextureCoordinates.Data != null)
          {
            geometryLayerData.TextureCoordinates = new LayerElementData<Float2>(geometryLayerDatum.TextureCoordinates.MappingMode, geometryLayerDatum.TextureCoordinates.ReferenceMode);
            foreach (Float2 textureCoordinate in geometryLayerDatum.TextureCoordinates.Data)
            {
              geometryLayerData.TextureCoordinates.Data.Add(textureCoordinate);
            }

            if (geometryLayerDatum.TextureCoordinates.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.TextureCoordinates.DataIndices)
              {
                geometryLayerData.TextureCoordinates.DataIndices.Add(dataIndex);
              }
            }
          }

          if (geometryLayerDatum.VertexColors != null && geometryLayerDatum.VertexColors.Data != null)
          {
            geometryLayerData.VertexColors = new LayerElementData<Float4>(geometryLayerDatum.VertexColors.MappingMode, geometryLayerDatum.VertexColors.ReferenceMode);
            foreach (Float4 vertexColor in geometryLayerDatum.VertexColors.Data)
            {
              geometryLayerData.VertexColors.Data.Add(vertexColor);
            }

            if (geometryLayerDatum.VertexColors.DataIndices != null)
            {
              foreach (int dataIndex in geometryLayerDatum.VertexColors.DataIndices)
              {
                geometryLayerData.VertexColors.DataIndices.Add(dataIndex);
              }
            }
          }

          nurbsSurfaceData.GeometryLayerData.Add(geometryLayerData);
        }
      }

      return nurbsSurfaceData;
    }

    /// <summary>
    /// NURBS data and mesh data each count as one geometry, so a node with both counts twice.
    /// Returns true only when every geometry applies symmetry and every plane equals the first one
    /// found. With no geometry at all, 0 equals 0 and the result is true with a null plane. The
    /// first symmetric plane is returned even when the result is false.
    /// </summary>
    private static bool UsesConsistentSymmetrySetting(IDictionary<SceneNodeId, SceneNodeData> dataDictionary, out Plane symmetryPlane)
    {
      int geometryCount = 0;
      int symmetricCount = 0;
      Daldarix.Exchange.Common.Types.Plane plane = null;
      bool planesDiffer = false;
      foreach (SceneNodeId key in dataDictionary.Keys)
      {
        SceneNodeData sceneNodeData = dataDictionary[key];
        if (sceneNodeData.NurbsSurfaceData != null)
        {
          geometryCount++;
          if (sceneNodeData.NurbsSurfaceData.ApplySymmetry)
          {
            if (symmetricCount == 0)
            {
              plane = sceneNodeData.NurbsSurfaceData.SymmetryPlane;
            }
            else if (!sceneNodeData.NurbsSurfaceData.SymmetryPlane.Equals(plane))
            {
              planesDiffer = true;
            }

            symmetricCount++;
          }
        }

        if (sceneNodeData.MeshData == null)
        {
          continue;
        }

        geometryCount++;
        if (sceneNodeData.MeshData.ApplySymmetry)
        {
          if (symmetricCount == 0)
          {
            plane = sceneNodeData.MeshData.SymmetryPlane;
          }
          else if (!sceneNodeData.MeshData.SymmetryPlane.Equals(plane))
          {
            planesDiffer = true;
          }

          symmetricCount++;
        }
      }

      symmetryPlane = plane != null ? ExchangeBasicTypesConverter.Convert(plane) : null;
      return !planesDiffer && geometryCount == symmetricCount;
    }

    /// <summary>
    /// Builds the reflection I - 2nnᵀ with translation 2·Distance·n, where n is the negated plane
    /// normal. Negating n leaves the linear part unchanged but flips the translation, so points
    /// with Normal·p + Distance = 0 stay fixed. Normal (1,0,0) and Distance 2 give x' = -x - 4,
    /// mirroring about x = -2. The result is an exact reflection only for a unit-length normal.
    /// </summary>
    private static Matrix34 BuildFlipMatrix(Daldarix.Exchange.Common.Types.Plane symmetryPlane)
    {
      Matrix34 flipMatrix = Matrix34.Identity;
      Float3 normal = -ExchangeBasicTypesConverter.Convert(symmetryPlane.Normal);
      flipMatrix.a.X = 1f - (2f * normal.X * normal.X);
      flipMatrix.b.X = -2f * normal.X * normal.Y;
      flipMatrix.c.X = -2f * normal.X * normal.Z;
      flipMatrix.d.X = 2f * symmetryPlane.Distance * normal.X;
      flipMatrix.a.Y = -2f * normal.Y * normal.X;
      flipMatrix.b.Y = 1f - (2f * normal.Y * normal.Y);
      flipMatrix.c.Y = -2f * normal.Y * normal.Z;
      flipMatrix.d.Y = 2f * symmetryPlane.Distance * normal.Y;
      flipMatrix.a.Z = -2f * normal.Z * normal.X;
      flipMatrix.b.Z = -2f * normal.Z * normal.Y;
      flipMatrix.c.Z = 1f - (2f * normal.Z * normal.Z);
      flipMatrix.d.Z = 2f * symmetryPlane.Distance * normal.Z;
      return flipMatrix;
    }
  }
}
