/*
 * Keeps a static, process-wide ledger of texture, swap-chain and mesh allocations and estimates
 * their video-memory size. Callers report each resource through the Add and Remove methods. These
 * build a value record from the resource's description or the mesh counts, then either append it
 * to a shared list or drop the first record with equal fields, and raise AllocationUpdated after
 * each change. The summary properties filter the lists by allocation type and sum GetVRAMSizeOf
 * afresh on every read. A removal finds its record only when rebuilt from the same name and an
 * unchanged description.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Draw;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Daldarix.Common.Base.Diagnostics;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using Format = Daldarix.Common.Interfaces.Draw.Format;
using Resource = SharpDX.Direct3D11.Resource;

namespace Daldarix.LorbeTra.Drawing.Low
{
	public class VramTracker
	{
		[Obfuscation(Exclude = true)]
		public enum TextureAllocationType
		{
			RenderTarget,
			DepthTarget,
			Texture,
			Swapchain
		};

		/// <summary>
		/// Value record of one mesh; NumIndices receives the count passed as faceCount and is sized
		/// at two bytes per entry.
		/// </summary>
		public struct MeshAllocation
		{
			public int NumVerts;
			public int NumIndices;
			public int VertDataSize;
			public string Identifier;
		}

		/// <summary>
		/// Value record of one texture or swap chain; RemoveTexAlloc requires all eight fields to
		/// match before it drops a record.
		/// </summary>
		public struct TextureAllocation
		{
			public TextureAllocationType AllocationType;
			public Int2 Resolution;
			public bool Cube;
			public bool MipMapped;
			public Format Format;
			public string Identifier;
			public int MultiSampleQuality;
			public int SurfaceCount;
		}

		/// <summary>
		/// Both lists are read and written without locking in this class; records keep add order
		/// and identical duplicates are allowed.
		/// </summary>
		public static readonly List<TextureAllocation> TextureAllocations = new List<TextureAllocation>();
		public static readonly List<MeshAllocation> MeshAllocations = new List<MeshAllocation>();

		/// <summary>
		/// Raised with a null sender after every add and after a remove that finds a match; a
		/// remove with no match raises nothing.
		/// </summary>
		public static event EventHandler<EventArgs> AllocationUpdated;

		public static int AllocatedTextureMemory
		{
			get
			{
				int total = 0;

				foreach (TextureAllocation ta in SearchTextures(TextureAllocationType.Texture))
				{
					total += GetVRAMSizeOf(ta);
				}

				return total;
			}
		}

		/// <summary>
		/// Colour render targets and depth targets are summed together.
		/// </summary>
		public static int AllocatedRenderTargetMemory
		{
			get
			{
				int total = 0;

				foreach (TextureAllocation ta in SearchTextures(TextureAllocationType.RenderTarget))
				{
					total += GetVRAMSizeOf(ta);
				}

				foreach (TextureAllocation ta in SearchTextures(TextureAllocationType.DepthTarget))
				{
					total += GetVRAMSizeOf(ta);
				}

				return total;
			}
		}

		public static int AllocatedMeshMemory
		{
			get
			{
				int total = 0;

				foreach (MeshAllocation ta in MeshAllocations)
				{
					total += GetVRAMSizeOf(ta);
				}

				return total;
			}
		}

		public static int AllocatedSwapChainMemory
		{
			get
			{
				int total = 0;

				foreach (TextureAllocation ta in SearchTextures(TextureAllocationType.Swapchain))
				{
					total += GetVRAMSizeOf(ta);
				}

				return total;
			}
		}

		/// <summary>
		/// Includes every texture record of any type, swap chains too, plus every mesh.
		/// </summary>
		public static int AllocatedTotalMemory
		{
			get
			{
				int total = 0;

				foreach (TextureAllocation ta in TextureAllocations)
				{
					total += GetVRAMSizeOf(ta);
				}

				foreach (MeshAllocation ta in MeshAllocations)
				{
					total += GetVRAMSizeOf(ta);
				}

				return total;
			}
		}

		/// <summary>
		/// Each read rebuilds a filtered list, so every count costs a full pass over the records.
		/// </summary>
		public static int AllocatedTextureCount { get { return SearchTextures(TextureAllocationType.Texture).Count; } }
		public static int AllocatedRenderTargetCount { get { return SearchTextures(TextureAllocationType.RenderTarget).Count + SearchTextures(TextureAllocationType.DepthTarget).Count; } }
		public static int AllocatedMeshCount { get { return MeshAllocations.Count; } }
		public static int AllocatedSwapChains { get { return SearchTextures(TextureAllocationType.Swapchain).Count; } }
		public static int AllocatedTotalCount { get { return MeshAllocations.Count + TextureAllocations.Count; } }

		/// <summary>
		/// Unwraps the four adapter types to their underlying resource; any other BaseTexture is
		/// ignored and nothing is recorded.
		/// </summary>
		public static void AddBaseTexture(BaseTexture bt, string name)
		{
			if (bt is Texture1DAdapter)
			{
				AddBaseTexture((bt as Texture1DAdapter).TextureResource, name);

				return;
			}

			if (bt is Texture2DAdapter)
			{
				AddBaseTexture((bt as Texture2DAdapter).TextureResource, name);

				return;
			}

			if (bt is TextureCubeAdapter)
			{
				AddBaseTexture((bt as TextureCubeAdapter).TextureResource, name);

				return;
			}

			if (bt is Texture3DAdapter)
			{
				AddBaseTexture((bt as Texture3DAdapter).TextureResource, name);
				return;
			}
		}

		public static void AddBaseTexture(Resource tex, string name)
		{
			if (tex == null)
				return;

			TextureAllocation ta = BuildTextureAllocation(tex, name);

			AddTexAlloc(ta);
		}

		/// <summary>
		/// Needs the same name as the matching add, because the record rebuilt here is compared
		/// field by field.
		/// </summary>
		public static void RemoveBaseTexture(BaseTexture bt, string name)
		{
			if (bt is Texture1DAdapter)
			{
				RemoveBaseTexture((bt as Texture1DAdapter).TextureResource, name);

				return;
			}

			if (bt is Texture2DAdapter)
			{
				RemoveBaseTexture((bt as Texture2DAdapter).TextureResource, name);

				return;
			}

			if (bt is TextureCubeAdapter)
			{
				RemoveBaseTexture((bt as TextureCubeAdapter).TextureResource, name);

				return;
			}

			if (bt is Texture3DAdapter)
			{
				RemoveBaseTexture((bt as Texture3DAdapter).TextureResource, name);
				return;
			}
		}

		public static void RemoveBaseTexture(Resource tex, string name)
		{
			if (tex == null)
				return;

			TextureAllocation ta = BuildTextureAllocation(tex, name);

			RemoveTexAlloc(ta);
		}

		/// <summary>
		/// SurfaceCount and MultiSampleQuality are fixed at 1. A resource that is none of the three
		/// texture classes keeps only these defaults and the name.
		/// </summary>
		private static TextureAllocation BuildTextureAllocation(Resource tex, string name)
		{
			TextureAllocation ta = new TextureAllocation();

			ta.SurfaceCount = 1;
			ta.Identifier = name;
			ta.Cube = false;
			ta.MultiSampleQuality = 1;

			if (tex is Texture1D)
			{
				Texture1DDescription tdesc = (tex as Texture1D).Description;

				ta.MipMapped = (tdesc.MipLevels > 1);
				// Only a bind-flag value equal to RenderTarget alone classifies as RenderTarget;
				// combined flags are recorded as Texture.
				ta.AllocationType = (tdesc.BindFlags == BindFlags.RenderTarget) ? TextureAllocationType.RenderTarget : TextureAllocationType.Texture;
				ta.Resolution = new Int2(tdesc.Width, 1);
				ta.Format = tdesc.Format.FromSharpDX();
			}
			else if (tex is Texture2D)
			{
				Texture2DDescription tdesc = (tex as Texture2D).Description;

				// An array size of exactly 6 marks the record as a cube, which GetVRAMSizeOf later
				// multiplies by six.
				if (tdesc.ArraySize == 6)
				{
					ta.Cube = true;
				}

				ta.MipMapped = (tdesc.MipLevels > 1);
				ta.AllocationType = (tdesc.BindFlags == BindFlags.RenderTarget) ? TextureAllocationType.RenderTarget : TextureAllocationType.Texture;
				ta.Resolution = new Int2(tdesc.Width, tdesc.Height);
				ta.Format = tdesc.Format.FromSharpDX();
			}
			else if (tex is Texture3D)
			{
				Texture3DDescription tdesc = (tex as Texture3D).Description;

				ta.MipMapped = (tdesc.MipLevels > 1);
				ta.AllocationType = (tdesc.BindFlags == BindFlags.RenderTarget) ? TextureAllocationType.RenderTarget : TextureAllocationType.Texture;
				// Depth is not stored, so a 3D texture is sized as a single width × height slice.
				ta.Resolution = new Int2(tdesc.Width, tdesc.Height);
				ta.Format = tdesc.Format.FromSharpDX();
			}

			return ta;
		}

		private static TextureAllocation BuildTextureAllocation(SwapChain swapchain, string name)
		{
			// Size and format come from the mode description, and BufferCount becomes SurfaceCount
			// so each back buffer is counted.
			TextureAllocation ta = new TextureAllocation { AllocationType = TextureAllocationType.Swapchain, Cube = false, Format = swapchain.Description.ModeDescription.Format.FromSharpDX(), MipMapped = false, MultiSampleQuality = 1, Resolution = new Int2(swapchain.Description.ModeDescription.Width, swapchain.Description.ModeDescription.Height), SurfaceCount = swapchain.Description.BufferCount, Identifier = name};

			return ta;
		}

		private static MeshAllocation BuildMeshAllocation(int faceCount, int vertCount, int bytesPerVertex, string name)
		{
			// faceCount is stored as the index count exactly as given.
			MeshAllocation ma = new MeshAllocation {NumIndices = faceCount, NumVerts = vertCount, VertDataSize = bytesPerVertex, Identifier = name};

			return ma;
		}

		public static void AddMesh(int faceCount, int vertCount, int bytesPerVertex, string name)
		{
			MeshAllocation ma = BuildMeshAllocation(faceCount, vertCount, bytesPerVertex, name);

			AddMeshAlloc(ma);
		}

		public static void RemoveMesh(int faceCount, int vertCount, int bytesPerVertex, string name)
		{
			MeshAllocation ma = BuildMeshAllocation(faceCount, vertCount, bytesPerVertex, name);

			RemoveMeshAlloc(ma);
		}

		public static void AddSwapChain(SwapChain swapChain, string name)
		{
			if (swapChain == null)
				return;

			TextureAllocation ta = BuildTextureAllocation(swapChain, name);

			AddTexAlloc(ta);
		}

		public static void RemoveSwapChain(SwapChain swapChain, string name)
		{
			if (swapChain == null)
				return;

			TextureAllocation ta = BuildTextureAllocation(swapChain, name);

			RemoveTexAlloc(ta);
		}

		/// <summary>
		/// Example with a 32-bit format at 256×256, mipmapped: base 65536 px × 4 = 262144 bytes.
		/// The mips add (16384+4096+1024+256+64+16+4) × 4 = 87376 bytes, for 349520. A cube would
		/// multiply that by 6, then by SurfaceCount.
		/// </summary>
		public static int GetVRAMSizeOf(TextureAllocation ta)
		{
			int totalPixels = ta.Resolution.x * ta.Resolution.y;
			// Widening to long keeps the pixel-times-bits product from overflowing before the
			// divide by 8; the result is cast back to int.
			int totalSize = (int)(((long)totalPixels * D3DHelpers.GetFormatBitSize(ta.Format)) / 8);

			if (ta.MipMapped == true)
			{
				Int2 mipDim = new Int2(ta.Resolution.x / 2, ta.Resolution.y / 2);

				// Stops once either dimension reaches 1, so a 256×256 texture adds levels 128 down
				// to 2.
				while (mipDim.x > 1 && mipDim.y > 1)
				{
					totalSize += (mipDim.x * mipDim.y * (D3DHelpers.GetFormatBitSize(ta.Format))) / 8;
					mipDim.x /= 2;
					mipDim.y /= 2;
				}
			}

			if (ta.Cube)
				totalSize *= 6;

			totalSize *= ta.SurfaceCount;

			return totalSize;
		}

		public static int GetVRAMSizeOf(MeshAllocation ma)
		{
			// Indices count two bytes each: 100 vertices of 32 bytes with 300 indices gives 3200 +
			// 600 = 3800 bytes.
			return (ma.NumVerts * ma.VertDataSize) + (ma.NumIndices * 2);
		}

		/// <summary>
		/// Returns a new list holding copies of the matching records, in list order.
		/// </summary>
		private static List<TextureAllocation> SearchTextures(TextureAllocationType textureAllocationType)
		{
			List<TextureAllocation> foundList = new List<TextureAllocation>();

			foreach (TextureAllocation ta in TextureAllocations)
			{
				if (ta.AllocationType == textureAllocationType)
					foundList.Add(ta);
			}

			return foundList;
		}

		private static void AddTexAlloc(TextureAllocation ta)
		{
			TextureAllocations.Add(ta);

			if (AllocationUpdated != null)
				AllocationUpdated(null, EventArgs.Empty);
		}

		private static void RemoveTexAlloc(TextureAllocation ta)
		{
			// Removes only the first match, so two identical adds need two removes before the
			// record is gone.
			for (int i = 0; i < TextureAllocations.Count; i++)
			{
				if (TextureAllocations[i].AllocationType == ta.AllocationType
					&& TextureAllocations[i].Cube == ta.Cube
					&& TextureAllocations[i].Format == ta.Format
					&& TextureAllocations[i].Identifier == ta.Identifier
					&& TextureAllocations[i].MultiSampleQuality == ta.MultiSampleQuality
					&& TextureAllocations[i].Resolution == ta.Resolution
					&& TextureAllocations[i].MipMapped == ta.MipMapped
					&& TextureAllocations[i].SurfaceCount == ta.SurfaceCount)
				{
					TextureAllocations.RemoveAt(i);

					if (AllocationUpdated != null)
						AllocationUpdated(null, EventArgs.Empty);

					break;
				}
			}
		}

		private static void AddMeshAlloc(MeshAllocation ma)
		{
			MeshAllocations.Add(ma);

			if (AllocationUpdated != null)
				AllocationUpdated(null, EventArgs.Empty);
		}

		private static void RemoveMeshAlloc(MeshAllocation ma)
		{
			for (int i = 0; i < MeshAllocations.Count; i++)
			{
				// Matching uses all four mesh fields, so the counts passed to RemoveMesh must
				// equal those given to AddMesh.
				if (MeshAllocations[i].Identifier == ma.Identifier && MeshAllocations[i].NumIndices == ma.NumIndices && MeshAllocations[i].NumVerts == ma.NumVerts && MeshAllocations[i].VertDataSize == ma.VertDataSize)
				{
					MeshAllocations.RemoveAt(i);

					if (AllocationUpdated != null)
						AllocationUpdated(null, EventArgs.Empty);

					break;
				}
			}
		}

		/// <summary>
		/// Sizes are integer-divided by 1024, so anything under 1 KB prints as 0kb.
		/// </summary>
		public static void EmitAllAllocationsToConsoleOutput()
		{
			foreach (TextureAllocation ta in TextureAllocations)
			{
				ConsoleOutput.Debug("Tex: \t(" + (GetVRAMSizeOf(ta)/1024).ToString() + "kb)\t" + ta.Identifier);
			}
			foreach (MeshAllocation ma in MeshAllocations)
			{
				ConsoleOutput.Debug("Mesh:\t(" + (GetVRAMSizeOf(ma) / 1024).ToString() + "kb)\t" + ma.Identifier);
			}
		}
	}
}
