/*
 * GetShares makes one NetShareEnum call at level 1, which fills an API-allocated buffer with
 * SHARE_INFO_1 records; each record is copied into a NetworkShare and the buffer is then released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Daldarix.Common.Asset.Repository
{
    /// <summary>
    /// The shares of a network host, read through the Windows network API.
    /// </summary>
    public class NetworkShareCollection : List<NetworkShare>
    {
        private const int NERR_Success = 0;
        /// <summary>
        /// -1 lets the API allocate whatever the full list needs, so one call returns every entry
        /// and the resume handle is never reused.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;

        /// <summary>
        /// Field order and Unicode strings must match the native SHARE_INFO_1 layout that
        /// PtrToStructure reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1
        {
            public string shi1_netname;
            public int shi1_type;
            public string shi1_remark;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string serverName, int level, out IntPtr buffer, int prefMaxLength, out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// An unreachable host or a refused request gives an empty collection.
        /// </summary>
        public static NetworkShareCollection GetShares(string server)
        {
            var shares = new NetworkShareCollection();
            IntPtr buffer;
            int entriesRead, totalEntries, resumeHandle = 0;
            if (NetShareEnum(server, 1, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resumeHandle) != NERR_Success)
            {
                return shares;
            }
            try
            {
                int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
                for (int i = 0; i < entriesRead; i++)
                {
                    // Records lie back to back, so record i starts i * size bytes into the buffer;
                    // ToInt64 keeps the arithmetic right in both 32- and 64-bit processes.
                    var info = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_1));
                    shares.Add(new NetworkShare(info.shi1_netname, (NetworkShareType)info.shi1_type));
                }
            }
            finally
            {
                // Runs even if marshalling throws; the managed copies of the strings outlive the
                // freed buffer.
                NetApiBufferFree(buffer);
            }
            return shares;
        }
    }
}
