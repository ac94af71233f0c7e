namespace Daldarix.Common.Graphics.Physics
{
	using System.Reflection;
	using System.ComponentModel;

	/// <summary>
	/// Enumeration for how a vehicle drives autonomously along a backdrop.
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	[TypeConverter( typeof( Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter ) )]
	public enum AutoDrivingBehavior
	{
		/// <summary>
		/// The vehicle follows the path specified by the controller or controllers.
		/// </summary>
		[Description( "EnumResources.EnumResource.AutoDrivingBehavior_Controller" )]
		Controller = 0,

		/// <summary>
		/// The vehicle drives in a straight line, never turning. Akin to a highway movie car chase scene.
		/// </summary>
		[Description( "EnumResources.EnumResource.AutoDrivingBehavior_Straight" )]
		Straight = 1,

		/// <summary>
		/// The vehicle drives in a circle. Akin to father ted's rabbit-Porsche.
		/// </summary>
		[Description( "EnumResources.EnumResource.AutoDrivingBehavior_Turn" )]
		Turn = 2,

		/// <summary>
		/// The vehicle follows a path laid out in local space as a set of points and 
		/// tangents. UI only supported for python scripts. The track is defined with
		/// a .csf file which is a semi-complex code interpreted bezier format.
		/// </summary>
		[Description( "EnumResources.EnumResource.AutoDrivingBehavior_Path" )]
		Path = 3
	}
}
