using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Keeps the models of the Scene tab and the Configuration tab in step.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IConfigurationDataSynchronizer
    {
    }
}
