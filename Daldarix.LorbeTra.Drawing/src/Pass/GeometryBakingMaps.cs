/*
 * Holds the GPU render targets a geometry bake writes into: either one ambient-occlusion target or
 * five spherical-harmonic targets, all sized by Resolution. MapsType records which set currently
 * exists, so each Create call allocates only when a different set is requested and otherwise
 * returns at once. SetResolution must come before a Create call, because the targets take
 * Resolution at creation and a changed resolution disposes them all. Dispose and every rebuild
 * release the targets through ClearMaps.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using System;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class GeometryBakingMaps : IDisposable
	{
		/// <summary>
		/// None means no targets are allocated; ClearMaps resets to it.
		/// </summary>
		public enum MapsTypeEnum
		{
			None,
			AO,
			SHOneSide,
			SHTwoSide
		}

		private bool _disposedValue;

		/// <summary>
		/// Only appears in the debug names given to the targets, so changing it later does not
		/// rename targets that already exist.
		/// </summary>
		public Guid BakingMapId { get; set; }

		/// <summary>
		/// Changed only through SetResolution and read by each Create call as the size of every
		/// target.
		/// </summary>
		public Int2 Resolution { get; private set; }

		/// <summary>
		/// Holds the AO map in AO mode and the 0th-order SH map in two-sided SH mode.
		/// </summary>
		public RenderTarget SHMap0 { get; private set; }

		public RenderTarget SHMap1 { get; private set; }

		public RenderTarget SHMap2 { get; private set; }

		public RenderTarget SHMap3 { get; private set; }

		public RenderTarget SHMap4 { get; private set; }

		public MapsTypeEnum MapsType { get; set; }

		public GeometryBakingMaps()
		{
			MapsType = MapsTypeEnum.None;
		}

		public void SetResolution(Int2 res)
		{
			// An unchanged resolution keeps the current targets. Calling SetResolution(256,256)
			// twice does nothing the second time, while moving to (1024,1024) disposes them and
			// sets None, so the next Create call rebuilds at the new size.
			if (!(Resolution == res))
			{
				Resolution = res;
				ClearMaps();
			}
		}

		/// <summary>
		/// Disposes each non-null target and nulls its slot, so repeated calls never dispose a
		/// target twice.
		/// </summary>
		private void ClearMaps()
		{
			if (SHMap0 != null)
			{
				SHMap0.Dispose();
				SHMap0 = null;
			}
			if (SHMap1 != null)
			{
				SHMap1.Dispose();
				SHMap1 = null;
			}
			if (SHMap2 != null)
			{
				SHMap2.Dispose();
				SHMap2 = null;
			}
			if (SHMap3 != null)
			{
				SHMap3.Dispose();
				SHMap3 = null;
			}
			if (SHMap4 != null)
			{
				SHMap4.Dispose();
				SHMap4 = null;
			}
			// Resetting the type is what makes the next Create call allocate again instead of
			// returning early.
			MapsType = MapsTypeEnum.None;
		}

		public void CreateAORenderTarget(IDeviceContext deviceContext)
		{
			if (MapsType != MapsTypeEnum.AO)
			{
				// Releases any SH targets before reusing the SHMap0 slot for the AO map.
				ClearMaps();
				SHMap0 = new RenderTarget("Baking Map Ambient Occlusion (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap = SHMap0;
				// Half-float RGBA, no mipmaps, with unordered access enabled so the target can
				// also be bound for shader writes.
				sHMap.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				// Border addressing makes samples outside the 0..1 range return the border colour
				// rather than wrapping or clamping to edge texels.
				sHMap.TextureSettings.AddressU = TextureAddress.Border;
				sHMap.TextureSettings.AddressV = TextureAddress.Border;
				sHMap.TextureSettings.AddressW = TextureAddress.Border;
				MapsType = MapsTypeEnum.AO;
			}
		}

		/// <summary>
		/// Builds five targets: SHMap0 to SHMap2 for orders 0 to 2 of the front side, and SHMap3
		/// and SHMap4 for orders 1 and 2 of the back side.
		/// </summary>
		public void CreateSHTwoSidedRenderTargets(IDeviceContext deviceContext)
		{
			if (MapsType != MapsTypeEnum.SHTwoSide)
			{
				ClearMaps();
				SHMap0 = new RenderTarget("Baking Map SH 0th Order (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap = SHMap0;
				sHMap.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				sHMap.TextureSettings.AddressU = TextureAddress.Border;
				sHMap.TextureSettings.AddressV = TextureAddress.Border;
				sHMap.TextureSettings.AddressW = TextureAddress.Border;
				SHMap1 = new RenderTarget("Baking Map SH 1st Order (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap2 = SHMap1;
				sHMap2.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				sHMap2.TextureSettings.AddressU = TextureAddress.Border;
				sHMap2.TextureSettings.AddressV = TextureAddress.Border;
				sHMap2.TextureSettings.AddressW = TextureAddress.Border;
				SHMap2 = new RenderTarget("Baking Map SH 2nd Order (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap3 = SHMap2;
				sHMap3.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				sHMap3.TextureSettings.AddressU = TextureAddress.Border;
				sHMap3.TextureSettings.AddressV = TextureAddress.Border;
				sHMap3.TextureSettings.AddressW = TextureAddress.Border;
				SHMap3 = new RenderTarget("Baking Map SH 1st Order Back (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap4 = SHMap3;
				sHMap4.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				sHMap4.TextureSettings.AddressU = TextureAddress.Border;
				sHMap4.TextureSettings.AddressV = TextureAddress.Border;
				sHMap4.TextureSettings.AddressW = TextureAddress.Border;
				SHMap4 = new RenderTarget("Baking Map SH 2nd Order Back (" + BakingMapId.ToString() + ")");
				RenderTarget sHMap5 = SHMap4;
				sHMap5.InitializeRenderTarget(Resolution, useMipmaps: false, Format.R16G16B16A16_Float, 0, allowUnorderedAccess: true, deviceContext);
				sHMap5.TextureSettings.AddressU = TextureAddress.Border;
				sHMap5.TextureSettings.AddressV = TextureAddress.Border;
				sHMap5.TextureSettings.AddressW = TextureAddress.Border;
				// Set only after all five targets exist.
				MapsType = MapsTypeEnum.SHTwoSide;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				// With disposing false, the render targets are left untouched.
				if (disposing)
				{
					ClearMaps();
				}
				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
