using System.Reflection;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces {
    /// <summary>
    /// Interface for supplying watermark image to the bitmapmapper
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IWatermarkImage {
        /// <summary>
        /// The watermark image
        /// </summary>
        Image Watermark { get; }
    }
}
