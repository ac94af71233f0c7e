namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Reads and writes a public property named at run time, for the view models that edit one
    /// field of a cloned settings object.
    /// </summary>
    public static class PropertyHelpers
    {
        public static T GetValue<T>(this object obj, string propertyName)
        {
            return obj.GetPropertyValue<T>(propertyName);
        }

        public static void SetValue(this object obj, string propertyName, object value)
        {
            obj.SetPropertyValue(propertyName, value);
        }
    }
}
