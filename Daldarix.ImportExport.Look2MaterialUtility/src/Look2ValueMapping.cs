namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Defines required data for valid Exchange&lt;-->Mental Ray Material value re-mapping.
    /// </summary>
    public class Look2ValueMapping
    {
        /// <summary>
        /// Hierarchical path information denoting an Exchange data field for mapping.
        /// </summary>
        /// <example>
        /// {"EmissiveTextureData", "FlipSourceVCoordinates"}
        /// </example>
        public IEnumerable<string> ExchangePropertyPath { get; set; }

        /// <summary>
        /// Hierarchical path information denoting a Mental Ray/Look2 data value for mapping.
        /// </summary>
        /// <example>
        /// {"Material", "Texture", "flipv"}
        /// </example>
        public IEnumerable<string> Look2ValuePath { get; set; }

        /// <summary>
        /// Default value to be set for Exchange property when no Look2/Mental Ray value has been defined.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Value converter between Exchange and Mental Ray material values.
        /// </summary>
        public Look2ValueConverter ValueConverter { get; set; }

        /// <summary>
        /// Returns a String that represents this Look2ValueMapping.
        /// </summary>
        /// <returns>
        /// A String that represents this Look2ValueMapping.
        /// </returns>
        public override string ToString()
        {
            // Returns a representation of exchange<-->look mapping.
            return string.Format("{0}<-->{1}", BuildDisplayString(this.ExchangePropertyPath, '|'), BuildDisplayString(this.Look2ValuePath, '|'));
        }

        /// <summary>
        /// Builds a display-friendly string from an enumeration of strings.
        /// </summary>
        /// <param name="strings">Enumeration of strings to convert to a display-friendly string.</param>
        /// <param name="separator">Separator character to use for joining two or more strings.</param>
        /// <returns>Display-friendly string representing string enumeration</returns>
        private static string BuildDisplayString(IEnumerable<string> strings, char separator)
        {
            // A null or empty path shows as "(None)", so ToString never fails on an unset side of
            // the mapping.
            if (strings == null || strings.Count() == 0)
            {
                return "(None)";
            }

            StringBuilder builder = new StringBuilder();
            foreach (string s in strings)
            {
                // A separator goes only between segments, never before the first, so {"Material",
                // "Texture", "flipv"} becomes "Material|Texture|flipv".
                if (builder.ToString().Length > 0)
                {
                    // The separator parameter is not used here; every path is joined with '|'
                    // whatever the caller passes.
                    builder.Append('|');
                }

                builder.Append(s);
            }

            return builder.ToString();
        }
    }
}
