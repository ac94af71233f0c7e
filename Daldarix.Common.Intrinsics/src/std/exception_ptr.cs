/*
 * Declares a 16-byte sequential struct whose copy and destroy operations call NativeModule
 * functions. CopyFrom skips the call when its first pointer is null.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
namespace std
{
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct exception_ptr
{
private long _Data1;

[SpecialName]
public static unsafe void CopyFrom(exception_ptr* _Ep1, exception_ptr* _Ep2)
{
	if (_Ep1 != null)
	{
		NativeModule.__ExceptionPtrCopy(_Ep1, _Ep2);
	}
}

[SpecialName]
public static unsafe void Destroy(exception_ptr* _Ep)
{
	NativeModule.__ExceptionPtrDestroy(_Ep);
}
}

}
