using System;

namespace Daldarix.Common.Interfaces.Framework
{
	/// <summary>
	/// Represents a device context that manages control and flow among graphics objects and drivers.
	/// </summary>
	public interface IDeviceContext
	{
		/// <summary> This function asserts that code is on the same thread that the device was created on
		/// </summary>
		bool AssertIsDeviceThread();

		/// <summary>
		/// These events cover memory control, the device lifecycle and VRAM cleanup. They pair with
		/// the MemoryControl property, with the DeviceCreated, DeviceReset, DeviceLost and
		/// DeviceDestroyed handlers, and with OnCleaningVram.
		/// </summary>
		event EventHandler<MemoryControlChangedEventArgs> MemoryControlChanged;
		event EventHandler DeviceDisposingEvent;
		event EventHandler DeviceLostEvent;
		event EventHandler<DeviceEventArgs> DeviceCreatedEvent;
		event EventHandler<DeviceEventArgs> DeviceResetEvent;
		event EventHandler<CleaningVramEventArgs> CleaningVram;

		/// <summary>
		/// gets or sets memory control options
		/// </summary>
		MemoryControlType MemoryControl { get; set; }

		/// <summary>
		/// Gets the current device.
		/// </summary>
		SharpDX.Direct3D11.Device Device { get; }

		/// <summary>
		/// Gets the current device context of the current device.
		/// </summary>
		SharpDX.Direct3D11.DeviceContext ImmediateContext { get; }

		/// <summary>
		/// Gets the DrawStateManager that handles device state changes
		/// </summary>
		IDrawStateManager DrawStateManager { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is device lost.
		/// </summary>
		/// <value><c>true</c> if this instance is device lost; otherwise, <c>false</c>.</value>
		bool IsDeviceLost { get; set; }

		/// <summary>
		/// Gets the global drawing settings of the current device similar to the directx9 global texture list (note:not texture stages)
		/// </summary>
		IGlobalDrawingSettings GlobalDrawingSettings { get; }

		/// <summary>
		/// This is a long, so byte counts above int.MaxValue (2147483647) fit. A 4 GB figure is
		/// 4294967296 bytes, which would overflow an int.
		/// </summary>
		long InitialAvailableTextureMemory { get; set; }

		/// <summary>
		/// This is the device-reported counterpart of InitialAvailableTextureMemory and is also a
		/// long for counts above 2 GB.
		/// </summary>
		long InitialAvailableTextureMemoryFromDevice { get; set; }

		/// <summary>
		/// query if a particular control is enabled or not
		/// </summary>
		bool IsMemoryControlEnabled( MemoryControlType memoryControlType );

		/// <summary> Synchronizes (or attempts) CPU and GPU by flushing the command buffer,
		/// which is not normally sufficient to ensure a sync happens. DO NOT USE THIS
		/// EVER FOR REAL TIME OPERATIONS - it steals tremendous amounts of time. this is
		/// for devel, debug, and tools that need to export actual machine cycle costs to be
		/// measured.
		/// </summary>
		void SynchronizeFlush();

		/// <summary>
		/// handles the creation of a device
		/// </summary>
		void DeviceCreated( SharpDX.Direct3D11.Device device );

		/// <summary>
		/// disyatches the device destroyed message when device is destoryed.
		/// </summary>
		void DeviceDestroyed();

		/// <summary>
		/// handles the reset of a device
		/// </summary>
		void DeviceReset( SharpDX.Direct3D11.Device device );

		/// <summary>
		/// handles the lost of a device by removing resources.
		/// </summary>
		void DeviceLost();

		/// <summary>
		/// called to free up camera effects vravm
		/// </summary>
		void OnCleaningVram( CleaningVramEventArgs args );

		/// <summary>
		/// The capability flags are read-only and describe the created device.
		/// </summary>
		bool IsDX9Capable { get; }
		bool IsDX10Capable { get; }
		bool IsDX101Capable { get; }
		bool IsDX11Capable { get; }
	}
}
