/*
 * Defines two static routed UI commands for new video textures, each with its display text taken
 * from the localized common resource strings.
 */
using Daldarix.LocalizationResources.CommonResources;
using System.Windows.Input;

namespace Daldarix.UI.Commands
{
    public static class VideoTextureCommands
    {
        public static readonly RoutedCommand NewVideoTexture = new RoutedUICommand(
            CommonResource.C_New_Video_Texture, "C_New_Video_Textures",
            typeof (VideoTextureCommands));


        /// <summary>
        /// A separate command instance, so a window can bind a different handler to the image
        /// sequence variant.
        /// </summary>
        public static readonly RoutedCommand NewImageSequenceVideoTexture = new RoutedUICommand(
            CommonResource.C_Image_Sequence_Video_Texture, "C_New_Video_Textures",
            typeof (VideoTextureCommands));
    }
}
