using System.Reflection;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Drops deleted data models from the selection and the currents.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDeletionWatcher
    {
    }
}
