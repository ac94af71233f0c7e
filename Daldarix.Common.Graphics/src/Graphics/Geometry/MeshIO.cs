using Daldarix.Common.Interfaces.Draw;
using System;
using System.IO;

namespace Daldarix.Common.Graphics.Geometry
{
	/// <summary>
	/// This class defines methods for reading and writing meshes
	/// </summary>
	public static class MeshIO
	{
		#region Private Fields

		/// <summary>Must match the mesh writer's version at all times.</summary>
		private const int kAllChunkVersion = 0;

		/// <summary>
		/// This enumeration defines the mesh chunk IDs
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		enum ChunkIds
		{
			/// <summary>
			/// These ids are written to and read from files, so changing any value makes existing
			/// files unreadable. Mesh is the outer chunk and the rest are its children.
			/// </summary>
			Mesh								= 809782594,
			Vertices							= 809782595,
			Triangles							= 809782596,
			TriangleStrips						= 809782597,
			Lines								= 809782598,
			VertexNormals						= 809782599,
			VertexTangents						= 809782600,
			VertexColors						= 809782601,
			VertexTextureCoordinates			= 809782602,
			VertexOneSidedPrtCoefficients		= 809782603,
			VertexTwoSidedPrtCoefficients		= 809782604,
			VertexAtlas							= 809782605,
			VertexTwoSidedAoCoefficients		= 809782606,
			/// <summary>
			/// New chunk kinds need a fresh id. Readers skip ids they do not know, so adding one
			/// keeps older readers working.
			/// </summary>
			Points								= 809782607,
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Reads the mesh.
		/// </summary>
        /// <param name="filename">The filename.</param>
        public static IMesh ReadMesh(string filename)
		{
			// Open the file for reading
			using (Stream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Read the mesh
				return ReadMesh(stream);
			}
		}

		/// <summary>
		/// Reads the mesh.
		/// </summary>
        /// <param name="stream">The stream.</param>
        public static IMesh ReadMesh(Stream stream)
		{
			// Create a binary reader for the stream
			BinaryReader reader = new BinaryReader(stream);

			// We start with the mesh chunk
			if ((int)ChunkIds.Mesh != reader.ReadInt32())
				throw new ApplicationException("Unexpected mesh chunk ID");
			// Outer and child chunks share one version, so a single mismatch rejects the whole
			// file.
			ThrowExceptionIfChunkVersionMismatch(reader.ReadInt32());

			// The size of the mesh chunk
			int chunkSize = reader.ReadInt32();

			// The position where the mesh chunk ends. We read all child chunks till we reach this location
			long nextChunk = stream.Position + chunkSize;

			// Create the mesh
			Mesh mesh = new Mesh();

			// Read all the child chunks of the mesh chunk
			while (reader.BaseStream.Position < nextChunk)
			{
				// Read the chunk ID
				int chunkId = reader.ReadInt32();
				// Every child header is id, version, size, each a 32-bit int, the same layout
				// WriteChunk produces.
				ThrowExceptionIfChunkVersionMismatch(reader.ReadInt32());

				// Read the chunk size
				int childChunkSize = ReadCount(reader, 1);

				// The position where the chunk starts
				long chunkStart = reader.BaseStream.Position;
				// Chunks may come in any order, but each reader replaces the list it creates, so a
				// repeated chunk id keeps only the last one read.
				switch ((ChunkIds)chunkId)
				{
					// Read vertex data
					case ChunkIds.Vertices:
						ReadVertexChunkData(mesh, reader);
						break;

					// Read face data
					case ChunkIds.Triangles:
						ReadFaceChunkData(mesh, reader);
						break;

					// Read face strip data
					case ChunkIds.TriangleStrips:
						ReadFaceStripChunkData(mesh, reader);
						break;

					// Read lines data
					case ChunkIds.Lines:
						ReadLinesChunkData(mesh, reader);
						break;

					// Read points data
					case ChunkIds.Points:
						ReadPointsChunkData(mesh, reader);
						break;

					// Read vertex normal data
					case ChunkIds.VertexNormals:
						ReadNormalsChunkData(mesh, reader);
						break;

					// Read vertex tangent data
					case ChunkIds.VertexTangents:
						ReadTangentsChunkData(mesh, reader);
						break;

					// Read vertex colors data
					case ChunkIds.VertexColors:
						ReadColorsChunkData(mesh, reader);
						break;

					// Read texture coordinates data
					case ChunkIds.VertexTextureCoordinates:
						ReadTextureCoordinatesChunkData(mesh, reader);
						break;

					// Read the one-sided vertex PRT data
					case ChunkIds.VertexOneSidedPrtCoefficients:
						mesh.PrtData = ReadPrtChunkData(reader);
						break;
					
					// Read the two-sided vertex PRT data
					case ChunkIds.VertexTwoSidedPrtCoefficients:
						mesh.TwoSidedPrtData = ReadPrtChunkData(reader);
						break;
					
					// Read the atlas data 
					case ChunkIds.VertexAtlas:
						ReadAtlasChunkData(mesh, reader);
						break;
					
					// Read the two-sided vertex AO data
					case ChunkIds.VertexTwoSidedAoCoefficients:
						mesh.TwoSidedAOData = ReadAoChunkData(reader);
						break;
					
					// Unknown chunks are skipped by their declared size, so files holding newer
					// chunk kinds still load.
					default:
						// Unknown chunk. Skip it!
						Console.Out.WriteLine("Skipping chunk ID {0}",chunkId);
						// The check after the switch still applies here, so a stream that ends
						// early in a skipped chunk gives a length mismatch error.
						reader.ReadBytes(childChunkSize);
						break;
				}

				// Make sure the seek position is where the chunk ended
				if (reader.BaseStream.Position - chunkStart != childChunkSize)
					throw new ApplicationException("Unexpected chunk length mismatch");
			}
			// Return the mesh
			return mesh;
		}

		/// <summary>
		/// Writes the mesh.
		/// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="filename">The filename.</param>
        public static void WriteMesh(IMesh mesh, string filename)
		{
			// Open the file to write the mesh
			using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write))
			{
				// FileMode.Create truncates an existing file before writing.
				WriteMesh(mesh, stream);
			}
		}

