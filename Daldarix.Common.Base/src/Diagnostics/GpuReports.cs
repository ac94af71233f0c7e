/*
 * These classes describe a GPU in layers. VulkanGpuInfo adds a Vulkan version and two feature
 * flags to GpuInfo, CudaGpuInfo adds a CUDA driver version and compute capability, and
 * LanletraGpuInfo adds only a distinct type. Each class can be built either from device wrapper
 * objects or by copying another record through its interface. Equals compares a class's own fields
 * and then defers to the base class, and GetHashCode XORs those same fields into the base hash.
 * HardwareRequirements holds the version and memory thresholds as static values.
 */
using Newtonsoft.Json;
using System;
using System.Management;

namespace Daldarix.Common.Base.Diagnostics
{
   public class VulkanGpuInfo : GpuInfo, IVulkanGpuInfo
   {
      public Version VulkanVersion { get; }
      public bool SupportsHybridProRequirements { get; }
      public bool SupportsStellarFastRequirements { get; }

      public VulkanGpuInfo(IGpuInfo gpu, VulkanDeviceWrapper vulkanGpu) : base(gpu)
      {
         // A device major of 1 and minor of 3 give Version 1.3. This is a two-part version with
         // Build and Revision set to -1, the same shape as the Vulkan thresholds in
         // HardwareRequirements.
         VulkanVersion = new System.Version(vulkanGpu.DeviceVersionMajor, vulkanGpu.DeviceVersionMinor);
         SupportsHybridProRequirements = vulkanGpu.SupportsHybridProRequirements;
         SupportsStellarFastRequirements = vulkanGpu.SupportsStellarFastRequirements;
      }

      /// <summary>
      /// Values are read through the interface, so any IVulkanGpuInfo implementation can be copied
      /// into this class.
      /// </summary>
      public VulkanGpuInfo(IVulkanGpuInfo other) : base(other)
      {
         VulkanVersion = other.VulkanVersion;
         SupportsHybridProRequirements = other.SupportsHybridProRequirements;
         SupportsStellarFastRequirements = other.SupportsStellarFastRequirements;
      }

      public VulkanGpuInfo(IWmiGpuInfo gpu, VulkanDeviceWrapper vulkanGpu) : base (gpu, vulkanGpu)
      {
         VulkanVersion = new System.Version(vulkanGpu.DeviceVersionMajor, vulkanGpu.DeviceVersionMinor);
         SupportsHybridProRequirements = vulkanGpu.SupportsHybridProRequirements;
         SupportsStellarFastRequirements = vulkanGpu.SupportsStellarFastRequirements;
      }

      public override bool Equals(object value)
      {
         if (value == null) return false;

         if (ReferenceEquals(this, value))
         {
            return true;
         }

         // Using "as" lets instances of derived classes pass this type test. Version fields are
         // compared by value through Version's == operator.
         VulkanGpuInfo other = value as VulkanGpuInfo;

         if (other == null)
             return false;

         return other.VulkanVersion == this.VulkanVersion
                && other.SupportsHybridProRequirements == this.SupportsHybridProRequirements
                && other.SupportsStellarFastRequirements == this.SupportsStellarFastRequirements
                && base.Equals(value);
      }

      /// <summary>
      /// The hash mixes exactly the fields that Equals compares on top of the base hash.
      /// </summary>
      public override int GetHashCode()
      {
         return base.GetHashCode() 
             ^ VulkanVersion.GetHashCode() 
             ^ SupportsHybridProRequirements.GetHashCode() 
             ^ SupportsStellarFastRequirements.GetHashCode();
      }
   }

   public class CudaGpuInfo : VulkanGpuInfo, ICudaGpuInfo
   {
      private int _CudaDriverVersion;
      private Version _CudaComputeCapability;

      public int CudaDriverVersion => _CudaDriverVersion;
      public Version CudaComputeCapability => _CudaComputeCapability;

      /// <summary>
      /// The CUDA device supplies the Luid. The compute capability follows the same major/minor
      /// pattern, so 7 and 5 give Version 7.5.
      /// </summary>
      public CudaGpuInfo(IVulkanGpuInfo gpu, CudaDeviceWrapper cudaDevice, int driverVersion) : base (gpu)
      {
         Luid = cudaDevice.Luid;
         _CudaDriverVersion = driverVersion;
         _CudaComputeCapability = new Version(cudaDevice.ComputeCapabilityMajorVersion, cudaDevice.ComputeCapabilityMinorVersion);
      }

