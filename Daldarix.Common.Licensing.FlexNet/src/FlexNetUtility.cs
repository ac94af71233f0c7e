using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Licensing.Data;
using Daldarix.Common.Base;

namespace Daldarix.Common.Licensing.FlexNet
{
    public class FlexNetUtility
    {
        /// <summary>
        /// Converts a .NET string to a "C-style" string. Make sure you call Marshal.FreeHGlobal to free the returned string's memory after you're done with it.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static unsafe sbyte* ToCString(string s)
        {
            IntPtr strBuffPtr = Marshal.StringToHGlobalAnsi(s);
            return (sbyte*) strBuffPtr.ToPointer();
        }

        /// <summary>
        /// Converts a C string into a ".NET string".
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static unsafe string ToDotNetString(sbyte* s)
        {
            // A null pointer gives an empty string, so callers never receive null from this
            // method.
            if (s == null) return string.Empty;
            
            string str = Marshal.PtrToStringAnsi(new IntPtr(s));
            
            return str;
        }
    }
}
