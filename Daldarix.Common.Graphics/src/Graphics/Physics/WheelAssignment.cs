namespace Daldarix.Common.Graphics.Physics
{
	using System.Reflection;
	using System.ComponentModel;

	/// <summary>
	/// Enumeration to indicate whether a wheel is front, rear or both.
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	[TypeConverter( typeof( Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter ) )]
	public enum WheelAssignment
	{
		/// <summary>
		/// A front wheel
		/// </summary>
		[Description( "EnumResources.EnumResource.WheelAssignment_Front" )]
		Front = 0,

		/// <summary>
		/// A rear wheel
		/// </summary>
		[Description( "EnumResources.EnumResource.WheelAssignment_Rear" )]
		Rear = 1,

		/// <summary>
		/// Apply to both wheels
		/// </summary>
		[Description( "EnumResources.EnumResource.WheelAssignment_All" )]
		Both = 2
	};
}
