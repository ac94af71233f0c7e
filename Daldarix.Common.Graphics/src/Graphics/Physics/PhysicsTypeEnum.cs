namespace Daldarix.Common.Graphics.Physics
{
	using System.Reflection;
	using System.ComponentModel;

	/// <summary>
	/// The type of Rigid Body
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	[TypeConverter( typeof( Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter ) )]
	public enum PhysicsTypeEnum
	{
		/// <summary>
		/// No rigid body
		/// </summary>
		[Description( "CommonResources.CommonResource.C_None" )]
		None,

		/// <summary>
		/// Fixed rigid body (meaning infinite inertia, cannot be moved)
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsTypeEnum_Static" )]
		Static,

		/// <summary>
		/// A dynamic rigid body that is only an independent rigid body or a vehicle wheel.
		/// This normally makes up a generic rigid body
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsTypeEnum_Dynamic" )]
		Dynamic,

		/// <summary>
		/// A fully functional car
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsTypeEnum_Vehicle" )]
		Car,

		/// <summary>
		/// selected all
		/// </summary>
		[Description( "CommonResources.CommonResource.C_Select_All" )]
		MultiSelectionNull
	}
}
