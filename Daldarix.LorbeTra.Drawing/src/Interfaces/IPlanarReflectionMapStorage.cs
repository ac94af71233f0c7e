/*
 * Keeps planar reflection entries keyed by source Guid, camera Guid and viewport size, since
 * AcquireEntry and ContainsKey both take that triple. Entries can also be read by index, or
 * flushed by node Guid or all at once.
 */
using System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPlanarReflectionMapStorage
    {
        PlanarReflectionMapEntry AcquireEntry(Guid sourceGuid, Guid cameraGuid, IPickable sourcePickable, Int2 viewportSize, IDeviceContext deviceContext);

        bool ContainsKey(Guid sourceGuid, Guid cameraGuid, Int2 viewportSize);

        void FlushAll();

        void FlushNode(Guid guid);

        PlanarReflectionMapEntry GetEntryByIndex(int index);
    }
}
