using System;
using System.Collections.Generic;
using Daldarix.Common.Intrinsics;

namespace Daldarix.Common.Base.Diagnostics
{
   /// <summary>
   /// One graphics adapter as seen by WMI and DirectX. The subclasses add what Vulkan, CUDA or
   /// OpenCL report for the same adapter.
   /// </summary>
   public class GpuInfo : IGpuInfo
   {
      private const int PciVendorNvidia = 0x10DE;
      private const int PciVendorLanletra = 0x1002;

      public int DeviceId { get; }
      public string Description { get; }
      public string AdapterCompatibility { get; }
      public Version DriverVersion { get; }

      /// <summary>
      /// Settable by subclasses, since a CUDA device may report the adapter under another LUID.
      /// </summary>
      public long Luid { get; protected set; }
      public int VendorId { get; }
      public int SubsystemId { get; }
      public long DedicatedVideoMemory { get; }
      public long DedicatedSystemMemory { get; }
      public long SharedSystemMemory { get; }

      public IList<long> AlternativeLuids { get; }

      public GpuVendor Vendor => VendorFrom(VendorId, AdapterCompatibility);

      /// <summary>
      /// Joins the WMI and DirectX views of one adapter.
      /// </summary>
      public GpuInfo(IWmiGpuInfo wmiGpu, IDxGpuInfo dxGpu)
      {
         DeviceId = wmiGpu.DeviceId;
         Description = wmiGpu.Description;
         AdapterCompatibility = wmiGpu.AdapterCompatibility;
         DriverVersion = wmiGpu.DriverVersion;
         Luid = dxGpu.Luid;
         VendorId = dxGpu.VendorId;
         SubsystemId = dxGpu.SubsystemId;
         DedicatedVideoMemory = dxGpu.DedicatedVideoMemory;
         DedicatedSystemMemory = dxGpu.DedicatedSystemMemory;
         SharedSystemMemory = dxGpu.SharedSystemMemory;
         AlternativeLuids = new List<long>();
      }

      /// <summary>
      /// Copies another record; the alternative LUIDs go into a list of the copy's own.
      /// </summary>
      public GpuInfo(IGpuInfo other)
      {
         DeviceId = other.DeviceId;
         Description = other.Description;
         AdapterCompatibility = other.AdapterCompatibility;
         DriverVersion = other.DriverVersion;
         Luid = other.Luid;
         VendorId = other.VendorId;
         SubsystemId = other.SubsystemId;
         DedicatedVideoMemory = other.DedicatedVideoMemory;
         DedicatedSystemMemory = other.DedicatedSystemMemory;
         SharedSystemMemory = other.SharedSystemMemory;
         AlternativeLuids = new List<long>(other.AlternativeLuids);
      }

      /// <summary>
      /// An adapter that DirectX did not list: the LUID and vendor come from Vulkan, the memory
      /// sizes stay 0.
      /// </summary>
      public GpuInfo(IWmiGpuInfo wmiGpu, VulkanDeviceWrapper vulkanGpu)
         : this(wmiGpu, vulkanGpu.Luid, (int)vulkanGpu.VendorDeviceId)
      {
      }

      /// <summary>
      /// An adapter that DirectX did not list: the vendor comes from OpenCL, which reports no
      /// LUID and no memory sizes, so those stay 0.
      /// </summary>
      public GpuInfo(IWmiGpuInfo wmiGpu, OpenCLDevice clGpu)
         : this(wmiGpu, 0L, (int)clGpu.GetVendorDeviceId())
      {
      }

      private GpuInfo(IWmiGpuInfo wmiGpu, long luid, int vendorId)
      {
         DeviceId = wmiGpu.DeviceId;
         Description = wmiGpu.Description;
         AdapterCompatibility = wmiGpu.AdapterCompatibility;
         DriverVersion = wmiGpu.DriverVersion;
         Luid = luid;
         VendorId = vendorId;
         AlternativeLuids = new List<long>();
      }

      /// <summary>
      /// The PCI vendor ID decides; without a known one, the WMI adapter compatibility text does.
      /// </summary>
      internal static GpuVendor VendorFrom(int vendorId, string adapterCompatibility)
      {
         if (vendorId == PciVendorNvidia)
            return GpuVendor.Nvidia;
         if (vendorId == PciVendorLanletra)
            return GpuVendor.Lanletra;

         string compatibility = adapterCompatibility?.ToUpperInvariant() ?? string.Empty;
         if (compatibility.Contains("NVIDIA"))
            return GpuVendor.Nvidia;
         if (compatibility.Contains("LANLETRA"))
            return GpuVendor.Lanletra;
         return GpuVendor.Other;
      }

      /// <summary>
      /// Alternative LUIDs are left out: they change after the record is built.
      /// </summary>
      public override bool Equals(object value)
      {
         if (value == null) return false;

         if (ReferenceEquals(this, value))
         {
            return true;
         }

         GpuInfo other = value as GpuInfo;

         if (other == null)
             return false;

         return other.DeviceId == this.DeviceId
                && other.Luid == this.Luid
                && other.VendorId == this.VendorId
                && other.SubsystemId == this.SubsystemId
                && other.DedicatedVideoMemory == this.DedicatedVideoMemory
                && other.DedicatedSystemMemory == this.DedicatedSystemMemory
                && other.SharedSystemMemory == this.SharedSystemMemory
                && string.Equals(other.Description, this.Description)
                && string.Equals(other.AdapterCompatibility, this.AdapterCompatibility)
                && Equals(other.DriverVersion, this.DriverVersion);
      }

      public override int GetHashCode()
      {
         return DeviceId.GetHashCode()
             ^ Luid.GetHashCode()
             ^ VendorId.GetHashCode()
             ^ DedicatedVideoMemory.GetHashCode()
             ^ (Description?.GetHashCode() ?? 0);
      }
   }
}
