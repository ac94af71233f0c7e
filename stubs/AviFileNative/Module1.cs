// Stand-in for the native half of the AVI writer over Video for Windows (avifil32, not to be had): it opens and writes no AVI, so Create and AddFrame answer false.
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Interfaces.Offline;

internal static unsafe class Module1
{
	public static void* @new(ulong size)
	{
		return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
	}

	public static void delete(void* block)
	{
		Marshal.FreeHGlobal((IntPtr)block);
	}

	public static void delete(long address)
	{
		delete((void*)address);
	}

	/// <summary>Sets up an AVI with no state: no file is open.</summary>
	public static Avi* hl(Avi* avi)
	{
		avi->State = null;
		return avi;
	}

	/// <summary>Creates no file: Video for Windows cannot be had.</summary>
	public static bool ho(Avi* avi, sbyte* aviPath, int width, int height, float framesPerSecond, AviEncodingInformation* encoding)
	{
		return false;
	}

	/// <summary>Adds no frame: no AVI is open.</summary>
	public static bool hq(Avi* avi, sbyte* path)
	{
		return false;
	}

	/// <summary>Closes the AVI; none is open.</summary>
	public static void hp(Avi* avi)
	{
	}

	/// <summary>Allocates no encoder settings.</summary>
	public static AviEncodingInformation* hv(AviEncodingOptions options)
	{
		return null;
	}

	public static void AVIFileExit()
	{
	}
}
