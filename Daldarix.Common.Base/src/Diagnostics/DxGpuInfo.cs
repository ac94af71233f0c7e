/*
 * An immutable record of one graphics adapter: its identifiers and three memory sizes are set once
 * by the constructor and exposed through get-only properties, with no checks on their values.
 */
namespace Daldarix.Common.Base.Diagnostics
{
   /// <summary>
   /// One DXGI adapter description.
   /// </summary>
   public class DxGpuInfo : IDxGpuInfo
   {
      public int DeviceId { get; }
      public long Luid { get; }
      public int VendorId { get; }
      public int SubsystemId { get; }
      public long DedicatedVideoMemory { get; }
      public long DedicatedSystemMemory { get; }
      public long SharedSystemMemory { get; }

      /// <summary>
      /// Arguments are stored as given, in the same order as the properties.
      /// </summary>
      public DxGpuInfo(int deviceId, long luid, int vendorId, int subsystemId,
         long dedicatedVideoMemory, long dedicatedSystemMemory, long sharedSystemMemory)
      {
         DeviceId = deviceId;
         Luid = luid;
         VendorId = vendorId;
         SubsystemId = subsystemId;
         DedicatedVideoMemory = dedicatedVideoMemory;
         DedicatedSystemMemory = dedicatedSystemMemory;
         SharedSystemMemory = sharedSystemMemory;
      }
   }
}
