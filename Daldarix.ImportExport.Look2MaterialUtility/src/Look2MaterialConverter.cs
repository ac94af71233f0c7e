namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene.Types.Materials;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for translating Exchange materials to non-Exchange Look2 materials and vice-versa.
    /// </summary>
    public static class Look2MaterialConverter
    {
        /// <summary>
        /// Mental Ray specific: Converts a Look2 materials object to a generic Exchange material based on Look2 attributes/values.
        /// </summary>
        /// <param name="lookMaterial">Mental Ray/Look2 material to convert to a generic Exchange material.</param>
        /// <returns>Generic Exchange material built from supplied Look2 material data.</returns>
        public static GenericMaterialData ConvertToGenericMaterialData(Look2MaterialData lookMaterial)
        {   
            GenericMaterialData material = new GenericMaterialData();   
         
            // Copy texture data...
            material.AnisotropicTextureData = lookMaterial.AnisotropicTextureData;
            material.BumpTextureData = lookMaterial.BumpTextureData;
            material.DiffuseTextureData = lookMaterial.DiffuseTextureData;
            material.SpecularTextureData = lookMaterial.SpecularTextureData;
            material.TransparencyTextureData = lookMaterial.TransparencyTextureData;

            // Copy any override values that correspond to Mental Ray attributes/values found in Look file format...
            if (lookMaterial.RootAttribute != null)
            {
                // Locate Material attribute...
                Look2AttributeData materialAttribute = lookMaterial.RootAttribute.Attributes.Where((attribute) => { return attribute.Name.Equals("Material"); }).FirstOrDefault();
                if (materialAttribute != null)
                {
                    // Colors...
                    TryExecute(() => material.DiffuseColor.DefaultValue = FetchColor(materialAttribute, "DiffuseColor"));
                    TryExecute(() => material.EmissiveColor.DefaultValue = FetchColor(materialAttribute, "EmissiveColor"));
                    TryExecute(() => material.SpecularColor.DefaultValue = FetchColor(materialAttribute, "SpecularColor"));

                    // Values...
                    TryExecute(() => material.Transparency.DefaultValue = FetchValue(materialAttribute, "Transparency"));   
                }
            }

            return material;
        }

        /// <summary>
        /// Helper function: Fetch a Float4 value from a given parent attribute data based on supplied child color value.
        /// </summary>
        private static Float4 FetchColor(Look2AttributeData parentAttribute, string colorValueName)
        {
            // Alpha stays 1 and a missing color value gives black; only X, Y and Z are read from
            // the file.
            Float4 color = new Float4(0, 0, 0, 1);
            Look2ValueData valueData = parentAttribute.Values.Where((value) => { return value.Name.Equals(colorValueName); }).FirstOrDefault();
            if (valueData != null)
            {
                // float.Parse throws on a missing key or bad text; TryExecute then drops the whole
                // color assignment.
                color.X = float.Parse(valueData.ValueParameters["valueX"].Current, CultureInfo.InvariantCulture);
                color.Y = float.Parse(valueData.ValueParameters["valueY"].Current, CultureInfo.InvariantCulture);
                color.Z = float.Parse(valueData.ValueParameters["valueZ"].Current, CultureInfo.InvariantCulture);
            }

            return color;
        }

        /// <summary>
        /// Helper function: Fetch a float value from a parent attribute data based on supplied child value name.
        /// </summary>
        private static float FetchValue(Look2AttributeData parentAttribute, string valueName)
        {
            float value = 0.0f;
            Look2ValueData valueData = parentAttribute.Values.Where((v) => { return v.Name.Equals(valueName); }).FirstOrDefault();
            if (valueData != null)
            {
                // A missing value name gives 0.0f; a present one with a missing "value" key or
                // unparsable text throws to TryExecute.
                value = float.Parse(valueData.ValueParameters["value"].Current, CultureInfo.InvariantCulture);
            }

            return value;
        }

        /// <summary>
        /// Helper function: Safely attempt execution of a delegate method or anonymous method.
        /// </summary>
        /// <returns>True if method is attempted and successful, false otherwise.</returns>
        private static bool TryExecute(VoidDelegate d)
        {
            // Every exception is swallowed and only the boolean result remains, which the callers
            // here ignore.
            try
            {
                d.Invoke();
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Helper function: Generic delegate void return type/no input parameters.
        /// </summary>
        private delegate void VoidDelegate();
    }
}
