/*
 * IsValid reads the byte at the address NativeModule.OpenCLDeviceInfoValid supplies and returns
 * true for any nonzero value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
namespace Daldarix.Common.Intrinsics
{
public class OpenCLDeviceInfo
{
[return: MarshalAs(UnmanagedType.U1)]
public static unsafe bool IsValid()
{
	return *(byte*)NativeModule.OpenCLDeviceInfoValid != 0;
}

public OpenCLDeviceInfo()
{
}
}

}
