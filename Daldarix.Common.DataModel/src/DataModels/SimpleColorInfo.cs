namespace Daldarix.Common.DataModel.DataModels
{
	using Daldarix.Common.Base.Types;
	using System;
	using System.Reflection;
	using Interfaces;

	/// <summary>
	/// 	Simple Object containing color information used by the Editor UI.
	/// </summary>
	[Serializable]
	[Obfuscation(Exclude = true)]
	public class SimpleColorInfo : ISimpleColorInfo
	{
		/// <summary>
		/// 	Gets or sets the color for the given parameter
		/// </summary>
		public Color3F Color
		{
			// Defaults to the default Color3F value until it is set.
			get;
			set;
		}
	}
}
