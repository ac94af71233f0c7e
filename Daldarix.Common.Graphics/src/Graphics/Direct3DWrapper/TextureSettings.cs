namespace Daldarix.Common.Graphics.Direct3DWrapper
{
	using System;
	using System.ComponentModel;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.Base.Types.MetaData;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Graphics.Interfaces.Draw;

	/// <summary>
	/// Texture settings.
	/// </summary>
	[Serializable]
	[TypeConverter( typeof( ExpandableObjectConverter ) )]
	public class TextureSettings : ICloneable
	{
		bool doNormalMapConversion = false;
		bool doNormalMapHeuristic = false;
		/// <summary>
		/// after the image is loaded, do we use the settings to mark how to truly interpret the
		/// texture for normal mapping.  This eliminates the need for 2D and 3D texture coordinate
		/// transforms in the shaders
		/// </summary>
		public bool DoNormalMapConversion
		{
			get
			{
				return this.doNormalMapConversion;
			}
			set
			{
				// Assigning the value already held is a no-op.
				if ( this.doNormalMapConversion == value )
				{
					return;
				}
				else
				{
					this.doNormalMapConversion = value;
				}
			}
		}

		/// <summary>
		/// Trigger a heuristic check against the fully loaded texture to see if it has the
		/// shape of a normal map.  This only runs the first time the texture is updated.
		/// </summary>
		public bool DoNormalMapHeuristicCheck
		{
			get
			{
				return this.doNormalMapHeuristic;
			}
			set
			{
				if ( this.doNormalMapHeuristic == value )
				{
					return;
				}
				else
				{
					this.doNormalMapHeuristic = value;
				}
			}
		}


		#region TextureSamplerSettings

		TextureAddress addressU = TextureAddress.Wrap;
		/// <summary>
		/// Gets/sets the texture address mode in the U direction.
		/// </summary>
		[GroupAsTable( "PropTable", "WrapMode", "U" )]
		public TextureAddress AddressU
		{
			get
			{
				return this.addressU;
			}
			set
			{
				this.addressU = value;
			}
		}

		TextureAddress addressV = TextureAddress.Wrap;
		/// <summary>
		/// Gets/sets the texture address mode in the V direction.
		/// </summary>
		[GroupAsTable( "PropTable", "WrapMode", "V" )]
		public TextureAddress AddressV
		{
			get
			{
				return this.addressV;
			}
			set
			{
				this.addressV = value;
			}
		}

		TextureAddress addressW = TextureAddress.Wrap;
		/// <summary>
		/// Gets/sets the texture address mode in the W direction.
		/// </summary>
		[GroupAsTable( "PropTable", "WrapMode", "W" )]
		public TextureAddress AddressW
		{
			get
			{
				return this.addressW;
			}
			set
			{
				this.addressW = value;
			}
		}

		TextureFilter filter = TextureFilter.MinMagMipLinear;
		/// <summary>
		/// Gets/sets the texture filter.
		/// </summary>
		public TextureFilter Filter
		{
			get
			{
				return this.filter;
			}
			set
			{
				this.filter = value;
			}
		}

		/// <summary>
		/// Indicates whether the texture should be repeated in the U direction
		/// </summary>
		public bool RepeatU
		{
			get
			{
				// Only Clamp stops repetition; every other address mode, including Border and
				// Mirror, counts as repeating.
				return this.AddressU != TextureAddress.Clamp;
			}
		}

		/// <summary>
		/// Indicates whether the texture should be repeated in the V direction
		/// </summary>
		public bool RepeatV
		{
			get
			{
				return this.AddressV != TextureAddress.Clamp;
			}
		}

		/// <summary>
		/// The default border is fully transparent, so Border addressing fades to nothing outside
		/// the texture.
		/// </summary>
		Color4 borderColor = new Color4( 255, 255, 255, 0 );
		/// <summary>
		/// Gets/sets the texture border color.
		/// </summary>
		public Color4 BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				this.borderColor = value;
			}
		}

		/// <summary>
		/// The default bias is -1, not 0, which selects a sharper mip level by default.
		/// </summary>
		float mipBias = -1;
		/// <summary>
		/// Gets/sets the mipmap bias for a particular texture
		/// </summary>
		public float MipBias
		{
			get
			{
				return this.mipBias;
			}
			set
			{
				this.mipBias = value;
			}
		}

		/// <summary>
		/// Override Equals
		/// </summary>
		/// <param name="obj">Object to compare with.</param>
		/// <returns></returns>
		public override bool Equals( object obj )
		{
			if ( obj == null )
			{
				return false;
			}
			if ( obj is TextureSettings == false )
			{
				return false;
			}

			TextureSettings that = ( TextureSettings ) obj;

			// The address, filter, bias, border and normal-map flags all take part in equality.
			return	( that.addressU == this.addressU ) &&
					( that.addressV == this.addressV ) &&
					( that.addressV == this.addressV ) &&
					( that.addressW == this.addressW ) &&
					( that.filter == this.filter ) &&
					( that.mipBias == this.mipBias ) &&
					( that.borderColor == this.borderColor ) &&
					( that.doNormalMapConversion == this.doNormalMapConversion ) &&
					( that.doNormalMapHeuristic == this.doNormalMapHeuristic );
		}

		///<inheritdoc/>
		public override int GetHashCode()
		{
			// Built from fields that take part in equality, so equal settings share a hash code.
			unchecked
			{
				int hash = 17;
				hash = hash * 31 + this.addressU.GetHashCode();
				hash = hash * 31 + this.addressV.GetHashCode();
				hash = hash * 31 + this.addressW.GetHashCode();
				hash = hash * 31 + this.filter.GetHashCode();
				hash = hash * 31 + this.doNormalMapConversion.GetHashCode();
				hash = hash * 31 + this.doNormalMapHeuristic.GetHashCode();
				return hash;
			}
		}
		#endregion

		///<inheritdoc/>
		public object Clone()
		{
			// A shallow copy is enough because every field is a value type.
			return this.MemberwiseClone();
		}
	}
}
