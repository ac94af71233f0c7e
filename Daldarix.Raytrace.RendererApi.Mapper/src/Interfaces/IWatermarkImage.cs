/*
 * Exposes one read-only watermark image to the holder of this interface.
 */
using System.Reflection;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IWatermarkImage
    {
        Image Watermark { get; }
    }
}
