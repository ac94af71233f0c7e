using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// Thumbnail related commands
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class ThumbnailCommands
    {
        #region Public Fields

        /// <summary>
        /// Builds a thumbnail
        /// </summary>
        public static readonly RoutedCommand BuildThumbnail =
            new RoutedUICommand(UICommandResource.ThumbnailCommands_Build_Thumbnail_Command, "BuildThumbnail", typeof (ThumbnailCommands));

        /// <summary>
        /// Builds a thumbnail for all the Document thumbnails
        /// </summary>
        public static readonly RoutedCommand BuildAllDocumentThumbnails =
            new RoutedUICommand(UICommandResource.ThumbnailCommands_Build_All_Thumbnails_Command, "BuildAllDocumentThumbnails", typeof (ThumbnailCommands));

        /// <summary>
        /// Builds the thumbnails of all the Models and Parts
        /// </summary>
        public static readonly RoutedCommand BuildAllModelAndPartsThumbnails =
            new RoutedUICommand(UICommandResource.ThumbnailCommands_Build_All_Thumbnails_Command, "BuildAllModelAndPartsThumbnails", typeof (ThumbnailCommands));

        /// <summary>
        /// Builds the thumbnails of all the Materials
        /// </summary>
        public static readonly RoutedCommand BuildAllMaterialThumbnails =
            new RoutedUICommand(UICommandResource.ThumbnailCommands_Build_All_Thumbnails_Command, "BuildAllModelAndPartsThumbnails", typeof (ThumbnailCommands));

        #endregion
    }
}
