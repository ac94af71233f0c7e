/*
 * Converts any type whose public instance fields a to d hold rows with public fields x to w, both
 * to and from text, and lets a property grid expand it. Rows and components are found by name
 * through reflection. Only the fields a type actually has take part, in the fixed a-to-d and
 * x-to-w order. Both directions write and read numbers in the invariant culture and ignore the
 * culture argument.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.TypeConverters
{
    /// <summary>
    /// Converts a matrix to and from text of its rows a, b, c and d, the rows separated by ';'
    /// and their x, y, z (and w) components by ',', numbers in invariant form, e.g.
    /// "1, 0, 0; 0, 1, 0; 0, 0, 1; 0, 0, 0". In a property grid the rows expand.
    /// </summary>
    public class MatrixConverter : ExpandableObjectConverter
    {
        private static readonly string[] RowNames = { "a", "b", "c", "d" };
        private static readonly string[] ComponentNames = { "x", "y", "z", "w" };

        private readonly Type matrixType;

        public MatrixConverter(Type type)
        {
            matrixType = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only values of exactly this type are formatted; a derived or different type goes to
            // the base converter.
            if (destinationType == typeof(string) && value != null && value.GetType() == matrixType)
            {
                return string.Join("; ", GetRows(matrixType).Select(row =>
                    string.Join(", ", GetComponents(row.FieldType).Select(component =>
                        Convert.ToString(component.GetValue(row.GetValue(value)), CultureInfo.InvariantCulture)))));
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
            {
                return base.ConvertFrom(context, culture, value);
            }

            var rows = GetRows(matrixType);
            // Example: for three rows of three components, "1, 0, 0; 0, 1, 0; 0, 0, 1" splits into
            // three row texts, then each into three numbers. A count mismatch at either level
            // throws FormatException naming the expected count.
            var rowTexts = text.Split(';');
            if (rowTexts.Length != rows.Length)
            {
                throw new FormatException("Expected " + rows.Length + " rows separated by ';' in \"" + text + "\".");
            }

            // The matrix and each row are kept as boxed objects, so FieldInfo.SetValue writes into
            // the same box that is returned. Unboxing into a typed local before setting would
            // change only a copy.
            var matrix = Activator.CreateInstance(matrixType);
            for (var i = 0; i < rows.Length; i++)
            {
                var components = GetComponents(rows[i].FieldType);
                var numbers = rowTexts[i].Split(',');
                if (numbers.Length != components.Length)
                {
                    throw new FormatException("Expected " + components.Length + " numbers in row \"" + rowTexts[i].Trim() + "\".");
                }

                var row = Activator.CreateInstance(rows[i].FieldType);
                for (var j = 0; j < components.Length; j++)
                {
                    // Every number is read as a double and then converted to the field's own type,
                    // so a float field takes the nearest float. Unreadable text throws
                    // FormatException.
                    var number = double.Parse(numbers[j].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                    components[j].SetValue(row, Convert.ChangeType(number, components[j].FieldType, CultureInfo.InvariantCulture));
                }

                rows[i].SetValue(matrix, row);
            }

            return matrix;
        }

        private static FieldInfo[] GetRows(Type type)
        {
            // Names that are missing are dropped, so a type with only fields a, b and c yields
            // three rows, and the text must then have three.
            return RowNames.Select(x => type.GetField(x, BindingFlags.Public | BindingFlags.Instance)).Where(x => x != null).ToArray();
        }

        private static FieldInfo[] GetComponents(Type rowType)
        {
            return ComponentNames.Select(x => rowType.GetField(x, BindingFlags.Public | BindingFlags.Instance)).Where(x => x != null).ToArray();
        }
    }
}
