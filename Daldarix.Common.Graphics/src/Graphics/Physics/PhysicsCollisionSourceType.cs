namespace Daldarix.Common.Graphics.Physics
{
	using System.Reflection;
	using System.ComponentModel;

	/// <summary>
	/// What to create the collision from, and what the collider's shape is
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	[TypeConverter( typeof( Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter ) )]
	public enum PhysicsCollisionSourceType
	{
		/// <summary>
		/// Use a box derived from the entity's bounding box
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsCollisionSourceType_Bounding_Box" )]
		BoundingBox,
		/// <summary>
		/// Use the entity's mesh
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsCollisionSourceType_Mesh" )]
		Mesh,
		/// <summary>
		/// Use the child compound collider
		/// </summary>
		[Description( "EnumResources.EnumResource.PhysicsCollisionSourceType_CompoundCollider" )]
		CompoundCollider,
		/// <summary>
		/// selected all
		/// </summary>
		[Description( "CommonResources.CommonResource.C_Select_All" )]
		MultiSelectionNull
	}
}
