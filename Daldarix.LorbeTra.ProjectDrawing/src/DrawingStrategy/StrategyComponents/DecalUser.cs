/*
 * Turns a model set's decals into drawables on a drawing pass's draw list. SetupDecalsInModelSet
 * orders the decals and drops excluded ones, then hands each to SetupDecalNode. SetupDecalNode
 * checks settings and decal state, resolves the textures, and calls DoDecalOnPart once per target
 * part: the decal's own part, its other part variants when multi-part projection is on, and each
 * patterned part. DoDecalOnPart builds one drawable with alpha blending, a material, texture slots
 * and a coordinate mapping, picks its sublist category, and adds it, plus a mirrored copy for
 * symmetric meshes. Calls share only the toolkit and device context given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
	public class DecalUser
	{
		public DecalUser(IToolKit toolkit, IDeviceAdapterContext deviceAdapterContext)
		{
			this.toolkit = toolkit;
			this.deviceAdapterContext = deviceAdapterContext;
		}

		/// <summary>
		/// Create and add drawables for the decals in the given modelset.
		/// </summary>
		public void SetupDecalsInModelSet( IProjectDrawingStrategy strategy, IDrawingPass drawingPass, IModelSetDataModel modelSet, IList<IBaseDataModel> exclusions)
		{
			List<IDecalDataModel> sortedDecals = modelSet.Decals.ToList();
			// Subtracting left from right sorts by descending SortIndex, so indexes 1, 5, 3 are
			// set up in the order 5, 3, 1.
			sortedDecals.Sort((l, r) => r.SortIndex - l.SortIndex);
			foreach (IDecalDataModel decalDataModel in sortedDecals)
			{
				// A null exclusion list means nothing is excluded; the same list is passed down so
				// single parts can also be skipped.
				if (exclusions == null || !exclusions.Contains( decalDataModel))
					SetupDecalNode(strategy, drawingPass, decalDataModel, exclusions);
			}
		}

		/// <summary>
		/// Show the targeted decal components
		/// </summary>
		public void SetupDecalNode( IProjectDrawingStrategy strategy, IDrawingPass drawingPass, IDecalDataModel decalDataModel, IList<IBaseDataModel> exclusions)
		{
			// A decal is drawn only when the pass's settings show decals and the decal is both
			// active and enabled.
			if (!drawingPass.FrameContext.DrawingSettings.ShowDecals)
				return;
			if (!decalDataModel.Active || !decalDataModel.Enabled)
				return;
			var decalTexture = decalDataModel.Texture;

			// not asset, no drawable
			if (decalTexture == null)
				return;
			
			// If the asset is not an ITextureWrapper, this is null and BuildTextureUsageForTexture
			// then leaves the slots that use it empty.
			var decalAsset = strategy.AssetAccessor.GetAsset(decalTexture) as ITextureWrapper;
			var decalTranspAsset = strategy.AssetAccessor.GetAsset(decalDataModel.TransparencyTexture) as ITextureWrapper;
			// This one combined object goes to every DoDecalOnPart call below, so flags the
			// bump-map branch sets on it carry into the later parts.
			var decalTextureOperations = TextureOperations.CombineTextureOperations(decalDataModel.TextureOperations,
				decalTexture.TextureOperations);

			// Stays identity for a detached decal; for an attached decal it becomes its part's
			// mesh world matrix, the source frame for the other part variants.
			var meshWorldMatrix = Matrix34.Identity;
			
			// An attached decal is already in its part's frame, so no part transform is applied. A
			// detached decal with a part is projected with doPartTransform set and an identity
			// source.
			if( !decalDataModel.DetachedDecal)
			{
				meshWorldMatrix= DoDecalOnPart(strategy, drawingPass, decalDataModel, decalTexture, decalAsset, decalTextureOperations,
				                               decalTranspAsset, false, Matrix34.Identity, decalDataModel.Part, exclusions);
			}
			else if ( decalDataModel.Part != null)
			{
				DoDecalOnPart(strategy, drawingPass, decalDataModel, decalTexture, decalAsset, decalTextureOperations, decalTranspAsset,
				                      true, meshWorldMatrix, decalDataModel.Part, exclusions);
			}

			if( decalDataModel.EnableMultiplePartProjection)
			{
				foreach (var partVariantDataModel in decalDataModel.OtherPartVariants)
				{
					// Skips the decal's own part so that it is not drawn twice.
					if( partVariantDataModel != decalDataModel.Part)
						DoDecalOnPart(strategy, drawingPass, decalDataModel, decalTexture, decalAsset, decalTextureOperations, decalTranspAsset,
					                      true, meshWorldMatrix, partVariantDataModel, exclusions);
				}
			}
			// Patterned parts are always drawn without a part transform, even when the decal is
			// inactive on its main part.
			foreach (var patternedPart in decalDataModel.PatternedParts)
				DoDecalOnPart(strategy, drawingPass, decalDataModel, decalTexture, decalAsset, decalTextureOperations, decalTranspAsset,
				                      false, Matrix34.Identity, patternedPart, exclusions);
		}


		/// <summary>
		/// Returns the part's mesh world matrix even when nothing is drawn (identity only for null
		/// inputs), so the caller can still use it as a source frame.
		/// </summary>
		private Matrix34 DoDecalOnPart( IProjectDrawingStrategy strategy, IDrawingPass drawingPass,
		                                     IDecalDataModel decalDataModel, IInventoryTextureDataModel decalTexture, 
		                                     ITextureWrapper decalAsset,  TextureOperations decalTextureOperations, ITextureWrapper decalTranspAsset, 
		                                     bool doPartTransform,  Matrix34 sourcePartTransform, IPartInstanceDataModel partInstanceDataModel, IList<IBaseDataModel> exclusions )
		{
			if (decalDataModel == null || partInstanceDataModel == null)
				return Matrix34.Identity;

			var drawable = new Drawable();
			
			if (strategy.EnableMotionBlur)
				drawable.WorldMatrix = partInstanceDataModel.GetMeshWorldMatrixWithMotionOffset(strategy.MotionBlurSampleTime);
			else
				drawable.WorldMatrix = partInstanceDataModel.GetMeshWorldMatrix();
				
			// The world matrix is set before these skip checks so that every early return still
			// gives a valid matrix.
			if (exclusions != null)
			{
				if (exclusions.Contains(decalDataModel) || exclusions.Contains(partInstanceDataModel))
					return drawable.WorldMatrix;
			}
			if( !partInstanceDataModel.IsActive())
				return drawable.WorldMatrix;

			// Environment-only parts, flagged on the part or its model, get decals only in the
			// DrawScene and DrawSceneAA passes.
			if(partInstanceDataModel.Model.ShowInEnvironmentPassesOnly || partInstanceDataModel.ShowInEnvironmentPassesOnly)
			{
				if( drawingPass.DrawingPassType != DrawingPassTypes.DrawScene &&
				    drawingPass.DrawingPassType != DrawingPassTypes.DrawSceneAA)
					return drawable.WorldMatrix;
			}

			drawable.Pickable = new DecalPickable {Data = decalDataModel};

			// traditional alpha blending
			drawable.DrawState.BlendOperation = BlendOperation.Add;
			drawable.DrawState.SourceBlend = Blend.SourceAlpha;
			drawable.DrawState.DestinationBlend = Blend.InvSourceAlpha;

			// LessEqual lets the decal pass the depth test on the surface it lies on, and with
			// depth writes off it does not hide what is drawn after it.
			drawable.DrawState.DepthFunction = Compare.LessEqual;
			drawable.DrawState.ControlDepthTest = true;
			drawable.DrawState.EnableDepthWrite = false;	

			// Pixels whose alpha is not greater than the reference value are discarded instead of
			// blended.
			drawable.DrawState.EnableAlphaTest = true;
			drawable.DrawState.AlphaTestFunction = Compare.Greater;

			// The sort order comes from the inventory part's model draw state, or falls back to
			// the Decals order when there is no inventory part.
			drawable.DrawState.TransparencySortingOrder = partInstanceDataModel.InventoryPart != null
				? ((IDrawState)partInstanceDataModel.InventoryPart).ModelDrawState.TransparencySortingOrder
				: TransparencySortingOrder.Decals;

			drawable.LocalLightingGuid = partInstanceDataModel.Model.Guid;

			drawable.TextureUsageSet = new TextureUsageSet();

			// Example: decal opacity 0.5 and material opacity 0.8 give 0.4; a part OpacityResolved
			// of 0.5 and model opacity 1 then give 0.2. The part factors come from the decal's own
			// part, even when a variant or patterned part is being drawn.
			drawable.DrawState.OpacityMultiplier = decalDataModel.Opacity * (decalDataModel.Material?.GetOpacity() ?? 1.0f);
			if ( decalDataModel.Part != null)
			{
				drawable.DrawState.OpacityMultiplier *= decalDataModel.Part.OpacityResolved;
				drawable.DrawState.OpacityMultiplier *= decalDataModel.Part.Model?.Opacity ?? 1.0f;
			}

			// Any other winding value leaves the visibility mode as the drawable's default.
			if(decalDataModel.Winding == Winding.Clockwise)
				drawable.DrawState.VisibilityMode = Visibility.Clockwise;
			else if( decalDataModel.Winding == Winding.CounterClockwise)
				drawable.DrawState.VisibilityMode = Visibility.CounterClockwise;

			// use material from decal to preserve properties such as emissive
			var decalMaterialDataModel = decalDataModel.Material;
			// The base material and textures describe the target part; the bump-map branch uses
			// them and so does the category choice.
			var baseMaterial = toolkit.DefaultMaterial;
			if( partInstanceDataModel.Material != null)
				baseMaterial = partInstanceDataModel.Material.Material;

			var projectHelper = strategy.DocumentContext.GetService<IProjectHelpers>();
			var baseTextures = projectHelper.GetTexturesFromMaterial(partInstanceDataModel.Material);

			// build drawable texture uses
			if(decalDataModel.BumpMapDecal)
			{
				// There are four texture cases, tried in order: bump-map decal, pass material
				// override, decal material, plain white matte. In the bump-map case the part keeps
				// its own surface, the decal image feeds the BumpMap slot, and a white texture
				// with the decal's handle supplies the transparency map.
				drawable.Material = decalDataModel.EnableDecalAppearance ? baseMaterial : null;
				drawable.TextureUsageSet.InitializeFrom(baseTextures, deviceAdapterContext);
				decalTextureOperations.EnableTransparentBorder = true;
				drawable.TextureUsageSet.BumpMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, decalTextureOperations, decalTexture.TextureSettings);
				decalTextureOperations.EnableTransparencyFromAlpha = decalDataModel.DecalImageMaskType != DecalMaskType.EmbeddedAlphaMask;
				drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(toolkit.White2DTexture, decalTexture.AssetHandle, (TextureOperations)decalTextureOperations.Clone(), decalTexture.TextureSettings);
			}
			else if( drawingPass.DrawingState.MaterialOverride != null)
			{
				// A pass override is set by callers such as DropTargetVisualizer. When decal
				// appearance is off the material is null and is replaced by white matte below.
				drawable.Material = decalDataModel.EnableDecalAppearance ? drawingPass.DrawingState.MaterialOverride : null;
				drawable.TextureUsageSet.InitializeFrom(drawingPass.DrawingState.MaterialOverrideTextureSet, deviceAdapterContext);
				if (decalDataModel.ShowDecalTexture)
                {
					// Here the diffuse slot uses the decal's own operations, not the ones combined
					// with the texture's operations.
					var tempOps = decalDataModel.TextureOperations;
					drawable.TextureUsageSet.DiffuseSurfaceMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, tempOps, decalTexture.TextureSettings);
				}

				// A clone is made so that these transparency flags do not alter the combined
				// operations shared with the other parts.
				var decalTextureOperationsAlt = (TextureOperations)decalTextureOperations.Clone();
				decalTextureOperationsAlt.EnableTransparentBorder = true;
				decalTextureOperationsAlt.EnableTransparencyFromAlpha = decalDataModel.DecalImageMaskType != DecalMaskType.EmbeddedAlphaMask;
				decalTextureOperationsAlt.EnableInversion = decalDataModel.InvertTransparencyTexture;
				// A separate mask file is used only when the mask type asks for one and a
				// transparency texture exists. Its alpha flag is then turned off. Otherwise the
				// decal image itself is the transparency map.
				if (decalDataModel.DecalImageMaskType == DecalMaskType.AlphaMaskFromFile && decalDataModel.TransparencyTexture != null)
				{
					decalTextureOperationsAlt.EnableTransparencyFromAlpha = false;
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalTranspAsset, decalDataModel.TransparencyTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
				else
				{
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
			}
			else if( decalMaterialDataModel != null)
			{
				// The decal's own material and textures are kept so that properties such as
				// emissive show.
				drawable.Material = decalDataModel.EnableDecalAppearance ? decalMaterialDataModel.Material : null;
				drawable.TextureUsageSet.InitializeFrom( projectHelper.GetTexturesFromMaterial( decalMaterialDataModel), deviceAdapterContext);
                if (decalDataModel.ShowDecalTexture)
                {
					var tempOps = decalDataModel.TextureOperations;
					drawable.TextureUsageSet.DiffuseSurfaceMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, tempOps, decalTexture.TextureSettings);
				}

				var decalTextureOperationsAlt = (TextureOperations)decalTextureOperations.Clone();
				decalTextureOperationsAlt.EnableTransparentBorder = true;
				decalTextureOperationsAlt.EnableTransparencyFromAlpha = decalDataModel.DecalImageMaskType != DecalMaskType.EmbeddedAlphaMask;
				decalTextureOperationsAlt.EnableInversion = decalDataModel.InvertTransparencyTexture;
				if ( decalDataModel.DecalImageMaskType == DecalMaskType.AlphaMaskFromFile && decalDataModel.TransparencyTexture != null)
				{
					decalTextureOperationsAlt.EnableTransparencyFromAlpha = false;
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalTranspAsset, decalDataModel.TransparencyTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
				else
				{
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
			}
			else
			{
				// Without an override or a decal material, a white matte base shows the decal
				// texture unchanged.
				drawable.Material = new MatteMaterial {DiffuseColor = Color3F.White};
				drawable.TextureUsageSet = new TextureUsageSet();
				if (decalDataModel.ShowDecalTexture)
				{
					drawable.TextureUsageSet.DiffuseSurfaceMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, decalTextureOperations, decalTexture.TextureSettings);
				}

				var decalTextureOperationsAlt = (TextureOperations)decalTextureOperations.Clone();
				decalTextureOperationsAlt.EnableTransparentBorder = true;
				decalTextureOperationsAlt.EnableTransparencyFromAlpha = decalDataModel.DecalImageMaskType != DecalMaskType.EmbeddedAlphaMask;
				decalTextureOperationsAlt.EnableInversion = decalDataModel.InvertTransparencyTexture;
				if ( decalDataModel.DecalImageMaskType == DecalMaskType.AlphaMaskFromFile && decalDataModel.TransparencyTexture != null)
				{
					decalTextureOperationsAlt.EnableTransparencyFromAlpha = false;
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalTranspAsset, decalDataModel.TransparencyTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
				else
				{
					drawable.TextureUsageSet.DecalTransparencyMap = BuildTextureUsageForTexture(decalAsset, decalTexture.AssetHandle, decalTextureOperationsAlt, decalTexture.TextureSettings);
				}
			}

			// Covers the branches that left the material null because decal appearance is off.
			if( drawable.Material == null)
				drawable.Material = new MatteMaterial {DiffuseColor = Color3F.White };

			// A part whose inventory part does not resolve to a mesh gets no decal.
			drawable.MeshWrapper = strategy.AssetAccessor.GetAsset( partInstanceDataModel.InventoryPart) as IMeshWrapper;
            if (drawable.MeshWrapper == null)
                return (drawable.WorldMatrix);
			drawable.PartNodeGuid = partInstanceDataModel.Guid;
			drawable.UseLocalLighting = false;

			if( !partInstanceDataModel.IsActive())
				return drawable.WorldMatrix;

			// Ortho is the default, so a mapping value not listed below keeps an ortho mapping.
			TextureCoordinateMapping textureCoordinatesMapping = new TextureCoordinateMappingOrtho();
			switch (decalDataModel.DecalCoordinateMapping)
			{
				case TextureCoordinateGenerationEnum.Cylindrical:
					// Y is scaled by the reciprocal of the projection height: a height of 4 maps 4
					// units along Y to one unit of texture space. The zero translation leaves the
					// scale unchanged.
					textureCoordinatesMapping = new TextureCoordinateMappingCylinder(
						Matrix34.Scale(new Float3(1.0f, 1.0f / decalDataModel.ProjectionMappingHeight, 1.0f)) *
						Matrix34.Translation(0.0f, 0.0f, 0.0f));
					break;
				case TextureCoordinateGenerationEnum.Spherical:
					textureCoordinatesMapping = new TextureCoordinateMappingSphere();
					break;
				case TextureCoordinateGenerationEnum.Boxmap:
					textureCoordinatesMapping = new TextureCoordinateMappingBox();
					break;
				case TextureCoordinateGenerationEnum.Ortho:
					textureCoordinatesMapping = new TextureCoordinateMappingOrtho();
					break;
				case TextureCoordinateGenerationEnum.None:
					// With no mapping there is no override, and the projection block below is
					// skipped.
					textureCoordinatesMapping = null;
					break;
			}

			// still need to, set coordinates reference frame to whole part, decal is positioned in part frame
			// undo translation by matrix multiplication
			if( textureCoordinatesMapping is TextureCoordinateMappingProcedural)
			{
				// Only procedural mappings get the decal's local projection folded into their
				// texgen transform.
				var proceduralModifier = (textureCoordinatesMapping as TextureCoordinateMappingProcedural);
				var localSpaceProjectionAndWorld = decalDataModel.LocalSpaceProjection;
				// mirror system has -Y through the center, while projection map is Z toward the viewer. So flip the Y's (and B's in 3x4 matrix space)
				if (textureCoordinatesMapping is TextureCoordinateMappingOrtho)
				{
                    // For ortho, the B part is scaled by the maximum projection depth, so a depth
                    // of 2 doubles it.
                    localSpaceProjectionAndWorld.B *= decalDataModel.MaximumProjectionDepth;
				}

				// source spaces are all in origin of body local space
				if (doPartTransform)
				{
					// For projected parts, the projection is moved from the source part's frame
					// through world space into this part's local frame by applying the inverse of
					// this part's world matrix. A detached decal's source is identity, so only the
					// inverse applies.
					localSpaceProjectionAndWorld = localSpaceProjectionAndWorld * sourcePartTransform;
					var TranslationInvert = (drawable.WorldMatrix).Invert();
					localSpaceProjectionAndWorld = localSpaceProjectionAndWorld * TranslationInvert;
				}
            
				// The projection is appended after the mapping's existing inverse transform.
				proceduralModifier.TexGenTransformInverse = proceduralModifier.TexGenTransformInverse * localSpaceProjectionAndWorld;
			}
			drawable.TextureCoordinateMappingOverride = textureCoordinatesMapping;
			
			// consolidate pick situations (detachDecal should not be a callout here)
			IPickable decalPickable = null;
			switch( drawingPass.DrawingState.PickTarget)
			{
				// A pass with no pick target draws decals without a pickable.
				case PickTarget.None:
					break;

				// In a picking pass for shadows or ambient occlusion, decals are left out
				// entirely.
				case PickTarget.AdvancedShadows:
				case PickTarget.AmbientOcclusion:
					if( drawingPass.DrawingState.PickingPass)
						return (drawable.WorldMatrix);
					break;
				// Only a decal pick target hands a pickable to the draw list; other targets add
				// the drawable with a null pickable.
				case PickTarget.Decals:
					decalPickable = new DecalPickable {Data = decalDataModel};
					break;
				default:
					break;
			}

			var category = DetermineDecalSublistCategory(drawable, baseMaterial, baseTextures);
			drawingPass.DrawList.AddDrawable(drawable, decalPickable, category);

			// For meshes with forced symmetry, a clone mirrored across the plane is added with the
			// same pickable and category.
			if( drawable.MeshWrapper.ForceSymmetry)
			{
				Matrix34 flipMatrix = drawable.MeshWrapper.ForcedSymmetricPlane.BuildFlipMatrix();
				Drawable mirroredDrawable = (Drawable) drawable.Clone();
				mirroredDrawable.WorldMatrix =  flipMatrix * mirroredDrawable.WorldMatrix;
				mirroredDrawable.PartLocalMatrix = flipMatrix * mirroredDrawable.PartLocalMatrix;
				mirroredDrawable.IsSymmetriedPart = true;
				drawingPass.DrawList.AddDrawable(mirroredDrawable, decalPickable, category);
			}
	        return drawable.WorldMatrix;
		}

		/// <summary>
		/// Looks up the category the part itself would use with the decal's draw state. When the
		/// decal's own category has a later draw order, that one is kept; otherwise the decal goes
		/// to the transparent decal sublist for its sorting order.
		/// </summary>
		private DrawableSubListCategory DetermineDecalSublistCategory(Drawable d, UserMaterial baseMaterial, TextureSet baseTextureSet)
		{
			var tus = new TextureUsageSet();
			tus.InitializeFrom(baseTextureSet, deviceAdapterContext);
			DrawableSubListCategory baseCategory = DrawList.FindSubListCategoryFor(baseMaterial, tus, d.DrawState);
			DrawableSubListCategory decalCategory = DrawList.FindSubListCategoryForDecal(d.Material, d.TextureUsageSet, d.DrawState);
			if( decalCategory.DrawOrder > baseCategory.DrawOrder)
				return decalCategory;

			return DrawableSubListCategories.GetTransparentDecalSubListCategory(d.DrawState.TransparencySortingOrder);
		}

		// build one of the textures slots for given texture, doesn't assume anything about how many channels given texture will require
		private ITextureUsage BuildTextureUsageForTexture(ITextureWrapper atw, IAssetHandle assetHandle, TextureOperations texOps, TextureSettings texSet  )
		{
			// A null wrapper gives a null slot; a missing transparency asset, for example, leaves
			// DecalTransparencyMap empty.
			if( atw == null)
				return null;

			var assetUsage = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
			var constructionInfo = new TextureConstructionInfo
			{
				ImageHandle = assetHandle as ImageHandle,
				TextureSettings = texSet,
				TextureOperations = texOps
			};
			assetUsage.Initialize( atw, constructionInfo);
			return assetUsage;
		}

		/// <summary>
		/// Supplies the default base material and the white texture that bump-map decals use.
		/// </summary>
		protected readonly IToolKit toolkit;
		private readonly IDeviceAdapterContext deviceAdapterContext;
	}
}
