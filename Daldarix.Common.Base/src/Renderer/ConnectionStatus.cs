/*
 * Connection states for a renderer link, from Inactive through connecting, idle and transfer
 * phases, ending with Error, Timeout and Refused. Explicit numbers keep each state's integer value
 * fixed.
 */
using System.ComponentModel;
using System.Reflection;

using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumUiConverter))]
    public enum ConnectionStatus
    {
        Inactive = 0,
        Connecting = 1,
        Connected = 2,
        Idle = 3,
        Uploading = 4,
        Downloading = 5,
        Rendering = 6,
        Error = 7,
        Timeout = 8,
        Refused = 9
    }
}
