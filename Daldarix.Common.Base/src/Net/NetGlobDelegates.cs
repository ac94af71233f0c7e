namespace Daldarix.Common.Base.Net
{
    /// <summary>
    /// Implements an easier to use delegate that concerns new TCP connections.
    /// </summary>
    /// <param name="socket">The socket substructure of the entity that received the new connection.</param>
    public delegate void NewTCPConnectionDelegate(NetGlobSocketTCP socket);
}
