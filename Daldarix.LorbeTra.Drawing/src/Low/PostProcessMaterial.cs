using System;
using System.Reflection;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Low
{
	[Serializable]
	[Obfuscation( Exclude = true )]
	public class PostProcessMaterial : UserMaterial
	{
		/// <summary>
		/// -1 is the initial value of both formats until a caller assigns one.
		/// </summary>
		public int PostProcessMapFormat { get; set; } = -1;
		public int PostProcessLuminanceFormat { get; set; } = -1;

		private ITextureUsage				textureMap;
		private ITextureUsage				addMap;
		private ITextureUsage				luminanceMap;
		private Int2	usePartialResolution;
		private Int2	usePartialResolutionAdd;
		/// <summary>
		/// 1 means an opaque copy. Any other value switches Copy to CopyBlend in
		/// GenerateMaterialHash.
		/// </summary>
		private float				copyBlendValue = 1.0f; // For post processing copy using a contant alpha value
		private float				cubeGlossPostProcessRoughness = 0.1f;
		private MaterialDescription.PostProcessFilterEnum			postprocessfilter = MaterialDescription.PostProcessFilterEnum.Copy;
		private int					postProcessStage = 0;
		private int					postProcessStagesCount = 1;

		#region public properties

		public override string MaterialType
		{
			get { return "Post Process"; }
		}

		/// <summary>
		/// Used to set post processing source texture and use the additional reflective property of TextureMappingUsage
		/// to figure out which type of post processing should be done next.  Post processing textures must specify a
		/// non full screen resolution.  Override a CubeMap entry here.
		/// </summary>
		public ITextureUsage PostProcessMap
		{
			get { return textureMap; }
			set
			{
				textureMap = value;

				if ( textureMap != null )
				{
					// Taking the texture's own resolution means the ratio in
					// PostProcessPartialTargetSizeRatio starts at 1 by 1. Set UsePartialResolution
					// after this property, or the assignment here overwrites it. A null texture
					// keeps the previous partial resolution.
					usePartialResolution = textureMap.Resolution;
				}
			}
		}

		public Float4 PostProcessMapShiftTile
		{
			get
			{
				// Reads from PostProcessMap, so the texture has to be set before this is queried.
				return new Float4( textureMap.TextureOperations.ShiftS, textureMap.TextureOperations.ShiftT,
					textureMap.TextureOperations.TileS, textureMap.TextureOperations.TileT );
			}
		}

		public float PostProcessMapDepthRange { get; set; }

		public float PostProcessMapDepthMin { get; set; }

		/// <summary>
		/// Used to set additional source textures, pre-multiplied addition and RGB + Depth A,
		/// or expanded LightMap.  Post processing textures must specify a
		/// non full screen resolution. Override RGBAOrDepthMap Entry here.
		/// </summary>
		public ITextureUsage PostProcessAdd
		{
			get { return addMap; }
			set
			{
				addMap = value;

				if ( addMap != null )
				{
					// Same ordering rule as PostProcessMap: assigning a texture resets
					// UsePartialResolutionAdd to the texture's full size.
					usePartialResolutionAdd = addMap.Resolution;
				}
			}
		}

		/// <summary>
		/// Overrides the partial target resolution for the post processing source textures
		/// specifed in PostProcessMap and PostProcessAdd.
		/// </summary>
		public Int2 UsePartialResolution
		{
			get { return usePartialResolution; }
			set { usePartialResolution = value; }
		}

		/// <summary>
		/// Used by DrawPostProcess for set VertexMapping
		/// </summary>
		public Int2 UsePartialResolutionAdd
		{
			get { return usePartialResolutionAdd; }
			set { usePartialResolutionAdd = value; }
		}

		/// <summary>
		/// Used by PostProcessContext for calculating PartialResolutionCoords
		/// </summary>
		public Float2 PostProcessPartialTargetSizeRatio
		{
			get
			{
				// Needs PostProcessMap set, with a nonzero resolution on both axes. Example: a
				// partial resolution of 480x270 on a 1920x1080 texture gives a ratio of 0.25,
				// 0.25.
				Int2 fullsize = textureMap.Resolution;
				return new Float2( ( float )usePartialResolution.x / ( float )fullsize.x, ( float )usePartialResolution.y / ( float )fullsize.y );
			}
		}

		/// <summary>
		/// Used by PostProcessContext for calculating PartialResolutionCoords
		/// </summary>
		public Float2 PostProcessAddPartialTargetSizeRatio
		{
			get
			{
				// Without an additional source, a zero ratio is returned rather than dividing by a
				// missing resolution.
				if ( addMap == null )
					return Float2.Origin;

				Int2 fullsize = addMap.Resolution;
				Float2 ratio = new Float2( ( float )usePartialResolutionAdd.x / ( float )fullsize.x, ( float )usePartialResolutionAdd.y / ( float )fullsize.y );

				return ratio;
			}
		}

		/// <summary>
		/// Used to set an additional source texture that maintains it's original depth range
		/// </summary>
		public ITextureUsage PostProcessLuminance
		{
			get { return luminanceMap; }
			set { luminanceMap = value; }
		}

		public float PostProcessLuminanceDepthRange { get; set; }
		public float PostProcessLuminanceDepthMin { get; set; }

		/// <summary>
		/// Specifies type of post processing filter should be applied to post processing source textures.
		/// </summary>
		public MaterialDescription.PostProcessFilterEnum PostProcessFilter
		{
			get { return postprocessfilter; }
			set { postprocessfilter = value; }
		}

		public float CopyBlendValue
		{
			get { return copyBlendValue; }
			set { copyBlendValue = value; }
		}

		public float CubeGlossPostProcessRoughness
		{
			get { return cubeGlossPostProcessRoughness; }
			set { cubeGlossPostProcessRoughness = value; }
		}

		public int PostProcessStage
		{
			get { return postProcessStage; }
			set { postProcessStage = value; }
		}

		public int PostProcessStagesCount
		{
			get { return postProcessStagesCount; }
			set { postProcessStagesCount = value; }
		}

		public float NumSamplingStages
		{
			// Same value as PostProcessStagesCount, returned as a float.
			get { return postProcessStagesCount; }
		}

		public ITextureUsage PostProcessCubeMap
		{
			// Returns the same texture as PostProcessMap; there is no separate cube map field.
			get { return textureMap; }
		}

		public Float4 TexelSpread
		{
			get { return textureMap.ResolutionSpread; }
		}

		public float PostProcessBlendValue
		{
			get { return copyBlendValue; }
		}

		/// <summary>
		/// Sets gamma correction value to be used with final output image buffer.
		/// </summary>
		public float OutputGammaCorrection { get; set; }

		/// <summary>
		/// Sets output brightness level value to be used with final output image buffer.
		/// </summary>
		public float OutputBrightness { get; set; }

		#region tone mapping settings


		/// <summary>
		/// The WhitePoint > 0, The amount of color visible in the brightest areas of the image.
		/// </summary>
		public Color3F ToneMapWhitePoint { get; set; }

		/// <summary>
		/// The Vignetting [0,1] attenuates FalseColoring by darkening edges of image.
		/// </summary>
		public float ToneMapVignetting { get; set; }

		/// <summary>
		/// The amount of crush in the darkest areas of the image.
		/// </summary>
		public float ToneMapCrushBlacks { get; set; }

		/// <summary>
		/// The BurnHighlights [0,1] squashes almost white pixels towards white... Good for specular.
		/// </summary>
		public float ToneMapBurnHighlights { get; set; }

		/// <summary>
		/// The Saturation radically affects color((.75f).
		/// </summary>
		public float ToneMapSaturation { get; set; }

		/// <summary>
		/// The Cm2Factor Gain and saturation of final bitmap 200 maps to a 18% reflectance surface.
		/// </summary>
		public float ToneMapCM2Factor { get; set; }

		/// <summary>
		/// The FilmIso attenuates saturation (1000).
		/// </summary>
		public float ToneMapFilmIso { get; set; }

		/// <summary>
		/// The CameraShutter attenuates brightness (1 / 65).
		/// </summary>
		public float ToneMapCameraShutter { get; set; }

		/// <summary>
		/// The FNumber.
		/// </summary>
		public float ToneMapFNumber { get; set; }

		/// <summary>
		/// The CameraAperture modifies ToneMapFNumber.
		/// </summary>
		public float ToneMapCameraAperture { get; set; }

		/// <summary>
		/// The CameraFocalLength creates vignetting if it is an extreme value (very short).
		/// </summary>
		public float ToneMapCameraFocalLength { get; set; }


		/// <summary>
		/// Vector from the camera eye position toward the TopLeft view port coordinate.
		/// </summary>
		public Float3 ViewVector00 { get; set; }

		/// <summary>
		/// Vector from the camera eye position toward the TopRight view port coordinate.
		/// </summary>
		public Float3 ViewVector10 { get; set; }

		/// <summary>
		/// Vector from the camera eye position toward the BottomLeft view port coordinate.
		/// </summary>
		public Float3 ViewVector01 { get; set; }

		/// <summary>
		/// Vector from the camera eye position toward the BottomRight view port coordinate.
		/// </summary>
		public Float3 ViewVector11 { get; set; }

		#endregion

		#endregion

		public PostProcessMaterial()
		{
			// A value of 1 is set for both gamma and brightness here; the base class does not
			// provide it.
			OutputGammaCorrection = 1.0f;
			OutputBrightness = 1.0f;
		}

		/// <summary>
		/// Uses material properties to Generate PostProcessFilter
		/// </summary>
		public override MaterialDescription GenerateMaterialHash()
		{
			MaterialDescription hashid = new MaterialDescription();

			hashid.PostProcessFilter = postprocessfilter;
			hashid.PostProcessStage = postProcessStage;
			hashid.PostProcessStagesCount = postProcessStagesCount;

			// Simple copies use blend value to fade bitmaps in and out
			if ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.Copy &&
				copyBlendValue != 1.0f )
			{
				hashid.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyBlend;
			} else
				if ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.CopyBlend &&
						copyBlendValue == 1.0f )
			{
				hashid.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.Copy;
			}

			// Tested against the adjusted filter, so a fading copy never enables the additional
			// source even when one is set and usable.
			hashid.EnablePostProcessingAdd = ( addMap != null &&
				addMap.IsUsableTexture() &&
				hashid.PostProcessFilter != MaterialDescription.PostProcessFilterEnum.CopyBlend );

			return hashid;
		}

		public override Color4F GetPrimaryColoring()
		{
			return Color4F.Black;
		}

		public override bool IsTransparent()
		{
			// Must agree with ModifyDrawState: these are exactly the filters that get a
			// compositing blend state there. Stage 0 of a mipmap pass writes without blending,
			// later stages accumulate onto it.
			if ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.OverlapBlend ||
				( ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.Mipmap && postProcessStage > 0 ) ||
				( postprocessfilter == MaterialDescription.PostProcessFilterEnum.Mipmap4x4 && postProcessStage > 0 ) ) )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Allows material to override drawstate blend settings after base drawstate is set.
		/// Used by PostProcessMaterial for output buffer compositing.
		/// </summary>
		public override void ModifyDrawState( DrawState drawState )
		{
			// Post processing filter right side contains multiple compositing blend types
			if ( ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.Mipmap && postProcessStage > 0 ) ||
				( postprocessfilter == MaterialDescription.PostProcessFilterEnum.Mipmap4x4 && postProcessStage > 0 ) )
			{
				drawState.BlendOperation = BlendOperation.Add;
				drawState.SourceBlend = Blend.One;
				drawState.DestinationBlend = Blend.One;
			} else if ( postprocessfilter == MaterialDescription.PostProcessFilterEnum.OverlapBlend )
			{
				drawState.BlendOperation = BlendOperation.Add;
				drawState.SourceBlend = Blend.SourceAlpha;
				drawState.DestinationBlend = Blend.InvSourceAlpha;
			}
		}

		/// <summary>
		/// For debug display.
		/// </summary>
		public override string ToString()
		{
			return "PostProcessing Material ( " + postprocessfilter.ToString() + " )";
		}
	}
}
