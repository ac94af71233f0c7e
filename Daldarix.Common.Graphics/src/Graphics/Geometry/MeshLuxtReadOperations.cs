/*
 * Reads meshes stored in the binary "luxT" layout from a file or a stream. A four-byte tag and a
 * fixed header, holding vertex and triangle counts and a bounding box, are followed by chunks.
 * Each chunk starts with a type and a byte length. Each handled type fills one part of the mesh:
 * positions, faces, normals, UV channels with optional tangents, PRT coefficients, or triangle
 * strips carried in a comment chunk. An unhandled type, or a stream that ends inside a chunk, logs
 * an error and yields null. GetListCapacity limits list preallocation to what the remaining bytes
 * could hold.
 */
using System;
using System.IO;
using System.Reflection;

using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
	public static class MeshLuxtReadOperations
	{
		/// <summary>
		/// File chunk ids are the implicit values of this enum in declaration order: Vertices is 1,
		/// Triangles 2, Comment 9 and VertexPRTCoeffs 10. Reordering or inserting members changes
		/// which file values are recognized.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private enum luxTComponents
		{
			None,
			Vertices,
			Triangles,
			VertexNormals,
			VertexUVTexture,
			VertexMotion,
			VertexColors,
			TriangleMaterials,
			MaterialNames,
			Comment,
			VertexPRTCoeffs
		}

		/// <summary>
		/// These are subtypes found in the first Int32 of a Comment chunk. The reader tests only
		/// for TriangleStrips, using the literal 2.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private enum luxTCommentComponents
		{
			VertexPRTCoeffs = 0x1,
			TriangleStrips  = 0x2
		}

		/// <summary>
		/// This equals the four tag bytes read as a little-endian Int32, the way BitConverter reads
		/// them on a little-endian machine.
		/// </summary>
		private const int kLuxtMeshChunkId = 0x5478756C; // "luxT"

		public static bool IsLuxtMeshChunk(int chunkId)
		{
			return chunkId == kLuxtMeshChunkId;
		}

		public static bool IsLuxtMeshStream(Stream s)
		{
			// Make sure the stream is of sufficient size.
			if (s.Length < 4)
				return false;

			// The stream must be seekable. Position is reset to 0 after the peek, so a following
			// read starts at the tag.
			s.Position = 0;
			byte[] chunkId = new byte[4];
			s.Read(chunkId, 0, 4);
			s.Position = 0;

			return IsLuxtMeshChunk(BitConverter.ToInt32(chunkId, 0));
		}

		/// <summary>
		/// The file is opened read-only and shared for reading. It is closed once the mesh has been
		/// read or the read has failed.
		/// </summary>
		public static IMesh ReadMeshLuxT(string filename)
		{
			using (Stream inputStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				return ReadMeshLuxT(inputStream);
		}

		public static IMesh ReadMeshLuxT(Stream inputStream)
		{
			// The BinaryReader is not disposed here, so closing the stream is left to the caller.
			return MeshLuxtReadOperations.ReadLuxtMesh(new BinaryReader(inputStream));
		}

		private static IMesh ReadLuxtMesh(BinaryReader br)
		{
			byte[] formatCode = new byte[4];
			br.Read(formatCode, 0, 4);

			// A wrong tag returns null without logging, unlike the chunk errors below.
			if (System.Text.Encoding.ASCII.GetString(formatCode) != "luxT")
				return null;

			// Skip format version
			br.BaseStream.Seek(8, SeekOrigin.Begin);

			int numVertices = br.ReadInt32();
			int numTriangles = br.ReadInt32();

			AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
			aabb.min.X = br.ReadSingle();
			aabb.min.Y = br.ReadSingle();
			aabb.min.Z = br.ReadSingle();
			aabb.max.X = br.ReadSingle();
			aabb.max.Y = br.ReadSingle();
			aabb.max.Z = br.ReadSingle();

			IMesh mesh = new Mesh();

			try
			{
				// Read chunks
				while (br.BaseStream.Position < br.BaseStream.Length)
				{
					var chunkType = br.ReadInt32();
					var chunkLength = br.ReadInt32();

					// Triangles, Vertices, VertexNormals and VertexPRTCoeffs consume their bodies
					// using the header counts, not chunkLength. Only the skip paths and the UV and
					// strip arithmetic use the length.
					switch ((luxTComponents)chunkType)
					{
						case luxTComponents.Triangles:
							{
								// Each triangle is three Int32 indices, or 12 bytes.
								mesh.CreateFacesList(GetListCapacity(br, numTriangles, 12));

								for (int i = 0; i < numTriangles; i++)
								{
									Int3 check;
									check.x = br.ReadInt32();
									check.y = br.ReadInt32();
									check.z = br.ReadInt32();
									mesh.AddTriangle(check);
								}
							}
							break;
						case luxTComponents.Vertices:
							{
								// Each vertex is three floats, or 12 bytes. Normals and tangents
								// use the same size.
								mesh.CreateVertexList(GetListCapacity(br, numVertices, 12));
								for (int i = 0; i < numVertices; i++)
								{
									float x;
									float y;
									float z;

									x = br.ReadSingle();
									y = br.ReadSingle();
									z = br.ReadSingle();

									mesh.AddVertex(new Float3(x, y, z), true);
								}
							}
							break;
						case luxTComponents.VertexNormals:
							{
								mesh.CreateNormalList(GetListCapacity(br, numVertices, 12));

								for (int i = 0; i < numVertices; i++)
								{
									float x;
									float y;
									float z;

									x = br.ReadSingle();
									y = br.ReadSingle();
									z = br.ReadSingle();

									mesh.AddNormal(new Float3(x, y, z));
								}
							}
							break;
						case luxTComponents.VertexUVTexture:
							{
								// With no vertices the body is skipped by its length. This also
								// keeps the division below from dividing by zero.
								if (numVertices <= 0)
								{
									br.BaseStream.Seek(chunkLength, SeekOrigin.Current);
									break;
								}

								// This gives the number of floats per vertex. 4L makes the product
								// a long, so a large vertex count cannot overflow int. Example:
								// 100 vertices and a 2800-byte chunk give 7 floats.
								var numChannels = (int)(chunkLength / (4L * numVertices));

								bool hasTangents = false;
								// An odd count of at least 3 means three tangent floats follow the
								// UV pairs. For 7, that leaves 4 floats, or 2 UV channels. An even
								// count is all UV pairs. A count of 1 creates no channel and reads
								// nothing.
								if ((numChannels % 2 == 1) && numChannels >= 3)
								{
									hasTangents = true;
									numChannels -= 3;
								}

								var numUVChannels = (int)(numChannels / 2);

								for (int k = 0; k < numUVChannels; k++)
									mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

								if (hasTangents)
									mesh.CreateTangentList(GetListCapacity(br, numVertices, 12));

								// The data is interleaved per vertex: every UV pair for that
								// vertex, then its tangent if present.
								for (int i = 0; i < numVertices; i++)
								{
									for (int j = 0; j < numUVChannels; j++)
									{
										float x = br.ReadSingle();
										float y = br.ReadSingle();

										mesh.TextureCoordinates.AddTextureCoordinate(j, new Float2(x, y));
									}

									if (hasTangents)
									{
										float x = br.ReadSingle();
										float y = br.ReadSingle();
										float z = br.ReadSingle();

										mesh.AddTangent(new Float3(x, y, z));
									}
								}
							}
							break;

						case luxTComponents.VertexPRTCoeffs:
							{
								// A leading boolean picks the layout. Both layouts hold a scale
								// float and a bias float, then bytes per vertex, then floats per
								// vertex. Two-sided uses 18 per vertex (9 front, 9 back), so the
								// body is 9 + 90n bytes. Single-sided uses 9 per vertex, so the
								// body is 9 + 45n bytes.
								if (br.ReadBoolean())
								{
									// The list is sized from the vertices already loaded, not from
									// the header count, while the loops below use the header
									// count.
									mesh.CreateTwoSidedCompressedPRTCoeffList(mesh.Vertices.Count);

									mesh.TwoSidedPrtData.PrtCoeffScale = br.ReadSingle();
									mesh.TwoSidedPrtData.PrtCoeffBias = br.ReadSingle();

									for (int i = 0; i < numVertices; i++)
									{
										// Front facing coefficients
										byte c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);

										// Back facing coefficients
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddTwoSidedCompressedPRTCoeff(c);
									}

									mesh.CreateTwoSidedPRTCoeffList(mesh.Vertices.Count);
									for (int i = 0; i < numVertices; i++)
									{
										float c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddTwoSidedPRTCoeff(c);
									}
								}
								else
								{
									mesh.CreateCompressedPRTCoeffList(mesh.Vertices.Count);

									mesh.PrtData.PrtCoeffScale = br.ReadSingle();
									mesh.PrtData.PrtCoeffBias = br.ReadSingle();

									for (int i = 0; i < numVertices; i++)
									{
										byte c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
										c = br.ReadByte();
										mesh.AddCompressedPRTCoeff(c);
									}

									mesh.CreatePRTCoeffList(mesh.Vertices.Count);
									for (int i = 0; i < numVertices; i++)
									{
										float c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
										c = br.ReadSingle();
										mesh.AddPRTCoeff(c);
									}
								}
							}
							break;
						case luxTComponents.Comment:
							{
                                // A comment chunk too short to hold its Int32 subtype is skipped
                                // whole.
                                if (chunkLength < 4)
                                {
                                    br.BaseStream.Seek(chunkLength, SeekOrigin.Current);
                                }
                                else
                                {                                    
                                    if (br.ReadInt32() == 2)
                                    {
                                        // The strip body is the subtype followed by chunkLength/4
                                        // - 1 Int32 entries. For example, a 20-byte chunk holds 4
                                        // entries. The capacity passed is one more than the number
                                        // of entries read.
                                        mesh.CreateFacesStripList(GetListCapacity(br, chunkLength / 4, 4));

                                        for (int k = 0; k < chunkLength / 4 - 1; k++)
                                            mesh.AddFacesStrip(br.ReadInt32());
                                    }
                                    else
                                    {
                                        // The subtype has already been read, so only the remaining
                                        // chunkLength - 4 bytes are skipped.
                                        br.BaseStream.Seek(chunkLength - 4, SeekOrigin.Current);
                                    }
                                }
							}
							break;
						// Some types have no case here: None, VertexMotion, VertexColors,
						// TriangleMaterials, MaterialNames and any out-of-range value. These abort
						// the whole load instead of being skipped by their length.
						default:
							ConsoleOutput.Error("LuxT load: Aborting!: File chunk tag is not a valid enum :" + chunkType.ToString());
							return null;
					}
				}
			}
			catch (EndOfStreamException)
			{
				// BinaryReader throws this when a read passes the end of the stream. The partly
				// built mesh is discarded.
				ConsoleOutput.Error("LuxT load: Aborting!: File ended before chunk data was complete");
				return null;
			}
			return mesh;
		}

		private static int GetListCapacity(BinaryReader br, int count, int elementSize)
		{
			// Result is the smaller of the declared count and the number of whole elements left in
			// the stream, and never negative. Example: 1,000,000 declared triangles with 1200
			// bytes left and elementSize 12 gives 100.
			long remaining = Math.Max(0L, br.BaseStream.Length - br.BaseStream.Position);
			return (int)Math.Max(0L, Math.Min((long)count, remaining / elementSize));
		}
	}
}
