using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    /// <summary>
    /// A named render set-up kept with the project.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IRenderProfile
    {
    }
}
