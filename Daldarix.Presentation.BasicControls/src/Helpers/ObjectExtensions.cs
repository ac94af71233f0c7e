namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Reads and writes public properties of an object by name.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool HasProperty(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName) != null;
        }

        /// <summary>
        /// The property's value; null when the object has no such property.
        /// </summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);
        }

        /// <summary>
        /// The property's value as T; default(T) when there is no such property or it holds
        /// something else.
        /// </summary>
        public static T GetPropertyValue<T>(this object obj, string propertyName)
        {
            return obj.GetPropertyValue(propertyName) is T value ? value : default(T);
        }

        /// <summary>
        /// Writes the property through its setter; an object without such a property is left as it
        /// is.
        /// </summary>
        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            obj.GetType().GetProperty(propertyName)?.SetValue(obj, value, null);
        }
    }
}