		/// <summary>
		/// Writes the mesh.
		/// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="stream">The stream.</param>
        public static void WriteMesh(IMesh mesh, Stream stream)
		{
			// Crate a memory stream for the mesh chunk
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// Use a binary writer to help us out
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

				// Write the contents of the mesh chunk
				WriteMeshChunkData(mesh, binaryWriter);
				// The whole mesh is built in memory first, because the mesh chunk header needs its
				// total size before the body is written.
				WriteChunk(ChunkIds.Mesh, new BinaryWriter(stream), memoryStream);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Throws an exception if <paramref name="chunkVersion"/> is not equal to kAllChunkVersion.
		/// </summary>
		private static void ThrowExceptionIfChunkVersionMismatch(int chunkVersion)
		{
		    // An exact match is required; no other version is accepted, older or newer.
		    if (chunkVersion != kAllChunkVersion)
				throw new ApplicationException("Unexpected mesh/component chunk version.");
		}

		/// <summary>
		/// Reads an element count and checks that it is not negative and that the stream holds enough data for it.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="elementSize">The minimum number of bytes each element occupies.</param>
		private static int ReadCount(BinaryReader reader, int elementSize)
		{
			// Every count in the format is a signed 32-bit int written just before its elements.
			int count = reader.ReadInt32();
			// The long cast keeps count times size from overflowing. Example: 200,000,000 vertices
			// at 12 bytes needs 2.4 GB, which exceeds int but is compared correctly. This check is
			// skipped on streams that cannot seek.
			if (count < 0 ||
				(reader.BaseStream.CanSeek && (long)count * elementSize > reader.BaseStream.Length - reader.BaseStream.Position))
				throw new ApplicationException("Unexpected element count in mesh chunk.");
			// Passing the real element size rejects bogus counts before any large list is
			// allocated for them.
			return count;
		}

		/// <summary>
		/// Writes the mesh chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="meshChunkWriter">The writer.</param>
		private static void WriteMeshChunkData(IMesh mesh, BinaryWriter meshChunkWriter)
		{
			// Write all the supported data in the mesh

			if (mesh.HasVertices)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Vertices.Count * 3 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the vertex chunk
					WriteVertexChunkData(mesh, binaryWriter);
					// Each child chunk is built in its own memory stream, so its size is known for
					// its header.
					WriteChunk(ChunkIds.Vertices, meshChunkWriter, memoryStream);
				}
			}

