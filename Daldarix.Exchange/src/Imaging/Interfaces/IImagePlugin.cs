using System.Reflection;
using System.Windows.Media.Imaging;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Exchange.Imaging.Interfaces
{
    /// <summary>
    /// An image file format. The host finds implementations by their PlugIn attribute and picks one
    /// by the file patterns in ImagePluginInfo.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IImagePlugin
    {
        ImagePluginInfo ImagePluginInfo { get; }

        Image Load(string filename, ProgressReportDelegate progressReportDelegate);

        /// <summary>
        /// formatIndex picks one of the plug-in's save formats; metadata may be null.
        /// </summary>
        void Save(string filename, Image image, int formatIndex, ProgressReportDelegate progressReportDelegate, int printDPI, BitmapMetadata metadata);
    }
}
