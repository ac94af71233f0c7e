using Daldarix.Common.Interfaces;
using Daldarix.Exchange.FFmpeg;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.AppFramework.Contexts
{
    /// <summary>
    /// The managers of the plug-ins that are neither importers nor exporters, found in the plug-ins folder.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IMiscPluginContext
    {
        [Implementation(typeof(MiscPluginManager<IFFmpegDecoder>))]
        IMiscPluginManager<IFFmpegDecoder> FFmpegDecoderManager { get; }
    }
}
