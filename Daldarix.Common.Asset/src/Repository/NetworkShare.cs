namespace Daldarix.Common.Asset.Repository
{
    /// <summary>
    /// A share offered by a network host.
    /// </summary>
    public class NetworkShare
    {
        public NetworkShare(string netName, NetworkShareType shareType)
        {
            NetName = netName;
            ShareType = shareType;
        }

        public string NetName { get; private set; }

        public NetworkShareType ShareType { get; private set; }

        /// <summary>
        /// Disk shares, the special ones (e.g. C$) included, hold files; printers, devices and IPC do not.
        /// </summary>
        public bool IsFileSystem
        {
            get { return ((int)ShareType & 0xff) == (int)NetworkShareType.Disk; }
        }
    }
}
