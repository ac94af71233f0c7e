/*
 * Declares the handler delegate type, which takes a sender and NetworkStatusChangeEventArgs.
 */
namespace Daldarix.Rendering.ApplicationLayer.Network
{
    public delegate void NetworkStatusChangedHandler (object sender, NetworkStatusChangeEventArgs e);
}
