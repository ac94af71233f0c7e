using System;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface ISkuSettings
{
	/// <summary>
	///     The name of the 3DX Product SKU that can be used in the UI.
	/// </summary>
	string ProductSkuFullName { get; }

	/// <summary>
	///     The background resource to be used on the product about screen.
	/// </summary>
	Uri ProductAboutScreenBackgroundSource { get; set; }

	/// <summary>
	///     A URI pointing to the product tutorial content.
	/// </summary>
	Uri ProductTutorialSource { get; }

	/// <summary>
	///     A URI pointing to the product continuous update information.
	/// </summary>
	Uri ProductBuildUpdateInfoUri { get; }

	/// <summary>
	///     A URI to the product help content.
	/// </summary>
	string HelpUrl { get; }
}