			// The capacity is only a hint: a 4-byte count, then three 4-byte indices per face.
			if (mesh.HasFaces)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Faces.Count * 3 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the face chunk
					WriteFaceChunkData(mesh, binaryWriter);
					WriteChunk(ChunkIds.Triangles, meshChunkWriter, memoryStream);
				}
			}


			// One 4-byte index per strip entry.
			if (mesh.HasFacesStrip)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.FacesStrip.Count * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the face chunk
					WriteFaceStripChunkData(mesh, binaryWriter);
					WriteChunk(ChunkIds.TriangleStrips, meshChunkWriter, memoryStream);
				}
			}
				
			// Two 4-byte indices per line.
			if (mesh.HasLines)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Lines.Count * 2 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the lines chunk
					WriteLinesChunkData(mesh, binaryWriter);
					WriteChunk(ChunkIds.Lines, meshChunkWriter, memoryStream);
				}
			}

			// One 4-byte index per point.
			if (mesh.HasPoints)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Points.Count * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the points chunk
					WritePointsChunkData(mesh, binaryWriter);
					// Child chunks are written in the order of these blocks; the reader accepts
					// any order.
					WriteChunk(ChunkIds.Points, meshChunkWriter, memoryStream);
				}
			}

			// Write normals to file
			if (mesh.HasNormals)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Normals.Count * 3 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the normals chunk
					WriteNormalsChunkData(mesh, binaryWriter);
					// Normals are written with their own count, which may differ from the vertex
					// count.
					WriteChunk(ChunkIds.VertexNormals, meshChunkWriter, memoryStream);
				}
			}

			// Write tangents to file
			if (mesh.HasTangents)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Tangents.Count * 3 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the tangents chunk
					WriteTangentsChunkData(mesh, binaryWriter);
					// Tangents, like normals, carry their own count.
					WriteChunk(ChunkIds.VertexTangents, meshChunkWriter, memoryStream);
				}
			}

			// Write atlas to file
			if (mesh.HasAtlas)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Atlas.Count * 2 * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the atlas chunk
					WriteAtlasChunkData(mesh, binaryWriter);
					// Two 4-byte floats per atlas entry.
					WriteChunk(ChunkIds.VertexAtlas, meshChunkWriter, memoryStream);
				}
			}
			
			// Write colors to file
			if (mesh.HasColors)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream(16 + mesh.Colors.Count * 4))
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the colors chunk
					WriteColorsChunkData(mesh, binaryWriter);
					// Four bytes per colour, one each for R, G, B and A.
					WriteChunk(ChunkIds.VertexColors, meshChunkWriter, memoryStream);
				}
			}
			// Write texture coordinates to file
			if (mesh.HasAnyTextureCoordinates)
			{
				// Create a memory stream for the chunk
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the texture coordinates chunk
					WriteTextureCoordinatesChunkData(mesh, binaryWriter);
					// The size is not known in advance because each channel carries its own count.
					WriteChunk(ChunkIds.VertexTextureCoordinates, meshChunkWriter, memoryStream);
				}
			}

			// Write PRT data to file
			if (mesh.HasPrtCoeffs)
			{
				// Crate a memory stream for the PRT data chunk
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the PRT data chunk
					WritePrtChunkData(mesh.PrtData, binaryWriter);
					// The one-sided and two-sided PRT chunks share one layout and differ only by
					// chunk id.
					WriteChunk(ChunkIds.VertexOneSidedPrtCoefficients, meshChunkWriter, memoryStream);
				}
			}

			// Write the two-sided vertex PRT data
			if (mesh.HasTwoSidedPrtCoeffs)
			{
				// Crate a memory stream for the PRT data chunk
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the PRT data chunk
					WritePrtChunkData(mesh.TwoSidedPrtData, binaryWriter);
					// Written with the same layout as the one-sided PRT chunk above.
					WriteChunk(ChunkIds.VertexTwoSidedPrtCoefficients, meshChunkWriter, memoryStream);
				}
			}

			// Write the two-sided vertex AO data
			if (mesh.HasTwoSidedAOCoeffs)
			{
				// Crate a memory stream for the AO data chunk
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// Use a binary writer to help us out
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

					// Write the contents of the AO data chunk
					WriteAoChunkData(mesh.TwoSidedAOData, binaryWriter);
					// The AO layout matches PRT without the base environment coefficients.
					WriteChunk(ChunkIds.VertexTwoSidedAoCoefficients, meshChunkWriter, memoryStream);
				}
			}
		}

		/// <summary>
		/// Writes a chunk.
		/// </summary>
		/// <param name="chunkId">The chunk ID.</param>
		/// <param name="chunkWriter">The writer.</param>
		/// <param name="memoryStream">The memory stream.</param>
		private static void WriteChunk(ChunkIds chunkId, BinaryWriter chunkWriter, MemoryStream memoryStream)
		{
			// Write the chunk id
			chunkWriter.Write((int)chunkId);

			// Write the version ID
			chunkWriter.Write((int)kAllChunkVersion);
			
			// Write the chunk length
			chunkWriter.Write((int)memoryStream.Position);

			// Write the chunk contents
			chunkWriter.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Position);
		}

		/// <summary>
		/// Reads the vertex chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadVertexChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of vertex in the chunk
			int vertexCount = ReadCount(reader, 12);

			// create a list with the correct numebr of vertices
			mesh.CreateVertexList(vertexCount);
			// Read all the vertices
			for (int i = 0; i < vertexCount; ++i)
			{
				// Read a single vertex
				Daldarix.Common.Base.Types.Float3 vertex = new Daldarix.Common.Base.Types.Float3();
				// Each vertex takes 12 bytes, three little-endian floats in x, y, z order,
				// matching the element size passed to ReadCount.
				vertex.x = reader.ReadSingle();
				vertex.y = reader.ReadSingle();
				vertex.z = reader.ReadSingle();

				// Add the vertex to mesh
				mesh.AddVertex(vertex, true);
			}
		}

		/// <summary>
		/// Writes the vertex chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteVertexChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of vertices
			chunkWriter.Write((int)mesh.Vertices.Count);
			// Write each vertex
			foreach (Daldarix.Common.Base.Types.Float3 vertex in mesh.Vertices)
			{
				// Vertices are written x, y, z to match the read order.
				chunkWriter.Write(vertex.x);
				chunkWriter.Write(vertex.y);
				chunkWriter.Write(vertex.z);
			}
		}

		/// <summary>
		/// Reads the face chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadFaceChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of faces in the chunk
			int faceCount = ReadCount(reader, 12);
			
			// Replaces any existing face list, with its capacity presized from the count.
			mesh.CreateFacesList(faceCount);
			// Read all the faces
			for (int i = 0; i < faceCount; ++i)
			{
				// Read a single faces
				Daldarix.Common.Base.Types.Int3 face = new Daldarix.Common.Base.Types.Int3();
				// Read the indices of the vertces that make up the face
				face.x = reader.ReadInt32();
				// Three 4-byte indices per face, 12 bytes in all, matching the element size given
				// to ReadCount.
				face.y = reader.ReadInt32();
				// Indices are stored as written and are not checked against the vertex count.
				face.z = reader.ReadInt32();
				// Faces is assumed to exist after CreateFacesList.
				mesh.Faces.Add(face);
			}
		}

		/// <summary>
		/// Writes the face chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteFaceChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of faces
			chunkWriter.Write((int)mesh.Faces.Count);

			// Write each face
			foreach (Daldarix.Common.Base.Types.Int3 face in mesh.Faces)
			{
				// Write the indices of the vertices that make up the face
				chunkWriter.Write(face.x);
				// Written x, y, z to match ReadFaceChunkData.
				chunkWriter.Write(face.y);
				// Indices are written exactly as stored.
				chunkWriter.Write(face.z);
			}
		}

		/// <summary>
		/// Reads the face strip chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadFaceStripChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of faces in the chunk
			int faceCount = ReadCount(reader, 4);

			// Strips are stored as one flat index list with no per-strip separator.
			mesh.CreateFacesStripList(faceCount);
			// Read all the faces
			for (int i = 0; i < faceCount; ++i)
			{
				// Read a single faces
				int face = reader.ReadInt32();
				// Each entry takes 4 bytes.
				mesh.FacesStrip.Add(face);
			}
		}

		/// <summary>
		/// Writes the face strip chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteFaceStripChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of faces
			chunkWriter.Write((int)mesh.FacesStrip.Count);

			// Write each face
			foreach (int face in mesh.FacesStrip)
			{
				// Write the indices of the vertices that make up the face
				chunkWriter.Write(face);
			}
		}

		/// <summary>
		/// Reads the lines chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadLinesChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of lines in the chunk
			int lineCount = ReadCount(reader, 8);

			// Two 4-byte indices per line, 8 bytes in all.
			mesh.CreateLineList(lineCount);
			// Read all the lines
			for (int i = 0; i < lineCount; ++i)
			{
				// Read a single line
				Daldarix.Common.Base.Types.Int2 line = new Daldarix.Common.Base.Types.Int2();
				// Read the indices of the vertces that make up the line
				line.x = reader.ReadInt32();
				// Line ends are read in x, y order.
				line.y = reader.ReadInt32();
				// Line indices are not checked against the vertex count.
				mesh.Lines.Add(line);
			}
		}
		
		/// <summary>
		/// Reads the points chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadPointsChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of points in the chunk
			int lineCount = ReadCount(reader, 4);

			// Points are single 4-byte vertex indices.
			mesh.CreatePointList(lineCount);
			// Read all the points
			for (int i = 0; i < lineCount; ++i)
			{
				// Read a single vertex
				int point = reader.ReadInt32();
				// Point indices are not checked against the vertex count.
				mesh.Points.Add(point);
			}
		}

		/// <summary>
		/// Writes the lines chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteLinesChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of lines
			chunkWriter.Write((int)mesh.Lines.Count);

			// Write each line
			foreach (Daldarix.Common.Base.Types.Int2 line in mesh.Lines)
			{
				// Write the indices of the vertices that make up the line
				chunkWriter.Write(line.x);
				// Written x, y to match ReadLinesChunkData.
				chunkWriter.Write(line.y);
			}
		}
		
		/// <summary>
		/// Writes the points chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WritePointsChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of points
			chunkWriter.Write((int)mesh.Points.Count);

			// Write each point
			foreach (int point in mesh.Points)
			{
				// Write the index of the vertex that makes up the point
				chunkWriter.Write(point);
			}
		}

		/// <summary>
		/// Reads the normals chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadNormalsChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of normals in the chunk
			int normalsCount = ReadCount(reader, 12);

			// create a list with the correct numebr of vertices
			mesh.CreateNormalList(normalsCount);
			// Read all the vertices
			for (int i = 0; i < normalsCount; ++i)
			{
				// Read a single vertex
				Daldarix.Common.Base.Types.Float3 normal = new Daldarix.Common.Base.Types.Float3();
				// Same 12-byte layout as vertices.
				normal.x = reader.ReadSingle();
				// The y component follows x.
				normal.y = reader.ReadSingle();
				// The z component comes last.
				normal.z = reader.ReadSingle();

				// Add the normal to mesh.
				mesh.Normals.Add(normal);
			}
		}

		/// <summary>
		/// Writes the normals chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteNormalsChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of normals
			chunkWriter.Write((int)mesh.Normals.Count);
			// Write each normals
			foreach (Daldarix.Common.Base.Types.Float3 normal in mesh.Normals)
			{
				// Written x, y, z to match the read order.
				chunkWriter.Write(normal.x);
				// The y component follows x.
				chunkWriter.Write(normal.y);
				// The z component comes last.
				chunkWriter.Write(normal.z);
			}
		}

		/// <summary>
		/// Reads the tangent chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadTangentsChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of tangents in the chunk
			int tangentCount = ReadCount(reader, 12);

			// create a list with the correct numebr of vertices
			mesh.CreateTangentList(tangentCount);
			// Read all the tangent
			for (int i = 0; i < tangentCount; ++i)
			{
				// Read a single vertex
				Daldarix.Common.Base.Types.Float3 tangent = new Daldarix.Common.Base.Types.Float3();
				// Same 12-byte layout as normals.
				tangent.x = reader.ReadSingle();
				// The y component follows x.
				tangent.y = reader.ReadSingle();
				// The z component comes last.
				tangent.z = reader.ReadSingle();

				// Add the tangent to mesh.
				mesh.Tangents.Add(tangent);
			}
		}

		/// <summary>
		/// Writes the Tangent chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteTangentsChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of tangents
			chunkWriter.Write((int)mesh.Tangents.Count);
			// Write each tangents
			foreach (Daldarix.Common.Base.Types.Float3 tangent in mesh.Tangents)
			{
				// Written x, y, z to match the read order.
				chunkWriter.Write(tangent.x);
				// The y component follows x.
				chunkWriter.Write(tangent.y);
				// The z component comes last.
				chunkWriter.Write(tangent.z);
			}
		}

		/// <summary>
		/// Reads the atlas chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadAtlasChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of atlas vertices in the chunk
			int atlasCount = ReadCount(reader, 8);

			// create a list with the correct numebr of vertices
			mesh.CreateAtlasList(atlasCount);
			// Read all the atlas
			for (int i = 0; i < atlasCount; ++i)
			{
				// Read a single vertex
				Daldarix.Common.Base.Types.Float2 atlasVertices = new Daldarix.Common.Base.Types.Float2();
				// Each atlas entry is two floats, 8 bytes.
				atlasVertices.x = reader.ReadSingle();
				// The y value follows x.
				atlasVertices.y = reader.ReadSingle();

				// Add the atlas to mesh.
				mesh.AddAtlas(atlasVertices);
			}
		}

		/// <summary>
		/// Writes the Atlas chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteAtlasChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of atlas 
			chunkWriter.Write((int)mesh.Atlas.Count);
			// Write each atlas vertex
			foreach (Daldarix.Common.Base.Types.Float2 atlasVertices in mesh.Atlas)
			{
				// Written x, y to match ReadAtlasChunkData.
				chunkWriter.Write(atlasVertices.x);
				// The y value follows x.
				chunkWriter.Write(atlasVertices.y);
			}
		}

		/// <summary>
		/// Reads the colors chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadColorsChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number of colors in the chunk
			int colorCount = ReadCount(reader, 4);

			// create the color list
			mesh.CreateColorList();
			// Read all the colors
			for (int i = 0; i < colorCount; ++i)
			{
				// Read a single color
				Daldarix.Common.Base.Types.Color4 color = new Daldarix.Common.Base.Types.Color4();
				// Channel byte order is R, G, B, A, and must match WriteColorsChunkData.
				color.R = reader.ReadByte();
				// G comes second.
				color.G = reader.ReadByte();
				// B comes third.
				color.B = reader.ReadByte();
				// A comes last.
				color.A = reader.ReadByte();
				// Unlike other lists, the colour list is not presized from the count.
				mesh.Colors.Add(color);
			}
		}

		/// <summary>
		/// Writes the Vertex Colors chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteColorsChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of Colors
			chunkWriter.Write((int)mesh.Colors.Count);
			// Write each Color
			foreach (Daldarix.Common.Base.Types.Color4 color in mesh.Colors)
			{
				// Each channel is written as one byte in R, G, B, A order; the reader relies on
				// single-byte components.
				chunkWriter.Write(color.R);
				// G comes second.
				chunkWriter.Write(color.G);
				// B comes third.
				chunkWriter.Write(color.B);
				// A comes last.
				chunkWriter.Write(color.A);
			}
		}

		/// <summary>
		/// Reads the texture coordinates chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="reader">The reader.</param>
		private static void ReadTextureCoordinatesChunkData(IMesh mesh, BinaryReader reader)
		{
			// First we read the number texture coordinate channels stored in the chunk
			int textureChannels = ReadCount(reader, 4);

			// Read all the channels
			for( int i = 0; i < textureChannels; i++ )
			{
				// For now we just add a 2-component texture coordinate channel
				mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
				// GetChannel(i) assumes the mesh had no channels before this chunk; otherwise
				// index i would point at an older channel, not the one just created.
				Daldarix.Common.Interfaces.Draw.IMeshTextureCoordinateChannel channel = mesh.TextureCoordinates.GetChannel(i);

				// Read the number of texture coordinates describing the texture channel
				int textureCoordinateCount = ReadCount(reader, 8);
				// Presizes the list; every coordinate is two floats, 8 bytes.
				channel.Tex2.Capacity = textureCoordinateCount;

				// Read all the texture coordinates of the channel
				for( int j = 0; j < textureCoordinateCount; ++j )
				{
					// Read a single texture coordinate
					Daldarix.Common.Base.Types.Float2 textureCoordinate = new Daldarix.Common.Base.Types.Float2();
					// Each coordinate is read as x then y.
					textureCoordinate.x = reader.ReadSingle( );
					textureCoordinate.y = reader.ReadSingle( );
					// The mesh holds only 2-component channels after reading, since every channel
					// is created with 2 components.
					channel.Tex2.Add( textureCoordinate );
				}
			}
		}

		/// <summary>
		/// Writes the Vertex texture coordinates chunk data.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteTextureCoordinatesChunkData(IMesh mesh, BinaryWriter chunkWriter)
		{
			// First we write the number of channels
			chunkWriter.Write( (int)mesh.TextureCoordinates.NumberOfChannels );
		
			// Write each channel
			for( int i = 0; i < mesh.TextureCoordinates.NumberOfChannels; ++i )
			{
				// Channels are written in index order, and the reader recreates them in the same
				// order.
				Daldarix.Common.Interfaces.Draw.IMeshTextureCoordinateChannel channel = mesh.TextureCoordinates.GetChannel(i);

				// We currently only support 2-component texture coordinates
				if( channel.NumberOfComponents != 2 )
				{
					// The format has no field for the component count, so only 2-component
					// channels can be written.
					throw new System.NotImplementedException( "Only meshes with 2D texture coordinates are supported for writing." );
				}

				// Write the number of texture coordinates in the channel
				chunkWriter.Write( channel.Tex2.Count );

				// Write each texture coordinate
				foreach (Daldarix.Common.Base.Types.Float2 texCoord in channel.Tex2)
				{
					chunkWriter.Write( texCoord.x );
					chunkWriter.Write( texCoord.y );
				}
			}
		}

		/// <summary>
		/// Reads the PRT chunk data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		private static Daldarix.Common.Interfaces.Draw.PRTData ReadPrtChunkData(BinaryReader reader)
		{
			// Layout: bias, scale, flag, base count, byte count, then the base coefficients and
			// the compressed bytes. Both counts come before both arrays.
			Daldarix.Common.Interfaces.Draw.PRTData prtData = new Daldarix.Common.Interfaces.Draw.PRTData();

			// Read the bias and scale
			prtData.PrtCoeffBias = reader.ReadSingle();
			// Scale directly follows bias; the order must match WritePrtChunkData.
			prtData.PrtCoeffScale = reader.ReadSingle();

			// Read the boolean flag indicating if the PRT coefficients for this vertex have been modified by a smoothing algorithm or not
			prtData.BeenSmoothed = reader.ReadBoolean();

			// The number components of the base radiance coefficients
			int numBaseEnvCoeffComponents = ReadCount(reader, 12);
			
			// The number of compressed bytes that encode the self shadowing coefficients
			int numCompressedCoeffs = ReadCount(reader, 1);

			// Create storage for the base environment coefficients
			prtData.BaseEnvironmentCoeffs = new Daldarix.Common.Base.Types.Float3[numBaseEnvCoeffComponents];
			// Each base coefficient is three floats, 12 bytes.
			for( int i = 0; i < numBaseEnvCoeffComponents; ++i )
			{
				// The array elements are value types, so components are assigned in place.
				prtData.BaseEnvironmentCoeffs[i].x = reader.ReadSingle( );
				// The y component follows x.
				prtData.BaseEnvironmentCoeffs[i].y = reader.ReadSingle( );
				// The z component comes last.
				prtData.BaseEnvironmentCoeffs[i].z = reader.ReadSingle( );
			}

			// Create a list with storage for enough compressed coefficient bytes
			prtData.CompressedSelfShadowCoeffs = new System.Collections.Generic.List<byte>(numCompressedCoeffs);

			// Read all the compressed bytes
			for( int i = 0; i < numCompressedCoeffs; ++i )
			{
				// Each compressed coefficient is one byte.
				prtData.CompressedSelfShadowCoeffs.Add( reader.ReadByte( ) );
			}

			// Return the data
			return prtData;
		}

		/// <summary>
		/// Writes the Vertex Prt Coeffs chunk data.
		/// </summary>
		/// <param name="prtData">The prt data.</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WritePrtChunkData(Daldarix.Common.Interfaces.Draw.PRTData prtData, BinaryWriter chunkWriter)
		{
			// Write the bias and scale
			chunkWriter.Write( prtData.PrtCoeffBias );
			// Scale follows bias, matching the read order.
			chunkWriter.Write( prtData.PrtCoeffScale );

			// Write the boolean
			chunkWriter.Write( prtData.BeenSmoothed );
			
			// Write the number base env coefficient
			chunkWriter.Write( prtData.BaseEnvironmentCoeffs.Length );

			// Write the number of compressed bytes
			chunkWriter.Write( prtData.CompressedSelfShadowCoeffs.Count );

			// Write each base environment coefficient
			foreach (Daldarix.Common.Base.Types.Float3 baseCoeffs in prtData.BaseEnvironmentCoeffs)
			{
				// Coefficients are written x, y, z.
				chunkWriter.Write( baseCoeffs.x );
				// The y component follows x.
				chunkWriter.Write( baseCoeffs.y );
				// The z component comes last.
				chunkWriter.Write( baseCoeffs.z );
			}

			// Write all the compressed bytes
			foreach (byte byteValue in prtData.CompressedSelfShadowCoeffs)
			{
				// Bytes are written in list order, one byte each.
				chunkWriter.Write( byteValue );
			}
		}

		/// <summary>
		/// Reads the AO chunk data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		private static Daldarix.Common.Interfaces.Draw.AOMeshData ReadAoChunkData(BinaryReader reader)
		{
			// Layout: bias, scale, flag, byte count, then the compressed bytes.
			Daldarix.Common.Interfaces.Draw.AOMeshData aoData = new Daldarix.Common.Interfaces.Draw.AOMeshData();

			// Read the bias and scale
			aoData.AoCoeffBias = reader.ReadSingle();
			// Scale directly follows bias.
			aoData.AoCoeffScale = reader.ReadSingle();

			// Read the boolean flag indicating if the AO coefficients for this vertex have been modified by a smoothing algorithm or not
			aoData.BeenSmoothed = reader.ReadBoolean();

			// The number of compressed bytes that encode the AO coefficients
			int numCompressedCoeffs = ReadCount(reader, 1);

			// Create a list with storage for enough compressed coefficient bytes
			aoData.CompressedAOCoeffs = new System.Collections.Generic.List<byte>( numCompressedCoeffs );

			// Read all the compressed bytes
			for( int i = 0; i < numCompressedCoeffs; ++i )
			{
				// Each compressed coefficient is one byte.
				aoData.CompressedAOCoeffs.Add( reader.ReadByte( ) );
			}

			// Return the data
			return aoData;
		}

		/// <summary>
		/// Writes the Vertex AO chunk data.
		/// </summary>
		/// <param name="aoData">AO Data</param>
		/// <param name="chunkWriter">The writer.</param>
		private static void WriteAoChunkData(Daldarix.Common.Interfaces.Draw.AOMeshData aoData, BinaryWriter chunkWriter)
		{
			// Write the bias and scale
			chunkWriter.Write( aoData.AoCoeffBias );
			// Scale follows bias, matching ReadAoChunkData.
			chunkWriter.Write( aoData.AoCoeffScale );

			// Write the boolean
			chunkWriter.Write( aoData.BeenSmoothed );
						
			// Write the number of compressed bytes
			chunkWriter.Write( aoData.CompressedAOCoeffs.Count );

			// Write all the compressed bytes
			foreach (byte byteValue in aoData.CompressedAOCoeffs)
			{
				// Bytes are written in list order, one byte each.
				chunkWriter.Write( byteValue );
			}
		}

		#endregion
	}
}
