using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IStartupFileLoader
{
	/// <summary>
	///     The collection of files to load from command line.
	/// </summary>
	IEnumerable<string> FilesToLoad { get; }

	/// <summary>
	///     Loads the files in  <see cref="FilesToLoad" /> collection.
	/// </summary>
	void LoadFiles();
}
