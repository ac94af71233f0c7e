using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Sets a data model's property by name, without the undo system.
    /// </summary>
    public static class BaseDataModelPropertyExtensions
    {
        /// <summary>
        /// Returns false, changing nothing, when the data model has no writable property of that
        /// name or the value does not fit its type.
        /// </summary>
        public static bool TrySetProperty<T>(this IBaseDataModel dataModel, string propertyName, T newValue)
        {
            PropertyInfo property = dataModel.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
            {
                return false;
            }
            if (newValue == null ? property.PropertyType.IsValueType : !property.PropertyType.IsInstanceOfType(newValue))
            {
                return false;
            }
            property.SetValue(dataModel, newValue, null);
            return true;
        }
    }
}
