/*
 * Holds one optional texture usage per material map slot (diffuse, specular, metallic, roughness,
 * transparency, bump, flake, flip-flop, clear coat, emissive, sheen and others) and owns releasing
 * them. InitializeFrom reads a TextureSet. For every slot whose source map is non-null, it builds
 * an AssetTextureWrapperUsage bound to the device context's texture asset storage and initializes
 * it with that slot's map, operations and settings. Callers can also read or replace most slots
 * through public properties. Dispose later releases every non-null slot once, and Clone gives a
 * shallow copy that points at the same usage objects.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Manage;
using System;
using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Low
{
    [Obfuscation(Exclude = true)]
    public class TextureUsageSet : IDisposable
	{
        /// <summary>
        /// Each backing field below stays null until InitializeFrom fills it from a non-null source
        /// map or a caller assigns it through the matching property. Null means the slot is unused,
        /// and Dispose skips it.
        /// </summary>
        private ITextureUsage diffuseSurfaceMap;
        /// <summary>
        /// The setter only stores the reference. Whatever the slot held before is not disposed
        /// here, and the stored usage becomes one that this set's Dispose releases.
        /// </summary>
        public ITextureUsage DiffuseSurfaceMap { get => diffuseSurfaceMap; set => diffuseSurfaceMap = value; }

        private ITextureUsage specularSurfaceMap;
        public ITextureUsage SpecularSurfaceMap { get => specularSurfaceMap; set => specularSurfaceMap = value; }

        private ITextureUsage metallicMap;
        public ITextureUsage MetallicMap { get => metallicMap; set => metallicMap = value; }

        private ITextureUsage roughnessMap;
        public ITextureUsage RoughnessMap { get => roughnessMap; set => roughnessMap = value; }

        private ITextureUsage transparencyMap;
        public ITextureUsage TransparencyMap { get => transparencyMap; set => transparencyMap = value; }

        private ITextureUsage decalTransparencyMap;
        public ITextureUsage DecalTransparencyMap { get => decalTransparencyMap; set => decalTransparencyMap = value; }

        private ITextureUsage bumpMap;
        public ITextureUsage BumpMap { get => bumpMap; set => bumpMap = value; }

        private ITextureUsage displacementMap;
        public ITextureUsage DisplacementMap { get => displacementMap; set => displacementMap = value; }
        
        private ITextureUsage anisotropicMap;
        public ITextureUsage AnisotropicMap { get => anisotropicMap; set => anisotropicMap = value; }

        private ITextureUsage anisotropicRotationMap;
        public ITextureUsage AnisotropicRotationMap { get => anisotropicRotationMap; set => anisotropicRotationMap = value; }

        private ITextureUsage flakeColorMap;
        public ITextureUsage FlakeColorMap { get => flakeColorMap; set => flakeColorMap = value; }

        private ITextureUsage flakeCoverageMap;
        public ITextureUsage FlakeCoverageMap { get => flakeCoverageMap; set => flakeCoverageMap = value; }

        private ITextureUsage flakeRoughnessMap;
        public ITextureUsage FlakeRoughnessMap { get => flakeRoughnessMap; set => flakeRoughnessMap = value; }

        private ITextureUsage flakeSizeMap;
        public ITextureUsage FlakeSizeMap { get => flakeSizeMap; set => flakeSizeMap = value; }

        private ITextureUsage flipFlopAmountMap;
        public ITextureUsage FlipFlopAmountMap { get => flipFlopAmountMap; set => flipFlopAmountMap = value; }

        private ITextureUsage flipFlopColorMap;
        public ITextureUsage FlipFlopColorMap { get => flipFlopColorMap; set => flipFlopColorMap = value; }

        private ITextureUsage clearcoatMap;
        public ITextureUsage ClearCoatMap { get => clearcoatMap; set => clearcoatMap = value; }

        private ITextureUsage clearcoatroughnessMap;
        public ITextureUsage ClearCoatRoughnessMap { get => clearcoatroughnessMap; set => clearcoatroughnessMap = value; }

        private ITextureUsage clearcoatnormalMap;
        public ITextureUsage ClearCoatNormalMap { get => clearcoatnormalMap; set => clearcoatnormalMap = value; }

        private ITextureUsage emissiveMap;
        public ITextureUsage EmissiveMap { get => emissiveMap; set => emissiveMap = value; }

        /// <summary>
        /// The sheen, sheen roughness and specular amount slots have no property. Within this class
        /// they are set only by InitializeFrom and released only by Dispose.
        /// </summary>
        private ITextureUsage sheenMap;

        private ITextureUsage sheenRoughnessMap;

        private ITextureUsage specularAmountMap;

        /// <summary>
        /// Fills the slots one after another in a fixed order. If an Initialize call throws part
        /// way, the slots handled before it keep their new usages. Slots whose source map is null
        /// are left untouched, so on a fresh set they stay null and on a reused set they keep their
        /// previous usage.
        /// </summary>
        public void InitializeFrom(TextureSet textureSet, IDeviceAdapterContext deviceAdapterContext)
		{
			// A null textureSet means nothing to load: the method returns without touching any
			// slot and without reading deviceAdapterContext.
			if (null == textureSet)
			{
				return;
			}
			// Example of the per-slot pattern: if DiffuseSurfaceMap is set and SpecularSurfaceMap
			// is null, diffuseSurfaceMap gets a new wrapper initialized from DiffuseSurfaceMap,
			// DiffuseOperations and DiffuseSettings, while specularSurfaceMap keeps its prior
			// value.
			if (textureSet.DiffuseSurfaceMap != null)
			{
				// deviceAdapterContext is dereferenced only inside these branches, so a null
				// context throws NullReferenceException only when at least one source map is
				// non-null. The wrapper is first created against the shared texture asset storage
				// and then initialized through an IAssetTextureWrapperUsage cast of the field.
				this.diffuseSurfaceMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.diffuseSurfaceMap).Initialize(textureSet.DiffuseSurfaceMap, textureSet.DiffuseOperations, textureSet.DiffuseSettings);
			}
			if (textureSet.SpecularSurfaceMap != null)
			{
				this.specularSurfaceMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.specularSurfaceMap).Initialize(textureSet.SpecularSurfaceMap, textureSet.SpecularOperations, textureSet.SpecularSettings);

			}
			if (textureSet.MetallicMap != null)
			{
				this.metallicMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.metallicMap).Initialize(textureSet.MetallicMap, textureSet.MetallicOperations, textureSet.MetallicSettings);

			}
			if (textureSet.RoughnessMap != null)
			{
				this.roughnessMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.roughnessMap).Initialize(textureSet.RoughnessMap, textureSet.RoughnessOperations, textureSet.RoughnessSettings);

			}
			if (textureSet.BumpMap != null)
			{
				this.bumpMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.bumpMap).Initialize(textureSet.BumpMap, textureSet.BumpOperations, textureSet.BumpSettings);
			}
			if (textureSet.DisplacementMap != null)
			{
				this.displacementMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.displacementMap).Initialize(textureSet.DisplacementMap, textureSet.DisplacementOperations, textureSet.DisplacementSettings);
			}
			if (textureSet.TransparencyMap != null)
			{
				this.transparencyMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.transparencyMap).Initialize(textureSet.TransparencyMap, textureSet.TransparencyOperations, textureSet.TransparencySettings);
			}
			if (textureSet.DecalTransparencyMap != null)
			{
				this.decalTransparencyMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.decalTransparencyMap).Initialize(textureSet.DecalTransparencyMap, textureSet.DecalTransparencyOperations, textureSet.DecalTransparencySettings);
			}
			if (textureSet.AnisotropicMap != null)
			{
				this.anisotropicMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.anisotropicMap).Initialize(textureSet.AnisotropicMap, textureSet.AnisotropicOperations, textureSet.AnisotropicSettings);
			}
			if (textureSet.AnisotropicRotationMap != null)
			{
				this.anisotropicRotationMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.anisotropicRotationMap).Initialize(textureSet.AnisotropicRotationMap, textureSet.AnisotropicRotationOperations, textureSet.AnisotropicRotationSettings);
			}
			if (textureSet.FlakeColorMap != null)
			{
				this.flakeColorMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flakeColorMap).Initialize(textureSet.FlakeColorMap, textureSet.FlakeColorOperations, textureSet.FlakeColorSettings);
			}
			if (textureSet.FlakeCoverageMap != null)
			{
				this.flakeCoverageMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flakeCoverageMap).Initialize(textureSet.FlakeCoverageMap, textureSet.FlakeCoverageOperations, textureSet.FlakeCoverageSettings);
			}
			if (textureSet.FlakeRoughnessMap != null)
			{
				this.flakeRoughnessMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flakeRoughnessMap).Initialize(textureSet.FlakeRoughnessMap, textureSet.FlakeRoughnessOperations, textureSet.FlakeRoughnessSettings);
			}
			if (textureSet.FlakeSizeMap != null)
			{
				this.flakeSizeMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flakeSizeMap).Initialize(textureSet.FlakeSizeMap, textureSet.FlakeSizeOperations, textureSet.FlakeSizeSettings);
			}
			if (textureSet.FlipFlopAmountMap != null)
			{
				this.flipFlopAmountMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flipFlopAmountMap).Initialize(textureSet.FlipFlopAmountMap, textureSet.FlipFlopAmountOperations, textureSet.FlipFlopAmountSettings);
			}
			if (textureSet.FlipFlopColorMap != null)
			{
				this.flipFlopColorMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.flipFlopColorMap).Initialize(textureSet.FlipFlopColorMap, textureSet.FlipFlopColorOperations, textureSet.FlipFlopColorSettings);
			}
			if (textureSet.ClearCoatMap != null)
			{
				this.clearcoatMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.clearcoatMap).Initialize(textureSet.ClearCoatMap, textureSet.ClearCoatOperations, textureSet.ClearCoatSettings);
			}
			if (textureSet.ClearCoatRoughnessMap != null)
			{
				this.clearcoatroughnessMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.clearcoatroughnessMap).Initialize(textureSet.ClearCoatRoughnessMap, textureSet.ClearCoatRoughnessOperations, textureSet.ClearCoatRoughnessSettings);
			}
			if (textureSet.ClearCoatNormalMap != null)
			{
				this.clearcoatnormalMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.clearcoatnormalMap).Initialize(textureSet.ClearCoatNormalMap, textureSet.ClearCoatNormalOperations, textureSet.ClearCoatNormalSettings);
			}
			if (textureSet.EmissiveMap != null)
			{
				this.emissiveMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.emissiveMap).Initialize(textureSet.EmissiveMap, textureSet.EmissiveMapOperations, textureSet.EmissiveMapSettings);
			}
			// From here on the slots go into private fields only, so callers cannot read them back
			// through a property.
			if (textureSet.SheenMap != null)
			{
				this.sheenMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.sheenMap).Initialize(textureSet.SheenMap, textureSet.SheenMapOperations, textureSet.SheenMapSettings);
			}
			if (textureSet.SheenRoughnessMap != null)
			{
				this.sheenRoughnessMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.sheenRoughnessMap).Initialize(textureSet.SheenRoughnessMap, textureSet.SheenRoughnessMapOperations, textureSet.SheenRoughnessMapSettings);
			}
			if (textureSet.SpecularAmountMap != null)
			{
				this.specularAmountMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
				((IAssetTextureWrapperUsage)this.specularAmountMap).Initialize(textureSet.SpecularAmountMap, textureSet.SpecularAmountMapOperations, textureSet.SpecularAmountMapSettings);
			}
		}
		/// <summary>
		/// Returns a shallow copy made by MemberwiseClone: every slot field and _disposedValue is
		/// copied as a reference or value. The copy and this set therefore refer to the same usage
		/// objects. Disposing either one calls Dispose on those shared objects, while the other
		/// set's _disposedValue stays false.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#region IDisposable Support
		/// <summary>
		/// Guards Dispose(bool) so the slot usages are released at most once per instance, however
		/// many times Dispose is called.
		/// </summary>
		private bool _disposedValue = false;

		/// <summary>
		/// Standard dispose pattern: disposing is true when called from Dispose(). With false, no
		/// slot is touched and only the flag is set. Being virtual, it lets a derived class release
		/// its own resources in an override.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// Each slot is released through a null-conditional call, so empty slots are
					// skipped. The order differs from the declaration order, but all 23 slot
					// fields are covered. The fields keep their references afterwards, so the
					// properties still return the disposed usages.
					anisotropicMap?.Dispose();
					anisotropicRotationMap?.Dispose();
					flakeColorMap?.Dispose();
					flakeCoverageMap?.Dispose();
					flakeRoughnessMap?.Dispose();
					flakeSizeMap?.Dispose();
					flipFlopAmountMap?.Dispose();
					flipFlopColorMap?.Dispose();
					clearcoatMap?.Dispose();
					clearcoatroughnessMap?.Dispose();
					clearcoatnormalMap?.Dispose();
					bumpMap?.Dispose();
					displacementMap?.Dispose();
					decalTransparencyMap?.Dispose();
					diffuseSurfaceMap?.Dispose();
					metallicMap?.Dispose();
					roughnessMap?.Dispose();
					specularSurfaceMap?.Dispose();
					transparencyMap?.Dispose();
					emissiveMap?.Dispose();
					sheenMap?.Dispose();
					sheenRoughnessMap?.Dispose();
					specularAmountMap?.Dispose();
				}
				// Set even when disposing is false, so a later Dispose() call will not release the
				// slots.
				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Passing true is what makes Dispose(bool) release the slot usages.
			Dispose(true);
			// Tells the runtime that no finalizer needs to run for this object. This only has an
			// effect if a derived class declares a finalizer, since this class declares none.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
