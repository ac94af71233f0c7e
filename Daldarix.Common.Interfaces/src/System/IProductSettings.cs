using System.Collections.Generic;
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IProductSettings
{
	/// <summary>
	///     The name of the product publisher.
	/// </summary>
	string PublisherName { get; }

	/// <summary>
	///     The name of the product to be used in the UI.
	/// </summary>
	string ProductName { get; }

	/// <summary>
	///     Product Flavour or variant
	/// </summary>
	string ProductFlavour { get; }

	/// <summary>
	/// The licence can be replaced at run time through SetAcquiredLicense, so it should not be
	/// cached.
	/// </summary>
	ILicense License { get; }

	/// <summary>
	///     A list of related products.  These products represent products that this product could
	///     be upgraded to.
	/// </summary>
	List<IProductSettings> RelatedProducts { get; }

	/// <summary>
	///     Whether licenses will be checked.
	/// </summary>
	bool InTrialMode { get; }

	string ExeName { get; }

	void SetAcquiredLicense(ILicense acquiredLicense);
}
