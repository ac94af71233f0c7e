namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Reads public properties of an object by name.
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
    }
}
