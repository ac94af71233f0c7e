/*
 * IsValid reads the byte at the address NativeModule.CudaDeviceInfoValid supplies and returns true
 * for any nonzero value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
namespace Daldarix.Common.Intrinsics
{
public class CudaDeviceInfo
{
[return: MarshalAs(UnmanagedType.U1)]
public static unsafe bool IsValid()
{
	return *(byte*)NativeModule.CudaDeviceInfoValid != 0;
}

public CudaDeviceInfo()
{
}
}

}