      public CudaGpuInfo(IWmiGpuInfo gpu, VulkanDeviceWrapper vkDevice, CudaDeviceWrapper cudaDevice, int driverVersion) : base(gpu, vkDevice)
      {
         Luid = cudaDevice.Luid;
         _CudaDriverVersion = driverVersion;
         _CudaComputeCapability = new Version(cudaDevice.ComputeCapabilityMajorVersion, cudaDevice.ComputeCapabilityMinorVersion);
      }

      /// <summary>
      /// The CUDA values are copied from the other record, and all Vulkan and base values come
      /// through the base copy constructor.
      /// </summary>
      public CudaGpuInfo(ICudaGpuInfo other) : base(other)
      {
         _CudaDriverVersion = other.CudaDriverVersion;
         _CudaComputeCapability = other.CudaComputeCapability;
      }

      public override bool Equals(object value)
      {
         if (value == null) return false;

         if (ReferenceEquals(this, value))
         {
            return true;
         }

         CudaGpuInfo other = value as CudaGpuInfo;

         if (other == null)
             return false;

         // The CUDA fields are checked first, and the argument is then passed unchanged to
         // VulkanGpuInfo.Equals for the remaining fields.
         return other.CudaDriverVersion == this.CudaDriverVersion
                && this.CudaComputeCapability == other.CudaComputeCapability
                && base.Equals(value);
      }

      public override int GetHashCode()
      {
         return base.GetHashCode() 
                ^ CudaDriverVersion.GetHashCode() 
                ^ CudaComputeCapability.GetHashCode();
      }
   }

   public class LanletraGpuInfo : VulkanGpuInfo
   {
      /// <summary>
      /// This class adds no fields, so its data is exactly that of the copied Vulkan record.
      /// </summary>
      public LanletraGpuInfo(IVulkanGpuInfo gpu) : base(gpu)
      {
      }

      public override bool Equals(object value)
      {
         if (value == null) return false;

         if (ReferenceEquals(this, value))
         {
            return true;
         }

         // Only another LanletraGpuInfo can be equal, so an LANLETRA record never equals a plain
         // VulkanGpuInfo with the same fields.
         if (!(value is LanletraGpuInfo))
             return false;

         return base.Equals(value);
      }

      public override int GetHashCode()
      {
         // Reusing the base hash is consistent with Equals, which compares only base fields once
         // the type check passes.
         return base.GetHashCode();
      }
   }

   /// <summary>
   /// This file concerns the implementation details of preferred software/hardware, primarily revolving
   /// around the use of the Nvidia GPU and the minimum/recommended drivers.
   /// </summary>
   public static class HardwareRequirements
   {
      /// <summary>The recommended Nvidia graphics driver</summary>
      public static readonly Version RecommendedNvidiaGraphicsDriverVersion = new Version(31, 0, 15, 3878);
      /// <summary>The recommended LANLETRA graphics driver</summary>
      public static readonly Version RecommendedLanletraGraphicsDriverVersion = new Version(30, 0, 21020, 2);
      /// <summary>
      /// These thresholds are two-part Versions, the same shape CudaGpuInfo builds from a device's
      /// compute-capability major and minor numbers.
      /// </summary>
      public static readonly Version RequiredComputeCapability = new Version(5, 0);
      /// <summary>The required compute capability for the CUDA-implementation of RT-Stellar Fast to run.</summary>
      public static readonly Version RequiredComputeCapabilityStellarFast = new Version(7, 5);
      /// <summary>The lowest version to max RT-Stellar Pro</summary>
      public static readonly Version RequiredVulkanVersion = new Version(1, 3);
      /// <summary>The lowest version to max RT-Stellar ProRender</summary>
      public static readonly Version RequiredVulkanVersionProRender = new Version(1, 2);

      /// <summary>
      /// This is another two-part compute-capability Version, set below RequiredComputeCapability.
      /// </summary>
      public static readonly Version DeprecatedComputeCapability = new Version(3, 7);
      
      /// <summary>The minimum amount of graphics memory (MB) that is considered acceptable.</summary>
      public const int RequiredMinimumGraphicsMemory = 4000;

      /// <summary>
      /// The integer follows CUDA's major × 1000 + minor × 10 encoding, so 12020 matches the "12.2"
      /// text below. CudaDriverVersion holds an int that can be compared against it directly.
      /// </summary>
      public const int RequiredCudaDriverVersion = 12020;
      public const string RequiredCudaDriverVersionString = "12.2";
      
      /// <summary>
      /// This value is a plain release label string rather than a Version, so it cannot be compared
      /// numerically.
      /// </summary>
      public const string DeprecatingRelease = "2021 SP3"; 
   }
}
