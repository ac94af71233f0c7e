/*
 * Event arguments for currents changes. The parameterless constructor leaves PropertyName null,
 * which CopyCurrents treats as a request to refresh every current.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public class CurrentsChangedEventArgs : PropertyChangedEventArgs
    {
        public CurrentsChangedEventArgs() : base(null)
        {
        }

        public CurrentsChangedEventArgs(string propertyName) : base(propertyName)
        {
        }
    }
}
