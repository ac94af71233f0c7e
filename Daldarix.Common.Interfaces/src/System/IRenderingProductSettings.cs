namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IRenderingProductSettings : IProductSettings
{
	/// <summary>
	///     Settings that are unique to rendering products.
	/// </summary>
	IRenderingSettings? RenderingSettings { get; }
}
