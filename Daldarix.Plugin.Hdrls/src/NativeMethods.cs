/*
 * Win32 imports for loading a native library at runtime, looking up exported functions by name and
 * unloading it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Daldarix.Plugin.Hdrls
{
  internal static class NativeMethods
  {
    [DllImport("kernel32.dll",
      CharSet = CharSet.Auto,
      SetLastError = true)]
    public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

    /// <summary>
    /// Function names are marshalled as ANSI strings, and the returned pointer is IntPtr.Zero when
    /// the export is not found.
    /// </summary>
    [DllImport("kernel32.dll",
      CharSet = CharSet.Ansi,
      SetLastError = true)]
    public static extern IntPtr GetProcAddress(IntPtr hModule,
      [MarshalAs(UnmanagedType.LPStr)] string procName);

    /// <summary>
    /// Unlike the other two imports, this one does not set SetLastError.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern bool FreeLibrary(IntPtr hModule);
  }
}
