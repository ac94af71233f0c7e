using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Visualize.Utilities
{
    public static class MaterialParameterItemExtensions
    {
        public static float GetFloat(this MaterialParameterItem parameter)
        {
            return Convert.ToSingle(parameter.ParameterValue);
        }

        public static bool GetBool(this MaterialParameterItem parameter)
        {
            return Convert.ToBoolean(parameter.ParameterValue);
        }

        /// <summary>
        /// Writes the value to the material data field of the same name, without the underscores
        /// and in any case ("diffuse_weight" sets DiffuseWeight). Parameters that name no field, or
        /// hold a value the field cannot take, such as a texture, are left out.
        /// </summary>
        public static void Apply(this MaterialParameterItem parameter, MaterialData data)
        {
            string name = parameter.ParameterName?.Replace("_", "");
            var property = typeof(MaterialData).GetProperties()
                .FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            object value = parameter.ParameterValue;
            if (property == null || value == null)
            {
                return;
            }
            if (property.PropertyType == typeof(float) && value is IConvertible && !(value is string))
            {
                property.SetValue(data, Convert.ToSingle(value));
            }
            else if (property.PropertyType == typeof(bool) && value is bool)
            {
                property.SetValue(data, value);
            }
            else if (property.PropertyType == typeof(Color) && value is Color3F color3)
            {
                property.SetValue(data, Color.FromViz(color3));
            }
            else if (property.PropertyType == typeof(Color) && value is Color4F color4)
            {
                property.SetValue(data, Color.FromViz(color4));
            }
        }
    }
}
