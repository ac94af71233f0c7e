namespace Daldarix.Common.Interfaces.Asset
{
	using global::System;
	using global::System.Xml.Serialization;
	using global::System.Collections.Generic;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.Base.GeometryMath;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Interfaces.Framework;
	using Daldarix.Common.Interfaces.Progress;
	using Daldarix.Common.Graphics.Interfaces.Draw;
	using global::System.Reflection;

	/// <summary>
	/// Store a link to an asset.
	/// </summary>
	public interface IMeshWrapper : ICloneable, IAssetWrapper, IDisposable
	{
		/// <summary>
		/// Indicates that the mesh is non-null,
		/// when the underlying mesh is the default mesh.
		/// </summary>
		/// <returns>If this is true, the underlying mesh is the default mesh</returns>
		bool HasMesh();

		/// <summary>
		/// Retrieves the bounding box of the mesh wrapper
		/// </summary>
		[XmlIgnore]
		AxisAlignedBoundingBox BoundingBox { get; }

		/// <summary>
		/// Gets the internal mesh.
		/// </summary>
		[XmlIgnore]
		IMesh Mesh { get; }

		/// <summary>
		/// Returns the color to tri-id map.
		/// </summary>
		[XmlIgnore]
		Dictionary<Color4, Int32> FacesColorToIndexMap { get; }

		/// <summary>
		/// Indicates whether the mesh is closed or not
		/// </summary>
		Boolean IsMeshClosed { get; }

		/// <summary>
		/// Releases the possibly large mesh object.
		/// </summary>
		void ReleaseMesh();

		/// <summary>
		/// Gets the texture coordinate mapping set for the given mesh.
		/// </summary>
		ITextureCoordinateMappingSet TextureCoordinateMappingSet { get; }

		/// <summary>
		/// True to force symmetry when the mesh is built.  This will make the
		/// geometry perfectly symmetric about the given mesh plane symmetry,
		/// matching the two sides together on the basis of best match.
		/// </summary>
		Boolean ForceSymmetry { get; set; }

		/// <summary>
		/// The forced mesh symmetry plane.  This uses the unit sized plane.
		/// </summary>
		Plane ForcedSymmetricPlane { get; set; }

		/// <summary>
		/// Applies the new mesh settings, rebuilding the mesh if needed with
		/// the wrappers for load, import and procedural operations.
		/// </summary>
		/// <param name="newSettings">Mesh settings to apply to the mesh.</param>
		void ApplyMeshSettings( IMeshSettings newSettings );

		/// <summary>
		/// Applies the new mesh operations, rebuilding the mesh if needed with
		/// the wrappers for load, import and procedural operations
		/// </summary>
		/// <param name="meshOperations">Mesh operations to apply to the mesh.</param>
		void ApplyMeshOperations( IMeshOperations meshOperations );

		/// <summary>
		/// Sets up the mesh to be wrapped with the file name using the mesh oeprations
		/// as the operations to apply.	 The file name can be in either the old Cox format
		/// or the new URI format.
		/// </summary>
		/// <param name="filename">Filename of the mesh to load.</param>
		void InitializeFromFile( string filename );

		/// <summary>
		/// Sets up the mesh as a resource and meer resource string given the byte array
		/// to define the mesh.
		/// </summary>
		/// <param name="sourceAssembly">Typically this is just Assembly.GetExecuting().
		/// Used to retrieve the manifest of resources built into the assembly
		/// </param>
		/// <param name="resourcename">Name of the resource to load.</param>
		void InitializeFromResource( Assembly sourceAssembly, string resourcename );

		/// <summary>
		/// Sets up the mesh from a pre-made direct mesh.
		/// </summary>
		/// <param name="inmesh"></param>
		void InitializeDirectMesh( IMesh inmesh );

		/// <summary>
		/// Sets up the mesh from a premade direct mesh.
		/// If you intentionally pass in a mesh marked as symmetric
		/// that is NOT perfectly identical across the plane of symmetry
		/// and set forceSymmetry to true -- the data will be broken.
		/// Set forceSymmetry to false (the default -- in which case
		/// the mesh settings from the mesh is used) to make both sides
		/// of the mesh independent and avoid this problem.
		/// </summary>
		/// <param name="inmesh"></param>
		/// <param name="meshIsClosed">True if the mesh is closed.</param>
		/// <param name="meshIsPlanar">True if the mesh is planar.</param>
		/// <param name="meshPlane">If the mesh is planar, then set this to the containing plane.</param>
		void InitializeDirectMesh( IMesh inmesh, Boolean meshIsClosed, Boolean meshIsPlanar, Plane meshPlane );

		/// <summary>
		/// Initializes the mesh to use the cox mesh builder functions as the loading method and
		/// sets the procedural flags on.
		/// </summary>
		/// <param name="type">Type of procedural mesh to generate.</param>
		/// <param name="data">Parameters for generating the procedural mesh.</param>
		void InitializeProceduralMesh( ProceduralMeshType type, IProceduralMeshData data );

		/// <summary>
		/// Generates a semantic of the specified format.  This is the key way to extract a
		/// component from a mesh.
		/// </summary>
		/// <param name="usage">Semantic name.</param>
		/// <param name="index">Semantic index if there are multiple of the same semantic.</param>
		/// <returns>True if this mesh wrapper can generate a request for a given material component
		/// in the current format</returns>
		Boolean CanGenerateSemantic( MeshComponent usage, int index );

		/// <summary>
		/// Returns the number of primitives.  One for vertex/edge/line primitives.  Two for triangle primitives.
		/// More on top of that when there are wheels, etc.
		/// </summary>
		/// <returns>The number of primitives, or 0 if none can be determined.</returns>
		int GetPrimitiveCount();

		/// <summary>
		/// Determines if the mesh is planar or not, including making some distinction between
		/// symmetric meshes.
		/// </summary>
		/// <param name="plane">The plane to compute if the mesh is planar.</param>
		/// <returns>True if the mesh is planar, false otherwise.</returns>
		Boolean IsMeshPlanar( ref Plane plane );

		/// <summary>
		/// Gets the source channel of a given texture coordinate channel, usually this is not going to
		/// differ unless we are doing a planar mapping
		/// </summary>
		/// <param name="tcc">The texture coordinate channel to look up</param>
		/// <returns>The source channel for a given texture coordinate channel.</returns>
		Int32 GetTextureCoordinateSourceChannel( TextureCoordinateChannel tcc );

		/// <summary>
		/// Returns the number of texture coordinate channels that actually mean something on the
		/// current BaseTextureMesh currently are active.	Up to eight(8) are allowed right now.
		/// </summary>
		/// <returns>The number of texture coordinates currently active on the current mesh.</returns>
		Int32 GetNumberOfTextureCoordinateChannels();

		/// <summary>
		/// Gets the first mapping that maps to the current texture coordinate
		/// channel.
		/// </summary>
		/// <param name="channel">The direct mapping channel</param>
		/// <returns>The texture coordinate mapping</returns>
		TextureCoordinateMapping GetTextureCoordinateMapping( int channel );

		/// <summary>
		/// Gets the kind of uv method to generate for a given texture coordinate channel.
		/// </summary>
		/// <param name="textureCoordinateChannel">The texture coordinate channel to check</param>
		/// <returns>The kind of uv mapping method (if any) used.</returns>
		TextureCoordinateGenerationEnum GetTextureCoordinateGenerationEnum( TextureCoordinateChannel textureCoordinateChannel );

		/// <summary>
		/// Gets the kind of uv method (if any) to generate for a given texture coordinate channel.
		/// </summary>
		/// <param name="textureChannel">The texture channel to check</param>
		/// <returns>The kind of uv mapping method (if any) used.</returns>
		TextureCoordinateGenerationEnum GetTextureCoordinateGenerationEnum( Int32 textureChannel );

		/// <summary>
		/// Builds smoothed normals on the mesh.
		/// </summary>
		/// <param name="progressState">Progress state.</param>
		void BuildNormals( IProgressState progressState );

		/// <summary>
		/// Builds the normals and tangents on a mesh.  This requires texture coordinates.
		/// </summary>
		void BuildTangents();

		/// <summary>
		/// Builds faceted normals on the mesh based on a given creaseangle threshold.
		/// </summary>
		/// <param name="creaseangle">The crease angle threshold.</param>
		/// <param name="progressState">Progress state.</param>
		void BuildFacetedNormals( Single creaseangle, IProgressState progressState );

		/// <summary>
		/// Collapses the faceted vertices on the index buffer mesh in order to reduce the number
		/// of vertices to speed rendering and general editing as well as content creation.
		/// </summary>
		/// <param name="progressState">Progress state.</param>
		void CollapseFacetedVertices( IProgressState progressState );

		///<summary>
		/// Flips all the faces.
		/// </summary>
		void FlipAllFaces( IProgressState progressState );

		/// <summary>
		/// Flips all the faces and face normals but not the vertex normals.
		/// </summary>
		/// <param name="progressState">The progress state to update.</param>
		void FlipAllFacesAndNormals( IProgressState progressState );

		/// <summary>
		/// Builds the texture coordinates on a mesh.  Texture coordinates must exist at key positions
		/// in the mesh in order for normal maps to work correctly so this becomes very important.
		/// </summary>
		/// <param name="mapping">The mapping kind to build texture coordinates</param>
		/// <param name="progressState">Progress state.</param>
		/// <param name="removeExistingMapping">True to remove the existing mapping when building the
		/// new mapping. False to leave the existing mapping and just update the white area mask.</param>
		void BuildTextureCoordinates(TextureCoordinateMapping mapping, IProgressState progressState, bool removeExistingMapping);

		/// <summary>
		/// Gets the texture coordinates arranged to fit on a single 0-1 unit texture
		/// </summary>
		/// <param name="deviceContext">Used to get support capabilities, math abstractions, and creation factories to
		/// create additional resources.</param>
		/// <param name="progressState">Progress state.</param>
		void BuildAtlasCoordinates( IDeviceContext deviceContext, IProgressState progressState );

		/// <summary>
		/// Wrapper for wrapper constructor.
		/// </summary>
		/// <param name="changeHandleGuid">Set to true if the new handle needs a new GUID...typically this is false.</param>
		/// <param name="cloneMesh">If you want actual geometry instead of replicate loading behavior, set this to true.</param>
		/// <returns>A new mesh wrapper clone.</returns>
		IMeshWrapper Clone( bool changeHandleGuid, bool cloneMesh );
	}
}
