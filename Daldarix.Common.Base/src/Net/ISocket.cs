using System.Net.Sockets;

namespace Daldarix.Common.Base.Net
{
    /// <summary>
    /// Structure used to give the socket class a reference to the type of object that owns it.
    /// </summary>
    public interface ISocket
    {
        /// <summary>
        /// The underlying .NET socket owned by this object.
        /// </summary>
        Socket Socket
        {
            // Read-only so the owner keeps control of the socket's lifetime.
            get;
        }

        /// <summary>
        /// Called by the Socket owner when data is available in the socket
        /// </summary>
        void DataAvailable();
    }
}
