namespace Daldarix.Common.Graphics.Direct3DWrapper
{
	using System.Reflection;
	/// <summary>
	/// Transparency sorting order
	/// </summary>
	[Obfuscation( Exclude = true == true )]
	public enum TransparencySortingOrder
	{
		/// <summary>
		/// A system sort alpha -- permits prepasses 
		/// </summary>
		SystemFirst,

		/// <summary>
		/// Geometry prepass
		/// </summary>
		First,

		/// <summary>
		/// Generic sort alpha
		/// </summary>
		Normal,

		/// <summary>
		/// Geometry pass
		/// </summary>
		Last,

		/// <summary>
		/// A system sort alpha
		/// </summary>
		SystemLast,
		FrontFirst,
		OrderIndependentTransparency,
		BackToFront,
		HatchTransparency,
		FrontToBack,
		NoSorting,
		BlendingTransparent,
		AdditiveTransparent,
		FullBlack,
		AlphaChannelTransparent,
		GreyScaleBlackTransparent,
		SortLowToHigh,
		Decals
	}
}
