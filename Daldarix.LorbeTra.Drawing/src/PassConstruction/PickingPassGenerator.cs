/*
 * Renders small off-screen picking passes and decodes what lands under the cursor or inside a
 * rectangle: scene object hashes, mesh face ids, or encoded positions and normals. A Generate call
 * points a drawing pass at a lazily created render target, swaps in a special-output material, and
 * narrows the camera to the picked rectangle. After that pass is drawn, the matching Read call
 * copies the target into a CPU-readable staging texture, maps it, and decodes pixels. Render
 * targets and staging surfaces are fields shared by both sides. Device events free and rebuild
 * them, so a target is always re-created on the next Generate call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using FromSystem = System;
using IO = System.IO;
using SDX = SharpDX;
using D3d11 = SharpDX.Direct3D11;
using Direct3D11 = SharpDX.Direct3D11;
using D3d9 = SharpDX.Direct3D9;
using DXGI = SharpDX.DXGI;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
	/// <summary>
	/// One instance holds all picking render targets and staging surfaces, so every Read call uses
	/// the buffers left by the latest matching Generate call.
	/// </summary>
	public class PickingPassGenerator : IPickingPassGenerator, IDisposable
	{
		private readonly IHierarchicalContext _context;
		private readonly IDrawHelpers drawHelpers;
		private readonly IDeviceContext deviceContext;

		#region Temp_Picking_Data
		/// <summary>
		/// Holds all 256 pixel coordinates of the 16x16 small buffer, nearest to the centre first.
		/// The closest-pixel reads walk it so the first hit is the one nearest the cursor.
		/// </summary>
		private readonly List<Int2> closestPixelSortOrder = new List<Int2>();


		/// <summary>
		/// Orders buffer coordinates by Manhattan distance from a given centre; the constructor
		/// always replaces the field's initial value.
		/// </summary>
		private class PixelOrderSorter : IComparer<Int2>
		{
			private Int2 center = new Int2(9,9);
			public PixelOrderSorter(Int2 cen)
			{
				center = cen;
			}
			/// <summary>
			/// Returns the distance difference. With centre (8,8), x=(8,9) has distance 1 and
			/// y=(5,8) has distance 3, so the result is -2 and x sorts first. The values stay far
			/// too small to overflow.
			/// </summary>
			public int Compare(Int2 x, Int2 y)
			{
				int d1 = Math.Abs(x.x - center.x) + Math.Abs(x.y - center.y);
				int d2 = Math.Abs(y.x - center.x) + Math.Abs(y.y - center.y);
				return d1 - d2;
			}
		}
		#endregion

		#region Reused_Data
		/// <summary>
		/// One override material per special output kind, indexed by the enum's integer value.
		/// InitializeDeviceData fills it.
		/// </summary>
		Daldarix.Common.Graphics.Material.UserMaterial[] specialOutMat;
		/// <summary>
		/// CPU-readable staging copies of the render targets: readSurface for the small id buffer,
		/// readSurfaceBig for area picks, and readSurface16 for the high-precision position/normal
		/// buffer.
		/// </summary>
		Direct3D11.Texture2D readSurface = null;
		Direct3D11.Texture2D readSurfaceBig = null;
		Direct3D11.Texture2D readSurface16 = null;
		Direct3D11.Texture2DDescription readSurfaceDesc;
		Direct3D11.Texture2DDescription readSurface16Desc;
		/// <summary>
		/// GPU render targets paired with the staging surfaces above. Each is created on first use
		/// in SetupTargetTexture and set back to null by CleanPickingTargets.
		/// </summary>
		Low.RenderTarget pickingTarget = null;
		Low.RenderTarget pickingTargetBig = null;
		Low.RenderTarget pickingTarget16 = null;
		/// <summary>
		/// Edge length of the small id buffer and the high-precision buffer. The centre pixel 8
		/// used by the single-pixel reads comes from it.
		/// </summary>
		const int SmallPickBufferSize = 16;
		/// <summary>
		/// When true, the large area-pick target is sized exactly to each picked rectangle and
		/// rebuilt when that size changes. When false, one fixed 128x128 target is created once and
		/// kept.
		/// </summary>
		public bool RecreateLargePickBuffers {
			get { return recreateLargePickBuffers; }
			set { recreateLargePickBuffers = value; }
		}
		private bool recreateLargePickBuffers = true;
		#endregion

		/// <summary>
		/// Subscribes to device events first so resources can be rebuilt later. If no device exists
		/// yet, InitializeDeviceData waits for DeviceCreated. The pixel search order needs no
		/// device and is built at once.
		/// </summary>
		public PickingPassGenerator(IHierarchicalContext context, IDrawHelpers drawHelpers, IDeviceContext deviceContext)
		{
			_context = context;
			this.drawHelpers = drawHelpers;
			this.deviceContext = deviceContext;

			deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
			deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
			deviceContext.DeviceResetEvent += deviceContext_DeviceReset;
			deviceContext.DeviceCreatedEvent += deviceContext_DeviceCreated;
			deviceContext.CleaningVram += deviceContext_CleaningVram;

			if (deviceContext.Device != null)
				InitializeDeviceData();

			BuildClosestPixelSortOrder();
		}

		/// <summary>
		/// Fills the list row by row with all 16x16 coordinates, then sorts by distance from (8,8).
		/// (8,8) comes first with distance 0, and the four pixels at distance 1 follow. List.Sort
		/// is not stable, so the order among equal distances is not fixed.
		/// </summary>
		private void BuildClosestPixelSortOrder()
		{
			PickingPassGenerator.PixelOrderSorter sorter;
			closestPixelSortOrder.Clear();
			for (int x = 0; x < SmallPickBufferSize; ++x)
			{
				for (int y = 0; y < SmallPickBufferSize; ++y)
				{
					closestPixelSortOrder.Add(new Int2(x,y));
				}
			}
			sorter = new PixelOrderSorter(new Int2(SmallPickBufferSize/2, SmallPickBufferSize/2));
			closestPixelSortOrder.Sort(sorter);
			return;
		}

		#region Picking Interface BindPickingPass
		/// <summary>
		/// Builds a 15x15 rectangle around the cursor. For mouse (100,50) that is (93,43) to
		/// (108,58). It is small enough to use the 16x16 buffer, and it renders positions with no
		/// pick-target filtering beyond DrawingData.
		/// </summary>
		public void GeneratePositionPicking(IDrawingPass drawingPass,
											Point mouse,
											List<IPickable> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.Position, new Point(mouse.X - 7, mouse.Y - 7), new Point(mouse.X + 8, mouse.Y + 8),
				PickTarget.DrawingData, ignoreNodes);
		}

		public void GenerateNormalPicking(IDrawingPass drawingPass,
											Point mouse,
											List<IPickable> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.Normal, new Point(mouse.X - 7, mouse.Y - 7), new Point(mouse.X + 8, mouse.Y + 8),
				PickTarget.DrawingData, ignoreNodes);
		}

		/// <summary>
		/// Same rectangle as position picking, but writes per-object pick ids and uses the caller's
		/// pick target. Read the result with ReadPickingObjectResults or its closest-pixel variant.
		/// </summary>
		public void GenerateObjectPicking(IDrawingPass drawingPass,
											Point mouse,
											PickTarget pickTarget,
											List<IPickable> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.PickId, new Point(mouse.X - 7, mouse.Y - 7), new Point(mouse.X + 8, mouse.Y + 8),
				pickTarget, ignoreNodes);
		}

		public void GenerateFacePicking(IDrawingPass drawingPass,
											Point mouse,
											PickTarget pickTarget,
											List<IPickable> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.PickIdFace, new Point(mouse.X - 7, mouse.Y - 7), new Point(mouse.X + 8, mouse.Y + 8),
				pickTarget, ignoreNodes);
		}

		/// <summary>
		/// Uses the caller's rectangle as given. Any side longer than 20 pixels switches
		/// SetupTargetTexture to the large buffer, which ReadPickingObjectRangeResults must then
		/// read.
		/// </summary>
		public void GenerateObjectRangePicking(IDrawingPass drawingPass,
											Point mousemin,
											Point mousemax,
											PickTarget pickTarget,
											List<IPickable> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.PickId, mousemin, mousemax,
				pickTarget, ignoreNodes);
		}

		/// <summary>
		/// The ignoreNodes list of ints is not passed on: GeneratePickingRange receives null, so
		/// the pass clears its ignore set and adds nothing.
		/// </summary>
		public void GenerateFaceRangePicking(IDrawingPass drawingPass,
											Point mousemin,
											Point mousemax,
											PickTarget pickTarget,
											List<int> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.PickIdFace, mousemin, mousemax,
				pickTarget, null);
		}

		public void GenerateFaceCircleRangePicking(IDrawingPass drawingPass,
											Point mousemin,
											Point mousemax,
											PickTarget pickTarget,
											List<int> ignoreNodes)
		{
			GeneratePickingRange(drawingPass, MaterialDescription.SpecialOutputEnum.PickIdFaceCircle, mousemin, mousemax,
				pickTarget, null);
		}


		/// <summary>
		/// Prepares, but does not draw, a picking pass. It picks the render target, clears colour
		/// and depth to zero, forces alpha test and opaque drawing, overrides every material with
		/// the special-output one, and sets a post-projection matrix so only the rectangle fills
		/// the target.
		/// </summary>
		public void GeneratePickingRange(IDrawingPass drawingPass,
											MaterialDescription.SpecialOutputEnum output,
											Point mousemin,
											Point mousemax,
											PickTarget pickTarget,
											List<IPickable> ignores)
		{
			// Centre and size use integer truncation. For (93,43)-(108,58), the centre is
			// (100.5→100, 50.5→50) and the size is (15,15).
			Int2 center = new Int2((int)((mousemin.X + mousemax.X) / 2), (int)((mousemin.Y + mousemax.Y) / 2));
			Int2 size = new Int2(((int)(mousemax.X - mousemin.X)), ((int)(mousemax.Y - mousemin.Y)));
			//non position picking big calls/normal pick
			bool bigPick = Math.Abs(mousemax.X - mousemin.X) > 20 || Math.Abs(mousemax.Y - mousemin.Y) > 20;

			SetupTargetTexture(drawingPass, output, size);

			// Clearing to (0,0,0,0) means pixels with no geometry keep W = 0, which the
			// position/normal reads treat as no hit.
			drawingPass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
			drawingPass.DrawingTarget.EnableClearColor = true;
			drawingPass.DrawingTarget.EnableClearDepth = true;
			drawingPass.DrawingState.ForceAlphaTest = true;

			// The PickingPass flag is only set for object ids. It is never reset here, so a pass
			// reused for another output keeps whatever value it already had.
			if (output == MaterialDescription.SpecialOutputEnum.PickId)
				drawingPass.DrawingState.PickingPass = true;
			// This index only works if the enum's values equal their positions 0..Length-1, which
			// is how InitializeDeviceData fills the array. It also needs InitializeDeviceData to
			// have run, that is, a device must exist.
			drawingPass.DrawingState.MaterialOverride = specialOutMat[(int)output];
			drawingPass.DrawingState.MaterialOverrideTextureSet = new TextureSet();

			drawingPass.DrawingState.PickTarget = pickTarget;
			// The ignore set persists on the drawing state, so it is cleared first. Otherwise
			// nodes ignored by a previous pick would stay hidden.
			drawingPass.DrawingState.Ignores.Clear();
			if (ignores != null) {
				foreach (IPickable p in ignores) {
					drawingPass.DrawingState.AddIgnore(p);
				}
			}
			drawingPass.DrawingState.AllowTransparency = false;

			// Modification of the frustum to only render things we are picking.
			Int2 resolution = drawingPass.FrameContext.Resolution;
			// The centre and size become fractions of the screen. Shift*2-1 maps the centre from
			// 0..1 to -1..1. For centre (100,50) on 800x600 that gives (-0.75,-0.833) and a scale
			// of (0.01875,0.025).
			Float2 postProjectionShift = new Float2((float)center.x / resolution.x, (float)center.y / resolution.y);
			Float2 postProjectionScale = new Float2((float)size.x / resolution.x, (float)size.y / resolution.y);
			Matrix44 m = Matrix44.GetPostProjectionShiftOffsetMatrix(postProjectionShift * 2 - new Float2(1, 1), postProjectionScale);
			drawingPass.DrawingCamera.PostProjectionMatrix = m;
		}

		/// <summary>
		/// Picks and, if needed, creates the render target for this output. Id outputs use the
		/// 8-bit small or large target. Positions and normals use the high-precision 16x16 target.
		/// Every target uses clamp addressing and point filtering.
		/// </summary>
		private void SetupTargetTexture(IDrawingPass drawingPass, MaterialDescription.SpecialOutputEnum output, Int2 size)
		{
			// Large mode starts when either side exceeds 20 pixels. For example, 30x10 is large
			// and 15x15 is small. The range Read methods repeat this test so they read the same
			// target.
			bool bigPick = (size.X > 20 || size.Y > 20);//non position picking and box picking bigPick calls
			if ((output == MaterialDescription.SpecialOutputEnum.PickId)
				|| (output == MaterialDescription.SpecialOutputEnum.PickIdFace)
				|| (output == MaterialDescription.SpecialOutputEnum.PickIdFaceCircle)) {
				if (!bigPick) {
					if (pickingTarget == null) {
						pickingTarget = new RenderTarget("Pick Target Small");
						pickingTarget.InitializeRenderTarget(new Int2(SmallPickBufferSize, SmallPickBufferSize), false, GetPickingFormat(), 0, drawingPass.DeviceContext);
						pickingTarget.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
						pickingTarget.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
						pickingTarget.TextureSettings.Filter = Daldarix.Common.Interfaces.Draw.TextureFilter.MinMagMipPoint;
					}
					drawingPass.DrawingTarget.SetRenderTarget(pickingTarget, true);
				} else {
					// In resizing mode, both the large target and its staging copy are recreated
					// together whenever the requested size differs. This keeps CopyResource
					// between two resources of the same size and format.
					if (RecreateLargePickBuffers) {
						if (pickingTargetBig == null || pickingTargetBig.Resolution != size) {
							if (pickingTargetBig != null) pickingTargetBig.Dispose();
							pickingTargetBig = new RenderTarget("Pick Target Large (Area Pick Buffer)");
							pickingTargetBig.InitializeRenderTarget(new Int2(size.X, size.Y), false, GetPickingFormat(), 0, drawingPass.DeviceContext);
							pickingTargetBig.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
							pickingTargetBig.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
							pickingTargetBig.TextureSettings.Filter = Daldarix.Common.Interfaces.Draw.TextureFilter.MinMagMipPoint;
							if (readSurfaceBig != null) readSurfaceBig.Dispose();
							Direct3D11.Texture2DDescription textureBigDescription = new Direct3D11.Texture2DDescription();
							textureBigDescription.ArraySize = 1;
							textureBigDescription.BindFlags = 0;
							textureBigDescription.CpuAccessFlags = Direct3D11.CpuAccessFlags.Read;
							textureBigDescription.Format = DXGI.Format.R8G8B8A8_UNorm;
							textureBigDescription.Height = size.Y;
							textureBigDescription.Width = size.X;
							textureBigDescription.MipLevels = 1;
							textureBigDescription.OptionFlags = Direct3D11.ResourceOptionFlags.None;
							textureBigDescription.Usage = Direct3D11.ResourceUsage.Staging;
							textureBigDescription.SampleDescription = new SDX.DXGI.SampleDescription(1, 0);
							readSurfaceBig = new Direct3D11.Texture2D(deviceContext.Device, textureBigDescription);
						}
					} else {
						// In static mode, the 128x128 target and its staging copy are created
						// independently. Each is created only when its own field is null, so one
						// can be rebuilt after a device event without the other.
						if (pickingTargetBig == null) {
							pickingTargetBig = new RenderTarget("Pick Target Large Static");
							pickingTargetBig.InitializeRenderTarget(new Int2(128, 128), false, GetPickingFormat(), 0, drawingPass.DeviceContext);
							pickingTargetBig.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
							pickingTargetBig.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
							pickingTargetBig.TextureSettings.Filter = Daldarix.Common.Interfaces.Draw.TextureFilter.MinMagMipPoint;
						}
						if (readSurfaceBig == null) {
							Direct3D11.Texture2DDescription textureBigDescription = new Direct3D11.Texture2DDescription();
							textureBigDescription.ArraySize = 1;
							textureBigDescription.BindFlags = 0;
							textureBigDescription.CpuAccessFlags = Direct3D11.CpuAccessFlags.Read;
							textureBigDescription.Format = DXGI.Format.R8G8B8A8_UNorm;
							textureBigDescription.Height = 128;
							textureBigDescription.Width = 128;
							textureBigDescription.MipLevels = 1;
							textureBigDescription.OptionFlags = Direct3D11.ResourceOptionFlags.None;
							textureBigDescription.Usage = Direct3D11.ResourceUsage.Staging;
							textureBigDescription.SampleDescription = new SDX.DXGI.SampleDescription(1, 0);
							readSurfaceBig = new Direct3D11.Texture2D(deviceContext.Device, textureBigDescription);
						}
					}
					drawingPass.DrawingTarget.SetRenderTarget(pickingTargetBig, true);
				}
			} else {
				// The position/normal target ignores the rectangle size and is always 16x16. Its
				// format comes from GetHighDefPickingFormat, which also sets readSurface16's
				// format, so the copy matches.
				if (pickingTarget16 == null) {
					pickingTarget16 = new RenderTarget("Pick Target HDR (Position Picking)");
					pickingTarget16.InitializeRenderTarget(new Int2(SmallPickBufferSize, SmallPickBufferSize), false, GetHighDefPickingFormat(drawingPass.Device), 0, drawingPass.DeviceContext);
					pickingTarget16.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
					pickingTarget16.TextureSettings.AddressU = Daldarix.Common.Interfaces.Draw.TextureAddress.Clamp;
					pickingTarget16.TextureSettings.Filter = Daldarix.Common.Interfaces.Draw.TextureFilter.MinMagMipPoint;
				}
				drawingPass.DrawingTarget.SetRenderTarget(pickingTarget16, true);
			}
		}
		#endregion

		#region Picking Result Processing
		/// <summary>
		/// Reads only the centre pixel (8,8) of the small id buffer. It turns the four bytes into a
		/// colour and asks the draw list for the pickable whose hash matches.
		/// </summary>
		public IPickable ReadPickingObjectResults(IDrawingPass drawingPass)
		{
			IPickable ret = null;
			int px = 8;
			// Copies the small pick target into readSurface, then maps it.
			deviceContext.ImmediateContext.CopyResource(pickingTarget.GetUnderlyingResource(), readSurface);
			SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(readSurface, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
			// The byte offset is row 8 times RowPitch plus 8 pixels of 4 bytes. RowPitch is used
			// instead of width*4 because the mapped rows can be padded.
			stream.Seek(px * box.RowPitch + (px * 4), IO.SeekOrigin.Begin);
			Color4 c = new Color4(0, 0, 0, 0);
			c.R = (byte)stream.ReadByte();
			c.G = (byte)stream.ReadByte();
			c.B = (byte)stream.ReadByte();
			c.A = (byte)stream.ReadByte();
			ret = drawingPass.DrawList.LookupGuidHash(c);
			deviceContext.ImmediateContext.UnmapSubresource(readSurface, 0);
			return ret;
		}

		/// <summary>
		/// Decodes the centre pixel as a face colour. The face id comes from the picked part's mesh
		/// asset, found through the first document context below this context's parent. It returns
		/// -1 when the colour maps to no face.
		/// </summary>
		public int ReadPickingFaceResults(IPartInstanceDataModel part)
		{
			int px = 8;
			deviceContext.ImmediateContext.CopyResource(pickingTarget.GetUnderlyingResource(), readSurface);
			SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(readSurface, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
			stream.Seek(px * box.RowPitch + (px * 4), IO.SeekOrigin.Begin);
			Color4 c = new Color4(0, 0, 0, 0)
			{
				R = (byte)stream.ReadByte(),
				G = (byte)stream.ReadByte(),
				B = (byte)stream.ReadByte(),
				A = (byte)stream.ReadByte()
			};
			// Alpha is forced to 255 before the lookup, so the face map key depends only on the
			// RGB bytes the pass wrote.
			c.A = 255;

			IAnimationAssetAccessor anim = ((IHierarchicalContext)_context.Parent).FindAllDescendentsInclusive<IDocumentBaseContext>().First().Get<IAnimationAssetAccessor>();
			IMeshWrapper mesh = anim.GetAsset(part.InventoryPart) as IMeshWrapper;
			int faceId = -1;
			if (!mesh.FacesColorToIndexMap.TryGetValue(c, out faceId))
				faceId = -1;

			deviceContext.ImmediateContext.UnmapSubresource(readSurface, 0);
			return faceId;
		}
		

		/*a poor-mans clamped/approximated search of nearby pixel contents of the pickBuffer for a hit on result corresponding to a pickable
		  here we are roughly looking for the "closest" pixel hit mathematically */
		public IPickable ReadPickingObjectResultsClosestPixel(IDrawingPass drawingPass)
		{
			// Returns null when no small target exists yet, for example before any Generate call
			// or after device loss. The finally block unmaps even when a hit returns early from
			// the loop.
			if (pickingTarget != null)
			{
				drawingPass.DeviceContext.ImmediateContext.CopyResource(pickingTarget.GetUnderlyingResource(), readSurface);
				try
				{
					SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(readSurface, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);

					// The draw list's hash table is prepared once before the up to 256 lookups in
					// the loop below.
					drawingPass.DrawList.PrepareGuidHash();
					foreach (Int2 xy in closestPixelSortOrder)
					{
						// Pixels are visited nearest-first from closestPixelSortOrder. The first
						// colour that resolves to a pickable wins, even if farther pixels cover
						// more of another object.
						stream.Seek(box.RowPitch * xy.y + xy.x * 4, IO.SeekOrigin.Begin);
						Color4 c = new Color4(0, 0, 0, 0);
						c.R = (byte)stream.ReadByte();
						c.G = (byte)stream.ReadByte();
						c.B = (byte)stream.ReadByte();
						c.A = (byte)stream.ReadByte();
						IPickable ret = drawingPass.DrawList.LookupGuidHash(c);
						if (ret != null) {
							return ret;
						}
					}
				}
				finally
				{
					deviceContext.ImmediateContext.UnmapSubresource(readSurface, 0);
				}
			}
			return null;
		}

		/// <summary>
		/// Face version of the nearest-pixel search. It scans the small buffer outward from (8,8)
		/// and returns the first pixel whose RGB maps to a face id, or -1 if none do or no target
		/// exists.
		/// </summary>
		public int ReadPickingFaceResultsClosestPixel(IPartInstanceDataModel part)
		{
			if (pickingTarget != null)
			{
				try
				{
					deviceContext.ImmediateContext.CopyResource(pickingTarget.GetUnderlyingResource(), readSurface);
					SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(readSurface, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
					
					IAnimationAssetAccessor anim = ((IHierarchicalContext)_context.Parent).FindAllDescendentsInclusive<IDocumentBaseContext>().First().Get<IAnimationAssetAccessor>();
					IMeshWrapper mesh = anim.GetAsset(part.InventoryPart) as IMeshWrapper;
					foreach (var xy in closestPixelSortOrder)
					{
						stream.Seek(box.RowPitch * xy.y + xy.x * 4, IO.SeekOrigin.Begin);
						Color4 c = new Color4(0, 0, 0, 0)
						{
							R = (byte)stream.ReadByte(),
							G = (byte)stream.ReadByte(),
							B = (byte)stream.ReadByte(),
							A = (byte)stream.ReadByte()
						};
						c.A = 255;

						int faceId = -1;
						if (!mesh.FacesColorToIndexMap.TryGetValue(c, out faceId))
							faceId = -1;

						if (faceId != -1)
						{
							return faceId;
						}
					}
				}
				finally
				{
					deviceContext.ImmediateContext.UnmapSubresource(readSurface, 0);
				}
			}
			return -1;
		}

		/// <summary>
		/// Counts how many pixels each pickable covers in the target chosen for this rectangle.
		/// Only objects covering at least minpixelcount pixels are returned. The result has no
		/// particular order and holds no duplicates.
		/// </summary>
		public List<IPickable> ReadPickingObjectRangeResults(IDrawingPass drawingPass, Point mousemin, Point mousemax, int minpixelcount)
		{
			// This uses the same greater-than-20 test as SetupTargetTexture, so the rectangle must
			// be the one passed to the Generate call.
			bool bigPick = Math.Abs(mousemax.X - mousemin.X) > 20 || Math.Abs(mousemax.Y - mousemin.Y) > 20;
			Low.RenderTarget target = null;
			if (!bigPick) target = pickingTarget;
			else target = pickingTargetBig;
			Direct3D11.Texture2D buffer = null;
			if (!bigPick) buffer = readSurface;
			else buffer = readSurfaceBig;
			drawingPass.DeviceContext.ImmediateContext.CopyResource(target.GetUnderlyingResource(), buffer);
			Dictionary<IPickable, int> pixelcount = new Dictionary<IPickable, int>();
			try
			{
				SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(buffer, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
				drawingPass.DrawList.PrepareGuidHash();
				// Every pixel of the target is scanned. In static mode that is the full 128x128,
				// even when the rectangle is smaller, and in small mode it is the full 16x16.
				for (int x = 0; x < target.Resolution.X; x++)
				{
					for (int y = 0; y < target.Resolution.Y; y++)
					{
						stream.Seek(box.RowPitch * y + x * 4, IO.SeekOrigin.Begin);
						Color4 c = new Color4(0, 0, 0, 0);
						c.R = (byte)stream.ReadByte();
						c.G = (byte)stream.ReadByte();
						c.B = (byte)stream.ReadByte();
						c.A = (byte)stream.ReadByte();
						IPickable ret = drawingPass.DrawList.LookupGuidHash(c);
						if (ret != null)
						{
							if (!pixelcount.ContainsKey(ret))
								pixelcount[ret] = 1;
							else
								pixelcount[ret] = pixelcount[ret] + 1;
						}
					}
				}
			}
			finally
			{
				deviceContext.ImmediateContext.UnmapSubresource(buffer, 0);
			}
			// For example, with minpixelcount 3, an object covering 5 pixels is kept and one
			// covering 2 is dropped.
			List<IPickable> ret2 = new List<IPickable>();
			foreach (System.Collections.Generic.KeyValuePair<IPickable, int> kvp in pixelcount)
			{
				if (kvp.Value >= minpixelcount)
					ret2.Add(kvp.Key);
			}
			return ret2;
		}

		/// <summary>
		/// Same counting as the object range read, keyed by face id from the part's mesh colour
		/// map. Colours with no face, including the cleared background unless it is mapped, are not
		/// counted.
		/// </summary>
		public List<int> ReadPickingFaceRangeResults(IDrawingPass drawingPass, IPartInstanceDataModel part, Point mousemin, Point mousemax, int minpixelcount)
		{
			bool bigPick = Math.Abs(mousemax.X - mousemin.X) > 20 || Math.Abs(mousemax.Y - mousemin.Y) > 20;
			Low.RenderTarget target = bigPick ? pickingTargetBig : pickingTarget;
			Direct3D11.Texture2D buffer = bigPick ? readSurfaceBig : readSurface;
			deviceContext.ImmediateContext.CopyResource(target.GetUnderlyingResource(), buffer);
			Dictionary<int, int> pixelcount = new Dictionary<int, int>();
			try
			{
				SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(buffer, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
				IAnimationAssetAccessor anim = ((IHierarchicalContext)_context.Parent).FindAllDescendentsInclusive<IDocumentBaseContext>().First().Get<IAnimationAssetAccessor>();
				IMeshWrapper mesh = anim.GetAsset(part.InventoryPart) as IMeshWrapper;
				for (int x = 0; x < target.Resolution.X; x++)
				{
					for (int y = 0; y < target.Resolution.Y; y++)
					{
						stream.Seek(box.RowPitch * y + x * 4, IO.SeekOrigin.Begin);
						Color4 c = new Color4(0, 0, 0, 0)
						{
							R = (byte)stream.ReadByte(),
							G = (byte)stream.ReadByte(),
							B = (byte)stream.ReadByte(),
							A = (byte)stream.ReadByte()
						};
						c.A = 255;

						int faceId = -1;
						if (!mesh.FacesColorToIndexMap.TryGetValue(c, out faceId))
							faceId = -1;

						if (faceId != -1)
						{
							if (!pixelcount.ContainsKey(faceId))
								pixelcount[faceId] = 1;
							else
								pixelcount[faceId] += 1;
						}
					}
				}
			}
			finally
			{
				deviceContext.ImmediateContext.UnmapSubresource(buffer, 0);
			}
			List<int> ret2 = new List<int>();
			foreach (var kvp in pixelcount)
			{
				if (kvp.Value >= minpixelcount)
					ret2.Add(kvp.Key);
			}
			return ret2;
		}

		/// <summary>
		/// Decodes the centre pixel of the high-precision buffer as a normal. Each channel is
		/// mapped from 0..1 to -1..1, so 0.5 becomes 0 and 1 becomes 1. A hit is reported when W
		/// exceeds 0.01.
		/// </summary>
		public Float3 ReadPickingNormalResults(IDrawingPass iDrawingPass, out bool hitSomething)
		{
			/*Reused Position Picking Results buffer read*/
			Float4 retPosSquare = ReadFromHighBitPickTarget();
			hitSomething = retPosSquare.W > 0.01f;
			return new Float3(retPosSquare.X * 2 - 1, retPosSquare.Y * 2 - 1, retPosSquare.Z * 2 - 1);
		}

		/// <summary>
		/// Positions are stored as 0..1 fractions of the draw list's overall bounding box. Each
		/// axis is scaled back: X = 0.25 with box X from -10 to 30 gives 0.25*40-10 = 0. The W
		/// channel again marks a hit.
		/// </summary>
		public Float3 ReadPickingPositionResults(IDrawingPass drawingPass, out bool hitSomething)
		{
			Float4 retPos = ReadFromHighBitPickTarget();
			Daldarix.Common.Base.GeometryMath.AxisAlignedBoundingBox box = drawingPass.DrawList.GenerateOverallBoundingBox();
			retPos.X = retPos.X * (box.max.X - box.min.X) + box.min.X;
			retPos.Y = retPos.Y * (box.max.Y - box.min.Y) + box.min.Y;
			retPos.Z = retPos.Z * (box.max.Z - box.min.Z) + box.min.Z;
			hitSomething = retPos.W > 0.01f;
			return new Float3(retPos.X, retPos.Y, retPos.Z);
		}
		#endregion

		#region Picking Helpers
		/// <summary>
		/// Copies the 16x16 high-precision target to readSurface16 and decodes its centre texel
		/// into a Float4. It asks GetHighDefPickingFormat again, so the decoding always matches the
		/// format the surfaces were created with. A format not listed in the switch leaves
		/// Float4.Origin.
		/// </summary>
		private Float4 ReadFromHighBitPickTarget()
		{
			Float4 retPos = Float4.Origin;
			deviceContext.ImmediateContext.CopyResource(pickingTarget16.GetUnderlyingResource(), readSurface16);
			try
			{
				DXGI.Format format = GetHighDefPickingFormat(deviceContext.Device);
				/*hard coding these box/pixel offsets for the small picking buffer*/
				int pixelStride = 8;
				// pixelStride is the bytes per texel: 16 for four 32-bit floats, 4 for R8G8B8A8,
				// and the default 8 for both 16-bit formats.
				switch (format)
				{
					case DXGI.Format.R32G32B32A32_Float:
						pixelStride = 16;
						break;
					case DXGI.Format.R8G8B8A8_UNorm:
						pixelStride = 4;
						break;
				}
				SDX.DataBox box = deviceContext.ImmediateContext.MapSubresource(readSurface16, 0, 0, D3d11.MapMode.Read, D3d11.MapFlags.None, out var stream);
				int px = 8;
				// px*(RowPitch + pixelStride) equals row 8 plus column 8. For 32-bit floats on a
				// 256-byte pitch that is 8*256 + 8*16 = 2176.
				stream.Seek(px * (box.RowPitch + pixelStride), IO.SeekOrigin.Begin);
				switch (format)
				{
					case DXGI.Format.R32G32B32A32_Float:
						retPos.X = stream.Read<float>();
						retPos.Y = stream.Read<float>();
						retPos.Z = stream.Read<float>();
						retPos.W = stream.Read<float>();
						break;
					case DXGI.Format.R16G16B16A16_UNorm:
						{
							// Each channel is two bytes, low byte first. They are combined and
							// divided by 65535, so 32768 becomes about 0.5.
							ushort x = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort y = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort z = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort w = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							float wf = w / 65535.0f;
							retPos = new Float4(x / 65535.0f, y / 65535.0f, z / 65535.0f, wf);
						}
						break;
					case DXGI.Format.R8G8B8A8_UNorm:
						retPos.X = stream.ReadByte() / 255.0f;
						retPos.Y = stream.ReadByte() / 255.0f;
						retPos.Z = stream.ReadByte() / 255.0f;
						retPos.W = stream.ReadByte() / 255.0f;
						break;
					// Each channel is read as a raw 16-bit pattern and turned into a float by
					// DrawHelpers.FloatFromHalf.
					case DXGI.Format.R16G16B16A16_Float:
						{
							ushort x = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort y = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort z = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							ushort w = (ushort)(stream.ReadByte() + (stream.ReadByte() << 8));
							retPos.W = DrawHelpers.FloatFromHalf(w);
							retPos.X = DrawHelpers.FloatFromHalf(x);
							retPos.Y = DrawHelpers.FloatFromHalf(y);
							retPos.Z = DrawHelpers.FloatFromHalf(z);
						}
						break;
				}
			}
			finally
			{
				deviceContext.ImmediateContext.UnmapSubresource(readSurface16, 0);
			}
			return retPos;
		}

		
		/// <summary>
		/// The id targets and their staging copies all use this 8-bit RGBA layout, which the
		/// 4-bytes-per-pixel reads rely on.
		/// </summary>
		static DXGI.Format GetPickingFormat()
		{
			return DXGI.Format.R8G8B8A8_UNorm;
		}

		/// <summary>
		/// Returns the most precise format the helpers report as renderable, in this order: 32-bit
		/// float, 16-bit UNorm, then 8-bit UNorm. It falls back to 8-bit when none is reported. The
		/// device argument is not consulted.
		/// </summary>
		DXGI.Format GetHighDefPickingFormat(D3d11.Device device)
		{
			if (drawHelpers.CanRenderTo(DXGI.Format.R32G32B32A32_Float, false))
				return DXGI.Format.R32G32B32A32_Float;
			if (drawHelpers.CanRenderTo(DXGI.Format.R16G16B16A16_UNorm, false))
				return DXGI.Format.R16G16B16A16_UNorm;
			if (drawHelpers.CanRenderTo(DXGI.Format.R8G8B8A8_UNorm, false))
				return DXGI.Format.R8G8B8A8_UNorm;
			return DXGI.Format.R8G8B8A8_UNorm;
		}

		/// <summary>
		/// These getters return whatever the field holds, so the result is null until the first
		/// matching Generate call or after the targets were cleaned.
		/// </summary>
		public ITextureUsage GetPickTarget()
		{
			return pickingTarget;
		}

		public ITextureUsage GetPickTargetHigh()
		{
			return pickingTarget16;
		}

		public ITextureUsage GetPickTargetBig()
		{
			return pickingTargetBig;
		}
		#endregion

		#region DeviceEvent Handling
		void deviceContext_DeviceCreated(object sender, DeviceEventArgs eventArgs)
		{
			InitializeDeviceData();
		}

		/// <summary>
		/// Builds one special-output material per enum value and the two fixed 16x16 staging
		/// surfaces. It requires deviceContext.Device to be set. The large staging surface is left
		/// to SetupTargetTexture because its size depends on the rectangle.
		/// </summary>
		void InitializeDeviceData()
		{
			Array k = Enum.GetValues(typeof(MaterialDescription.SpecialOutputEnum));
			specialOutMat = new Daldarix.Common.Graphics.Material.UserMaterial[k.Length];
			for (int i = 0; i < specialOutMat.Length; i++) {
				var mat = new Daldarix.Common.Graphics.Material.SpecialOutputMaterial();
				mat.OutputType = (MaterialDescription.SpecialOutputEnum)i;
				specialOutMat[i] = mat;
			}

			readSurfaceDesc = new Direct3D11.Texture2DDescription();
			readSurfaceDesc.ArraySize = 1;
			readSurfaceDesc.BindFlags = SDX.Direct3D11.BindFlags.None;
			readSurfaceDesc.CpuAccessFlags = SDX.Direct3D11.CpuAccessFlags.Read;
			readSurfaceDesc.Format = GetPickingFormat();
			readSurfaceDesc.Height = SmallPickBufferSize;
			readSurfaceDesc.MipLevels = 1;
			readSurfaceDesc.OptionFlags = SDX.Direct3D11.ResourceOptionFlags.None;
			readSurfaceDesc.Usage = SDX.Direct3D11.ResourceUsage.Staging;
			readSurfaceDesc.SampleDescription = new SDX.DXGI.SampleDescription(1, 0);
			readSurfaceDesc.Width = SmallPickBufferSize;

			readSurface16Desc = new Direct3D11.Texture2DDescription();
			readSurface16Desc.ArraySize = 1;
			readSurface16Desc.BindFlags = SDX.Direct3D11.BindFlags.None;
			readSurface16Desc.CpuAccessFlags = SDX.Direct3D11.CpuAccessFlags.Read;
			readSurface16Desc.Format = GetHighDefPickingFormat(deviceContext.Device);
			readSurface16Desc.Height = SmallPickBufferSize;
			readSurface16Desc.MipLevels = 1;
			readSurface16Desc.OptionFlags = SDX.Direct3D11.ResourceOptionFlags.None;
			readSurface16Desc.Usage = SDX.Direct3D11.ResourceUsage.Staging;
			readSurface16Desc.SampleDescription = new SDX.DXGI.SampleDescription(1, 0);
			readSurface16Desc.Width = SmallPickBufferSize;

			readSurface = new D3d11.Texture2D(deviceContext.Device, readSurfaceDesc);
			readSurface16 = new D3d11.Texture2D(deviceContext.Device, readSurface16Desc);
		}

		/// <summary>
		/// Frees only the staging surfaces and nulls them. Render targets are handled by device
		/// loss and VRAM cleaning. After this, a Read call needs InitializeDeviceData to have run
		/// again from DeviceCreated.
		/// </summary>
		void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
		{
			if (readSurface != null)
				readSurface.Dispose();
			if (readSurface16 != null)
				readSurface16.Dispose();
			if (readSurfaceBig != null)
				readSurfaceBig.Dispose();

			readSurface = null;
			readSurface16 = null;
			readSurfaceBig = null;
		}

		void deviceContext_DeviceReset(object sender, DeviceEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Device loss and VRAM cleaning drop the GPU render targets only. Each one is rebuilt
		/// lazily by the next Generate call through SetupTargetTexture.
		/// </summary>
		void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
		{
			CleanPickingTargets();
		}

		void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
		{
			CleanPickingTargets();
		}

		/// <summary>
		/// Disposes each existing target and nulls its field, so the null checks in
		/// SetupTargetTexture and the closest-pixel reads see it as missing.
		/// </summary>
		void CleanPickingTargets()
		{
			if (pickingTarget != null) {
				pickingTarget.Dispose();
				pickingTarget = null;
			}
			if (pickingTarget16 != null) {
				pickingTarget16.Dispose();
				pickingTarget16 = null;
			}
			if (pickingTargetBig != null) {
				pickingTargetBig.Dispose();
				pickingTargetBig = null;
			}
		}
		#endregion

		#region IDisposable Implementation
		private bool _disposedValue = false; // To detect redundant calls
		/// <summary>
		/// Frees all six GPU resources on the first call only; _disposedValue makes later calls do
		/// nothing. Device event handlers are not unsubscribed here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue) {
				if (disposing) {
					pickingTarget?.Dispose();
					pickingTarget16?.Dispose();
					pickingTargetBig?.Dispose();
					readSurface?.Dispose();
					readSurface16?.Dispose();
					readSurfaceBig?.Dispose();
				}
				_disposedValue = true;
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			FromSystem.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
