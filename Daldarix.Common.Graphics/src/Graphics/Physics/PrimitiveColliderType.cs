namespace Daldarix.Common.Graphics.Physics
{
	using System.ComponentModel;

	/// <summary>
	/// The type of primitive.  Only box is currently supported!
	/// </summary>
	[TypeConverter( typeof( Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter ) )]
	public enum PrimitiveColliderType
	{
		/// <summary>
		/// A box
		/// </summary>
		[Description( "EnumResources.EnumResource.PrimitiveColliderType_Box" )]
		Box
	}
}
