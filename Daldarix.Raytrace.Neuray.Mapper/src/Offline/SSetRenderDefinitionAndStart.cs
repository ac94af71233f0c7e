/*
 * Pairs a render definition with its device configuration; unlike the other messages, it has no
 * binary Write or Read.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using Daldarix.Cloud.Common;

    [Serializable]
    public class SSetRenderDefinitionAndStart
    {
        public RenderDefinition RenderDef { get; set; }
        public NeurayDeviceConfiguration DeviceConfiguration { get; set; }
    }

}
