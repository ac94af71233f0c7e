/*
 * Kinds of processor; ProcessorThreadManager limits only RenderProcessor.
 */
using System.Reflection;

namespace Daldarix.QueueServer.Common
{
    [Obfuscation(Exclude = true)]
    public enum ProcessorType
    {
        Unspecified,
        RenderProcessor,
        OutputProcessor
    }
}
