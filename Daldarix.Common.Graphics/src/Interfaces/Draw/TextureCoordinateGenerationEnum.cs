using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// represents a texture uv mapping mode that is always generated as a planar ortho
	/// type of uv mapping with procedural mesh geometry. use this when you aren't applying
	/// to a mesh but simply locate the uv map somewhere else.
	/// </summary>
	[Obfuscation( Exclude = true )]
	[TypeConverter( typeof( EnumLocalizedConverter ) )]
	public enum TextureCoordinateGenerationEnum
	{
		/// <summary>
		/// Values count up from None at 0. The mesh lookup members alternate per channel k from 0
		/// to 3, so MeshLookupTC_k is 1+2k and MeshLookupTCAndTangent_k is 2+2k. For example,
		/// MeshLookupTC_2 is 5 and MeshLookupTCAndTangent_3 is 8, which puts Ortho at 9. Inserting
		/// members shifts every later number.
		/// </summary>
		[Description( "" )] None,
		[Description( "CommonResources.CommonResource.C_Label" )] MeshLookupTC_0,
		[Description( "" )] MeshLookupTCAndTangent_0,
		[Description( "" )] MeshLookupTC_1,
		[Description( "" )] MeshLookupTCAndTangent_1,
		[Description( "" )] MeshLookupTC_2,
		[Description( "" )] MeshLookupTCAndTangent_2,
		[Description( "" )] MeshLookupTC_3,
		[Description( "" )] MeshLookupTCAndTangent_3,
		[Description( "CommonResources.CommonResource.C_Planar" )] Ortho,
		[Description( "CommonResources.CommonResource.C_Spherical" )] Spherical,
		[Description( "" )] Boxmap,
		[Description( "CommonResources.CommonResource.C_Cylindrical" )] Cylindrical,
		[Description( "" )] Radial,
		[Description( "" )] Perspective,
		[Description( "" )] ScreenSpace,
		[Description( "" )] CylindricalLegacy,
		[Description( "" )] WorldSpace,
		[Description( "" )] Identity,
		[Description( "" )] TransformUV,
		[Description( "" )] ATLAS_X,
		[Description( "" )] ATLAS_Y,
		[Description( "" )] ATLAS_W,
		[Description( "" )] ATLAS_H,
		[Description( "" )] TranslateScaleUsingPackagePosition,
		[Description( "" )] TranslateScaleUsingPositionAndSpanAlongCreasedDecalProjection,
		[Description( "" )] TranslateScaleUniformlyUsingBoundingBoxWorldSpace,
		[Description( "" )] CylindricalMapping,
		[Description( "" )] ProjectionFromEye,
		[Description( "" )] ProjectionFromBackSide,
		[Description( "" )] Raytrace,
		[Description( "" )] ProjectionFromBox,
		[Description( "" )] Auto,
		/// <summary>
		/// A projected decal spread over several parts, as the decal manipulators draw it.
		/// </summary>
		[Description( "" )] ProjectionMultiplePart,
		[Description( "" )] AxisymmetricMapping
	}
}
