using System;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Parameter entry carrying display metadata (name, group, tooltip, range, UI order) alongside
    /// the value inherited from AttributeEntry.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [Obfuscation(Exclude = true)]
    public class GenericMaterialParameterAttributeEntry : AttributeEntry, ICloneable
    {
        /// <summary>
        /// Display Name of parameter.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// A collection of parameters with common group name will be assembled under the same tree.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Description of parameter, displayed as tooltip. Suggested.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Single Value or Texture
        /// </summary>
        public bool IsUniform { get; set; }
        /// <summary>
        /// (for Exposed Bank Shaders) for uniforms that should remain hidden.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Does value have a range?
        /// </summary>
        /// <returns></returns>
        public bool HasRange()
        {
            // Both bounds must be set; a single bound alone does not count as a range.
            return MinRange != null && MaxRange != null;
        }

        /// <summary>
        /// Min bounds of value, if entry is <see cref="float"/>.
        /// </summary>
        public float? MinRange { get; set; }

        /// <summary>
        /// Max boudns of value, if entry is <see cref="float"/>.
        /// </summary>
        public float? MaxRange { get; set; }
        /// <summary>
        /// used to sort properties in UI.
        /// </summary>
        public int UiOrder { get; set; }

        /// <summary>
        /// Shallow copy: a reference-type Value is shared with the clone, not duplicated.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GenericMaterialParameterAttributeEntry)) return false;

            var entry = (GenericMaterialParameterAttributeEntry) obj;
            // IsHidden is not compared, so entries differing only in visibility are equal.
            return Equals(entry.Value, Value) &&
                   Equals(entry.DisplayName, DisplayName) &&
                   Equals(entry.GroupName, GroupName) &&
                   Equals(entry.Description, Description) &&
                   Equals(entry.IsUniform, IsUniform) &&
                   Equals(entry.MinRange, MinRange) &&
                   Equals(entry.MaxRange, MaxRange) &&
                   Equals(entry.UiOrder, UiOrder);
        }

        public override int GetHashCode()
        {
            // Hash is the base hash, so equal entries need not hash alike; avoid using them as
            // dictionary keys.
            return base.GetHashCode();
        }
    }
}
