namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IUserApplicationDataFolders
{
    /// <summary>
    ///     Gets the LocalApplicationData folder where the product archives files into version directories.
    /// </summary>
    string ProductFolder { get; }
}
