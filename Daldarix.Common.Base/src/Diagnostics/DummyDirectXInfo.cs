/*
 * Reports no GPUs and no GPU acceleration; each read of GpuInfoList returns a new empty list.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Base.Diagnostics
{
    public class DummyDirectXInfo : IDirectXInfo
    {
        public IEnumerable<IDxGpuInfo> GpuInfoList => new List<IDxGpuInfo>();
        public bool HasGpuAcceleration => false;
    }
}
