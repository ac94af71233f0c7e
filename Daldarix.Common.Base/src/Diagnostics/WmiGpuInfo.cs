using System;

namespace Daldarix.Common.Base.Diagnostics
{
   /// <summary>
   /// One Win32_VideoController entry.
   /// </summary>
   public class WmiGpuInfo : IWmiGpuInfo
   {
      public int DeviceId { get; }
      public string Description { get; }
      public string AdapterCompatibility { get; }

      /// <summary>
      /// 0.0 when WMI gave no version or one that does not parse.
      /// </summary>
      public Version DriverVersion { get; }

      /// <summary>
      /// Missing WMI values become empty strings, so name matching never meets a null.
      /// </summary>
      public WmiGpuInfo(int deviceId, string description, string adapterCompatibility, string driverVersion)
      {
         DeviceId = deviceId;
         Description = description ?? string.Empty;
         AdapterCompatibility = adapterCompatibility ?? string.Empty;
         DriverVersion = Version.TryParse(driverVersion, out Version version) ? version : new Version(0, 0);
      }
   }
}
