using System;
using System.Runtime.InteropServices;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <summary>
	/// The process error mode of Windows.
	/// </summary>
	internal static class Native
	{
		/// <exclude/>
		[Flags]
		public enum ErrorModeOptions : uint
		{
			None = 0,
			SEM_FAILCRITICALERRORS = 0x0001
		}

		/// <summary>
		/// Sets the process error mode and returns the previous one. Only Windows has the mode and
		/// its critical-error message boxes; elsewhere nothing is set and None is returned.
		/// </summary>
		public static ErrorModeOptions SetErrorMode(ErrorModeOptions mode)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return ErrorModeOptions.None;
			}

			return SetProcessErrorMode(mode);
		}

		[DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
		private static extern ErrorModeOptions SetProcessErrorMode(ErrorModeOptions mode);
	}
}
