namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class intended for index-based value mapping between Exchange and Look2 material data.
    /// </summary>
    public static class Look2ValueMappingApplicator
    {
        /// <summary>
        /// Updates an Exchange material data property based on a valid Look2 material data value mapping.
        /// </summary>
        /// <param name="materialData">Exchange property referenced</param>
        /// <param name="valueMapping">The valid Look2 value mapping to get value from</param>
        public static bool UpdateProperty(Look2MaterialData materialData, Look2ValueMapping valueMapping)
        {
            // The mapping must point to an existing property path on the material's runtime type;
            // otherwise this throws rather than returning false.
            PropertyInfo propertyInfo = Look2PropertyPathResolver.GetPropertyInfo(materialData.GetType(), valueMapping.ExchangePropertyPath);
            if (propertyInfo == null)
            {
                throw new ApplicationException(string.Format("{0} not resolvable to property.", valueMapping));
            }

            // Set value to initial default value specified by valueMapping.
            object exchangeValue = valueMapping.DefaultValue;

            // Retrieve Look2 value data for source value path specified by valueMapping...
            Look2ValueData valueData = Look2ValuePathResolver.GetValueData(materialData.RootAttribute, valueMapping.Look2ValuePath);
            // If the Look2 value path does not resolve, the mapping's DefaultValue is still
            // written to the property below.
            if (valueData != null)
            {
                // With a converter, the raw value is read as the converter's Look2Type and
                // converted into exchangeValue, which holds DefaultValue until ConvertToExchange
                // changes it.
                if (valueMapping.ValueConverter != null)
                {
                    // Retrieve value via targeted value converter type...
                    object look2Value = Look2ValueParameterResolver.GetValue(valueMapping.ValueConverter.Look2Type, valueData);
                    
                    // Perform attribute value conversion to exchange value...
                    valueMapping.ValueConverter.ConvertToExchange(look2Value, ref exchangeValue);
                }
                else
                {
                    // Retrieve value via target property type...
                    exchangeValue = Look2ValueParameterResolver.GetValue(propertyInfo.PropertyType, valueData);
                }
            }

            // Set value for target property...
            return Look2PropertyPathResolver.SetPropertyValue(materialData, exchangeValue, valueMapping.ExchangePropertyPath, true);
        }

        /// <summary>
        /// Updates a Look2/Mental Ray material data attribute/value based on a valid Look2 material data value mapping.
        /// </summary>
        /// <param name="materialData">The Exchange-formatted material data to modify</param>
        /// <param name="valueMapping">Index-based Exchange&lt;-->Look2 value mapping.</param>
        /// <returns>True if attribute was successfully updated, false otherwise.</returns>
        public static bool UpdateAttributes(Look2MaterialData materialData, Look2ValueMapping valueMapping)
        {
            // A missing Look2 value path returns false instead of throwing, so a mapping can refer
            // to attributes that a given material lacks.
            Look2ValueData valueData = Look2ValuePathResolver.GetValueData(materialData.RootAttribute, valueMapping.Look2ValuePath);
            if (valueData == null)
            {
                // Could not resolve attribute data to modify...
                return false;
            }

            // Retrieve value directly from target Exchange property...
            object exchangeValue = Look2PropertyPathResolver.GetPropertyValue(materialData, valueMapping.ExchangePropertyPath);
            // Without a converter, the Exchange property value is passed straight to the Look2
            // value parameters.
            object look2Value = exchangeValue;

            // The current Look2 value is read first so that ConvertToLook2 can change it through
            // ref instead of building a new one.
            if (valueMapping.ValueConverter != null)
            {
                // Create target value according to Look2 type...
                look2Value = Look2ValueParameterResolver.GetValue(valueMapping.ValueConverter.Look2Type, valueData);
                
                // Convert value from Exchange to Look2...
                valueMapping.ValueConverter.ConvertToLook2(exchangeValue, ref look2Value);               
            }

            // Now update look2 value parameters accordingly...
            Look2ValueParameterResolver.SetValue(look2Value, valueData);
            // True means the value data was found and written; a failure inside SetValue throws
            // and does not return false.
            return true;
        }
    }
}
