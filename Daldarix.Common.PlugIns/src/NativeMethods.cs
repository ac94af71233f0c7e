/*
 * Binds Win32 SetDllDirectoryW as SetDllDir, which changes the folder searched when loading native
 * DLLs.
 */
using System.Runtime.InteropServices;

namespace Daldarix.Common.PlugIns
{
	internal static class NativeMethods
	{
		/// <summary>
		/// On false, Marshal.GetLastWin32Error gives the Win32 error code.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "SetDllDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetDllDir(string lpPathName);
	}
}
