// Stand-in for the native half of the mixed-mode Daldarix.Common.Intrinsics library (CUDA and OpenCL probing): no device is found here.
using System;
using System.Runtime.InteropServices;

internal static unsafe class NativeModule
{
	private static readonly IntPtr noDevice = Marshal.AllocHGlobal(1);

	static NativeModule()
	{
		*(byte*)noDevice = 0;
	}

	public static IntPtr CudaDeviceInfoValid => noDevice;

	public static IntPtr OpenCLDeviceInfoValid => noDevice;

	public static void __ExceptionPtrCopy(std.exception_ptr* destination, std.exception_ptr* source)
	{
		*destination = *source;
	}

	public static void __ExceptionPtrDestroy(std.exception_ptr* pointer)
	{
		if (pointer != null)
		{
			*pointer = default(std.exception_ptr);
		}
	}
}
