using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Value of one named attribute of an <see cref="AttributeSet"/>.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [Obfuscation(Exclude = true)]
    public class AttributeEntry
    {
        [DataMember]
        public object Value { get; set; }
    }
}
