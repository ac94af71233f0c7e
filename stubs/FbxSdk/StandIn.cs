// Stand-in for the native FBX SDK (not to be had), the part both of its stand-ins share: the refusal they give, as this build reads and writes no FBX file, and their native allocations.
using System;
using System.Runtime.InteropServices;

namespace FbxSdkStandIn
{
    internal static unsafe class StandIn
    {
        internal static readonly IntPtr Refusal = Marshal.StringToHGlobalAnsi("This build has no FBX SDK: it reads and writes no FBX files.");

        internal static T* New<T>() where T : unmanaged
        {
            var self = (T*)Marshal.AllocHGlobal(sizeof(T));
            *self = default;
            return self;
        }

        /// <summary>
        /// What a member that needs a scene throws: none is ever read or built.
        /// </summary>
        internal static NotSupportedException NoScene()
        {
            return new NotSupportedException(Marshal.PtrToStringAnsi(Refusal));
        }
    }
}
