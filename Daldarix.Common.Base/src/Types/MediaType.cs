/*
 * Kind of output medium: still image or video.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    public enum MediaType
    {
        Image,
        Video
    }
}
