namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The texts of the add-in API's documentation that its attributes name.
    /// </summary>
    public static class CSDocResources
    {
        public static class Strings
        {
            public const string DeprecatedBitmapPreviewImageSource = "Use BitmapPreviewImageSource2, which holds the preview as plain pixels.";
        }
    }
}
