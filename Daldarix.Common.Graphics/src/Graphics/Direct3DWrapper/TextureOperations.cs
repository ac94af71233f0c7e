namespace Daldarix.Common.Graphics.Direct3DWrapper
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using SharpDX;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.Base.Types.MetaData;

	/// <summary>
	/// A simple structure to contain texture operation parameters for use in textured material channels in textured materials
	/// </summary>
	[Serializable]
	[TypeConverter( typeof( ExpandableObjectConverter ) )]
	[Obfuscation( Exclude = true == true )]
	public class TextureOperations : ICloneable
	{
		/// <summary>
		/// Parameter name which uses this texture op, in the case of context-specific texture ops (e.g. sphere/cylinder texture)
		/// </summary>
		public string ParameterName { get; set; }

		/// <summary>
		/// Fields start at the identity value of each operation (gains 1, offsets 0), so a default
		/// instance leaves a texture unchanged and every Enable* query below reports false.
		/// </summary>
		bool enableGreyscaleOperation = false;
		bool enableInversion = false;
		float amplifyOperation = 1.0f;
		float tileS = 1.0f;
		float tileT = 1.0f;
		float shiftS;
		float shiftT;
		float rotation;
		float preScaleS = 1.0f;
		float preScaleT = 1.0f;
		Float3 colorGain = new Float3( 1, 1, 1 );
		Float3 colorOffset = Float3.Origin;
		float gammaCorrection = 1.0f;
		bool enableTransparencyFromAlpha = false;
		bool enableTransparentBorder = false;
		bool enableTextureModulation = true;
		bool flipRB = false;
		bool dropAlpha = false;
		bool enableAlphaToColor = false;
		bool enableScaledGaussian = false;
		bool enablePartialAlphaBlackOut = false;

		/// <summary>
		/// Enables RGBE type processing for the texture.
		/// </summary>
		bool enableRGBEExpansion = false;
		///<inheritdoc/>
		public bool EnableRGBEExpansion
		{
			get { return enableRGBEExpansion; }
			set { enableRGBEExpansion = value; }
		}
		/// <summary>
		/// Texturing should be enabled.
		/// </summary>
		public bool EnableTexturing { get; set; }

		/// <summary>
		/// Hue to shift by
		/// </summary>
		public float Hue { get; set; }

		/// <summary>
		/// Saturation modifier (1 = no change)
		/// </summary>
		public float Saturation { get; set; }

		/// <summary>
		/// offset into pixel values in degamma'd space for Value in HSV color space (0 = no change)
		/// </summary>
		public float Value { get; set; }

		/// <summary>
		/// Input Black Level (0 - 1;")
		/// </summary>
		public float InputBlack { get; set; }

		/// <summary>
		/// Input White Level (0 - 1)
		/// </summary>
		public float InputWhite { get; set; }

		/// <summary>
		/// Input gamma (e.g. a two stage gamma)
		/// </summary>
		public float InputGamma { get; set; }

		/// <summary>
		/// Output black level (e.g. grey, not black)
		/// </summary>
		public float OutputBlack { get; set; }

		/// <summary>
		/// Output white level (e.g. grey, not white)
		/// </summary>
		public float OutputWhite { get; set; }

		/// <summary>
		/// About a pivot point of 0.5, push/pull the contrast in the opening/closing contrast phase... or something (0 = No Change)
		/// </summary>
		public float ContrastFactor { get; set; }

		/// <summary>
		/// Amplification factor to multiple the texture pixel channel values
		/// </summary>
		public float Amplification
		{
			get { return amplifyOperation; }
			set
			{
				amplifyOperation = value;
			}
		}

		/// <summary>
		/// The gain to be applied to the texture pixel channel values
		/// </summary>
		public Float3 ColorGain
		{
			get { return colorGain; }
			set
			{
				colorGain = value;
			}
		}

		/// <summary>
		/// The color offset to be applied to the texture pixel channel values
		/// </summary>
		public Float3 ColorOffset
		{
			get { return colorOffset; }
			set
			{
				colorOffset = value;
			}
		}

		/// <summary>
		/// The gamma correction factor to apply to the texture
		/// </summary>
		public float GammaCorrection
		{
			get { return gammaCorrection; }
			set
			{
				gammaCorrection = value;
			}
		}

		/// <summary>
		/// The tile in the S dimension
		/// </summary>
		public float TileS
		{
			get { return tileS; }
			set
			{
				tileS = value;
			}
		}

		/// <summary>
		/// The tile in the T dimension
		/// </summary>
		public float TileT
		{
			get { return tileT; }
			set
			{
				tileT = value;
				// A zero T tile also switches the transform to ScaleRotateOffset; setting TileT
				// back to a non-zero value never switches it back.
				if (value == 0.0f)
				{
					UvTransform = UvTransformType.ScaleRotateOffset;
				}
			}
		}

		/// <summary>
		/// Presample scale value  for S
		/// </summary>
		public float PreScaleS
		{
			get { return preScaleS; }
			set
			{
				preScaleS = value;
			}
		}

		/// <summary>
		/// Presample scale value  for T
		/// </summary>
		public float PreScaleT
		{
			get { return preScaleT; }
			set
			{
				preScaleT = value;
			}
		}

		/// <summary>
		/// Gets/sets whether to enable an S reflection
		/// </summary>
		public bool FlipS { get; set; }

		/// <summary>
		/// Gets/sets whether to enable a T reflection
		/// </summary>
		public bool FlipT { get; set; }

		/// <summary>
		/// The S shift
		/// </summary>
		public float ShiftS
		{
			get { return shiftS; }
			set
			{
				shiftS = value;
			}
		}

		/// <summary>
		/// The T shift
		/// </summary>
		public float ShiftT
		{
			get { return shiftT; }
			set
			{
				shiftT = value;
			}
		}

		/// <summary>
		/// The rotation angle counter-clockwise (being UV space)
		/// </summary>
		public float Rotation
		{
			get { return rotation; }
			set
			{
				rotation = value;
			}
		}

		/// <summary>
		/// Indicates whether converting to greyscale should be done
		/// </summary>
		public bool EnableGreyscaleOperation
		{
			get { return enableGreyscaleOperation; }
			set
			{
				enableGreyscaleOperation = value;
			}
		}

		/// <summary>
		/// Indicates whether amplification should be done
		/// </summary>
		public bool EnableAmplifyOperation
		{
			// Amplification has no flag of its own: any value other than exactly 1.0 turns it on,
			// including 0, which blacks the texture out.
			get { return amplifyOperation != 1.0f; }
		}

		/// <summary>
		/// Indicates whether to do an inversion operation
		/// </summary>
		public bool EnableInversion
		{
			get { return enableInversion; }
			set
			{
				enableInversion = value;
			}
		}

		/// <summary>
		/// Indicates whether color matrix multiplication should be done
		/// </summary>
		public bool EnableColorMatrix
		{
			get
			{
				// The gain is compared with a tolerance of 1e-6, so a float-noise gain such as
				// 0.9999995 counts as unchanged.
				return !colorGain.Matches( new Float3( 1.0f, 1.0f, 1.0f ), 0.000001f );
			}
		}

		/// <summary>
		/// Indicates whether color offset should be done
		/// </summary>
		public bool EnableColorOffset
		{
			get
			{
				return !colorOffset.Matches( Float3.Origin, 0.000001f );
			}
		}

		/// <summary>
		/// Indicates whether gamma correction should be done
		/// </summary>
		public bool EnableGammaCorrection
		{
			// Exact float comparison: a gamma of 1.0000001 still enables the gamma pass.
			get { return gammaCorrection != 1.0f; }
		}

		/// <summary>
		/// Indicates whether tiling in S should be done
		/// </summary>
		public bool EnableTileS
		{
			// Shift, pre-scale and flip also count as tiling, so changing any one of them enables
			// the S transform even with TileS at 1.
			get { return tileS != 1.0f || shiftS != 0 || preScaleS != 1.0f || FlipS; }
		}

		/// <summary>
		/// Indicates whether tiling in T should be done
		/// </summary>
		public bool EnableTileT
		{
			get { return tileT != 1.0f || shiftT != 0 || preScaleT != 1.0f || FlipT; }
		}

		/// <summary>
		/// Indicates whether transparency in the alpha channel should be done
		/// </summary>
		public bool EnableTransparencyFromAlpha
		{
			get { return enableTransparencyFromAlpha; }
			set
			{
				enableTransparencyFromAlpha = value;
			}
		}

		/// <summary>
		/// Indicates whether transparency from the border should be done
		/// </summary>
		public bool EnableTransparentBorder
		{
			get { return enableTransparentBorder; }
			set
			{
				enableTransparentBorder = value;
			}
		}

		/// <summary>
		/// Indicates whether the texture value should modulate the vertex emittance
		/// </summary>
		public bool EnableTextureModulation
		{
			get { return enableTextureModulation; }
			set
			{
				enableTextureModulation = value;
			}
		}

		/// <summary>
		/// Indicates whether the alpha channel should be converted to color
		/// </summary>
		public bool EnableAlphaToColor
		{
			get { return enableAlphaToColor; }
			set
			{
				enableAlphaToColor = value;
			}
		}

		/// <summary>
		/// Indicates whether the red and blue channels should be flipped
		/// </summary>
		public bool FlipRB
		{

			get { return flipRB; }
			set
			{
				flipRB = value;
			}
		}

		/// <summary>
		/// Indicates whether to drop the alpha channel of a bitmap
		/// </summary>
		public bool DropAlpha
		{
			get { return dropAlpha; }
			set
			{
				dropAlpha = value;
			}
		}

		/// <summary>
		/// Indicates whether greyscale values should be half copied to the alpha channel.
		/// This drives a mask that can be layered over texture layers while using the revealed texture
		/// blend method.
		/// </summary>
		public bool EnableScaledGaussian
		{
			get { return enableScaledGaussian; }
			set
			{
				enableScaledGaussian = value;
			}
		}

		/// <summary>
		/// Indicates whether alpha should be used to blacken the color.
		/// This drives the three coat car paint mask.
		/// </summary>
		public bool EnablePartialAlphaBlackOut
		{
			get { return enablePartialAlphaBlackOut; }
			set
			{
				enablePartialAlphaBlackOut = value;
			}
		}

		/// <summary>
		/// The UV texture coordinate transformation type. The wm8 method does a uv shift to center,
		/// then rotates, then snaps back.  The newer method does scale, rotate then shift, and allows
		/// pivoting around centers.
		/// </summary>
		public UvTransformType UvTransform { get; set; }

		/// <summary>
		/// The types of UV texture coordinate transformation
		/// </summary>
		public enum UvTransformType
		{
			/// <summary>
			/// The older method: shift to center, rotate, then shift back.
			/// </summary>
			MidrotateOffsetScale,
			/// <summary>
			/// The new default, with rotation on a per texture basis.
			/// </summary>
			ScaleRotateOffset,
			Ignore,
			Build,
			None,
			TextureTransform
		}

		/// <summary>
		/// Indicates whether rotation should be done
		/// </summary>
		public bool EnableRotation
		{
			get { return rotation != 0.0f; }
		}

		/// <summary>
		/// Gets a Float2 whose elements represent the result of the mathematical sine and cosine
		/// functions of the rotation angle, in that order of index in the resulting Float2
		/// </summary>
		public Float2 RotationSinCos
		{
			get
			{
				// Rotation is taken in radians by Math.Sin and Math.Cos; for example a rotation of
				// pi/2 gives (1, 0).
				return new Float2( Math.Sin( rotation ), Math.Cos( rotation ) );
			}
		}

		/// <summary>
		/// Gets the UV matrix calculated with the members of this texture operations set defined
		/// by translation, tiling, rotation, pre-scaling, flipping...all in that order.
		/// </summary>
		public Matrix33 UvMatrix
		{
			get
			{
				// GetUvMatrix returns a 2x3 affine matrix; it is widened to 3x3 and transposed to
				// give the layout this property exposes.
				return this.GetUvMatrix().ToMatrix33().Transpose();
			}
		}

		/// <summary>
		/// Initializes a new instance of the TextureOperations class
		/// </summary>
		public TextureOperations()
		{
			// Hue, Value, black levels and ContrastFactor start at 0 and the gains at 1, so
			// RequiresToneMapping is false on a new instance.
			this.EnableTexturing = true;
			this.InputBlack = 0f;
			this.InputWhite = 1f;
			this.InputGamma = 1f;

			this.Hue = 0f;
			this.Saturation = 1f;
			this.Value = 0f;

			this.OutputWhite = 1f;
			this.OutputBlack = 0f;
			this.ContrastFactor = 0f;
		}

		/// <summary>
		/// See ICloneable
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// A shallow copy is enough because every field is a value type or a string.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Combines two Texture Op structures
		/// </summary>
		/// <param name="ops1"> First texture op structure</param>
		/// <param name="ops2"> Second texture op structure</param>
		/// <returns></returns>
		static public TextureOperations CombineTextureOperations( TextureOperations ops1, TextureOperations ops2 )
		{
			// Null is the identity for combining: with one side null the other is returned as a
			// clone, never the same instance, so callers may change the result freely.
			if ( ( ops1 == null ) && ( ops2 == null ) )
			{
				return null;
			}

			if ( ( ops1 != null ) && ( ops2 == null ) )
			{
				return ops1.Clone() as TextureOperations;
			}

			if ( ( ops1 == null ) && ( ops2 != null ) )
			{
				return ops2.Clone() as TextureOperations;
			}

			// Assumes that BOTH are entities,

			TextureOperations ops = new TextureOperations();

			// Toggles (red/blue swap, inversion, flips) combine by XOR, so applying the same
			// toggle twice cancels it; on/off features combine by OR, and modulation and texturing
			// by AND.
			ops.flipRB =	ops1.flipRB ^ ops2.flipRB;
			ops.enableGreyscaleOperation = ops1.enableGreyscaleOperation || ops2.enableGreyscaleOperation;
			// Multiplicative parameters multiply and additive ones add, so each keeps its identity
			// value: 1 * 1 = 1, 0 + 0 = 0.
			ops.amplifyOperation = ops1.amplifyOperation * ops2.amplifyOperation;
			ops.enableInversion = ops1.enableInversion ^ ops2.enableInversion;
			ops.colorGain = ops1.colorGain * ops2.colorGain;
			ops.colorOffset = ops1.colorOffset + ops2.colorOffset;
			ops.tileS = ops1.tileS * ops2.tileS;
			ops.tileT = ops1.tileT * ops2.tileT;
			ops.preScaleS = ops1.preScaleS * ops2.preScaleS;
			ops.preScaleT = ops1.preScaleT * ops2.preScaleT;
			// Rotations and shifts add, which is only exact when both sets use the same transform
			// order.
			ops.rotation = ops1.rotation + ops2.rotation;
			ops.shiftS = ops1.shiftS + ops2.shiftS;
			ops.shiftT = ops1.shiftT + ops2.shiftT;
			ops.FlipS = ops1.FlipS ^ ops2.FlipS;
			ops.FlipT = ops1.FlipT ^ ops2.FlipT;
			// ScaleRotateOffset wins if either side uses it; otherwise both sides are
			// MidrotateOffsetScale.
			ops.UvTransform =	ops1.UvTransform == UvTransformType.ScaleRotateOffset ||
								ops2.UvTransform == UvTransformType.ScaleRotateOffset ?
								UvTransformType.ScaleRotateOffset : ops1.UvTransform;
			ops.gammaCorrection = ops1.gammaCorrection * ops2.gammaCorrection;
			ops.enableTransparencyFromAlpha = ops1.enableTransparencyFromAlpha || ops2.enableTransparencyFromAlpha;
			ops.enableTransparentBorder = ops1.enableTransparentBorder || ops2.enableTransparentBorder;
			ops.enableTextureModulation = ops1.enableTextureModulation && ops2.enableTextureModulation;
			ops.enableAlphaToColor = ops1.enableAlphaToColor || ops2.enableAlphaToColor;
			ops.dropAlpha = ops1.dropAlpha || ops2.dropAlpha;
			ops.enableScaledGaussian = ops1.enableScaledGaussian || ops2.enableScaledGaussian;
			ops.enablePartialAlphaBlackOut = ops1.enablePartialAlphaBlackOut || ops2.enablePartialAlphaBlackOut;
			ops.EnableRGBEExpansion = ops1.EnableRGBEExpansion || ops2.EnableRGBEExpansion;
			ops.EnableTexturing = ops1.EnableTexturing && ops2.EnableTexturing;
			ops.OutputBlack = ops1.OutputBlack + ops2.OutputBlack;
			// White levels combine as the sum of their distances below 1: 0.9 and 0.8 give 0.9 +
			// 0.8 - 1 = 0.7. Two defaults of 1 stay at 1.
			ops.OutputWhite = -1.0f + ops1.OutputWhite + ops2.OutputWhite;
			ops.Hue = ops1.Hue + ops2.Hue;
			ops.Saturation = ops1.Saturation * ops2.Saturation;
			ops.Value = ops1.Value + ops2.Value;
			ops.InputBlack = ops1.InputBlack + ops2.InputBlack;
			ops.InputWhite = -1.0f + ops1.InputWhite + ops2.InputWhite;
			ops.InputGamma = ops1.InputGamma * ops2.InputGamma;
			ops.ContrastFactor = ops1.ContrastFactor + ops2.ContrastFactor;

			return ops;
		}

		/// <summary>
		/// Gets the UV matrix calculated with the members of this texture operations set defined
		/// by translation, tiling, rotation, pre-scaling, flipping...all in that order.
		/// </summary>
		/// <returns></returns>
		public Matrix23 GetUvMatrix()
		{
			Matrix23 tranMatrix;

			switch ( UvTransform )
			{
				case TextureOperations.UvTransformType.MidrotateOffsetScale:
				{
					// The legacy path moves the shifted coordinates so the point 0.5,0.5 is at the
					// origin, rotates, then moves back, so rotation pivots about the texture
					// centre.
					tranMatrix = Matrix23.Scale( TileS, TileT ) *
						Matrix23.Translation( ShiftS - 0.5f, ShiftT - 0.5f ) *
						Matrix23.Rotation( Rotation ) *
						Matrix23.Translation( 0.5f, 0.5f );
					break;
				}
				case TextureOperations.UvTransformType.ScaleRotateOffset:
				{
					// The newer path rotates about the UV origin and scales last, so the shift is
					// applied in unscaled units.
					tranMatrix = Matrix23.Translation( ShiftS, ShiftT ) *
						Matrix23.Rotation( Rotation ) *
						Matrix23.Scale( TileS, TileT );
					break;
				}
				default:
					// Any UvTransform value outside the two defined members throws here and in
					// UvMatrix.
					throw new InvalidEnumArgumentException( "UvTransform",
								( int ) UvTransform, typeof( UvTransformType ) );
			}

			// Pre-scale is applied first and flipping last. The flip maps u to 1 - u (and likewise
			// v), so it mirrors within the unit square rather than around 0.
			return Matrix23.Scale( PreScaleS, PreScaleT ) *
						tranMatrix *
						new Matrix23( FlipS ? -1 : 1, 0, 0, ( FlipT ? -1 : 1 ), FlipS ? 1 : 0, FlipT ? 1 : 0 );
		}

		/// <summary>
		/// Override Equals
		/// </summary>
		/// <param name="obj"> Object to compare with</param>
		/// <returns></returns>
		public override bool Equals( object obj )
		{
			if ( obj == null )
			{
				return false;
			}

			if ( obj is TextureOperations == false )
			{
				return false;
			}

			TextureOperations that = ( TextureOperations ) obj;

			// ParameterName is compared as well, so two ops that differ only in their parameter
			// name are not equal.
			return  that.flipRB == flipRB &&
				that.enableGreyscaleOperation == enableGreyscaleOperation &&
				that.amplifyOperation == amplifyOperation &&
				that.enableInversion == enableInversion &&
				that.tileS == tileS &&
				that.tileT == tileT &&
				that.shiftS == shiftS &&
				that.shiftT == shiftT &&
				that.rotation == rotation &&
				that.preScaleS == preScaleS &&
				that.preScaleT == preScaleT &&
				that.FlipS == FlipS &&
				that.FlipT == FlipT &&
				that.colorGain == colorGain &&
				that.colorOffset == colorOffset &&
				that.gammaCorrection == gammaCorrection &&
				that.enableTransparencyFromAlpha == enableTransparencyFromAlpha &&
				that.enableTransparentBorder == enableTransparentBorder &&
				that.enableTextureModulation == enableTextureModulation &&
				that.dropAlpha == dropAlpha &&
				that.enableAlphaToColor == enableAlphaToColor &&
				that.enableScaledGaussian == enableScaledGaussian &&
				that.enablePartialAlphaBlackOut == enablePartialAlphaBlackOut &&
				that.enableRGBEExpansion == enableRGBEExpansion &&
				that.EnableTexturing == EnableTexturing &&
				that.OutputWhite == OutputWhite &&
				that.OutputBlack == OutputBlack &&
				that.Hue == Hue &&
				that.Saturation == Saturation &&
				that.Value == Value &&
				that.InputBlack == InputBlack &&
				that.InputGamma == InputGamma &&
				that.InputWhite == InputWhite &&
				that.ContrastFactor == ContrastFactor &&
				that.ParameterName == ParameterName;
		}

		///<inheritdoc/>
		public override int GetHashCode()
		{
			// Uses the reference hash, so equal instances can give different hash codes.
			return base.GetHashCode();
		}

		/// <summary>
		/// This returns whether this texture op requires tone mapping to be performed
		/// </summary>
		/// <returns></returns>
		public bool RequiresToneMapping()
		{
			// Exact comparisons against each identity value: any departure from a default turns
			// tone mapping on.
			return	InputWhite != 1.0f ||
					InputBlack != 0.0f ||
					InputGamma != 1.0f ||
					Hue != 0.0f ||
					Saturation != 1.0f ||
					Value != 0.0f ||
					OutputWhite != 1.0f ||
					OutputBlack != 0.0f ||
					ContrastFactor != 0.0f;
		}

	}
}
