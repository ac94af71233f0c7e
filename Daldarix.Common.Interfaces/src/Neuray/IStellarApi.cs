using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// The Stellar renderer as a renderer plug-in of this generation, found through the plug-in store.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IStellarApi : INeurayApi
    {
    }
}
