/*
 * Describes a GPU as eight mutable fields with value equality, and converts it to and from one
 * string so it can be stored in application settings. Through the TypeConverter and
 * SettingsSerializeAs attributes, GpuDevice is written via GpuDeviceConverter.ConvertTo and read
 * back via ConvertFrom. Both methods use the same field order and the "; " separator, so a round
 * trip restores an equal device.
 */
namespace Daldarix.Cloud.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace;

    [Serializable]
    [TypeConverter(typeof(GpuDeviceConverter))]
    [SettingsSerializeAs(SettingsSerializeAs.String)]
    public class GpuDevice : IGpuDevice, INeurayGpuDevice, ICloneable
    {
        #region Constructor

        /// <summary>
        /// Sets -1 for the CUDA fields and leaves the device enabled, and these are also the values
        /// ConvertFrom returns when its input is malformed.
        /// </summary>
        public GpuDevice()
            : base()
        {
            Id = 0;
            ProcessourCount = 0;
            MemorySize = 0;
            CudaDeviceId = -1;
            CudaComputeCapabilityMajor = -1;
            CudaComputeCapabilityMinor = -1;
            Name = String.Empty;
            IsEnabled = true;
        }

        #endregion Constructor

        #region Public Methods

        public uint Id { get; set; }

        public int ProcessourCount { get; set; }

        public long MemorySize { get; set; }

        public int CudaDeviceId { get; set; }

        public int CudaComputeCapabilityMajor { get; set; }

        public int CudaComputeCapabilityMinor { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// A shallow copy is enough here because every field is a value type or an immutable
        /// string.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }
            else
            {
                if (ReferenceEquals(this, value))
                {
                    return true;
                }
                else
                {
                    // Requires the exact same runtime type, so an instance of a subclass is never
                    // equal to a plain GpuDevice even with identical fields.
                    if (value.GetType() != GetType())
                    {
                        return false;
                    }
                    else
                    {
                        return IsEqual((GpuDevice)value);
                    }
                }
            }
        }

        /// <summary>
        /// Folds the same eight fields that IsEqual compares, multiplying by 7 at each step, so
        /// equal devices get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((13 * 7 + Id.GetHashCode()) * 7 + ProcessourCount.GetHashCode()) * 7 +
                   MemorySize.GetHashCode()) * 7 + CudaDeviceId.GetHashCode()) * 7 +
                   CudaComputeCapabilityMajor.GetHashCode()) * 7 + CudaComputeCapabilityMinor.GetHashCode()) * 7 +
                   Name.GetHashCode()) * 7 + IsEnabled.GetHashCode();
        }

        #endregion Public Methods

        #region Implementation

        /// <summary>
        /// Compares all eight fields, with an ordinal string comparison for Name.
        /// </summary>
        private bool IsEqual(IGpuDevice gpu)
        {
            return IsEnabled.Equals(gpu.IsEnabled) &&
                   Id.Equals(gpu.Id) &&
                   ProcessourCount.Equals(gpu.ProcessourCount) &&
                   MemorySize.Equals(gpu.MemorySize) &&
                   CudaDeviceId.Equals(gpu.CudaDeviceId) &&
                   CudaComputeCapabilityMajor.Equals(gpu.CudaComputeCapabilityMajor) &&
                   CudaComputeCapabilityMinor.Equals(gpu.CudaComputeCapabilityMinor) &&
                   string.Equals(Name, gpu.Name);
        }

        #endregion Implementation
    }

    public class GpuDeviceConverter : TypeConverter
    {
        #region Implementation

        /// <summary>
        /// ConvertFrom splits on this separator and ConvertTo joins with its first entry, so both
        /// sides share one format.
        /// </summary>
        private readonly string[] _separators = new[] {"; "};

        /// <summary>
        /// Must match the number of fields written by ConvertTo and read by ConvertFrom.
        /// </summary>
        private readonly int _numProperties = 8;

        #endregion Implementation

        #region Public Methods

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value)
        {
            if (value is string)
            {
                // Empty parts are dropped, so an empty Name leaves only seven parts. For example,
                // "1; 2; 3; 0; 7; 5; ; True" fails the length check.
                var splittedValue = ((string) value).Split(
                    _separators,
                    StringSplitOptions.RemoveEmptyEntries);

                // This device is returned even when the part count is wrong, so bad input gives
                // defaults rather than an exception.
                var device = new GpuDevice();

                // check for correct format
                if (splittedValue.Length == _numProperties)
                {
                    // The Convert calls can still throw if a part is not a valid number or
                    // boolean.
                    device.Id = Convert.ToUInt32(splittedValue[0]);
                    device.ProcessourCount = Convert.ToInt32(splittedValue[1]);
                    device.MemorySize = Convert.ToInt64(splittedValue[2]);
                    device.CudaDeviceId = Convert.ToInt32(splittedValue[3]);
                    device.CudaComputeCapabilityMajor = Convert.ToInt32(splittedValue[4]);
                    device.CudaComputeCapabilityMinor = Convert.ToInt32(splittedValue[5]);
                    device.Name = splittedValue[6];
                    device.IsEnabled = Convert.ToBoolean(splittedValue[7]);
                }

                return device;
            }

            // Leaves any non-string input to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Any value that is not a GpuDevice, including null, becomes null here.
                var device = value as GpuDevice;

                var stringValues = new List<string>();

                // When the device is null the list stays empty, and the join yields an empty
                // string, which ConvertFrom turns back into a default device.
                if (device != null)
                {
                    stringValues.Add(device.Id.ToString());
                    stringValues.Add(device.ProcessourCount.ToString());
                    stringValues.Add(device.MemorySize.ToString());
                    stringValues.Add(device.CudaDeviceId.ToString());
                    stringValues.Add(device.CudaComputeCapabilityMajor.ToString());
                    stringValues.Add(device.CudaComputeCapabilityMinor.ToString());
                    stringValues.Add(device.Name);
                    stringValues.Add(device.IsEnabled.ToString());
                }

                // For example, Id 1, 2560 processors, 8589934592 bytes, CUDA id 0, capability 7.5,
                // name GPU and enabled gives "1; 2560; 8589934592; 0; 7; 5; GPU; True".
                return string.Join(_separators[0], stringValues);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion Public Methods
    }
}
