/*
 * Keeps material parameters by name, each as an entry holding the value plus display metadata.
 * Clone copies the dictionary but shares its entry objects. For that reason AssignAttribute never
 * edits an existing entry in place: it stores an edited copy instead, so other sets that share the
 * entry are untouched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    [Serializable]
    [DataContract(IsReference = true)]
    [Obfuscation(Exclude = true)]
    public class GenericMaterialAttributeSet : ICloneable
    {
        public GenericMaterialAttributeSet()
        {
            Attributes = new Dictionary<string, GenericMaterialParameterAttributeEntry>();
        }

        /// <summary>
        /// Store generic name-value pairs.
        /// </summary>
        public Dictionary<string, GenericMaterialParameterAttributeEntry> Attributes { get; protected set; }

        public void AssignAttribute<T>(string attname, T value, bool isUniform)
        {
            // The check uses the compile-time type T, not the runtime type of value.
            if (typeof(Ref[]).IsAssignableFrom(typeof(T)))
            {
                throw new ArgumentException("Use Ref, not Ref[]");
            }

            // Replacing an existing name copies the entry, so display name, group, range and
            // order on the old entry are kept, and a clone sharing the old entry is left alone.
            if (Attributes.ContainsKey(attname))
            {
                var entry = (GenericMaterialParameterAttributeEntry)Attributes[attname].Clone();
                entry.Value = value;
                entry.IsUniform = isUniform;
                Attributes[attname] = entry;
            }
            else
            {
                // A new name gets an entry with only Value and IsUniform set. Its display name,
                // group, description and range are null, and its order is zero.
                Attributes.Add(attname, new GenericMaterialParameterAttributeEntry()
                {
                    Value = value,
                    IsUniform = isUniform
                });
            }
        }

        public object Clone()
        {
            var newAttSet = (GenericMaterialAttributeSet) MemberwiseClone();
            // The entries are shared, not copied. AssignAttribute replaces entries and so affects
            // only one set, but setting an entry's properties directly shows up in both sets.
            newAttSet.Attributes = new Dictionary<string, GenericMaterialParameterAttributeEntry>(Attributes);
            return newAttSet;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GenericMaterialAttributeSet)) return false;

            var other = (GenericMaterialAttributeSet) obj;

            return other.Attributes.DictionaryEqual(this.Attributes);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
