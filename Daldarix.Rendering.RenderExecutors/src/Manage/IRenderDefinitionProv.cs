/*
 * Carries the render output settings and the render device configuration, both readable and
 * settable, for whatever provides the render definition.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IRenderDefinitionProv
    {
        IRenderOutputSettings RenderOutputSettings { get; set; }

	    IRenderDeviceConfiguration DeviceConfiguration { get; set; }
    }
}
