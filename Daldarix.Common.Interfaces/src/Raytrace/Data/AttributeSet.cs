using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Renderer scene object described by named attributes.
    /// </summary>
    public class AttributeSet
    {
        public AttributeSet()
        {
            Attributes = new Dictionary<string, AttributeEntry>();
        }

        /// <summary>
        /// Attribute entries keyed by attribute name.
        /// </summary>
        public Dictionary<string, AttributeEntry> Attributes { get; protected set; }

        /// <summary>
        /// Sets the attribute, replacing any value held under the same name.
        /// </summary>
        public void AssignAttribute<T>(string attname, T value)
        {
            Attributes[attname] = new AttributeEntry { Value = value };
        }
    }
}
