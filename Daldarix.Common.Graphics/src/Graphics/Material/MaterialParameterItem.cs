/*
 * Holds one named material parameter: a value of any type plus a texture reference Guid. Items
 * compare by name (ignoring case), by Guid, and by value. Floats and doubles compare through
 * tolerance helpers, so two items whose values differ slightly can still be equal. The hash uses
 * only the name and the Guid so that it stays consistent with that looser value match.
 */
using System;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    public class MaterialParameterItem
    {
        public string ParameterName { get; set; } = "";

        public MaterialParameterItem()
        {
        }

        public MaterialParameterItem(string parameterName, object parameterValue)
        {
            ParameterName = parameterName;
            ParameterValue = parameterValue;
        }

        public MaterialParameterItem(string parameterName, object parameterValue, Guid textureReferenceGuid)
        {
            ParameterName = parameterName;
            ParameterValue = parameterValue;
            TextureReferenceGuid = textureReferenceGuid;
        }

        /// <summary>
        /// The value is untyped. Equals picks the comparison from the runtime type of this item's
        /// value and casts the other item's value to that same type.
        /// </summary>
        public object ParameterValue { get; set; }

        public Guid TextureReferenceGuid { get; set; }

        public override bool Equals(object o)
        {
            var other = (MaterialParameterItem)o;
            if (!ParameterName.Equals(other.ParameterName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (TextureReferenceGuid != other.TextureReferenceGuid)
            {
                return false;
            }

            switch (ParameterValue)
            {
                case float valueFloat:
                    // Only positive infinity is greater than float.MaxValue, so this branch treats
                    // two positive infinities as equal before the tolerance comparison runs.
                    if (valueFloat > float.MaxValue && (float)other.ParameterValue > float.MaxValue)
                    {
                        return true;
                    }

                    return Base.Maths.MathHelpers.FloatingEqual(valueFloat, (float)other.ParameterValue);
                case double valueDouble:
                    return Base.Maths.MathHelpers.DoubleEqual(valueDouble, (double)other.ParameterValue);
                default:
                    return ParameterValue.Equals(other.ParameterValue);
            }
        }

        public override int GetHashCode()
        {
            // The value is left out because floating values match within a tolerance.
            unchecked
            {
                return (StringComparer.OrdinalIgnoreCase.GetHashCode(ParameterName) * 397) ^ TextureReferenceGuid.GetHashCode();
            }
        }
    }
}
