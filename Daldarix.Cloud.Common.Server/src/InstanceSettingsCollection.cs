/*
 * Lets a configuration section hold InstanceSettings entries: the configuration system creates
 * each one through CreateNewElement and identifies it by the Name that GetElementKey returns.
 */
namespace Daldarix.Cloud.Common.Server
{
    using System.Configuration;

    /// <summary>
    /// The collection of <see cref="InstanceSettings" />, keyed by name.
    /// </summary>
    public class InstanceSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new InstanceSettings();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((InstanceSettings)element).Name;
        }
    }
}
