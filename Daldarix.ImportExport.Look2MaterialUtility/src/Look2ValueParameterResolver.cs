namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.Globalization;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for reading and writing typed values from and to the current parameters of Look2 value data.
    /// </summary>
    /// <remarks>
    /// A scalar (string, float, int, bool, enum) is kept under the "value" parameter; a Float2, Float3 or Float4 under
    /// "valueX", "valueY", "valueZ" and "valueW". Numbers are written in the invariant culture.
    /// </remarks>
    public static class Look2ValueParameterResolver
    {
        private const string ValueKey = "value";
        private const string ValueXKey = "valueX";
        private const string ValueYKey = "valueY";
        private const string ValueZKey = "valueZ";
        private const string ValueWKey = "valueW";

        /// <summary>
        /// Reads the current value of supplied value data as the given type.
        /// </summary>
        /// <param name="valueType">Type to read the value as.</param>
        /// <param name="valueData">Value data whose current parameters are read.</param>
        /// <returns>The value; a missing parameter reads as the type's default (0, false or null).</returns>
        public static object GetValue(Type valueType, Look2ValueData valueData)
        {
            if (valueType == null || valueData == null)
            {
                throw new ArgumentNullException();
            }

            if (valueType == typeof(string))
            {
                return GetCurrent(valueData, ValueKey);
            }

            if (valueType == typeof(float))
            {
                return ParseFloat(GetCurrent(valueData, ValueKey));
            }

            if (valueType == typeof(int))
            {
                return ParseInt(GetCurrent(valueData, ValueKey));
            }

            if (valueType == typeof(bool))
            {
                return ParseBool(GetCurrent(valueData, ValueKey));
            }

            if (valueType.IsEnum)
            {
                string text = GetCurrent(valueData, ValueKey);
                return string.IsNullOrEmpty(text) ? Activator.CreateInstance(valueType) : Enum.Parse(valueType, text, true);
            }

            if (valueType == typeof(Float2))
            {
                return new Float2(
                    ParseFloat(GetCurrent(valueData, ValueXKey)),
                    ParseFloat(GetCurrent(valueData, ValueYKey)));
            }

            if (valueType == typeof(Float3))
            {
                return new Float3(
                    ParseFloat(GetCurrent(valueData, ValueXKey)),
                    ParseFloat(GetCurrent(valueData, ValueYKey)),
                    ParseFloat(GetCurrent(valueData, ValueZKey)));
            }

            if (valueType == typeof(Float4))
            {
                return new Float4(
                    ParseFloat(GetCurrent(valueData, ValueXKey)),
                    ParseFloat(GetCurrent(valueData, ValueYKey)),
                    ParseFloat(GetCurrent(valueData, ValueZKey)),
                    ParseFloat(GetCurrent(valueData, ValueWKey)));
            }

            throw new NotSupportedException(string.Format("Look2 values of type {0} are not supported.", valueType));
        }

        /// <summary>
        /// Writes a value into the current parameters of supplied value data, adding parameters that are missing.
        /// </summary>
        /// <param name="value">Value to write; null clears the current "value" parameter.</param>
        /// <param name="valueData">Value data whose current parameters are written.</param>
        public static void SetValue(object value, Look2ValueData valueData)
        {
            if (valueData == null)
            {
                throw new ArgumentNullException();
            }

            if (value == null || value is string)
            {
                SetCurrent(valueData, ValueKey, (string)value);
            }
            else if (value is float)
            {
                SetCurrent(valueData, ValueKey, FormatFloat((float)value));
            }
            else if (value is int)
            {
                SetCurrent(valueData, ValueKey, ((int)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is bool)
            {
                SetCurrent(valueData, ValueKey, (bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                SetCurrent(valueData, ValueKey, value.ToString());
            }
            else if (value is Float2)
            {
                Float2 float2 = (Float2)value;
                SetCurrent(valueData, ValueXKey, FormatFloat(float2.X));
                SetCurrent(valueData, ValueYKey, FormatFloat(float2.Y));
            }
            else if (value is Float3)
            {
                Float3 float3 = (Float3)value;
                SetCurrent(valueData, ValueXKey, FormatFloat(float3.X));
                SetCurrent(valueData, ValueYKey, FormatFloat(float3.Y));
                SetCurrent(valueData, ValueZKey, FormatFloat(float3.Z));
            }
            else if (value is Float4)
            {
                Float4 float4 = (Float4)value;
                SetCurrent(valueData, ValueXKey, FormatFloat(float4.X));
                SetCurrent(valueData, ValueYKey, FormatFloat(float4.Y));
                SetCurrent(valueData, ValueZKey, FormatFloat(float4.Z));
                SetCurrent(valueData, ValueWKey, FormatFloat(float4.W));
            }
            else
            {
                throw new NotSupportedException(string.Format("Look2 values of type {0} are not supported.", value.GetType()));
            }
        }

        private static string GetCurrent(Look2ValueData valueData, string key)
        {
            Look2ValueParameters parameters;
            if (valueData.ValueParameters.TryGetValue(key, out parameters))
            {
                return parameters.Current;
            }

            return null;
        }

        private static void SetCurrent(Look2ValueData valueData, string key, string text)
        {
            Look2ValueParameters parameters;
            if (!valueData.ValueParameters.TryGetValue(key, out parameters))
            {
                parameters = new Look2ValueParameters();
                valueData.ValueParameters.Add(key, parameters);
            }

            parameters.Current = text;
        }

        private static float ParseFloat(string text)
        {
            return string.IsNullOrEmpty(text) ? 0f : float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static int ParseInt(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "true"/"false" in any case, or a number where anything but 0 is true.
        /// </summary>
        private static bool ParseBool(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }

            return bool.Parse(text);
        }

        private static string FormatFloat(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
